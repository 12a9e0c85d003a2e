/*
 * Builds the overview tab of a farm window, where the name, priority, suspended flag and seed
 * material of a Farm can be edited, and shows that farm's plot counts. Every editable control
 * starts from the current Farm value, and its event handler writes each change straight back to
 * the farm, with no separate apply step. The seed combo box lists only stocked seed materials
 * whose plant's Underground flag matches the farm's. m_seedMaterials holds those materials in the
 * same order, so OnSeedTypeChanged can turn a selected index back into a material ID. The plot
 * statistics are read once, when SetupPanel runs, and nothing here updates them later.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.GUI;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
    public sealed class FarmOverviewUI : TabbedWindowPanel
    {
        private Farm m_farm;
        private Game.GUI.Controls.ComboBox m_seedType;
        /// <summary>
        /// Material IDs in the same order as m_seedType.Items, so combo index i names
        /// m_seedMaterials[i]; it is filled only in SetupPanel.
        /// </summary>
        private List<string> m_seedMaterials;
        /// <summary>
        /// Owning window, whose title follows the farm name as it is edited.
        /// </summary>
        private FarmUI m_window;

        public FarmOverviewUI(Game.GUI.Controls.Manager manager, Farm farm, FarmUI window)
            : base(manager)
        {
            this.m_farm = farm;
            this.m_window = window;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Released only on the managed-disposal path; the name box's TextChanged handler
                // goes through this field to retitle the window.
                this.m_window = null;
            }
        }

        public override void SetupPanel()
        {
            Game.GUI.Controls.Manager guiManager = GnomanEmpire.Instance.GuiManager.Manager;
            Game.GUI.Controls.TextBox name = new Game.GUI.Controls.TextBox(guiManager);
            name.Init();
            name.Text = this.m_farm.Name;
            name.Top = name.Margins.Top;
            name.Left = name.Margins.Left;
            // Each text change renames the farm and retitles the owning window at once.
            name.TextChanged += (sender, e) =>
            {
                this.m_farm.Name = name.Text;
                this.m_window.Text = this.m_farm.Name;
            };
            base.Add(name);
            Game.GUI.Controls.SpinBox priority = new Game.GUI.Controls.SpinBox(this.Manager, SpinBoxMode.FloatingPoint);
            priority.Init();
            // Vertical stacking rule used throughout: previous Top + previous Height + previous
            // bottom margin + own top margin.
            priority.Top = name.Top + name.Height + name.Margins.Bottom + priority.Margins.Top;
            priority.Left = priority.Margins.Left;
            priority.Width = 160;
            priority.Step = 1;
            // A range of 1 to 9 matches the label text, where 1 is the highest priority.
            priority.Minimum = 1;
            priority.Maximum = 9;
            priority.Rounding = 0;
            priority.ReverseDirection = true;
            priority.Value = this.m_farm.Priority;
            priority.ValueChanged += (sender, e) =>
            {
                // The spin box works in floating point; the cast truncates, and with Step 1 and
                // Rounding 0 the value stays whole, e.g. 3.0 becomes 3.
                this.m_farm.Priority = (int)priority.Value;
            };
            base.Add(priority);
            Game.GUI.Controls.Label priorityLabel = new Game.GUI.Controls.Label(this.Manager);
            priorityLabel.Init();
            priorityLabel.Left = priority.Left + priority.Width + priority.Margins.Right + priorityLabel.Margins.Left;
            priorityLabel.Top = priority.Top;
            // The label reaches x = 400, the width FarmUI opens with; e.g. a Left of 170 gives a
            // width of 230.
            priorityLabel.Width = 400 - priorityLabel.Left;
            priorityLabel.Text = "Priority (1 is highest, 9 is lowest)";
            base.Add(priorityLabel);
            Game.GUI.Controls.CheckBox suspended = new Game.GUI.Controls.CheckBox(this.Manager);
            suspended.Init();
            suspended.Left = suspended.Margins.Left;
            suspended.Top = priority.Top + priority.Height + priority.Margins.Bottom + suspended.Margins.Top;
            suspended.Width = 380;
            suspended.Text = "Suspended";
            suspended.Checked = this.m_farm.Suspended;
            suspended.CheckedChanged += (sender, e) =>
            {
                this.m_farm.Suspended = suspended.Checked;
            };
            base.Add(suspended);
            Game.GUI.Controls.Button center = new Game.GUI.Controls.Button(this.Manager);
            center.Init();
            center.Margins = new Game.GUI.Controls.Margins(5);
            center.Left = center.Margins.Left;
            // Adding the check box height twice leaves an empty row above the button.
            center.Top = suspended.Top + suspended.Height * 2 + suspended.Margins.Bottom + center.Margins.Top;
            center.Text = "Center the Camera";
            center.Width = 130;
            center.Click += this.OnCenterClick;
            base.Add(center);
            Game.GUI.Controls.Label seedLabel = new Game.GUI.Controls.Label(guiManager);
            seedLabel.Init();
            seedLabel.Text = "Seed material";
            // The seed label sits on the top row, right of the name box, instead of below it.
            seedLabel.Left = name.Left + name.Width + name.Margins.Right + seedLabel.Margins.Left;
            seedLabel.Top = seedLabel.Margins.Top;
            seedLabel.Width = 200;
            base.Add(seedLabel);
            this.m_seedType = new Game.GUI.Controls.ComboBox(guiManager);
            this.m_seedType.Init();
            this.m_seedType.ReadOnly = false;
            this.m_seedType.Margins = new Margins(2, 2, 2, 2);
            this.m_seedType.Top = seedLabel.Top;
            this.m_seedType.Left = seedLabel.Left + seedLabel.Width + seedLabel.Margins.Right + this.m_seedType.Margins.Left;
            // The combo box stretches to the panel's right client edge minus its own margin.
            this.m_seedType.Width = ClientWidth - this.m_seedType.Left - this.m_seedType.Margins.Right;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            string plantTypeName = gameDefs.DesignationSettings.FarmSeedItemID;
            // Stocked seed items for the configured seed item ID, grouped by material key; each
            // key becomes one combo entry whose count is the size of its list.
            Dictionary<string, List<Item>> stockedSeeds =
                GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(plantTypeName);
            this.m_seedMaterials = new List<string>();
            if (stockedSeeds != null && stockedSeeds.Count > 0)
            {
                foreach (var pair in stockedSeeds)
                {
                    PlantDef plantDef = gameDefs.PlantDefFromMaterial(pair.Key);
                    // Seeds whose Underground flag differs from the farm's are skipped in both
                    // lists, which keeps m_seedMaterials aligned with the combo items.
                    if (plantDef.Underground == this.m_farm.Underground)
                    {
                        this.m_seedMaterials.Add(pair.Key);
                        MaterialProperty materialDef = gameDefs.MaterialDef(pair.Key);
                        this.m_seedType.Items.Add(string.Format("{0} ({1} seeds)", materialDef.Name, pair.Value.Count));
                        // The farm's current seed is preselected only if it is in stock; otherwise
                        // ItemIndex keeps its default.
                        if (pair.Key == this.m_farm.SeedMaterialID)
                        {
                            this.m_seedType.ItemIndex = this.m_seedType.Items.Count - 1;
                        }
                    }
                }
            }
            // Subscribed only after the preselection above, so setting ItemIndex while filling the
            // list has no handler to reach.
            this.m_seedType.ItemIndexChanged += this.OnSeedTypeChanged;
            base.Add(this.m_seedType);
            int total;
            int tilled;
            int planted;
            int readyToHarvest;
            // The counts are taken once here; the labels below show them as fixed text.
            this.m_farm.CountPlots(out total, out tilled, out planted, out readyToHarvest);
            LoweredPanel stats = new LoweredPanel(this.Manager);
            {
                stats.Init();
                stats.Left = this.m_seedType.Left;
                stats.Top = this.m_seedType.Top + this.m_seedType.Height + this.m_seedType.Margins.Bottom + stats.Margins.Top;
                stats.Width = base.ClientWidth - stats.Left - stats.Margins.Right;
                // The stats panel fills the rest of the client area below the combo box and level
                // with its left edge.
                stats.Height = base.ClientHeight - stats.Top - stats.Margins.Bottom;
            }
            base.Add(stats);
            Game.GUI.Controls.Label statsLabel = new Game.GUI.Controls.Label(guiManager);
            statsLabel.Init();
            if (this.m_farm.Underground)
            {
                // The first number is the tilled count, and the total in parentheses is out of all
                // plots.
                statsLabel.Text = string.Format("{0} ({1}) mushrooms in season", tilled, total);
            }
            else
            {
                statsLabel.Text = string.Format("{0} ({1}) plots in season", tilled, total);
            }
            statsLabel.Left = statsLabel.Margins.Left;
            statsLabel.Top = statsLabel.Margins.Top;
            // Each stats label fills the panel's client width and stacks by the same Top rule, 24
            // pixels per row.
            statsLabel.Width = stats.ClientWidth - statsLabel.Left - statsLabel.Margins.Right;
            statsLabel.Height = 24;
            stats.Add(statsLabel);
            Game.GUI.Controls.Label statsEmpty = new Game.GUI.Controls.Label(guiManager);
            statsEmpty.Init();
            statsEmpty.Text = "Empty plots: " + planted;
            statsEmpty.Left = statsLabel.Left;
            statsEmpty.Top = statsLabel.Top + statsLabel.Height + statsLabel.Margins.Bottom + statsEmpty.Margins.Top;
            statsEmpty.Width = stats.ClientWidth - statsEmpty.Left - statsEmpty.Margins.Right;
            statsEmpty.Height = 24;
            stats.Add(statsEmpty);
            Game.GUI.Controls.Label statsFull = new Game.GUI.Controls.Label(guiManager);
            statsFull.Init();
            statsFull.Text = "Plots awaiting harvest: " + readyToHarvest;
            statsFull.Left = statsLabel.Left;
            statsFull.Top = statsEmpty.Top + statsEmpty.Height + statsEmpty.Margins.Bottom + statsFull.Margins.Top;
            statsFull.Width = stats.ClientWidth - statsFull.Left - statsFull.Margins.Right;
            statsFull.Height = 24;
            stats.Add(statsFull);
        }

        private void OnCenterClick(object sender, Game.GUI.Controls.EventArgs e)
        {
            // Moves the camera to the farm's centre position.
            GnomanEmpire.Instance.Camera.MoveTo(this.m_farm.CenterPosition(), true);
        }

        private void OnSeedTypeChanged(object sender, Game.GUI.Controls.EventArgs e)
        {
            // Rejects -1 (no selection) and any index past m_seedMaterials; in those cases
            // SeedMaterialID stays as it was.
            if (this.m_seedType.ItemIndex >= 0 && this.m_seedType.ItemIndex < this.m_seedMaterials.Count)
            {
                this.m_farm.SeedMaterialID = this.m_seedMaterials[this.m_seedType.ItemIndex];
            }
        }
    }
}
