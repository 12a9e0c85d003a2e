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
			// The overview's creator row and 200-high triggers text need a 318 by 274 client area.
			MinimumHeight = 256;
			MinimumWidth = 320;
			Height = 380;
			Width = 360;
			Resizable = true;
			Center();
			Text = trap.Name();
			AddPage("Overview", new TrapOverviewUI(manager, trap));
		}
	}
}
