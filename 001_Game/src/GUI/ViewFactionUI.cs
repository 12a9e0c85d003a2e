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
			MinimumHeight = 256;
			MinimumWidth = 320;
			Height = 400;
			Width = 400;
			Resizable = true;
			Center();
			Text = faction.Name;
			AddPage("Overview", new FactionOverviewUI(manager, faction));
		}
	}
}
