using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Displays information about a liquid.
	/// </summary>
	public sealed class ViewLiquidUI : TabbedWindow
	{
		public ViewLiquidUI(Manager manager, Liquid liquid)
			: base(manager)
		{
			Text = liquid.Name();
			AddPage("Overview", new LiquidOverviewUI(manager, liquid));
		}
	}
}
