/*
 * A tab panel showing one community room. SetupPanel stacks its controls from the top. For great
 * hall rooms it first adds a checkbox that makes this room, or no room, the fortress great hall.
 * Below that come a net worth label and a button that moves the camera to the room. It keeps a
 * reference to its owning window so it can reset the window title after the checkbox changes.
 */
#pragma warning disable 108 // new keyword hiding

using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class CommunityRoomOverviewUI : TabbedWindowPanel 
    {
        private CommunityRoom mRoom;
        /// <summary>
        /// Owning window, held only to rewrite its title; cleared on dispose.
        /// </summary>
        private CommunityRoomUI mCommunityRoomUI;

        public CommunityRoomOverviewUI(Manager manager, CommunityRoom room, CommunityRoomUI window) : base(manager)
        {
            this.mRoom = room;
            this.mCommunityRoomUI = window;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                this.mCommunityRoomUI = null;
            }
        }
        
        public override void SetupPanel()
        {
            var manager = GnomanEmpire.Instance.GuiManager.Manager;

            // Running vertical offset; stays 4 when no checkbox is added, so the label then sits
            // just below the top edge.
            var top = 4;

            if (mRoom.RoomType == RoomType.GreatHall)
            {
                var cbGreatHall = new CheckBox(manager);
                cbGreatHall.Init();
                cbGreatHall.Text = "GreatHall";
                cbGreatHall.Left = cbGreatHall.Margins.Left;
                cbGreatHall.Top = cbGreatHall.Margins.Top;
                cbGreatHall.Width = 145;
                cbGreatHall.ToolTip.Text = "Determines where Enemies will walk to\nand Where Dead Bodies will be Cremated\nProvides Improved Development Rate if Claimed";
                // Initial state is read once: checked only when this room is the current great
                // hall.
                cbGreatHall.Checked = mRoom == GnomanEmpire.Instance.Fortress.RoomManager.GreatHall;
                cbGreatHall.CheckedChanged += (sender, e) => 
                {
                    if (cbGreatHall.Checked)
                    {
                        GnomanEmpire.Instance.Fortress.RoomManager.SetGreatHall(mRoom);
                    }
                    else
                    {
                        // Unchecking clears the great hall entirely rather than restoring an
                        // earlier one.
                        GnomanEmpire.Instance.Fortress.RoomManager.SetGreatHall(null);
                    }

                    // The room name is read again into the title after each toggle.
                    mCommunityRoomUI.Text = mRoom.Name;
                };
                this.Add(cbGreatHall);
                // Advances the offset past the checkbox, e.g. 4 + its Top + Height + bottom
                // margin, so the worth label starts beneath it.
                top = top + cbGreatHall.Top + cbGreatHall.Height + cbGreatHall.Margins.Bottom;
            }

            var gameEntityManager = GnomanEmpire.Instance.EntityManager;
            
            var lblNetWorth = new Controls.Label(manager);
            lblNetWorth.Init();
            // Worth is computed once at setup and not refreshed while the panel stays open.
            lblNetWorth.Text = String.Format("Collective Worth: {0}", mRoom.TotalWorth());
            lblNetWorth.Left = lblNetWorth.Margins.Left;
            lblNetWorth.Top = top + lblNetWorth.Margins.Top;
            lblNetWorth.Width = 145;
            this.Add(lblNetWorth);

            var locateButton = new Controls.Button(this.Manager);
            locateButton.Init();
            locateButton.Margins = new Margins(18, 4, 2, 2);
            locateButton.Left = locateButton.Margins.Left;
            locateButton.Top = lblNetWorth.Top + lblNetWorth.Height + lblNetWorth.Margins.Bottom + locateButton.Margins.Top;
            locateButton.Text = "View on Map";
            locateButton.Width = 145;
            // The room centre is computed at click time, not at setup.
            locateButton.Click += (sender, e) => { GnomanEmpire.Instance.Camera.MoveTo(mRoom.CenterPosition()); };
            this.Add(locateButton);
        }
    }
}
