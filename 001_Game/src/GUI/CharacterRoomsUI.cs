/*
 * A character tab listing the character's personal quarters as a scrolling column of buttons that
 * each open that room's own window. SetupPanel creates the empty panel once; OnActivate clears and
 * refills it from the character's Bedrooms, so it must run after SetupPanel, and a character with
 * none gets a single notice label instead.
 */
using System.Collections.Generic;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Character tab listing the personal quarters the character owns; each opens its room window.
    /// </summary>
    public sealed class CharacterRoomsUI : TabbedWindowPanel
    {
        private Character mCharacter;
        private LoweredPanel mPanel;

        public CharacterRoomsUI(Manager manager, Character character)
            : base(manager)
        {
            mCharacter = character;
        }

        public override void SetupPanel()
        {
            mPanel = new LoweredPanel(Manager);
            mPanel.Init();
            mPanel.Anchor = Anchors.All;
            mPanel.Top = mPanel.Margins.Top;
            mPanel.Left = mPanel.Margins.Left;
            mPanel.Width = ClientWidth - mPanel.Margins.Horizontal;
            mPanel.Height = ClientHeight - mPanel.Margins.Vertical;
            mPanel.AutoScroll = true;
            mPanel.HorizontalScrollBarEnabled = false;
            mPanel.Passive = false;
            mPanel.CanFocus = false;
            Add(mPanel);
        }

        /// <summary>
        /// Rooms change while the window is open, so the list is rebuilt each time the tab shows.
        /// </summary>
        public override void OnActivate()
        {
            // The controls are copied to a new list first because removing them while enumerating
            // the live collection would change it mid-loop; each is disposed once the panel lets
            // go of it.
            foreach (Control control in new List<Control>(mPanel.ClientArea.Controls))
            {
                mPanel.Remove(control);
                control.Dispose();
            }

            // With no bedrooms the panel holds only the notice, and the method returns before the
            // button loop.
            if (mCharacter.Bedrooms.Count == 0)
            {
                Label noRoomLabel = new Label(Manager);
                noRoomLabel.Init();
                noRoomLabel.Text = "No personal quarters.";
                noRoomLabel.Left = noRoomLabel.Margins.Left;
                noRoomLabel.Top = noRoomLabel.Margins.Top;
                noRoomLabel.Width = mPanel.ClientWidth - noRoomLabel.Margins.Horizontal;
                mPanel.Add(noRoomLabel);
                return;
            }

            // Buttons stack flush from the top of the panel, each one's Top being the sum of the
            // heights before it.
            int top = 0;
            foreach (PersonalQuarters bedroom in mCharacter.Bedrooms)
            {
                Button roomButton = new Button(Manager);
                roomButton.Init();
                roomButton.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
                roomButton.Left = roomButton.Margins.Left;
                roomButton.Width = mPanel.ClientWidth - roomButton.Margins.Horizontal;
                roomButton.Text = bedroom.Name;
                roomButton.Top = top;
                top += roomButton.Height;
                roomButton.Tag = bedroom;
                roomButton.Click += (obj, args) => ((PersonalQuarters)roomButton.Tag).ShowUI();
                mPanel.Add(roomButton);
            }
        }
    }
}
