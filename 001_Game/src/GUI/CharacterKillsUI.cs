/*
 * Builds a character tab with a kill count and a scrolling column of buttons, one per entry in the
 * history's Kills map, each opening a ViewCharacterHistoryUI for that victim's own history.
 * Everything is built once in SetupPanel from the history given to the constructor.
 */
using System.Collections.Generic;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Character tab listing everyone the character has killed; each name opens the victim's
    /// history.
    /// </summary>
    public sealed class CharacterKillsUI : TabbedWindowPanel
    {
        private CharacterHistory mHistory;

        public CharacterKillsUI(Manager manager, CharacterHistory history)
            : base(manager)
        {
            mHistory = history;
        }

        public override void SetupPanel()
        {
            Label killsLabel = new Label(Manager);
            killsLabel.Init();
            killsLabel.Text = string.Format("Kills: {0}", mHistory.Kills.Count);
            killsLabel.Left = killsLabel.Margins.Left;
            killsLabel.Top = killsLabel.Margins.Top;
            killsLabel.Width = ClientWidth - killsLabel.Margins.Horizontal;
            Add(killsLabel);

            LoweredPanel panel = new LoweredPanel(Manager);
            panel.Init();
            // Anchored on all sides, the panel takes the tab's width and the height left below the
            // label, and resizes with the tab.
            panel.Anchor = Anchors.All;
            panel.Top = killsLabel.Top + killsLabel.Height + killsLabel.Margins.Bottom;
            panel.Left = killsLabel.Left;
            panel.Width = ClientWidth - panel.Left - panel.Margins.Right;
            panel.Height = ClientHeight - panel.Top - panel.Margins.Bottom;
            panel.AutoScroll = true;
            panel.HorizontalScrollBarEnabled = false;
            panel.Passive = false;
            panel.CanFocus = false;
            Add(panel);

            // Buttons stack with no gap, each starting where the previous one ended, so with a
            // button height of 20 the third sits at top 40; AutoScroll lets the panel scroll once
            // they overflow.
            int top = 0;
            foreach (KeyValuePair<uint, CharacterHistory> kvp in mHistory.Kills)
            {
                Button victimButton = new Button(Manager);
                victimButton.Init();
                victimButton.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
                victimButton.Left = victimButton.Margins.Left;
                victimButton.Width = panel.ClientWidth - victimButton.Margins.Horizontal;
                victimButton.Text = kvp.Value.Name();
                victimButton.Top = top;
                top += victimButton.Height;
                victimButton.Tag = kvp.Value;
                // The handler reads the victim from this button's own Tag, so each button opens
                // the history it was built for.
                victimButton.Click += (obj, args) =>
                {
                    GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewCharacterHistoryUI(Manager, (CharacterHistory)victimButton.Tag));
                };
                panel.Add(victimButton);
            }
        }
    }
}
