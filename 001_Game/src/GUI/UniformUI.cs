/*
 * Edits the fortress's named military uniforms. A combo box lists the uniforms, two buttons add or
 * delete them, and eight equipment slot rows show the selected uniform's items and materials.
 * Picking a uniform reloads every slot from that uniform, and editing the combo text renames it in
 * both the model and the list. The main-hand and off-hand boxes are wired together so that a
 * two-handed item keeps both hands on the same index and locks the off-hand boxes. SetupPanel must
 * run before OnActivate or any handler, because it creates the slots and the hand-box fields.
 */
using System;
using GameLibrary;

namespace Game.GUI
{
    public sealed class UniformUI : TabbedWindowPanel
    {
        /// <summary>
        /// Indexed by casting EquipmentType to int and sized by EquipmentType.None, so every slot
        /// type assigned in SetupPanel must have a lower numeric value than None.
        /// </summary>
        EquipmentSlotUI[] _slots;
        Controls.ComboBox uniform;
        Controls.ComboBox weaponBox;
        Controls.ComboBox shieldBox;
        /// <summary>
        /// These four fields alias the right-hand and left-hand slot boxes; they stay null until
        /// SetupPanel assigns them.
        /// </summary>
        Controls.ComboBox weaponMaterialBox;
        Controls.ComboBox shieldMaterialBox;
        /// <summary>
        /// Cached game definitions; the hand handlers ask them whether an item ID is two-handed.
        /// </summary>
        UniformSettings uniformSettings;
        
        public UniformUI(Controls.Manager manager) : base(manager)
        {
        }

        public override void SetupPanel()
        {
            uniform = new Controls.ComboBox(Manager);
            uniform.Init();
            uniform.ReadOnly = GnomanEmpire.Instance.State == GnomanEmpire.GameState.GameOver;
            uniform.Left = uniform.Margins.Left;
            uniform.Top = uniform.Margins.Top;
            uniform.Width = Constants.UI.Military.UniformName.Width;
            uniform.TextChanged += new Controls.EventHandler(uniform_TextChanged);
            uniform.ItemIndexChanged += new Controls.EventHandler(uniform_ItemIndexChanged);

            // Items are added in the same order as Military.Uniforms, so a combo index is also an
            // index into that list; every handler below relies on this.
            foreach (Uniform uni in GnomanEmpire.Instance.Fortress.Military.Uniforms)
            {
                uniform.Items.Add(uni.Name);
            }

            Add(uniform);

            Controls.Button newUni = new Controls.Button(Manager);
            newUni.Init();
            newUni.Text = Strings.UI.CreateUniform;
            // Controls chain left to right: each starts at the previous control's right edge plus
            // both controls' margins.
            newUni.Left = uniform.Left + uniform.Width + uniform.Margins.Right + newUni.Margins.Left;
            newUni.Top = uniform.Top;
            newUni.Height = uniform.Height;
            newUni.Width = Constants.UI.Military.NewUniform.Width;
            newUni.Click += new Controls.EventHandler(newUni_Click);
            Add(newUni);

            Controls.Button deleteUni = new Controls.Button(Manager);
            deleteUni.Init();
            deleteUni.Text = Strings.UI.DeleteUniform;
            deleteUni.Left = newUni.Left + newUni.Width + newUni.Margins.Right + deleteUni.Margins.Left;
            deleteUni.Top = newUni.Top;
            deleteUni.Height = uniform.Height;
            deleteUni.Width = Constants.UI.Military.DeleteUniform.Width;
            deleteUni.Click += new Controls.EventHandler(deleteUni_Click);

            Add(deleteUni);

            Controls.Panel panel = new Controls.Panel(Manager);
            panel.Init();
            panel.Left = panel.Margins.Left;
            panel.Top = uniform.Top + uniform.Height + uniform.Margins.Bottom + panel.Margins.Top;
            // The slot panel takes the client height left below the uniform row, less its bottom
            // margin.
            panel.Height = this.ClientHeight - panel.Top - panel.Margins.Bottom;
            panel.Color = Microsoft.Xna.Framework.Color.Transparent;
            
            Add(panel);

            _slots = new EquipmentSlotUI[(int)EquipmentType.None];
            
            _slots[(int)EquipmentType.Head] = new EquipmentSlotUI(panel, Strings.UI.Head, GameLibrary.EquipmentType.Head);
            _slots[(int)EquipmentType.Back] = new EquipmentSlotUI(panel, Strings.UI.Cloak, GameLibrary.EquipmentType.Back);
            _slots[(int)EquipmentType.Body] = new EquipmentSlotUI(panel, Strings.UI.Body, GameLibrary.EquipmentType.Body);
            _slots[(int)EquipmentType.LeftHand] = new EquipmentSlotUI(panel, Strings.UI.OffHand, GameLibrary.EquipmentType.LeftHand);
            _slots[(int)EquipmentType.RightHand] = new EquipmentSlotUI(panel, Strings.UI.MainHand, GameLibrary.EquipmentType.RightHand);
            _slots[(int)EquipmentType.Glove] = new EquipmentSlotUI(panel, Strings.UI.Hands, GameLibrary.EquipmentType.Glove);
            _slots[(int)EquipmentType.Foot] = new EquipmentSlotUI(panel, Strings.UI.Feet, GameLibrary.EquipmentType.Foot);
            _slots[(int)EquipmentType.Leg] = new EquipmentSlotUI(panel, Strings.UI.Legs, GameLibrary.EquipmentType.Leg);

            // The hand boxes are cached so the handlers can compare and copy their indexes
            // directly.
            weaponBox = _slots[(int)EquipmentType.RightHand].ItemBox;
            shieldBox = _slots[(int)EquipmentType.LeftHand].ItemBox;
            weaponMaterialBox = _slots[(int)EquipmentType.RightHand].MaterialBox;
            shieldMaterialBox = _slots[(int)EquipmentType.LeftHand].MaterialBox;

            uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            weaponBox.ItemIndexChanged += new Controls.EventHandler(weaponBox_ItemIndexChanged);
            shieldBox.ItemIndexChanged += new Controls.EventHandler(shieldBox_ItemIndexChanged);
            weaponMaterialBox.ItemIndexChanged += new Controls.EventHandler(weaponMaterialBox_ItemIndexChanged);

            // Done last, so anything reacting to this selection finds every slot and hand box
            // already built.
            uniform.ItemIndex = 0;

            panel.Width = this.ClientWidth - panel.Left - panel.Margins.Right;
        }

        public override void OnActivate()
        {
            // A two-handed main-hand item found on activation forces the off-hand to the same
            // index and locks both off-hand boxes, whatever state the shield handler left them in.
            string weapon = _slots[(int)EquipmentType.RightHand].ItemID;
            if(GnomanEmpire.Instance.GameDefs.UniformSettings.Is2HWeapon(weapon))
            {
                Controls.ComboBox weaponItemBox = _slots[(int)EquipmentType.RightHand].ItemBox;
                Controls.ComboBox shieldItemBox = _slots[(int)EquipmentType.LeftHand].ItemBox;

                // This lines up the off-hand item index with the main-hand before the off-hand
                // boxes are locked.
                if(weaponItemBox.ItemIndex != shieldItemBox.ItemIndex)
                {
                    shieldItemBox.ItemIndex = weaponItemBox.ItemIndex;
                }

                shieldItemBox.Enabled = false;
                _slots[(int)EquipmentType.LeftHand].MaterialBox.Enabled = false;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Renames the selected uniform as its text changes. Empty text falls back to
        /// Strings.UI.Uniform, so clearing the box stores the default name rather than an empty
        /// one.
        /// </summary>
        void uniform_TextChanged(object sender, Controls.EventArgs e)
        {
            Controls.ComboBox box = (Controls.ComboBox)sender;

            if(box.ItemIndex != Controls.ListBox.InvalidIndex)
            {
                Uniform uni = GnomanEmpire.Instance.Fortress.Military.Uniforms[box.ItemIndex];
                string newName = box.Text == "" ? Strings.UI.Uniform : box.Text;
                uni.Name = newName;
                box.Items[box.ItemIndex] = newName;
            }
        }

        /// <summary>
        /// No selection blanks the text and clears every slot. Otherwise each slot i loads option i
        /// of the selected uniform.
        /// </summary>
        void uniform_ItemIndexChanged(object sender, Controls.EventArgs e)
        {
            Controls.ComboBox box = (Controls.ComboBox)sender;

            if(box.ItemIndex == Controls.ListBox.InvalidIndex)
            {
                box.Text = "";
                foreach(EquipmentSlotUI ui in _slots)
                {
                    ui.Clear();
                }
                return;
            }

            Uniform uni = GnomanEmpire.Instance.Fortress.Military.Uniforms[box.ItemIndex];

            _slots[0].PositionIndex = 0;
            // The index i addresses both _slots and the uniform's slots, so a uniform with more
            // EquipmentSlots than _slots has entries would overrun the array.
            for(int i = 0; i < uni.EquipmentSlots.Length; i += 1)
            {
                _slots[i].SelectOptions(box.ItemIndex, i);
            }

            string weapon = _slots[(int)EquipmentType.RightHand].ItemID;
            if(GnomanEmpire.Instance.GameDefs.UniformSettings.Is2HWeapon(weapon))
            {
                _slots[(int)EquipmentType.RightHand].MaterialBox.ItemIndex = _slots[(int)EquipmentType.RightHand].MaterialBox.ItemIndex;
            }
        }

        /// <summary>
        /// The list is cleared and rebuilt from the model after the add, then the last entry is
        /// selected.
        /// </summary>
        void newUni_Click(object sender, Controls.EventArgs e)
        {
            Controls.ComboBox box = uniform;
            box.Items.Clear();
            GnomanEmpire.Instance.Fortress.Military.AddUniform(new Uniform(Strings.UI.Uniform));
            foreach(Uniform uni in GnomanEmpire.Instance.Fortress.Military.Uniforms)
            {
                box.Items.Add(uni.Name);
            }
            box.ItemIndex = box.Items.Count - 1;
        }

        /// <summary>
        /// Removes the same index from the model and the list to keep them aligned. It then selects
        /// the first remaining uniform, or InvalidIndex when none are left. For example, deleting
        /// entry 2 of 3 leaves two uniforms and selects entry 0.
        /// </summary>
        void deleteUni_Click(object sender, Controls.EventArgs e)
        {
            Controls.ComboBox box = uniform;
            if(box.ItemIndex == Controls.ListBox.InvalidIndex)
            {
                return;
            }
            else
            {
                GnomanEmpire.Instance.Fortress.Military.RemoveUniform(box.ItemIndex);
                box.Items.RemoveAt(box.ItemIndex);

                if(box.Items.Count > 0)
                {
                    box.ItemIndex = 0;
                }
                else
                {
                    box.ItemIndex = Controls.ListBox.InvalidIndex;
                }
            }
        }


        /// <summary>
        /// A two-handed main-hand item copies its index into the off-hand box. A one-handed item
        /// instead checks whether the off-hand still holds a two-handed item and resets the
        /// off-hand to index 0 if it does. For example, switching from a two-handed item to a sword
        /// frees the off-hand that had mirrored it.
        /// </summary>
        void weaponBox_ItemIndexChanged(object sender, Controls.EventArgs e)
        {
            if(weaponBox.ItemIndex == Controls.ListBox.InvalidIndex)
            {
                return;
            }

            string weapon = _slots[(int)EquipmentType.RightHand].ItemID;
            if(uniformSettings.Is2HWeapon(weapon))
            {
                // The inequality guards here and in shieldBox_ItemIndexChanged stop the two
                // handlers from reassigning each other once their indexes match.
                if(shieldBox.ItemIndex != weaponBox.ItemIndex)
                {
                    shieldBox.ItemIndex = weaponBox.ItemIndex;
                }
            }
            else
            {
                string shield = _slots[(int)EquipmentType.LeftHand].ItemID;
                if(uniformSettings.Is2HWeapon(shield))
                {
                    shieldBox.ItemIndex = 0;
                }
            }
        }

        /// <summary>
        /// A two-handed off-hand item picked while the box is still enabled pulls the main hand to
        /// the same index. After that, both off-hand boxes are locked. Any other item unlocks them.
        /// </summary>
        void shieldBox_ItemIndexChanged(object sender, Controls.EventArgs e)
        {
            if(shieldBox.ItemIndex == Controls.ListBox.InvalidIndex)
            {
                return;
            }

            string shield = _slots[(int)EquipmentType.LeftHand].ItemID;
            if(uniformSettings.Is2HWeapon(shield))
            {
                // The Enabled check separates a pick made through the live box from an index
                // pushed into the box while it is already locked, so only the former drives the
                // main hand.
                if(shieldBox.Enabled)
                {
                    if(weaponBox.ItemIndex != shieldBox.ItemIndex)
                    {
                        weaponBox.ItemIndex = shieldBox.ItemIndex;
                    }
                }
                shieldBox.Enabled = false;
                shieldMaterialBox.Enabled = false;
            }
            else 
            {
                shieldBox.Enabled = true;
                shieldMaterialBox.Enabled = true;
            }
        }

        /// <summary>
        /// Copies the main-hand material to the off-hand only while the off-hand holds a two-handed
        /// item, since its own material box is disabled in that state.
        /// </summary>
        void weaponMaterialBox_ItemIndexChanged(object sender, Controls.EventArgs e)
        {
            if(weaponMaterialBox.ItemIndex == Controls.ListBox.InvalidIndex)
            {
                return;
            }

            string shield = _slots[(int)EquipmentType.LeftHand].ItemID;
            if(uniformSettings.Is2HWeapon(shield))
            {
                if(shieldMaterialBox.ItemIndex != weaponMaterialBox.ItemIndex)
                {
                    shieldMaterialBox.ItemIndex = weaponMaterialBox.ItemIndex;
                }
            }
        }

        #endregion
    }
}
