/*
 * Builds, for each component of an item, a label with its quantity and group name and a read-only
 * combo of materials, then reads the choice back as material IDs. CreateComponentSelectors clears
 * the previous set and fills mSelectors and mMaterialIDs in step, so row r of selector n maps to
 * mMaterialIDs[n][r]; ComponentMaterials and HasAllIngredients read those lists and answer in
 * component order.
 */
using System.Collections.Generic;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
    /// <summary>
    /// Lists the components of an item to craft, each with a combo box of the materials it may be
    /// made from: those in stock (with their count) and those its definition names.
    /// </summary>
    public class ComponentMaterialSelector : Panel
    {
        /// <summary>
        /// Every label and combo added, so the next CreateComponentSelectors call can remove and
        /// dispose them.
        /// </summary>
        private List<Control> mControls = new List<Control>();
        private List<ComboBox> mSelectors = new List<ComboBox>();
        /// <summary>
        /// Parallel to mSelectors: entry n holds the material IDs of selector n's rows.
        /// </summary>
        private List<List<string>> mMaterialIDs = new List<List<string>>();

        public ComponentMaterialSelector(Manager manager) : base(manager)
        {
            AutoScroll = true;
        }

        public void CreateComponentSelectors(ItemComponent[] components)
        {
            foreach (Control control in mControls)
            {
                Remove(control);
                control.Dispose();
            }
            mControls.Clear();
            mSelectors.Clear();
            mMaterialIDs.Clear();

            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            // top is the bottom of the previous combo, so each label starts below the last pair.
            int top = 0;
            foreach (ItemComponent component in components)
            {
                Label name = new Label(Manager);
                name.Init();
                name.Text = string.Format("{0} x {1}", component.Quantity, Item.GroupName(component.ItemID));
                name.Left = name.Margins.Left;
                name.Top = top + name.Margins.Top;
                name.Width = ClientWidth - name.Margins.Horizontal;
                name.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
                Add(name);
                mControls.Add(name);

                ComboBox selector = new ComboBox(Manager);
                selector.Init();
                selector.ReadOnly = true;
                selector.MaxItems = 10;
                selector.Left = selector.Margins.Left;
                selector.Top = name.Top + name.Height + name.Margins.Bottom + selector.Margins.Top;
                selector.Width = ClientWidth - selector.Margins.Horizontal;
                selector.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;

                List<string> materialIDs = new List<string>();
                // Stocked materials come first, each with the count of items held; a material with
                // no items left or not allowed for the component is skipped.
                Dictionary<string, List<Item>> stocked = stockManager.ItemsByItemID(component.ItemID);
                if (stocked != null)
                {
                    foreach (KeyValuePair<string, List<Item>> entry in stocked)
                    {
                        if (entry.Value.Count > 0 && IsAllowed(component, entry.Key))
                        {
                            materialIDs.Add(entry.Key);
                            selector.Items.Add(string.Format("{0} ({1})", Item.Name(component.ItemID, entry.Key), entry.Value.Count));
                        }
                    }
                }
                // Allowed materials not already listed follow with a count of zero, so each
                // material appears once; for example stocked iron plus allowed iron and copper
                // gives an iron row with its count, then a copper row with 0.
                foreach (string materialID in component.AllowedMaterials)
                {
                    if (!materialIDs.Contains(materialID) && IsAllowed(component, materialID))
                    {
                        materialIDs.Add(materialID);
                        selector.Items.Add(string.Format("{0} (0)", Item.Name(component.ItemID, materialID)));
                    }
                }
                // Only a combo with rows gets its first row preselected.
                if (selector.Items.Count > 0)
                    selector.ItemIndex = 0;

                Add(selector);
                mControls.Add(selector);
                mSelectors.Add(selector);
                mMaterialIDs.Add(materialIDs);
                top = selector.Top + selector.Height + selector.Margins.Bottom;
            }
        }

        private static bool IsAllowed(ItemComponent component, string materialID)
        {
            // A material passes when the allowed list is empty or names it, and the restricted
            // list does not; an empty allowed list admits any material.
            return (component.AllowedMaterials.Count == 0 || component.AllowedMaterials.Contains(materialID))
                && !component.RestrictedMaterials.Contains(materialID);
        }

        /// <summary>
        /// Gets the chosen material of each component, in component order.
        /// </summary>
        public List<string> ComponentMaterials()
        {
            List<string> materials = new List<string>();
            for (int i = 0; i < mSelectors.Count; i++)
                materials.Add(mMaterialIDs[i][mSelectors[i].ItemIndex]);
            return materials;
        }

        /// <summary>
        /// True when every component has a material chosen.
        /// </summary>
        public bool HasAllIngredients()
        {
            foreach (ComboBox selector in mSelectors)
            {
                if (selector.ItemIndex < 0)
                    return false;
            }
            return true;
        }
    }
}
