/*
 * Builds one row of the military uniform editor: a label followed by item, material and quality
 * combo boxes that edit one equipment slot of one uniform. Each combo box's visible entries are
 * mirrored by an ID list at the same indices, so a selected index maps straight back to a game ID.
 * SelectOptions loads a slot's saved choices into the boxes, and the ItemIndexChanged handlers
 * write the user's picks back into the uniform's EquipmentSlot. Both directions read the uniform
 * through the squad and slot indices stored here, so SelectOptions must run before edits go to the
 * intended slot.
 */
#region Using Statements
using System.Collections.Generic;
using GameLibrary;

using Game.GUI.Controls;
#endregion

namespace Game.GUI
{
    public sealed class EquipmentSlotUI
    {
        private Label label;
        private ComboBox itemBox;
        private ComboBox materialBox;
        private ComboBox qualityBox;
        /// <summary>
        /// Index into Military.Uniforms; the change handlers never write back while it is 0.
        /// </summary>
        private int CurrSquadIndex = 0;
        /// <summary>
        /// Index into the uniform's EquipmentSlots, also cast to EquipmentType when the item list
        /// is rebuilt.
        /// </summary>
        private int CurrEquipSlotIndex = 0;
        /// <summary>
        /// Parallel to itemBox.Items: entry i is the item ID shown at index i, with none at 0 and
        /// any weapon at 1.
        /// </summary>
        private List<string> menuItemIDs = new List<string>();
        private string curItemID = EquipmentSlot.ItemIDNone;
        /// <summary>
        /// Parallel to materialBox.Items; index 0 holds MaterialNone for the any-material entry.
        /// </summary>
        private List<string> materialIDs = new List<string>();

        /// <summary>
        /// Order matters: each Create call positions its control from the previous one, so the
        /// label must exist before the item box, and so on.
        /// </summary>
        public EquipmentSlotUI(Panel panel, string text, EquipmentType equipType)
        {
            panel.Add(CreateLabel(text, (int)equipType));
            panel.Add(CreateItemBox(equipType));
            panel.Add(CreateMaterialBox());
            panel.Add(CreateQualityBox());
        }

        public Label Label
        {
            get { return label; }
        }

        public ComboBox ItemBox
        {
            get { return itemBox; }
        }

        public ComboBox MaterialBox
        {
            get { return materialBox; }
        }

        public ComboBox QualityBox
        {
            get { return qualityBox; }
        }

        /// <summary>
        /// Gets or sets the same squad index that SelectOptions stores and the handlers use to pick
        /// the uniform.
        /// </summary>
        public int PositionIndex
        {
            get { return CurrSquadIndex; }
            set { CurrSquadIndex = value; }
        }

        public string ItemID
        {
            get { return curItemID; }
        }

        /// <summary>
        /// Points this row at a uniform slot and shows its saved item, material and quality,
        /// rebuilding the item list only when the slot's item differs from the cached curItemID or
        /// the list is empty.
        /// </summary>
        public void SelectOptions(int squadIndex, int equipSlotIndex)
        {
            CurrSquadIndex = squadIndex;
            CurrEquipSlotIndex = equipSlotIndex;
            Uniform uniform = GnomanEmpire.Instance.Fortress.Military.Uniforms[CurrSquadIndex];
            EquipmentSlot equipSlot = uniform.EquipmentSlots[CurrEquipSlotIndex];
            if (curItemID != equipSlot.mItemID || itemBox.Items.Count == 0)
                PopulateItemBox((EquipmentType)CurrEquipSlotIndex);

            // For at-least qualities the box index equals the quality value; otherwise it is Any
            // minus the quality, the inverse of the mapping in the quality handler.
            if (equipSlot.mAtLeastQuality)
                qualityBox.ItemIndex = (int)equipSlot.mQuality;
            else
                qualityBox.ItemIndex = (int)ItemQuality.Any - (int)equipSlot.mQuality;

            string materialID = equipSlot.mMaterialID;
            // A slot with no item returns early, leaving the material box untouched.
            if (equipSlot.mItemID == EquipmentSlot.ItemIDNone)
            {
                itemBox.ItemIndex = 0;
                return;
            }
            else if (equipSlot.mItemID == EquipmentSlot.ItemIDWeapon)
            {
                itemBox.ItemIndex = 1;
            }
            else
            {
                // Starts at 2 because indices 0 and 1 are the none and any weapon entries; if no
                // ID matches, the item box keeps its previous index.
                for (int i = 2; i < menuItemIDs.Count; ++i)
                {
                    if (menuItemIDs[i] == equipSlot.mItemID)
                    {
                        itemBox.ItemIndex = i;
                        break;
                    }
                }
            }

            if (materialID != EquipmentSlot.MaterialNone)
            {
                // Starts at 1 to skip the any-material entry; an unmatched material leaves the
                // material box index as it was.
                for (int i = 1; i < materialIDs.Count; ++i)
                {
                    if (materialID == materialIDs[i])
                    {
                        materialBox.ItemIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the item and material boxes; the quality box and stored indices are kept.
        /// </summary>
        public void Clear()
        {
            itemBox.Items.Clear();
            itemBox.ItemIndex = 0;
            itemBox.Text = "";
            materialBox.Items.Clear();
            materialBox.ItemIndex = 0;
            materialBox.Text = "";
        }

        private Label CreateLabel(string text, int positionIndex)
        {
            label = new Label(GnomanEmpire.Instance.GuiManager.Manager);
            label.Init();
            label.Margins = new Margins(5, 2, 5, 5);
            label.Text = text;
            label.Width = 150;
            label.Left = label.Margins.Left;
            // Stacks rows vertically: row n is placed n times (vertical margins plus label height)
            // below the top margin.
            label.Top = label.Margins.Top +
                (positionIndex * (label.Margins.Vertical + label.Height));

            return label;
        }

        private ComboBox CreateItemBox(EquipmentType equipType)
        {
            itemBox = new ComboBox(GnomanEmpire.Instance.GuiManager.Manager);
            itemBox.Init();
            itemBox.Margins = new Margins(2);
            itemBox.ReadOnly = true;
            itemBox.Width = 175;
            itemBox.Top = label.Top;
            // Places the item box just right of the 150-wide label, separated by the label's right
            // margin and the box's left margin; the later boxes chain the same way.
            itemBox.Left = label.Left + label.Width + label.Margins.Right +
                itemBox.Margins.Left;
            PopulateItemBox(equipType);
            itemBox.ItemIndex = 0;
            // Index 0 is always the none entry, so curItemID starts as ItemIDNone.
            curItemID = menuItemIDs[itemBox.ItemIndex];
            itemBox.ItemIndexChanged += new EventHandler(_itemBoxItemIndexChanged);

            return itemBox;
        }

        /// <summary>
        /// Rebuilds the item list and menuItemIDs together so the indices stay aligned. Hand slots
        /// list a weapon group header and every weapon group; other slots list only armor pieces
        /// whose EquipSlot matches the type.
        /// </summary>
        private void PopulateItemBox(EquipmentType equipType)
        {
            itemBox.Items.Clear();
            menuItemIDs.Clear();
            itemBox.Items.Add(Strings.NoneIndicator);
            menuItemIDs.Add(EquipmentSlot.ItemIDNone);
            itemBox.Items.Add(Strings.AnyWeaponItemName);
            menuItemIDs.Add(EquipmentSlot.ItemIDWeapon);
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            UniformSettings uniformSettings = gameDefs.UniformSettings;
            if (equipType == EquipmentType.RightHand || equipType == EquipmentType.LeftHand)
            {
                itemBox.Items.Add(MilitaryStrings.WeaponGroupItemHeader);
                menuItemIDs.Add(EquipmentSlot.ItemIDWeaponGroupHeader);
                foreach (string weapon in uniformSettings.AllWeapons)
                {
                    itemBox.Items.Add(Item.GroupName(weapon));
                    menuItemIDs.Add(weapon);
                }
            }
            else
            {
                foreach (string armorPiece in uniformSettings.Armor)
                {
                    ItemDef item = gameDefs.ItemDef(armorPiece);
                    if (item.EquipSlot == equipType)
                    {
                        itemBox.Items.Add(item.Name);
                        menuItemIDs.Add(armorPiece);
                    }
                }
            }
        }

        private ComboBox CreateMaterialBox()
        {
            materialBox = new ComboBox(GnomanEmpire.Instance.GuiManager.Manager);
            materialBox.Init();
            materialBox.Margins = new Margins(2);
            materialBox.ReadOnly = true;
            materialBox.Width = 95;
            materialBox.Top = itemBox.Top;
            materialBox.Left = itemBox.Left + itemBox.Width + itemBox.Margins.Right +
                materialBox.Margins.Left;
            materialBox.ItemIndexChanged += new EventHandler(_materialBoxItemIndexChanged);

            return materialBox;
        }

        /// <summary>
        /// Refills the material list for curItemID. When no item is chosen the box is left empty;
        /// otherwise it shows any material, plus the allowed materials when the list has a second
        /// entry that is not MaterialNone.
        /// </summary>
        private void PopulateMaterialBox()
        {
            materialIDs = new List<string>();
            materialBox.Items.Clear();
            materialBox.ItemIndex = 0;
            if (curItemID == EquipmentSlot.ItemIDNone)
            {
                materialBox.ItemIndex = 0;
                materialBox.Text = "";
                return;
            }
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            List<string> allowedMaterials = AllowedMaterials();
            materialBox.Items.Add(Strings.AnyMaterialItemName);
            materialIDs.Add(EquipmentSlot.MaterialNone);
            // The default list from AllowedMaterials has one entry, so such items show only the
            // any-material choice.
            if (allowedMaterials.Count > 1 && allowedMaterials[1] != EquipmentSlot.MaterialNone)
            {
                foreach (string material in allowedMaterials)
                {
                    MaterialProperty materialProp = gameDefs.MaterialDef(material);
                    materialBox.Items.Add(materialProp.Name);
                    materialIDs.Add(material);
                }
            }
            materialBox.ItemIndex = 0;
        }

        /// <summary>
        /// Looks up the materials allowed for curItemID, falling back to a list holding only
        /// MaterialNone.
        /// </summary>
        private List<string> AllowedMaterials()
        {
            UniformSettings uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            List<string> allowedMaterials;
            if (uniformSettings.AllowedMaterialsPerItemIDs.TryGetValue(curItemID, out allowedMaterials))
                return allowedMaterials;

            // A default.
            List<string> materials = new List<string>();
            materials.Add(EquipmentSlot.MaterialNone);
            return materials;
        }

        private ComboBox CreateQualityBox()
        {
            qualityBox = new ComboBox(GnomanEmpire.Instance.GuiManager.Manager);
            qualityBox.Init();
            qualityBox.Margins = new Margins(2);
            qualityBox.ReadOnly = true;
            qualityBox.Width = 115;
            qualityBox.MaxItems = 10;
            qualityBox.Top = materialBox.Top;
            qualityBox.Left = materialBox.Left + materialBox.Width + materialBox.Margins.Right +
                qualityBox.Margins.Left;
            qualityBox.ItemIndexChanged += new EventHandler(_qualityBoxItemIndexChanged);
            // Populating after the handler is attached is harmless because the handler ignores
            // index 0.
            PopulateQualityBox();

            return qualityBox;
        }

        /// <summary>
        /// Fills 11 entries, indices 0 to 10; the quality handler treats indices below
        /// ItemQuality.Any as at-least choices and the rest as at-most choices.
        /// </summary>
        private void PopulateQualityBox()
        {
            qualityBox.Items.Clear();
            qualityBox.Items.Add(Strings.AnyMaterialItemName);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Poor] +
                " " + Strings.AndAbove);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Poor] +
                " " + Strings.AndAbove);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Average] +
                " " + Strings.AndAbove);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Fine] +
                " " + Strings.AndAbove);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Superior] +
                " " + Strings.AndAbove);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Fine] +
                " " + Strings.AndBelow);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Superior] +
                " " + Strings.AndBelow);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Masterful] +
                " " + Strings.AndBelow);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Legendary] +
                " " + Strings.AndBelow);
            qualityBox.Items.Add(Strings.MaterialQualityDescriptions[(int)ItemQuality.Any]);
            qualityBox.ItemIndex = 0;
        }

        /// <summary>
        /// Index 0 (none) and squad 0 are not written back. Otherwise the chosen ID is stored in
        /// the slot and the material list is rebuilt for it.
        /// </summary>
        private void _itemBoxItemIndexChanged(object sender, EventArgs e)
        {
            if (itemBox.ItemIndex == 0 || CurrSquadIndex == 0)
                return;

            curItemID = menuItemIDs[itemBox.ItemIndex];
            Uniform uniform = GnomanEmpire.Instance.Fortress.Military.Uniforms[CurrSquadIndex];
            uniform.EquipmentSlots[CurrEquipSlotIndex].mItemID = curItemID;
            PopulateMaterialBox();
        }

        private void _materialBoxItemIndexChanged(object sender, EventArgs e)
        {
            // Skips writing when the material list is empty (no item chosen), when any material is
            // selected, or for squad 0.
            if (materialIDs.Count == 0 || materialBox.ItemIndex == 0 || CurrSquadIndex == 0)
                return;

            Uniform uniform = GnomanEmpire.Instance.Fortress.Military.Uniforms[CurrSquadIndex];
            uniform.EquipmentSlots[CurrEquipSlotIndex].mMaterialID = materialIDs[materialBox.ItemIndex];
        }

        private void _qualityBoxItemIndexChanged(object sender, EventArgs e)
        {
            if (qualityBox.ItemIndex == 0 || CurrSquadIndex == 0)
                return;

            Uniform uniform = GnomanEmpire.Instance.Fortress.Military.Uniforms[CurrSquadIndex];
            // Example: index i below Any stores quality i as a minimum, while i at or above Any
            // stores Any minus i with mAtLeastQuality false, matching how SelectOptions reads it
            // back.
            bool atLeast = qualityBox.ItemIndex < (int)ItemQuality.Any;
            uniform.EquipmentSlots[CurrEquipSlotIndex].mAtLeastQuality = atLeast;
            if (atLeast)
                uniform.EquipmentSlots[CurrEquipSlotIndex].mQuality = (ItemQuality)qualityBox.ItemIndex;
            else
                uniform.EquipmentSlots[CurrEquipSlotIndex].mQuality = (ItemQuality)((int)ItemQuality.Any - qualityBox.ItemIndex);
        }
    }
}
