/*
 * Builds a settings tab for one smelter workshop: a worker picker, a job priority spinner, three
 * checkboxes and two read-only info labels. SetupPanel creates each control in turn, stacking each
 * one below the previous control's top, height and margins, and wires its change event to write
 * straight back to the Smelter passed to the constructor. The worker combo box and
 * mWorkerCharacters are kept aligned: item 0 is "Nobody" and item i+1 stands for the faction
 * member whose key is mWorkerCharacters[i]. OnAssignmentIndexChanged uses that mapping to call
 * SetWorker and then rewrites the labels through UpdateWorkerComboBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class SmelterOverviewUI : TabbedWindowPanel
    {
        /// <summary>
        /// The workshop every control reads from and writes to; it is set once in the constructor
        /// and must be non-null before SetupPanel runs.
        /// </summary>
        protected Smelter            mWorkshop;
        private ComboBox             mWorkerComboBox;
        /// <summary>
        /// Player faction member keys in ascending key order; entry i matches combo item i+1
        /// because item 0 is "Nobody". For example, keys 7, 3, 12 are stored as [3, 7, 12], so
        /// picking item 2 selects member 7.
        /// </summary>
        private List<uint>           mWorkerCharacters;

        public SmelterOverviewUI(Manager manager, Smelter shop) :
        base(manager)
        {
            mWorkshop = shop;
        }

        public override void SetupPanel()
        {
            WorkshopDef _workshopDef;
            // The workshop definition is only used near the end, to supply MaxCapacity for the
            // output position label.
            _workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(mWorkshop.WorkshopID);
            Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

            #region Assigned Worker

            var lblAssigned = new Label(manager);
                lblAssigned.Init();
                lblAssigned.Text = "Assigned Worker:";
                lblAssigned.Left = lblAssigned.Margins.Left;
                lblAssigned.Top = lblAssigned.Margins.Top;
                lblAssigned.Width = 130;
                Add(lblAssigned);


            mWorkerComboBox = new ComboBox(manager);
                mWorkerComboBox.Init();
                mWorkerComboBox.ReadOnly = false;
                mWorkerComboBox.MaxItems = 10;
                // Left margin 100 and right margin 25 feed the position and width sums just below.
                mWorkerComboBox.Margins = new Margins(100, 25, 25, 25);
                mWorkerComboBox.Top = lblAssigned.Top;
                // Places the combo box to the right of the 130-wide label, plus the label's right
                // margin and the combo box's own left margin of 100.
                mWorkerComboBox.Left = lblAssigned.Left + lblAssigned.Width + lblAssigned.Margins.Right +
                        mWorkerComboBox.Margins.Left;
                // Stretches the combo box to the client edge, minus its right margin of 25.
                mWorkerComboBox.Width = ClientWidth - mWorkerComboBox.Left - mWorkerComboBox.Margins.Right;
                mWorkerComboBox.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;

                // The list must exist before PopulateWorkerComboBox runs, because that method
                // appends keys to it.
                mWorkerCharacters = new List<uint>();
                PopulateWorkerComboBox();

                // With no assigned worker the selection is item 0, "Nobody".
                if (!mWorkshop.HasAssignedWorker)
                {
                    mWorkerComboBox.ItemIndex = 0;
                } 

                var faction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
                var sortedMembers = (from m in faction.Members
                    orderby m.Key
                    select m);

                // Finds the current worker in the same key order used to fill the list, then
                // selects its item at list position plus one. If no member matches, the loop
                // leaves ItemIndex unchanged.
                foreach (var member in sortedMembers)
                {
                    if (member.Value != mWorkshop.Worker)
                    {
                        continue;
                    }

                    mWorkerComboBox.ItemIndex = (mWorkerCharacters.IndexOf(member.Key) + 1);
                    break;
                }

                // The handler is attached only after the initial selection is set, so that
                // selection never reaches OnAssignmentIndexChanged or SetWorker.
                mWorkerComboBox.ItemIndexChanged += OnAssignmentIndexChanged;
                Add(mWorkerComboBox);
            #endregion

            #region Priority
        

            var spinPriority = new SpinBox(Manager, SpinBoxMode.Float);
            spinPriority.Init();
            spinPriority.Top = lblAssigned.Top + lblAssigned.Height + lblAssigned.Margins.Bottom + spinPriority.Margins.Top;
            spinPriority.Left = spinPriority.Margins.Left;
            spinPriority.Width = 100;
            // Step 1 with Rounding 0 keeps the value whole within 1..30, so the int cast in the
            // handler below loses nothing.
            spinPriority.Step = 1;
            spinPriority.Minimum = 1;
            spinPriority.Maximum = 30;
            spinPriority.Rounding = 0;
            spinPriority.ReverseDirection = false;
            spinPriority.Value = mWorkshop.Priority;

            spinPriority.ValueChanged += delegate
            {
                mWorkshop.Priority = (int) spinPriority.Value;
            };

            Add(spinPriority);

            //label for priority
            var lblPriority = new Label(Manager);
            lblPriority.Init();
            lblPriority.Left = spinPriority.Left + spinPriority.Width + spinPriority.Margins.Right + lblPriority.Margins.Left;
            lblPriority.Top = spinPriority.Top;
            // Sizes the label so that its right edge sits at x = 140.
            lblPriority.Width = 140 - lblPriority.Left;
            lblPriority.Text = "Job Priority:";
            Add(lblPriority);

            #endregion

            #region Suspended

            var check = new CheckBox(Manager);
            check.Init();
            check.Left = check.Margins.Left;
            check.Top = spinPriority.Top + spinPriority.Height + spinPriority.Margins.Bottom + check.Margins.Top;
            check.Width = Constants.WINDOW_SMELTER_OVERVIEW_WIDTH;

            check.Text = "Suspended";
            check.Checked = mWorkshop.Suspended;

            check.CheckedChanged += delegate
            {
                mWorkshop.Suspended = check.Checked;
            };

            Add(check);

           #endregion 

            #region Auto-smelt Clothes

            var checkWorn = new CheckBox(Manager);
            checkWorn.Init();
            checkWorn.Left = checkWorn.Margins.Left;
            checkWorn.Top = check.Top + check.Height + check.Margins.Bottom + checkWorn.Margins.Top;
            checkWorn.Width = Constants.WINDOW_SMELTER_OVERVIEW_WIDTH;

            checkWorn.Text = "Auto-smelt worn items";
            checkWorn.Checked = mWorkshop.AutoSmeltWornItems;

            checkWorn.CheckedChanged += delegate
            {
                mWorkshop.AutoSmeltWornItems = checkWorn.Checked;
            };

            Add(checkWorn);
           #endregion

            #region Auto-smelt Generated

            var checkGenerated = new CheckBox(Manager);
            checkGenerated.Init();
            checkGenerated.Left = checkGenerated.Margins.Left;
            checkGenerated.Top = checkWorn.Top + checkWorn.Height + checkWorn.Margins.Bottom + checkGenerated.Margins.Top;
            checkGenerated.Width = Constants.WINDOW_SMELTER_OVERVIEW_WIDTH;

            checkGenerated.Text = "Auto-smelt new items";
            // Only this checkbox gets a tooltip; its text is shown as written.
            checkGenerated.ToolTip.Text =
                "If checked, churls will bring the new tools that are produced at" +
                " this forge to this forge. This includes off-duty churls bringing" +
                " off-duty tools. Off- and on-duty churls will bring on- and off-duty" +
                " tools to this forge respectively.";
            checkGenerated.Checked = mWorkshop.AcceptGeneratedJobs;

            checkGenerated.CheckedChanged += delegate
            {
                mWorkshop.AcceptGeneratedJobs = checkGenerated.Checked;
            };

            Add(checkGenerated);

            #endregion

            #region Efficiency
            var lblEfficiency = new Label(Manager);
                lblEfficiency.Init();
                lblEfficiency.Left = lblEfficiency.Margins.Left;
                // Doubling the checkbox height leaves one empty row of space above the efficiency
                // line.
                lblEfficiency.Top = checkGenerated.Top +  checkGenerated.Height * 2 + checkGenerated.Margins.Bottom + lblEfficiency.Margins.Top;
                lblEfficiency.Width = Constants.WINDOW_SMELTER_OVERVIEW_WIDTH;
                // The efficiency figure is read once at setup and is not refreshed while the panel
                // stays open.
                lblEfficiency.Text = string.Format(" Efficiency: {0} churl hours/item", mWorkshop.Efficiency());
                Add(lblEfficiency);
            #endregion

            #region Output Position
            var itemPos = GnomanEmpire.Instance.Map.GetCell(mWorkshop.NewItemPos());
            var lblItemPos = new Label(Manager);
                lblItemPos.Init();
                lblItemPos.Left = lblItemPos.Margins.Left;
                lblItemPos.Top = lblEfficiency.Top + lblEfficiency.Height + lblEfficiency.Margins.Bottom + lblItemPos.Margins.Top;
                lblItemPos.Width = Constants.WINDOW_SMELTER_OVERVIEW_NEW_ITEM_POS_WIDTH;
                // Free tiles are MaxCapacity minus the objects already in the new-item cell,
                // clamped at zero. For example, a capacity of 5 with 2 objects gives 3, and 7
                // objects gives 0. This text is also fixed at setup.
                lblItemPos.Text = string.Format("   New items can be placed within {0} tiles. ({1} max)",
                                 Math.Max(_workshopDef.MaxCapacity - itemPos.Objects.Count, 0), _workshopDef.MaxCapacity);
                Add(lblItemPos);
            #endregion
        }

        private void PopulateWorkerComboBox()
        {
            // The items are rebuilt from scratch, but mWorkerCharacters is only appended to, so
            // the two stay aligned only if the key list starts empty.
            mWorkerComboBox.Items.Clear();
            // Item 0 is the "Nobody" entry that OnAssignmentIndexChanged turns into
            // SetWorker(null).
            mWorkerComboBox.Items.Add("Nobody");

            var faction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
            // Sorting by key gives the same order that SetupPanel and UpdateWorkerComboBox use
            // when they look members up.
            var sortedMembers = (from m in faction.Members
                                 orderby m.Key
                                select m);

            foreach (var c in sortedMembers)
            {
                // The key is added before the label, so the key and the label land at positions i
                // and i+1.
                mWorkerCharacters.Add(c.Key);
                if (c.Value.Bedrooms.Count == 0)
                {
                    mWorkerComboBox.Items.Add(c.Value.Name());
                }
                else
                {
                    mWorkerComboBox.Items.Add(string.Format("{0}", c.Value.Name(), c.Value.Bedrooms.Count));
                }
            }
        }

        /// <summary>
        /// This rewrites the member labels in place. Only members present when the list was
        /// populated are rewritten, each at its position in mWorkerCharacters plus one.
        /// </summary>
        private void UpdateWorkerComboBox()
        {
            int _index = 1;

            var faction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
            var sortedMembers = (from m in faction.Members
                                 orderby m.Key
                                 select m);

            foreach (var member in sortedMembers)
            {
                // Each label's position is found from the stored key list, not from the member's
                // place in the live faction order. This keeps labels aligned even when members
                // have joined or left since the list was filled.
                int _pos = mWorkerCharacters.IndexOf(member.Key);
                if (_pos < 0)
                {
                    continue;
                }
                _index = _pos + 1;
                if (member.Value.Bedrooms.Count == 0)
                {
                    mWorkerComboBox.Items[_index] = member.Value.Name();
                }
                else
                {
                    mWorkerComboBox.Items[_index] = string.Format("{0}", member.Value.Name(), member.Value.Bedrooms.Count);
                }
                _index += 1;
            }
        }

        void OnAssignmentIndexChanged(object sender, Game.GUI.Controls.EventArgs e)
        {

            // Both "Nobody" (index 0) and any index outside 1..mWorkerCharacters.Count, such as -1
            // when nothing is selected, clear the assignment.
            if (mWorkerComboBox.ItemIndex <= 0 || mWorkerComboBox.ItemIndex > mWorkerCharacters.Count)
            {
                mWorkshop.SetWorker(null);

            }
            else
            {
                // Item index minus one is the key position, which undoes the +1 offset from the
                // "Nobody" entry.
                var _charID = mWorkerCharacters[mWorkerComboBox.ItemIndex - 1];
                var _members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
                // A key whose member has left the faction since the list was built results in
                // SetWorker(null), not a lookup failure.
                mWorkshop.SetWorker(_members.ContainsKey(_charID) ? _members[_charID] : null);
            }
            // The labels are rewritten after the assignment changes.
            UpdateWorkerComboBox();
            // Copies the selected item's label into the editable text field, but only when the
            // index is a valid item. This keeps the shown text in step with the labels just
            // rewritten.
            if (mWorkerComboBox.ItemIndex >= 0)
            {
                if (mWorkerComboBox.ItemIndex < mWorkerComboBox.Items.Count)
                {
                    mWorkerComboBox.Text = mWorkerComboBox.Items[mWorkerComboBox.ItemIndex].ToString();
                }
            }
        }
    }
}
