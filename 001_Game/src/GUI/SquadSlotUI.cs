/*
 * Binds two combo boxes to one squad in the fortress military: one chooses which player-faction
 * colonist fills a given position slot, the other chooses the squad's formation. In both boxes,
 * row 0 is "<Empty>" and clears the slot or formation, and row i + 1 stands for the i-th entry of
 * a list built when the box is filled. SelectMember or SelectFormation must run first; it records
 * which squad (and slot) the box edits, fills an empty box, and shows the current value. After
 * that, a user's change to the selected row goes straight to the squad through AddMember,
 * RemoveMember, SetFormation or RemoveFormation.
 */
using System;
using System.Linq;

namespace Game.GUI
{
    using Game.GUI.Controls;

    #region SQUAD_MEMBER CLASS
    public sealed class MemberSlotUI
    {
        /// <summary>
        /// Both indices start at their type's maximum and only become usable once SelectMember
        /// assigns them; the change handler indexes Squads and the slot with them.
        /// </summary>
        public Int32 SquadIndex;
        public UInt32 PositionSlot;
        public ComboBox mPositionBox;

        /// <summary>
        /// Maps a zero-based position in the sorted member list to its colonist; combo row = key +
        /// 1 because row 0 is "&lt;Empty&gt;".
        /// </summary>
        private System.Collections.Generic.Dictionary<int, Character> _IndexToCharacter;

        public MemberSlotUI(Manager manager)
        {
            this.SquadIndex = int.MaxValue;
            this.PositionSlot = uint.MaxValue;

            this._IndexToCharacter = new System.Collections.Generic.Dictionary<int, Character>();

            this.mPositionBox = new ComboBox(manager);
            this.mPositionBox.Init();
            this.mPositionBox.Width = 225;
            this.mPositionBox.ListBox.Width = 300;
            this.mPositionBox.MaxItems = 5;
            this.mPositionBox.ItemIndexChanged += new EventHandler(this.mPositionBox_ItemIndexChanged);
        }

        /// <summary>
        /// Turns the newly selected row into a squad change: row 0 removes the slot's occupant, and
        /// any other row adds the mapped colonist at PositionSlot.
        /// </summary>
        void mPositionBox_ItemIndexChanged(object sender, EventArgs e)
        {
            if (this.mPositionBox.ItemIndex == ListBox.InvalidIndex)
                return;

            Squad squad = GnomanEmpire.Instance.Fortress.Military.Squads[this.SquadIndex];
            if (this.mPositionBox.ItemIndex == 0)
            {
                squad.RemoveMember(this.PositionSlot);
                return;
            }
            // For example, with faction keys 3, 7 and 12, row 2 maps to entry 1, the colonist with
            // key 7.
            Character member = this._IndexToCharacter[this.mPositionBox.ItemIndex - 1];
            // A colonist who has left the faction since the list was built empties the slot.
            if (!GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.ContainsValue(member))
            {
                squad.RemoveMember(this.PositionSlot);
                return;
            }
            squad.AddMember(this.PositionSlot, member);
        }

        public System.Collections.Generic.Dictionary<int, Character> IndexToCharacter
        {
            get { return this._IndexToCharacter; }
        }

        /// <summary>
        /// The box is filled only while it has no items, so later faction changes show only after
        /// PopulateMembers or RepopulateMembers is called.
        /// </summary>
        public void SelectMember(Int32 squadIndex, UInt32 positionSlot)
        {
            this.SquadIndex = squadIndex;
            this.PositionSlot = positionSlot;

            if (this.mPositionBox.Items.Count == 0)
            {
                this.PopulateMembers();
            }

            Squad selectedSquad = GnomanEmpire.Instance.Fortress.Military.Squads[this.SquadIndex];

            this.SetMember(selectedSquad.Members[this.PositionSlot]);
        }

        public void SetMember(Character member)
        {
            if (member == null)
            {
                this.mPositionBox.ItemIndex = 0;
                return;
            }

            // The row is looked up in the map PopulateMembers built, as the faction may have
            // changed since; a member not found leaves the current selection unchanged.
            foreach (var character in this._IndexToCharacter)
            {
                if (character.Value == member)
                    this.mPositionBox.ItemIndex = character.Key + 1;
            }

        }

        /// <summary>
        /// Rebuilds both the rows and the map from scratch, so every row again matches the current
        /// faction.
        /// </summary>
        public void PopulateMembers()
        {
            this._IndexToCharacter.Clear();

            this.mPositionBox.Items.Clear();
            this.mPositionBox.Items.Add("<Empty>");

            // The map keys are sequential positions in key order, not the faction's own keys, so
            // they stay dense even when faction keys have gaps.
            Int32 index = 0;
            foreach (var member in GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.OrderBy(c => c.Key))
            {
                this._IndexToCharacter[index++] = member.Value;

                // Colonists already in some squad are shown with their name in bold markup; the
                // second ListItem argument carries their formatted combat skills.
                if (member.Value.Squad == null)
                {
                    this.mPositionBox.Items.Add(new ListItem(member.Value.NameAndTitle(), member.Value.FormattedCombatSkills()));
                }
                else
                {
                    this.mPositionBox.Items.Add(new ListItem(
                        String.Format("<b>{0}</b>", member.Value.NameAndTitle()),
                        member.Value.FormattedCombatSkills()
                    ));
                }
            }
        }

        /// <summary>
        /// Refreshes the text of existing rows, for example after a squad assignment changes which
        /// names are bold, without moving any row, so the current selection index stays valid.
        /// </summary>
        public void RepopulateMembers()
        {
            if (this.mPositionBox.Items.Count == 0)
                return;

            // Rows are overwritten in place and the dictionary is not rebuilt: each member is
            // written at its own row (its key plus one, past "<Empty>"); one not listed at the
            // last PopulateMembers has no row.
            foreach (var member in GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.OrderBy(c => c.Key))
            {
                if (!this._IndexToCharacter.ContainsValue(member.Value))
                {
                    continue;
                }
                // The row comes from the first map entry holding this colonist, plus one to skip
                // "<Empty>".
                Int32 index = this._IndexToCharacter.First(c => c.Value == member.Value).Key + 1;
                if (member.Value.Squad == null)
                {
                    this.mPositionBox.Items[index] = new ListItem(member.Value.NameAndTitle(), member.Value.FormattedCombatSkills());
                }
                else
                {
                    this.mPositionBox.Items[index] = new ListItem(
                        String.Format("<b>{0}</b>", member.Value.NameAndTitle()),
                        member.Value.FormattedCombatSkills()
                    );
                }
            }
        }
    }
    #endregion ENDOF SQUAD_MEMBER CLASS

    #region SQUAD_FORMATION CLASS

    public sealed partial class FormationSlotUI
    {
        public Int32 SquadIndex;
        public ComboBox mFormationBox;
        /// <summary>
        /// Both the change handler and Clear index into this array, so it must be assigned before
        /// either runs; the handler needs at least Formation.NumberOfPositions labels.
        /// </summary>
        public Label[] mPositionLabels;

        public FormationSlotUI(Manager manager)
        {
            this.SquadIndex = int.MaxValue;

            this.mFormationBox = new ComboBox(manager);
            this.mFormationBox.Init();
            this.mFormationBox.Width = 300;
            this.mFormationBox.ItemIndexChanged += new EventHandler(this.mFormationBox_ItemIndexChanged);
        }

        /// <summary>
        /// Row 0 takes the squad's formation away; row i + 1 gives it Formations[i]. The position
        /// labels then name the formation's positions.
        /// </summary>
        void mFormationBox_ItemIndexChanged(object sender, EventArgs e)
        {
            if (this.mFormationBox.ItemIndex == ListBox.InvalidIndex)
                return;

            Military military = GnomanEmpire.Instance.Fortress.Military;
            Squad squad = military.Squads[this.SquadIndex];
            if (this.mFormationBox.ItemIndex == 0)
                squad.RemoveFormation();
            else
                squad.SetFormation(military.Formations[this.mFormationBox.ItemIndex - 1]);

            // A label is blanked when the squad has no formation or when that position of the
            // formation is null.
            for (int i = 0; i < Formation.NumberOfPositions; i++)
            {
                SquadPosition position = squad.Formation == null ? null : squad.Formation.Positions[i];
                this.mPositionLabels[i].Text = position == null ? "" : position.Name;
            }
        }

        public void SelectFormation(Int32 squadIndex)
        {
            this.SquadIndex = squadIndex;

            // As with members, the list is built only when the box has no items; Clear empties it,
            // so the next SelectFormation rebuilds it from Military.Formations.
            if (this.mFormationBox.Items.Count == 0)
            {
                this.PopulateFormations();
            }

            Squad selectedSquad = GnomanEmpire.Instance.Fortress.Military.Squads[this.SquadIndex];

            this.SetFormation(selectedSquad.Formation);
        }

        /// <summary>
        /// Matches by reference against Military.Formations; row i + 1 is chosen for Formations[i],
        /// and a formation not in the list leaves the selection as it was.
        /// </summary>
        public void SetFormation(Formation formation)
        {
            if (formation == null)
            {
                this.mFormationBox.ItemIndex = 0;
                return;
            }

            var military = GnomanEmpire.Instance.Fortress.Military;
            for (Int32 i = 0; i < military.Formations.Count; i++)
            {
                if (formation == military.Formations[i])
                {
                    this.mFormationBox.ItemIndex = i + 1;
                    return;
                }
            }
        }

        /// <summary>
        /// Rows follow the order of Military.Formations, the same order that SetFormation and the
        /// change handler use to convert between rows and formations.
        /// </summary>
        public void PopulateFormations()
        {
            this.mFormationBox.Items.Clear();
            this.mFormationBox.Items.Add("<Empty>");

            foreach (var formation in GnomanEmpire.Instance.Fortress.Military.Formations)
            {
                this.mFormationBox.Items.Add(formation.Name);
            }
        }

        /// <summary>
        /// Empties the box and the position labels so that the next SelectFormation must repopulate
        /// it; the squad itself is not changed here.
        /// </summary>
        public void Clear()
        {
            this.mFormationBox.Items.Clear();
            this.mFormationBox.ItemIndex = 0;
            this.mFormationBox.Text = "";

            for (Int32 i = 0; i < this.mPositionLabels.Length; i++)
            {
                this.mPositionLabels[i].Text = "";
            }
        }
    }
    #endregion ENDOF SQUAD_FORMATION CLASS
}
