/*
 * Binds one combo box to a single position slot of one squad formation in the fortress military.
 * The list shows "None" followed by each military position name, so list index i stands for
 * Military.Positions[i - 1]. SelectPosition stores the squad index and slot, then shows the slot's
 * current position. When the user picks an entry, the handler writes that choice back to the
 * stored squad and slot.
 */
using System;
using Game;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class PositionSlotUI
    {
        /// <summary>
        /// Index into Military.Formations; together with PositionSlot it picks the slot that
        /// selection changes write to.
        /// </summary>
        public int SquadIndex;
        public UInt32 PositionSlot;

        public ComboBox mPositionBox;

        public PositionSlotUI(Manager manager)
        {
            SquadIndex = 0;
            PositionSlot = 0;

            mPositionBox = new ComboBox(manager);
            mPositionBox.Init();
            mPositionBox.Width = 200;
            mPositionBox.ItemIndexChanged += new Game.GUI.Controls.EventHandler(mPositionBox_ItemIndexChanged);

            PopulatePositions();
        }

        public void SelectPosition(Int32 squadIndex, UInt32 positionSlot)
        {
            this.SquadIndex = squadIndex;
            this.PositionSlot = positionSlot;

            // Fills the list only when it is empty, so a list built earlier is not rebuilt here if
            // positions were added since.
            if (mPositionBox.Items.Count == 0)
            {
                PopulatePositions();
            }

            System.Collections.Generic.List<Formation> squads = GnomanEmpire.Instance.Fortress.Military.Formations;

            Formation curSquad = squads[SquadIndex];

            SquadPosition squadPosition = curSquad.Positions[PositionSlot];

            SetPosition(squadPosition);
        }

        public void SetPosition(SquadPosition position)
        {
            // A null position shows "None"; a position absent from Military.Positions leaves the
            // current selection unchanged.
            if (position == null)
            {
                this.mPositionBox.ItemIndex = 0;
                return;
            }

            Military military = GnomanEmpire.Instance.Fortress.Military;
            for (int i = 0; i < military.Positions.Count; i += 1)
            {
                if (position == military.Positions[i])
                {
                    this.mPositionBox.ItemIndex = i + 1;//because of the first "None".
                    return;
                }
            }
        }

        public void PopulatePositions()
        {
            this.mPositionBox.Items.Clear();
            this.mPositionBox.Items.Add("None");
            foreach (SquadPosition squadPosition in GnomanEmpire.Instance.Fortress.Military.Positions)
            {
                this.mPositionBox.Items.Add(squadPosition.Name);
            }
        }

        void mPositionBox_ItemIndexChanged(object sender, Game.GUI.Controls.EventArgs e)
        {
            if (mPositionBox.ItemIndex == ListBox.InvalidIndex) return;

            System.Collections.Generic.List<Formation> squads = GnomanEmpire.Instance.Fortress.Military.Formations;

            Formation curSquad = squads[SquadIndex];

            // Entry 0 is "None" and clears the slot; entry 3, for example, assigns
            // Military.Positions[2].
            if (mPositionBox.ItemIndex == 0)
            {
                curSquad.RemovePosition(PositionSlot);
            }
            else
            {
                curSquad.SetPosition(PositionSlot, GnomanEmpire.Instance.Fortress.Military.Positions[this.mPositionBox.ItemIndex - 1]);
            }
        }
    }
}
