/*
 * Builds the overview tab for a butcher shop and binds each control straight to the shop: a worker
 * dropdown, a priority spin box, three checkboxes for suspension and automatic butchering, and
 * read-only efficiency and free-space figures. The dropdown's first row means no worker, and the
 * rest list the player faction's members in ascending key order. mNullableWorkerIDs keeps those
 * keys in the same order, so a row index minus the offset maps back to a member. SetupPanel fills
 * that list before choosing the initial row, and each later selection sets the worker and then
 * rewrites the row texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;

namespace Game.GUI
{
    public sealed class ButcherShopOverviewUI : TabbedWindowPanel
    {
        /// <summary>
        /// The shop every control reads its starting value from and writes its changes back to.
        /// </summary>
        protected ButcherShop mWorkshop;

        private Game.GUI.Controls.ComboBox comboWorker;
        /// <summary>
        /// Member keys in dropdown row order, without the no-worker row; AddWorkersToDropdown
        /// appends one per member.
        /// </summary>
        private List<uint> mNullableWorkerIDs;

        public ButcherShopOverviewUI(Game.GUI.Controls.Manager manager, Game.ButcherShop shop)
            : base(manager)
        {
            this.mWorkshop = shop;
        }

        public override void SetupPanel()
        {
            // The workshop definition supplies MaxCapacity for the free-space figure at the end of
            // setup.
            var def = GnomanEmpire.Instance.GameDefs.WorkshopDef(mWorkshop.WorkshopID);
            var manager = GnomanEmpire.Instance.GuiManager.Manager;

            var labelWorking = new Controls.Label(manager);
            labelWorking.Init();
            labelWorking.Text = Localization.Get("GUIOverview_Gnoman_Working");

            labelWorking.Left = labelWorking.Margins.Left;
            labelWorking.Top = labelWorking.Margins.Top;
            labelWorking.Width = Constants.SmallLabelTabWidth;

            Add(labelWorking);

            comboWorker = new Controls.ComboBox(manager);
            comboWorker.Init();
            comboWorker.ReadOnly = 0 != Constants.ComboReadonly;
            comboWorker.MaxItems = Constants.MaximumComboDropdownItems;
            comboWorker.Margins = new Game.GUI.Controls.Margins(Constants.MarginSize, Constants.MarginSize, Constants.MarginSize, Constants.MarginSize);
            comboWorker.Top = labelWorking.Top;
            comboWorker.Left = labelWorking.Left + labelWorking.Width + labelWorking.Margins.Right + comboWorker.Margins.Left;
            // Stretches the dropdown to the panel's right edge, less its own right margin.
            comboWorker.Width = ClientWidth - comboWorker.Left - comboWorker.Margins.Right;
            comboWorker.Anchor = (Controls.Anchors)Constants.ComboAnchor;

            // Must exist before AddWorkersToDropdown runs, because that method appends keys to it.
            mNullableWorkerIDs = new List<uint>();

            AddWorkersToDropdown();

            // With no worker the no-worker row is chosen; otherwise the loop below looks for the
            // worker's row.
            if (!mWorkshop.HasAssignedWorker)
            {
                comboWorker.ItemIndex = Constants.IndexOfNoGnomanSelected;
            }

            var kingdom = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            // Matches the current worker by reference and turns its key's position in the ID list
            // plus the offset into a row index; a worker who is not a faction member leaves the
            // selection untouched.
            foreach (KeyValuePair<uint, Character> c in (from kv in kingdom.Members orderby kv.Key select kv))
            {
                if (c.Value == mWorkshop.Worker)
                {
                    comboWorker.ItemIndex = mNullableWorkerIDs.IndexOf(c.Key) + Constants.OffsetForDeselectGnoman;
                    break;
                }
            }

            // Subscribed only after the initial selection, so setting ItemIndex above does not
            // call SetWorker.
            comboWorker.ItemIndexChanged += new Game.GUI.Controls.EventHandler(comboWorker_ItemIndexChanged);

            Add(comboWorker);

            var numPriority = new Controls.SpinBox(Manager, Constants.NumericUpDownMode);
            numPriority.Init();
            numPriority.Top = labelWorking.Top + labelWorking.Height + labelWorking.Margins.Bottom + numPriority.Margins.Top;
            numPriority.Left = numPriority.Margins.Left;
            numPriority.Width = Constants.SmallNumericUpDownWidth;
            numPriority.Step = Constants.NumericUpDownPriorityStep;
            numPriority.Minimum = Constants.NumericUpDownPriorityMin;
            numPriority.Maximum = Constants.NumericUpDownPriorityMax;
            numPriority.Rounding = Constants.NumericUpDownPriorityRoundingSigFigs;
            numPriority.ReverseDirection = Constants.NumericUpDownPriorityReverseDirection != 0;
            numPriority.Value = this.mWorkshop.Priority;
            numPriority.ValueChanged += (object src, Controls.EventArgs e) => {
                // The spin box value is truncated to an int on each change.
                this.mWorkshop.Priority = (int)numPriority.Value;
            };
            Add(numPriority);

            var labelPriority = new Controls.Label(Manager);
            labelPriority.Init();
            labelPriority.Left = numPriority.Left + numPriority.Width + numPriority.Margins.Right + labelPriority.Margins.Left;
            labelPriority.Top = numPriority.Top;
            // The width is chosen so the label ends JobPriorityLabelWidth from the panel's left
            // edge, whatever the spin box width.
            labelPriority.Width = Constants.JobPriorityLabelWidth - labelPriority.Left;
            labelPriority.Text = Localization.Get("Priority");
            Add(labelPriority);

            var suspended = new Controls.CheckBox(Manager);
            suspended.Init();
            suspended.Left = suspended.Margins.Left;
            suspended.Top = numPriority.Top + numPriority.Height + numPriority.Margins.Bottom + suspended.Margins.Top;
            suspended.Width = Constants.SmallLabelTabWidth;
            suspended.Text = Localization.Get("GUIOverview_Workshop4");
            suspended.Checked = mWorkshop.Suspended;
            // Each checkbox writes its state to the shop as soon as it changes, with no confirm
            // step.
            suspended.CheckedChanged += (object src, Controls.EventArgs e) => {
                this.mWorkshop.Suspended = suspended.Checked;
            };
            Add(suspended);

            var autoButcherLivestock = new Controls.CheckBox(Manager);
            autoButcherLivestock.Init();
            autoButcherLivestock.Left = autoButcherLivestock.Margins.Left;
            autoButcherLivestock.Top = suspended.Top + suspended.Height + suspended.Margins.Bottom + autoButcherLivestock.Margins.Top;
            autoButcherLivestock.Width = Constants.SmallLabelTabWidth;
            autoButcherLivestock.Text = Localization.Get("ButcherShopOverviewUI_5");
            autoButcherLivestock.Checked = mWorkshop.AutoButcherLivestock;
            autoButcherLivestock.CheckedChanged += (object src, Controls.EventArgs e) => {
                this.mWorkshop.AutoButcherLivestock = autoButcherLivestock.Checked;
            };
            Add(autoButcherLivestock);

            var autoButcherCorpses = new Controls.CheckBox(Manager);
            autoButcherCorpses.Init();
            autoButcherCorpses.Left = autoButcherCorpses.Margins.Left;
            autoButcherCorpses.Top = autoButcherLivestock.Top + autoButcherLivestock.Height + autoButcherLivestock.Margins.Bottom + autoButcherCorpses.Margins.Top;
            autoButcherCorpses.Width = Constants.SmallLabelTabWidth;
            autoButcherCorpses.Text = Localization.Get("ButcherShopOverviewUI_6");
            autoButcherCorpses.Checked = mWorkshop.AutoButcherCorpses;
            autoButcherCorpses.CheckedChanged += (object src, Controls.EventArgs e) => {
                this.mWorkshop.AutoButcherCorpses = autoButcherCorpses.Checked;
            };
            Add(autoButcherCorpses);

            var labelEfficiency = new Controls.Label(Manager);
            labelEfficiency.Init();
            labelEfficiency.Left = labelEfficiency.Margins.Left;
            // Doubling the checkbox height leaves one blank row before the figures.
            labelEfficiency.Top = autoButcherCorpses.Top + autoButcherCorpses.Height * 2 + autoButcherCorpses.Margins.Bottom + labelEfficiency.Margins.Top;
            labelEfficiency.Width = Constants.SmallLabelTabWidth;
            // Efficiency is read once here, so the label does not refresh while the panel stays
            // open.
            labelEfficiency.Text = String.Format(Localization.Get("GUIOverview_Workshop9"), mWorkshop.Efficiency());

            Add(labelEfficiency);

            var pos = mWorkshop.NewItemPos();
            var cell = GnomanEmpire.Instance.Map.GetCell(pos);
            // Free space is capacity minus the objects already in the cell where new items are
            // placed, floored at zero: capacity 5 with 2 objects shows 3, and with 7 objects shows
            // 0.
            var butcheryItemLeft = Math.Max(def.MaxCapacity - cell.Objects.Count, 0);

            var labelSpaceLeft = new Controls.Label(Manager);
            labelSpaceLeft.Init();
            labelSpaceLeft.Left = labelSpaceLeft.Margins.Left;
            labelSpaceLeft.Top = labelEfficiency.Top + labelEfficiency.Height + labelEfficiency.Margins.Bottom + labelSpaceLeft.Margins.Top;
            labelSpaceLeft.Width = Constants.SmallLabelTabWidth;
            // Shows free and total capacity, both fixed at setup time.
            labelSpaceLeft.Text = String.Format(Localization.Get("MeatCellsLeft"), butcheryItemLeft, def.MaxCapacity);

            Add(labelSpaceLeft);
        }

        /// <summary>
        /// Fills the rows with the no-worker entry first and then each faction member by ascending
        /// key, appending each key to mNullableWorkerIDs so row and ID positions stay aligned.
        /// </summary>
        private void AddWorkersToDropdown()
        {
            comboWorker.Items.Clear();
            comboWorker.Items.Add(Localization.Get("WorkerCombo_SelectNoGnoman"));

            var kingdom = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            foreach (KeyValuePair<uint, Character> c in (from kv in kingdom.Members orderby kv.Key select kv))
            {
                mNullableWorkerIDs.Add(c.Key);
                // Members with bedrooms show the count formatted beside the name; members without
                // any show the name alone.
                if (c.Value.Bedrooms.Count == 0)
                {
                    comboWorker.Items.Add(c.Value.Name());
                }
                else
                {
                    comboWorker.Items.Add(String.Format(Localization.Get("GUIOverview_Workshop2"), c.Value.Name(), c.Value.Bedrooms.Count));
                }
            }
        }

        /// <summary>
        /// Rewrites row texts in place, in the same key order, so bedroom counts reflect the newly
        /// set worker without rebuilding the list or changing the selection.
        /// </summary>
        private void ChangeBedroomCount()
        {
            var adder = Constants.OffsetForDeselectGnoman;
            var kingdom = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            foreach (KeyValuePair<uint, Character> c in (from kv in kingdom.Members orderby kv.Key select kv))
            {
                // Each member is written at its own row; one not listed when the rows were built
                // has no row.
                var row = mNullableWorkerIDs.IndexOf(c.Key);
                if (row < 0)
                {
                    continue;
                }
                // The key's position in the ID list shifted past the no-worker entry, the same
                // mapping SetupPanel uses to select rows.
                adder = row + Constants.OffsetForDeselectGnoman;
                if (c.Value.Bedrooms.Count == 0)
                {
                    comboWorker.Items[adder] = c.Value.Name();
                }
                else
                {
                    comboWorker.Items[adder] = String.Format(Localization.Get("GUIOverview_Workshop2"), c.Value.Name(), c.Value.Bedrooms.Count);
                }
                adder += Constants.SizeOfSelectGnomeEntry;
            }
        }

        /// <summary>
        /// Runs on each selection change: it sets or clears the shop's worker, rewrites the row
        /// texts, then refreshes the combo's displayed text.
        /// </summary>
        private void comboWorker_ItemIndexChanged(object src, Game.GUI.Controls.EventArgs e)
        {
            // The no-worker row, any index before it and any index past the number of listed IDs
            // all clear the worker.
            if (comboWorker.ItemIndex <= Constants.IndexOfNoGnomanSelected || comboWorker.ItemIndex > mNullableWorkerIDs.Count)
            {
                mWorkshop.SetWorker(null);
            }
            else
            {
                var selectedWorkerID = mNullableWorkerIDs[comboWorker.ItemIndex - Constants.OffsetForDeselectGnoman];
                var members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
                // A member who left the faction after the list was built maps to no worker instead
                // of indexing a missing key.
                mWorkshop.SetWorker(members.ContainsKey(selectedWorkerID) ? members[selectedWorkerID] : null);
            }

            // Rewriting the rows can leave the displayed text stale, which the step below
            // corrects.
            ChangeBedroomCount();

            if (comboWorker.ItemIndex >= Constants.SelectedPreviousIndex)
            {
                // Guards against reading past the last row.
                if (comboWorker.ItemIndex < comboWorker.Items.Count)
                {
                    comboWorker.Text = comboWorker.Items[comboWorker.ItemIndex].ToString();
                }
            }
        }
    }
}
