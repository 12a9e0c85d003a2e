/*
 * Builds a centered, resizable 750 by 500 tabbed window for one character history, with overview
 * and skills tabs always present and a kills tab added after them.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class ViewCharacterHistoryUI : TabbedWindow
    {
        public ViewCharacterHistoryUI( Manager manager, CharacterHistory history ) : base( manager )
        {
            Text = history.Name();

            Height = 500;
            Width = 750;
            Resizable = true;

            Center();

            AddPage(
                 TextManager.Instance.FillTextMarks( "#GameUI_Overview#" ),
                 new CharacterHistoryOverviewUI( Manager, history ) );

            AddPage(
                TextManager.Instance.FillTextMarks( "#GameUI_Skills#" ),
                new CharacterSkillsUI( Manager, history ) );

            // The kills tab is left out when the history records no kills, so the window then has
            // only two tabs.
            if( history.Kills.Count > 0 )
            {
                AddPage(
                    TextManager.Instance.FillTextMarks( "#GameUI_Kills#" ),
                    new CharacterKillsUI( Manager, history ) );
            }
        }
    }
}
