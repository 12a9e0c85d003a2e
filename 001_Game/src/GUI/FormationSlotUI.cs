using System;

namespace Game.GUI
{
    public sealed partial class FormationSlotUI
    {
        /// <summary>
        /// Row 0 takes the squad's formation away; row i + 1 gives it Formations[i]. The position
        /// labels then name the formation's positions.
        /// </summary>
        void mFormationBox_ItemIndexChanged(object sender, EventArgs e)
        {
            // ItemIndex is -1 when nothing is selected, so no squad change is made.
            if (this.mFormationBox.ItemIndex == -1)
                return;

            Military military = GnomanEmpire.Instance.Fortress.Military;
            Squad squad = military.Squads[this.SquadIndex];
            if (this.mFormationBox.ItemIndex == 0)
                squad.RemoveFormation();
            else
                squad.SetFormation(military.Formations[this.mFormationBox.ItemIndex - 1]);

            for (int i = 0; i < Formation.NumberOfPositions; i++)
            {
                SquadPosition position = squad.Formation == null ? null : squad.Formation.Positions[i];
                this.mPositionLabels[i].Text = position == null ? "" : position.Name;
            }
        }
    }
}
