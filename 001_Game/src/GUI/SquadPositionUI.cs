/*
 * Edits the fortress military's squad positions from a tabbed panel. One combo box picks a
 * position, and its item index is used directly as an index into Military.Positions, so the item
 * list must stay in the same order as that list. Add and Remove buttons change the list. A perk
 * combo box, a uniform selector and six check boxes show and change the selected position's
 * settings. SetupPanel builds the controls top to bottom and wires their handlers; choosing an
 * index makes oSquadPositionItemIndexChanged load that position into the controls, and the perk
 * and check-box handlers write each change back onto the position at the selected index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using EventHandler = Game.GUI.Controls.EventHandler;
using EventArgs = Game.GUI.Controls.EventArgs;

namespace Game.GUI
{
    public sealed class SquadPositionUI : TabbedWindowPanel
    {
        /// <summary>
        /// Holds one name per entry of Military.Positions, in the same order, so ItemIndex i refers
        /// to Positions[i]. Index 0 is a fixed entry that the rename, remove and load handlers
        /// treat specially.
        /// </summary>
        private ComboBox mSquadPositionBox;
        private UniformSlotUI mUniformSlotUI;

        /// <summary>
        /// The position that edits are written to. Each handler looks it up again from the selected
        /// index first; when that index is outside Positions, the previously looked-up position is
        /// kept.
        /// </summary>
        private SquadPosition mCurrentSquadPosition;
        /// <summary>
        /// Assigned in SetupPanel. Every edit handler reads it, so SetupPanel must run before any
        /// of those events can fire.
        /// </summary>
        private Military mMilitary;
        private ComboBox mSquadPositionPerkComboBox;
        private CheckBox pursueEnemiesCheckbox;
        private CheckBox checkAtMaxRange;
        private CheckBox retreatWhenBleeding;
        private CheckBox retreatToEquip;
        private CheckBox retreatToFillAmmo;
        private CheckBox attackSquadLeaderTarget;

        public SquadPositionUI(Manager manager)
            : base(manager)
        {

        }

        public override void SetupPanel()
        {
            // Add Postion Combo Box
            mSquadPositionBox = new ComboBox(Manager);
            mSquadPositionBox.Init();
            // With editing allowed, typing into the box raises TextChanged, and
            // oSquadPositionTextChanged turns the typed text into the selected position's name.
            mSquadPositionBox.ReadOnly = false; // Set to zero to allow editing
            mSquadPositionBox.Left = mSquadPositionBox.Margins.Left;
            mSquadPositionBox.Top = mSquadPositionBox.Margins.Top;
            mSquadPositionBox.Width = 200;
            mSquadPositionBox.TextChanged += new EventHandler(this.oSquadPositionTextChanged);

            // Filling the items in Positions order is what keeps item index and position index the
            // same.
            foreach (SquadPosition oSquadPosition in GnomanEmpire.Instance.Fortress.Military.Positions)
            {
                mSquadPositionBox.Items.Add(oSquadPosition.Name);
            }
            Add(mSquadPositionBox);

            // Add Add Position Button
            Button oAddPositionButton = new Button(Manager);
            oAddPositionButton.Init();
            oAddPositionButton.Text = "Add Position";
            // Each control sits to the right of the one before it: previous Left + previous Width
            // + previous right margin + its own left margin. If every margin were 4, the button's
            // Left would be 4 + 200 + 4 + 4 = 212.
            oAddPositionButton.Left = mSquadPositionBox.Left + mSquadPositionBox.Width + mSquadPositionBox.Margins.Right +
                                          oAddPositionButton.Margins.Left;
            oAddPositionButton.Top = mSquadPositionBox.Top;
            // Copies the combo box's height so the buttons line up with it on one row.
            oAddPositionButton.Height = mSquadPositionBox.Height;
            oAddPositionButton.Width = 75;
            oAddPositionButton.Click += new EventHandler(this.oAddPositionButtonClick);
            Add(oAddPositionButton);

            // Add Remove Position Button
            Button oRemovePositionButton = new Button(Manager);
            oRemovePositionButton.Init();
            oRemovePositionButton.Text = "Remove";
            oRemovePositionButton.Left = oAddPositionButton.Left + oAddPositionButton.Width + oAddPositionButton.Margins.Right +
                                         oRemovePositionButton.Margins.Left;
            oRemovePositionButton.Top = oAddPositionButton.Top;
            oRemovePositionButton.Height = mSquadPositionBox.Height;
            oRemovePositionButton.Width = 75;
            oRemovePositionButton.Click += new EventHandler(this.oRemovePositionButtonClick);
            Add(oRemovePositionButton);

            // Setup last position
            mCurrentSquadPosition = null;
            mMilitary = GnomanEmpire.Instance.Fortress.Military;
            // Both bounds are checked because the combo box may have no selection yet, and an
            // index outside Positions would throw on the lookup below.
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }

            // Create perk selection (a combobox)
            Label oSquadPositionPerkLabel = new Label(Manager);
            oSquadPositionPerkLabel.Init();
            oSquadPositionPerkLabel.Left = oSquadPositionPerkLabel.Margins.Left;
            // Starts a second row below the position combo box, using the same margin-stacking
            // rule vertically.
            oSquadPositionPerkLabel.Top = mSquadPositionBox.Top + mSquadPositionBox.Height + mSquadPositionBox.Margins.Bottom + oSquadPositionPerkLabel.Margins.Top;
            oSquadPositionPerkLabel.Text = "Perk:";
            oSquadPositionPerkLabel.Width = 130;
            Add(oSquadPositionPerkLabel);

            mSquadPositionPerkComboBox = new ComboBox(Manager);
            mSquadPositionPerkComboBox.Init();
            mSquadPositionPerkComboBox.Left = oSquadPositionPerkLabel.Left + oSquadPositionPerkLabel.Width +
                                              oSquadPositionPerkLabel.Margins.Right + mSquadPositionPerkComboBox.Margins.Left;
            mSquadPositionPerkComboBox.Top = mSquadPositionBox.Top + mSquadPositionBox.Height + mSquadPositionBox.Margins.Bottom +
                                             mSquadPositionPerkComboBox.Margins.Top;
            mSquadPositionPerkComboBox.Width = 175;

            // Items are added in Enum.GetValues order, which sorts by underlying value.
            // oHandlePerkItemIndexChange casts the item index straight back to SquadPositionPerk,
            // so item i only matches its perk while the enum's values run 0, 1, 2 and so on.
            foreach (SquadPositionPerk oPerk in Enum.GetValues(typeof(SquadPositionPerk)))
            {
                mSquadPositionPerkComboBox.Items.Add(new ListItem(SquadPosition.PerkName(oPerk), SquadPosition.PerkDescription(oPerk)));
            }
            // Wired after the items are filled, so adding the items does not write a perk onto any
            // position.
            mSquadPositionPerkComboBox.ItemIndexChanged += new EventHandler(this.oHandlePerkItemIndexChange);
            Add(mSquadPositionPerkComboBox);

            Label oSquadPositionEquipmentLabel = new Label(Manager);
            oSquadPositionEquipmentLabel.Init();
            oSquadPositionEquipmentLabel.Left = oSquadPositionEquipmentLabel.Margins.Left;
            oSquadPositionEquipmentLabel.Top = oSquadPositionPerkLabel.Top + oSquadPositionPerkLabel.Height + oSquadPositionPerkLabel.Margins.Bottom + oSquadPositionEquipmentLabel.Margins.Top;
            oSquadPositionEquipmentLabel.Text = "Equipment:";
            oSquadPositionEquipmentLabel.Width = 175;
            Add(oSquadPositionEquipmentLabel);

            // Only the uniform slot's combo box is placed and added to this panel; SelectUniform
            // and PopulateUniforms later fill and select it through mUniformSlotUI.
            mUniformSlotUI = new UniformSlotUI(Manager);
            mUniformSlotUI.mUniformBox.Left = oSquadPositionEquipmentLabel.Left + oSquadPositionEquipmentLabel.Width + oSquadPositionEquipmentLabel.Margins.Right +
                                              mUniformSlotUI.mUniformBox.Margins.Left;
            mUniformSlotUI.mUniformBox.Top = oSquadPositionPerkLabel.Top + oSquadPositionPerkLabel.Height + oSquadPositionPerkLabel.Margins.Bottom +
                                             mUniformSlotUI.mUniformBox.Margins.Top;
            Add(mUniformSlotUI.mUniformBox);

            // The six check boxes stack in one column. Each Top is the previous control's Top +
            // Height + bottom margin + its own top margin, starting under the Equipment label.
            pursueEnemiesCheckbox = new CheckBox(Manager);
            pursueEnemiesCheckbox.Init();
            pursueEnemiesCheckbox.Left = pursueEnemiesCheckbox.Margins.Left;
            pursueEnemiesCheckbox.Top = oSquadPositionEquipmentLabel.Top + oSquadPositionEquipmentLabel.Height +
                                        oSquadPositionEquipmentLabel.Margins.Bottom + pursueEnemiesCheckbox.Margins.Top;
            pursueEnemiesCheckbox.Width = 300;
            pursueEnemiesCheckbox.Text = "Pursue Enemies";
            pursueEnemiesCheckbox.ToolTip.Text = "Should this squad chase foes that are out of sight? May have unexpected consequences.";
            pursueEnemiesCheckbox.Click += new EventHandler(this.oPursueEnemiesCBClick);
            Add(pursueEnemiesCheckbox);

            checkAtMaxRange = new CheckBox(Manager);
            checkAtMaxRange.Init();
            checkAtMaxRange.Left = checkAtMaxRange.Margins.Left;
            checkAtMaxRange.Top = pursueEnemiesCheckbox.Top + pursueEnemiesCheckbox.Height + pursueEnemiesCheckbox.Margins.Bottom +
                                  checkAtMaxRange.Margins.Top;
            checkAtMaxRange.Width = 300;
            checkAtMaxRange.Text = "Stay at maximum attack range";
            checkAtMaxRange.ToolTip.Text = "Stand just outside of the enemy's maximum attack range instead of closing in.";
            checkAtMaxRange.Click += new EventHandler(this.oStayAtMaxRangeCBClick);
            Add(checkAtMaxRange);

            retreatWhenBleeding = new CheckBox(Manager);
            retreatWhenBleeding.Init();
            retreatWhenBleeding.Left = retreatWhenBleeding.Margins.Left;
            retreatWhenBleeding.Top = checkAtMaxRange.Top + checkAtMaxRange.Height + checkAtMaxRange.Margins.Bottom + retreatWhenBleeding.Margins.Top;
            retreatWhenBleeding.Width = 300;
            retreatWhenBleeding.Text = "Retreat when bleeding";
            retreatWhenBleeding.ToolTip.Text = "Retreat when a member of this squad begins to bleed.";
            retreatWhenBleeding.Click += new EventHandler(this.oRetreatWhenBleedingCBClick);
            Add(retreatWhenBleeding);

            retreatToEquip = new CheckBox(Manager);
            retreatToEquip.Init();
            retreatToEquip.Left = retreatToEquip.Margins.Left;
            retreatToEquip.Top = retreatWhenBleeding.Top + retreatWhenBleeding.Height + retreatWhenBleeding.Margins.Bottom + retreatToEquip.Margins.Top;
            retreatToEquip.Width = 300;
            retreatToEquip.Text = "Retreat to change equipment";
            retreatToEquip.ToolTip.Text = "When nothing is likely to change, have the squad retreat to its armory, grab gear, and come back.";
            retreatToEquip.Click += new EventHandler(this.oRetreatToEquipCBClick);
            Add(retreatToEquip);

            retreatToFillAmmo = new CheckBox(Manager);
            retreatToFillAmmo.Init();
            retreatToFillAmmo.Left = retreatToFillAmmo.Margins.Left;
            retreatToFillAmmo.Top = retreatToEquip.Top + retreatToEquip.Height + retreatToEquip.Margins.Bottom + retreatToFillAmmo.Margins.Top;
            retreatToFillAmmo.Width = 300;
            retreatToFillAmmo.Text = "Retreat to fill ammo";
            retreatToFillAmmo.ToolTip.Text = "When a member of this squad runs out of ammo, have the squad retreat to its armory and restock.";
            retreatToFillAmmo.Click += new EventHandler(this.oRetreatToFillAmmoCBClick);
            Add(retreatToFillAmmo);

            attackSquadLeaderTarget = new CheckBox(Manager);
            attackSquadLeaderTarget.Init();
            attackSquadLeaderTarget.Left = attackSquadLeaderTarget.Margins.Left;
            attackSquadLeaderTarget.Top = retreatToFillAmmo.Top + retreatToFillAmmo.Height + retreatToFillAmmo.Margins.Bottom +
                                          attackSquadLeaderTarget.Margins.Top;
            attackSquadLeaderTarget.Width = 300;
            // The label text differs from the field name. The click handler sets
            // AttackSquadLeaderTarget, as the tooltip describes.
            attackSquadLeaderTarget.Text = "Use armor exchange subunits";
            attackSquadLeaderTarget.ToolTip.Text = "When enabled, squad members will attack only the same target as the squad leader. This allows subunits with heavy armor or a MP phalanx to function more smoothly.";
            attackSquadLeaderTarget.Click += new EventHandler(this.oAttackSquadLeaderBClick);
            Add(attackSquadLeaderTarget);

            // Wire the combo box change event, so changes will write to the selected position
            mSquadPositionBox.ItemIndexChanged += new EventHandler(this.oSquadPositionItemIndexChanged);

            // Trigger the combo box to update, so the settings for the first position are displayed
            mSquadPositionBox.ItemIndex = 0;
        }

        /// <summary>
        /// Refreshes the uniform list on each activation, so uniforms created since the last visit
        /// appear, then reselects index 0.
        /// </summary>
        public override void OnActivate()
        {
            // Populate the UI 
            mUniformSlotUI.PopulateUniforms();
            mSquadPositionBox.ItemIndex = 0;
        }

        /// <summary>
        /// Renames the selected position while the user types. Index 0 is skipped so the fixed
        /// entry keeps its name.
        /// </summary>
        private void oSquadPositionTextChanged(object sender, EventArgs e)
        {
            // Skip the first active position
            if (mSquadPositionBox.ItemIndex == 0)
            {
                return;
            }

            SquadPosition oSquadPosition = GnomanEmpire.Instance.Fortress.Military.Positions[mSquadPositionBox.ItemIndex];
            // Empty text is stored as "Unassigned", so a position never gets a blank name.
            string myText = (mSquadPositionBox.Text != "" ? mSquadPositionBox.Text : "Unassigned");
            oSquadPosition.Name = myText;
            // Updates the matching item as well as the position, so the dropdown shows the new
            // name without a rebuild.
            mSquadPositionBox.Items[mSquadPositionBox.ItemIndex] = myText;
        }

        /// <summary>
        /// Adds a position named "Unassigned" and rebuilds the whole item list from Positions,
        /// which keeps items and positions in the same order.
        /// </summary>
        private void oAddPositionButtonClick(object sender, EventArgs e)
        {
            // Clear the dropdown
            mSquadPositionBox.Items.Clear();

            // Add a new position
            GnomanEmpire.Instance.Fortress.Military.AddPosition(new SquadPosition("Unassigned"));
            foreach (SquadPosition oSquadPosition in GnomanEmpire.Instance.Fortress.Military.Positions)
            {
                mSquadPositionBox.Items.Add(oSquadPosition.Name);
            }

            // Use the last one
            mSquadPositionBox.ItemIndex = mSquadPositionBox.Items.Count - 1;
        }

        /// <summary>
        /// Deletes the selected position. The fixed entry at index 0 cannot be removed.
        /// </summary>
        private void oRemovePositionButtonClick(object sender, EventArgs e)
        {
            // Skip the default position, always active
            if (mSquadPositionBox.ItemIndex == 0)
            {
                return;
            }

            // Remove the position
            GnomanEmpire.Instance.Fortress.Military.RemovePosition(mSquadPositionBox.ItemIndex);
            mSquadPositionBox.Items.RemoveAt(mSquadPositionBox.ItemIndex);

            // Select the first position again.
            if (mSquadPositionBox.Items.Count > 1)
            {
                mSquadPositionBox.ItemIndex = 1;
            }
            else
            {
                mSquadPositionBox.ItemIndex = 0;
            }
        }

        /// <summary>
        /// Writes the chosen perk onto the selected position. This also runs when
        /// oSquadPositionItemIndexChanged sets the perk index while loading a position, which
        /// writes back the value it just read.
        /// </summary>
        private void oHandlePerkItemIndexChange(object sender, EventArgs e)
        {
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }
            if (mCurrentSquadPosition != null)
            {
                // The perk combo box index is cast directly to the enum, which relies on the item
                // order set up in SetupPanel.
                mCurrentSquadPosition.Perk = (SquadPositionPerk)((ComboBox)sender).ItemIndex;
            }
        }

        /// <summary>
        /// Check-box handler: it re-reads the selected position with the same bounds checks as the
        /// perk handler, then stores the check box's Checked state as read after the click.
        /// </summary>
        private void oPursueEnemiesCBClick(object sender, EventArgs e)
        {
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }
            if (mCurrentSquadPosition != null)
            {
                mCurrentSquadPosition.PursueEnemies = ((CheckBox)sender).Checked;
            }
        }

        /// <summary>
        /// Same lookup as the other handlers. It stores whether the squad should stay just outside
        /// the enemy's maximum attack range.
        /// </summary>
        private void oStayAtMaxRangeCBClick(object sender, EventArgs e)
        {
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }
            if (mCurrentSquadPosition != null)
            {
                mCurrentSquadPosition.StayAtMaxRange = ((CheckBox)sender).Checked;
            }
        }

        /// <summary>
        /// Same lookup pattern. It stores RetreatWhenBleeding from the clicked check box.
        /// </summary>
        private void oRetreatWhenBleedingCBClick(object sender, EventArgs e)
        {
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }
            if (mCurrentSquadPosition != null)
            {
                mCurrentSquadPosition.RetreatWhenBleeding = ((CheckBox)sender).Checked;
            }
        }
        /// <summary>
        /// Same lookup pattern. It stores RetreatToEquip, the option to return to the armory for
        /// gear.
        /// </summary>
        private void oRetreatToEquipCBClick(object sender, EventArgs e)
        {
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }
            if (mCurrentSquadPosition != null)
            {
                mCurrentSquadPosition.RetreatToEquip = ((CheckBox)sender).Checked;
            }
        }

        /// <summary>
        /// Same lookup pattern. It stores RetreatToFillAmmo, the option to restock ammo at the
        /// armory.
        /// </summary>
        private void oRetreatToFillAmmoCBClick(object sender, EventArgs e)
        {
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }
            if (mCurrentSquadPosition != null)
            {
                mCurrentSquadPosition.RetreatToFillAmmo = ((CheckBox)sender).Checked;
            }
        }

        /// <summary>
        /// Same lookup pattern. It stores AttackSquadLeaderTarget, shown in the UI as "Use armor
        /// exchange subunits".
        /// </summary>
        private void oAttackSquadLeaderBClick(object sender, EventArgs e)
        {
            if (mSquadPositionBox.ItemIndex >= 0)
            {
                if (mSquadPositionBox.ItemIndex < mMilitary.Positions.Count)
                {
                    mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                }
            }
            if (mCurrentSquadPosition != null)
            {
                mCurrentSquadPosition.AttackSquadLeaderTarget = ((CheckBox)sender).Checked;
            }
        }

        /// <summary>
        /// Loads the selected position into every control. Because several controls raise their own
        /// change handlers when set, loading can write the same values back onto the position.
        /// </summary>
        private void oSquadPositionItemIndexChanged(object sender, EventArgs e)
        {
            // Update the UI to reflect the current position settings
            if (mSquadPositionBox.ItemIndex == 0) // current active position is blank
            {
                mSquadPositionBox.Text = "";
                // Empties the uniform choices, so no uniform can be picked while the fixed entry
                // is selected.
                mUniformSlotUI.mUniformBox.Items.Clear(); ;
                mUniformSlotUI.mUniformBox.ItemIndex = 0;
                mUniformSlotUI.mUniformBox.Text = "";

                mSquadPositionPerkComboBox.ItemIndex = 0;
                pursueEnemiesCheckbox.Checked = false;
                checkAtMaxRange.Checked = false;
                retreatWhenBleeding.Checked = false;
                retreatToEquip.Checked = false;
                retreatToFillAmmo.Checked = false;
                attackSquadLeaderTarget.Checked = false;
            }
            else
            {
                // Passes the position index to the uniform slot so it selects that position's
                // uniform.
                mUniformSlotUI.SelectUniform(mSquadPositionBox.ItemIndex);

                // This lookup has no bounds check. It depends on the item list matching Positions,
                // which the add and remove handlers maintain.
                mCurrentSquadPosition = mMilitary.Positions[mSquadPositionBox.ItemIndex];
                // The reverse of the cast in oHandlePerkItemIndexChange: the perk's underlying
                // value is used as the item index.
                mSquadPositionPerkComboBox.ItemIndex = (int)mCurrentSquadPosition.Perk;
                pursueEnemiesCheckbox.Checked = mCurrentSquadPosition.PursueEnemies;
                checkAtMaxRange.Checked = mCurrentSquadPosition.StayAtMaxRange;
                retreatWhenBleeding.Checked = mCurrentSquadPosition.RetreatWhenBleeding;
                retreatToEquip.Checked = mCurrentSquadPosition.RetreatToEquip;
                retreatToFillAmmo.Checked = mCurrentSquadPosition.RetreatToFillAmmo;
                attackSquadLeaderTarget.Checked = mCurrentSquadPosition.AttackSquadLeaderTarget;
            }
        }



    }
}
