/*
 * Opens a window titled with the construction's name, whose only tab is a ConstructionOverviewUI
 * for it.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Displays information about a construction.
	/// </summary>
	public sealed class ViewConstructionUI : TabbedWindow
	{
		public ViewConstructionUI(Manager manager, Construction construction)
			: base(manager)
		{
			Text = construction.Name();
			AddPage("Overview", new ConstructionOverviewUI(manager, construction));
		}
	}
}
