/*
 * Builds the overview tab for a tinkering bench: a worker combo box, a suspend check box and a
 * tinkering progress bar, stacked top to bottom, each placed from the bottom edge and margins of
 * the control above it. The combo box lists an Unassign row and then the player faction members in
 * ascending key order. mGnomeMatches records those keys in the same order, so combo row n maps to
 * mGnomeMatches[n - 1]. Picking a row assigns that member, or nobody, to the bench and then
 * rewrites the row texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class TinkerBenchOverviewUI : TabbedWindowPanel
    {
        #region Members

        /// <summary>
        /// Workshop
        /// </summary>
        protected TinkerBench mWorkshop;
        
        private ComboBox mWorkers;
        /// <summary>
        /// Faction member keys in combo order, offset by one for the Unassign row; filled by
        /// RepopulateWorkersComboBox during setup and only read afterwards, so members that join
        /// later get no row.
        /// </summary>
        private List<uint> mGnomeMatches;

        #endregion

        #region Startup

        /// <summary>
        /// Workshop UI
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="shop"></param>
        public TinkerBenchOverviewUI(Manager manager, TinkerBench shop)
            : base(manager)
        {
            // set workshop
            mWorkshop = shop;
        }

        public override void SetupPanel()
        {
            // get the workshop
            var def = GnomanEmpire.Instance.GameDefs.WorkshopDef(mWorkshop.WorkshopID);

            // Get Manager
            var manager = GnomanEmpire.Instance.GuiManager.Manager;

            var mLabel = new Label(manager);
            mLabel.Init();
            mLabel.Text = "Worker:";
            mLabel.Left = mLabel.Margins.Left;
            mLabel.Top = mLabel.Margins.Top;
            mLabel.Width = 76;
            Add(mLabel);

            mWorkers = new ComboBox(manager);
            mWorkers.Init();
            mWorkers.ReadOnly = true;
            mWorkers.MaxItems = 12;
            mWorkers.Margins = new Margins(0, 4, 0, 0);
            mWorkers.Top = mLabel.Top;
            // Places the combo to the right of the label: the label's left edge, plus its width
            // and right margin, plus the combo's own left margin. The next line stretches it to
            // the panel's client width.
            mWorkers.Left = mLabel.Left + mLabel.Width + mLabel.Margins.Right + mWorkers.Margins.Left;
            mWorkers.Width = ClientWidth - mWorkers.Left - mWorkers.Margins.Right;

            // The list must exist and be filled before the selection below, because that selection
            // looks rows up in it.
            mGnomeMatches = new List<uint>();
            RepopulateWorkersComboBox();

            // Defaults to the Unassign row; the loop below overrides it when the current worker is
            // found among the faction members.
            if (!mWorkshop.HasAssignedWorker)
            {
                mWorkers.ItemIndex = 0;
            }
            foreach (var pair in GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.OrderBy(c => c.Key))
            {
                if (pair.Value == mWorkshop.Worker)
                {
                    // This loop and the list both use ascending key order, so the key's list
                    // position plus one is its combo row; for example, the third-lowest key is row
                    // 3.
                    mWorkers.ItemIndex = mGnomeMatches.IndexOf(pair.Key) + 1;
                    break;
                }
            }

            // Subscribed only after the initial ItemIndex is set, so restoring the current
            // selection does not call the handler and reassign the worker.
            mWorkers.ItemIndexChanged += MWorkers_SelectedItemIndexChanged;
            Add(mWorkers);

            // Suspended
            var mToggleSuspend = new CheckBox(Manager);
            mToggleSuspend.Init();
            mToggleSuspend.Left = mToggleSuspend.Margins.Left;
            mToggleSuspend.Top = mWorkers.Top + mWorkers.Height + mWorkers.Margins.Bottom + mToggleSuspend.Margins.Top;
            mToggleSuspend.Width = 150;
            mToggleSuspend.Text = "Suspend Work";
            // Starts from the bench's current state, and each toggle writes straight back to the
            // workshop.
            mToggleSuspend.Checked = mWorkshop.Suspended;
            mToggleSuspend.CheckedChanged += delegate
            {
                mWorkshop.Suspended = mToggleSuspend.Checked;
            };
            Add(mToggleSuspend);

            // Skill bar
            var mSkillText = new Label(Manager);
            mSkillText.Init();
            mSkillText.Left = mSkillText.Margins.Left;
            mSkillText.Top = mToggleSuspend.Top + mToggleSuspend.Height + mToggleSuspend.Margins.Bottom + mSkillText.Margins.Top;
            mSkillText.Width = 76;
            mSkillText.Text = "Tinkering:";
            Add(mSkillText);

            var mSkills = new ProgressBar(Manager);
            mSkills.Init();
            mSkills.Left = mSkillText.Left + mSkillText.Width + mSkillText.Margins.Right + mSkills.Margins.Left;
            // Centres the bar vertically on the label; a 20-pixel label and a 16-pixel bar give an
            // offset of 2.
            mSkills.Top = mSkillText.Top + ((mSkillText.Height - mSkills.Height) / 2);
            mSkills.Width = ClientWidth - mSkills.Left - mSkills.Margins.Right;
            // The fraction is scaled to a percentage and truncated by the cast, so 0.456 shows as
            // 45. The value comes from the fortress blueprint manager, not from the chosen worker.
            mSkills.Value = (int)(GnomanEmpire.Instance.Fortress.BlueprintManager.ProgressToNextLevel() * 100f);
            Add(mSkills);
        }

        /// <summary>
        /// Populate the workers combo box from player faction members
        /// </summary>
        private void RepopulateWorkersComboBox()
        {
            mWorkers.Items.Clear();
            // Row 0 is always Unassign, which is why the other methods index mGnomeMatches with
            // ItemIndex - 1.
            mWorkers.Items.Add("Unassign");
            foreach (var pair in GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.OrderBy(c => c.Key))
            {
                mGnomeMatches.Add(pair.Key);
                // A member with bedrooms gets the bedroom count appended, e.g. "Name (Bedroom 2)";
                // RefreshWorkers formats rows the same way.
                if (pair.Value.Bedrooms.Count == 0)
                {
                    mWorkers.Items.Add(pair.Value.Name());
                }
                else
                {
                    mWorkers.Items.Add(string.Format("{0} (Bedroom {1})", pair.Value.Name(), pair.Value.Bedrooms.Count));
                }
            }
        }

        /// <summary>
        /// Refresh the worker entries of the combo box
        /// </summary>
        private void RefreshWorkers()
        {
            int index = 1;
            foreach (var pair in GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.OrderBy(c => c.Key))
            {
                // Each member is written at its own row; one not listed at setup has no row.
                int row = mGnomeMatches.IndexOf(pair.Key);
                if (row < 0)
                {
                    continue;
                }
                // The row written comes from the member's recorded position, not from loop order.
                // Rows for keys no longer in the faction are left as they were.
                index = row + 1;
                if (pair.Value.Bedrooms.Count == 0)
                {
                    mWorkers.Items[index] = pair.Value.Name();
                }
                else
                {
                    mWorkers.Items[index] = string.Format("{0} (Bedroom {1})", pair.Value.Name(), pair.Value.Bedrooms.Count);
                }
                index += 1;
            }
        }

        /// <summary>
        /// When the combo box changes, set the workshop's gnome
        /// </summary>
        /// <param name="sender"></param>
        private void MWorkers_SelectedItemIndexChanged(object sender, Controls.EventArgs e)
        {
            // ItemIndex 0 is Unassign, and any index below 0 or past the last recorded key also
            // clears the worker.
            if (mWorkers.ItemIndex <= 0 || mWorkers.ItemIndex > mGnomeMatches.Count)
            {
                mWorkshop.SetWorker(null);
            }
            else
            {
                var gnomeID = mGnomeMatches[mWorkers.ItemIndex - 1];
                var members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
                // A member that left the faction after setup still has a row; choosing it clears
                // the worker instead of failing the lookup.
                mWorkshop.SetWorker(members.ContainsKey(gnomeID) ? members[gnomeID] : null);
            }

            // Row texts are rewritten after the assignment. Text is then reset from the selected
            // row so the closed combo shows the refreshed entry; the bounds checks skip this when
            // no valid row is selected.
            RefreshWorkers();
            if (mWorkers.ItemIndex >= 0)
            {
                if (mWorkers.ItemIndex < mWorkers.Items.Count)
                {
                    mWorkers.Text = mWorkers.Items[mWorkers.ItemIndex].ToString();
                }
            } 
        }
        #endregion
    }
}
