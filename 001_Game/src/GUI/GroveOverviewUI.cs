/*
 * Builds the overview tab of a grove window and binds each control directly to the Grove it edits.
 * The left column holds a name box, a priority spin box, five option checkboxes and a jump-to
 * button. Each of these writes its new value back to the grove from its change or click handler.
 * The right column holds a combo box of clipping materials and a panel of tree statistics. The
 * statistics are read once per SetupPanel call, so they are a snapshot. Controls are stacked
 * top-down: each Top is derived from the previous control's Top, Height and margins, so reordering
 * controls means rewiring those references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
    public sealed class GroveOverviewUI : TabbedWindowPanel
    {
        /// <summary>
        /// Grove being edited; every handler below reads or writes its properties directly.
        /// </summary>
        private Grove m_grove;

        private ComboBox m_comboBoxMat;
        /// <summary>
        /// Material IDs kept in the same order as m_comboBoxMat's items, so combo index i maps to
        /// m_listMat[i]. It stays empty unless stock holds more than one material group.
        /// </summary>
        List<string> m_listMat;
        /// <summary>
        /// Owning window, whose title is kept equal to the grove name.
        /// </summary>
        GroveUI m_window;

        public GroveOverviewUI(Manager manager, Grove grove, GroveUI window)
            : base(manager)
        {
            m_grove = grove;
            m_window = window;
        }

        /// <summary>
        /// Only the window reference is dropped on disposal; m_grove is left in place.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
                m_window = null;
        }

        public override void SetupPanel()
        {
            Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

            TextBox textName = new TextBox(manager);
            textName.Init();
            textName.Text = m_grove.Name;
            textName.Top = textName.Margins.Top;
            textName.Left = textName.Margins.Left;
            // Fires on every edit, so the grove is renamed and the window title updated keystroke
            // by keystroke.
            textName.TextChanged += (sender, e) =>
            {
                m_grove.Name = textName.Text;
                m_window.Text = m_grove.Name;
            };
            this.Add(textName);


            SpinBox spinPriority = new SpinBox(Manager, SpinBoxMode.IntMode);
            spinPriority.Init();
            // Stacks below the name box. For example, Top 2, Height 20, bottom margin 2 and top
            // margin 2 give Top 26.
            spinPriority.Top = textName.Top + textName.Height + textName.Margins.Bottom + spinPriority.Margins.Top;

            spinPriority.Left = spinPriority.Margins.Left;
            spinPriority.Width = 36;
            spinPriority.Step = 1;
            spinPriority.Minimum = 1;
            // Priority is limited to whole numbers 1 to 9; the handler casts Value to int.
            spinPriority.Maximum = 9;
            spinPriority.Rounding = 0;
            spinPriority.ReverseDirection = true;
            // Value is set before ValueChanged is subscribed, so loading the current priority does
            // not trigger a write back; the checkboxes below follow the same order.
            spinPriority.Value = m_grove.Priority;
            spinPriority.ValueChanged += (sender, e) =>
            {
                m_grove.Priority = (int)spinPriority.Value;
            };
            this.Add(spinPriority);

            Label label1 = new Label(Manager);
            label1.Init();
            label1.Left = spinPriority.Left + spinPriority.Width + spinPriority.Margins.Right + label1.Margins.Left;
            label1.Top = spinPriority.Top;
            // Stretches the label from just right of the spin box to x = 508.
            label1.Width = 508 - label1.Left;
            label1.Text = "Grove Priority";
            this.Add(label1);


            CheckBox checkSuspend = new CheckBox(Manager);
            checkSuspend.Init();
            checkSuspend.Left = checkSuspend.Margins.Left;
            checkSuspend.Top = spinPriority.Top + spinPriority.Height + spinPriority.Margins.Bottom + checkSuspend.Margins.Top;
            checkSuspend.Width = 512;
            checkSuspend.Text = "Suspend hauling and processing";
            // Each checkbox mirrors one boolean on the grove and is the only place this panel
            // changes it.
            checkSuspend.Checked = m_grove.Suspended;
            checkSuspend.CheckedChanged += (sender, e) =>
            {
                m_grove.Suspended = checkSuspend.Checked;
            };
            this.Add(checkSuspend);

            CheckBox checkPlanting = new CheckBox(Manager);
            checkPlanting.Init();
            checkPlanting.Left = checkPlanting.Margins.Left;
            checkPlanting.Top = checkSuspend.Top + checkSuspend.Height + checkSuspend.Margins.Bottom + checkPlanting.Margins.Top;
            checkPlanting.Width = 512;
            checkPlanting.Text = "Plant Trees and Bushes";
            checkPlanting.Checked = m_grove.Plant;
            checkPlanting.CheckedChanged += (sender, e) =>
            {
                m_grove.Plant = checkPlanting.Checked;
            };
            this.Add(checkPlanting);

            CheckBox checkClipping = new CheckBox(Manager);
            checkClipping.Init();
            checkClipping.Left = checkClipping.Margins.Left;
            checkClipping.Top = checkPlanting.Top + checkPlanting.Height + checkPlanting.Margins.Bottom + checkClipping.Margins.Top;
            checkClipping.Width = 512;
            checkClipping.Text = "Clip Trees and Bushes";
            checkClipping.ToolTip.Text = "Clips leaves from Trees and Bushes. Does not produce seeds";
            checkClipping.Checked = m_grove.Clip;
            checkClipping.CheckedChanged += (sender, e) =>
            {
                m_grove.Clip = checkClipping.Checked;
            };
            this.Add(checkClipping);

            CheckBox checkHarvest = new CheckBox(Manager);
            checkHarvest.Init();
            checkHarvest.Left = checkHarvest.Margins.Left;
            checkHarvest.Top = checkClipping.Top + checkClipping.Height + checkClipping.Margins.Bottom + checkHarvest.Margins.Top;
            checkHarvest.Width = 512;
            checkHarvest.Text = "Harvest Fruits and Seeds";
            checkHarvest.ToolTip.Text = "Harvests seeds. Does not plant nor clip";
            checkHarvest.Checked = m_grove.Harvest;
            checkHarvest.CheckedChanged += (sender, e) =>
            {
                m_grove.Harvest = checkHarvest.Checked;
            };
            this.Add(checkHarvest);


            CheckBox checkFell = new CheckBox(Manager);
            checkFell.Init();
            checkFell.Left = checkFell.Margins.Left;
            checkFell.Top = checkHarvest.Top + checkHarvest.Height  + checkHarvest.Margins.Bottom + checkFell.Margins.Top;
            checkFell.Width = 512;
            checkFell.Text = "Fell dead Plants";
            checkFell.Checked = m_grove.Fell;
            checkFell.CheckedChanged += (sender, e) =>
            {
                m_grove.Fell = checkFell.Checked;
            };
            this.Add(checkFell);

            
            Button buttonJumpTo = new Button(Manager);
            buttonJumpTo.Init();
            // Replacing the default margins makes the button's Left and Top offsets use 4.
            buttonJumpTo.Margins = new Margins(4);
            buttonJumpTo.Left = buttonJumpTo.Margins.Left;
            // Multiplying the height by three leaves roughly two empty checkbox rows between the
            // last option and the button.
            buttonJumpTo.Top = checkFell.Top + checkFell.Height * 3 + checkFell.Margins.Bottom + buttonJumpTo.Margins.Top;
            buttonJumpTo.Text = "Jump to Grove";
            buttonJumpTo.Width = 512;
            buttonJumpTo.Click += (sender, e) =>
            {
                // Centers the camera on the grove's middle position.
                GnomanEmpire.Instance.Camera.MoveTo(m_grove.CenterPosition(), true);
            };
            this.Add(buttonJumpTo);



            Label label2 = new Label(manager);
            label2.Init();
            // The leading spaces push the visible text right inside its fixed-width label.
            label2.Text = "                    Select clipping output";
            // Starts the right column beside the name box, on the same top line.
            label2.Left = textName.Left + textName.Width + textName.Margins.Right + label2.Margins.Left;
            label2.Top = label2.Margins.Top;
            label2.Width = 200;
            this.Add(label2);

            m_comboBoxMat = new ComboBox(manager);
            m_comboBoxMat.Init();
            m_comboBoxMat.ReadOnly = false;
            m_comboBoxMat.Margins = new Margins(1, 2, 2, 1);
            m_comboBoxMat.Top = label2.Top;
            m_comboBoxMat.Left = label2.Left + label2.Width + label2.Margins.Right + m_comboBoxMat.Margins.Left;
            // The combo box takes whatever client width is left to the right of the label.
            m_comboBoxMat.Width = ClientWidth - m_comboBoxMat.Left- m_comboBoxMat.Margins.Right;
     
            string item_id = GnomanEmpire.Instance.GameDefs.DesignationSettings.GroveClippingItemID;
            // The result maps a material key to the stocked items of the configured clipping item
            // ID; it can be null.
            Dictionary<string, List<Item>> items = GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(item_id);
            m_listMat = new List<string>();
            if (items != null)
            {

                // With zero or one material groups, the list and combo stay empty, so no choice is
                // offered; the handler's count check matches this.
                if (items.Count > 1)
                {
                    GameDefs def = GnomanEmpire.Instance.GameDefs;
                    foreach(KeyValuePair<string, List<Item>> kv in items)
                    {
                        string mat = kv.Key;
                        m_listMat.Add(mat);
                        MaterialProperty prop = def.MaterialDef(mat);
                        // The entry shows the material's display name followed by its stock count,
                        // so 12 items of a material read as "(12)".
                        m_comboBoxMat.Items.Add(String.Format("{0} ({1})", prop.Name, kv.Value.Count));
                        // Preselects the grove's current clipping material if it is in stock;
                        // otherwise ItemIndex keeps its default.
                        if (mat == m_grove.ClippingMaterialID)
                            m_comboBoxMat.ItemIndex = m_comboBoxMat.Items.Count - 1;
                    }
                }
                
            }
            // Subscribed only after the preselection above, so setting the initial ItemIndex does
            // not write back to the grove.
            m_comboBoxMat.ItemIndexChanged += new Game.GUI.Controls.EventHandler(ComboBoxCreationMaterial_ItemIndexChanged);
            this.Add(m_comboBoxMat);

            int count;
            int countTrees;
            int countPlant;
            int countHarvest;
            int countFell;
            // A single call fills all five counters through out parameters.
            m_grove.CountTrees(out count, out countTrees, out countPlant, out countHarvest, out countFell);

            LoweredPanel panelStatistic = new LoweredPanel(Manager);
            panelStatistic.Init();
            panelStatistic.Left = m_comboBoxMat.Left;
            panelStatistic.Top = m_comboBoxMat.Top + m_comboBoxMat.Height  + m_comboBoxMat.Margins.Bottom + panelStatistic.Margins.Top;
            panelStatistic.Width = ClientWidth - panelStatistic.Left - panelStatistic.Margins.Right;
            // The panel fills the rest of the client area below the combo box.
            panelStatistic.Height = ClientHeight - panelStatistic.Top - panelStatistic.Margins.Bottom;

            this.Add(panelStatistic);
       

            Label labelSumTrees = new Label(manager);
            labelSumTrees.Init();
            // Shows countTrees against the total count, both from CountTrees.
            labelSumTrees.Text = String.Format("Trees/Bushes in Grove: {0} (of {1})", countTrees, count);
            labelSumTrees.Left = labelSumTrees.Margins.Left;
            labelSumTrees.Top = labelSumTrees.Margins.Top;
            labelSumTrees.Width = panelStatistic.ClientWidth - labelSumTrees.Left - labelSumTrees.Margins.Right;
            labelSumTrees.Height = 20;

            panelStatistic.Add(labelSumTrees);


                // The count labels are chained below the summary with a fixed height of 20, each
                // reusing the summary's Left.
                Label labelCountPlant = new Label(manager);
                labelCountPlant.Init();
                labelCountPlant.Text = "Plants to be planted: " + countPlant;
                labelCountPlant.Left = labelSumTrees.Left;
                labelCountPlant.Top = labelSumTrees.Top + labelSumTrees.Height + labelSumTrees.Margins.Bottom + labelCountPlant.Margins.Top;
                labelCountPlant.Width = panelStatistic.ClientWidth - labelCountPlant.Left - labelCountPlant.Margins.Right;
                labelCountPlant.Height = 20;

                panelStatistic.Add(labelCountPlant);

                Label labelCountHarvest = new Label(manager);
                labelCountHarvest.Init();
                // Both count labels show a value taken when the panel was set up and are not
                // refreshed afterwards.
                labelCountHarvest.Text = "Plants to be harvested: " + countHarvest;
                labelCountHarvest.Left = labelSumTrees.Left;
                labelCountHarvest.Top = labelCountPlant.Top + labelCountPlant.Height + labelCountPlant.Margins.Bottom + labelCountHarvest.Margins.Top;
                labelCountHarvest.Width = panelStatistic.ClientWidth - labelCountHarvest.Left - labelCountHarvest.Margins.Right;
                labelCountHarvest.Height = 20;

                panelStatistic.Add(labelCountHarvest);

                Label labelCountFell = new Label(manager);
                labelCountFell.Init();
                // The felling count comes from the same CountTrees call, so all four figures
                // describe one moment.
                labelCountFell.Text = "Plants to be felled: " + countFell;
                labelCountFell.Left = labelSumTrees.Left;
                labelCountFell.Top = labelCountHarvest.Top + labelCountHarvest.Height + labelCountHarvest.Margins.Bottom + labelCountFell.Margins.Top;
                labelCountFell.Width = panelStatistic.ClientWidth - labelCountFell.Left - labelCountFell.Margins.Right;
                labelCountFell.Height = 20;

                panelStatistic.Add(labelCountFell);

        }

        void ComboBoxCreationMaterial_ItemIndexChanged(object sender, Game.GUI.Controls.EventArgs e)
        {
            // Writes only when a real choice exists. The combo index selects the matching ID
            // because m_listMat was filled in item order.
            if (m_listMat.Count > 1)
                m_grove.ClippingMaterialID = m_listMat[m_comboBoxMat.ItemIndex];
        }
     }
}
