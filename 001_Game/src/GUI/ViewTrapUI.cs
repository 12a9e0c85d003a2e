using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Displays information about a trap.
	/// </summary>
	public sealed class ViewTrapUI : TabbedWindow
	{
		public ViewTrapUI(Manager manager, Trap trap)
			: base(manager)
		{
			Text = trap.Name();
			AddPage("Overview", new TrapOverviewUI(manager, trap));
		}
	}
}
