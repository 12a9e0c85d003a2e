using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Displays information about a faction, with its diplomacy actions.
	/// </summary>
	public sealed class ViewFactionUI : TabbedWindow
	{
		public ViewFactionUI(Manager manager, Faction faction)
			: base(manager)
		{
			Text = faction.Name;
			AddPage("Overview", new FactionOverviewUI(manager, faction));
		}
	}
}
