/*
 * Edits the fortress's tracked item groups. A check box tree built from the stock menu definitions
 * sits on the left, with a list of groups beside it and, further right, a name box and buttons
 * that add, delete and reorder groups. Every change to the group set is made to
 * StockManager.TrackedItemGroups, the list box rows and the HUD's stock track labels together, and
 * the HUD labels are addressed by the same index as the row. While the tree is built, its check
 * boxes are registered in a per-item lookup, so selecting a group can later set each box from what
 * that group allows. Edits made through the name box or check boxes always go to the group at the
 * list box's selected index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Panel for one tab of a tabbed window; the constructor builds nothing, and every control is
    /// created in SetupPanel.
    /// </summary>
    public sealed class TrackedItemsUI : TabbedWindowPanel
    {
        /// <summary>
        /// Rows hold the group names in the same order as StockManager.TrackedItemGroups, so a row
        /// index is also the group's index in that list and among the HUD's stock track labels.
        /// </summary>
        private ListBox lstGroups;
        /// <summary>
        /// Maps an item ID to that item's check boxes, keyed by material key, or by Strings.UI.All
        /// alone when one box stands for the whole item; it is read only when a selected group is
        /// loaded into the tree.
        /// </summary>
        private Dictionary<string, Dictionary<string, CheckBox>> checkBoxes;
        /// <summary>
        /// Set while a selected group is loaded into the check boxes, so the item headers, which
        /// pass through other states as their materials are set one by one, write nothing back.
        /// </summary>
        private bool loadingGroup;

        public TrackedItemsUI(Manager manager)
            : base(manager)
        {
        }

        /// <summary>
        /// Order matters here: checkBoxes must exist before the tree is built, because building
        /// fills it, and the list rows and first selection come last, after every handler is
        /// attached.
        /// </summary>
        public override void SetupPanel()
        {
            LoweredPanel listPanel = new LoweredPanel(Manager);

            listPanel.Init();

            listPanel.Left = listPanel.Margins.Left;
            listPanel.Top = listPanel.Margins.Top;
            // Fixed-width tree column that stretches only in height; the group list and the
            // controls after it are placed to its right from this width and its margins.
            listPanel.Width = 325;
            listPanel.Height = Height - listPanel.Top - listPanel.Margins.Bottom;
            listPanel.AutoScroll = true;
            listPanel.Passive = false;
            listPanel.CanFocus = false;
            listPanel.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;

            Add(listPanel);

            checkBoxes = new Dictionary<string, Dictionary<string, CheckBox>>();

            CheckBoxTree chkItems = CreateStockList();
            chkItems.Width = listPanel.Width;
            listPanel.Add(chkItems);

            // Refreshes the scrolling panel whenever the tree changes size.
            chkItems.Resize += (s, e) => listPanel.Refresh();

            lstGroups = new ListBox(Manager);

            lstGroups.Init();

            lstGroups.Left = listPanel.Left + listPanel.Width + listPanel.Margins.Right + lstGroups.Margins.Left;
            lstGroups.Top = lstGroups.Margins.Top;
            lstGroups.Width = 144;
            lstGroups.Height = Height - lstGroups.Top - lstGroups.Margins.Bottom;
            lstGroups.HideSelection = false;
            lstGroups.Anchor = Anchors.All;

            TextBox txtGroupName = new TextBox(Manager);

            txtGroupName.Init();

            txtGroupName.Left = lstGroups.Left + lstGroups.Width + lstGroups.Margins.Right + txtGroupName.Margins.Left;
            txtGroupName.Top = txtGroupName.Margins.Top;
            txtGroupName.Width = 138;
            txtGroupName.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            // Renames the selected group as the user types and updates its list row to match; with
            // no valid selection nothing changes.
            txtGroupName.TextChanged += (s, e) =>
                {
                    if (lstGroups.ItemIndex == ListBox.InvalidIndex ||
                        lstGroups.ItemIndex >= GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.Count)
                        return;

                    TrackedItemGroup tig = GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups[lstGroups.ItemIndex];

                    tig.Name.Value = txtGroupName.Text;
                    lstGroups.Items[lstGroups.ItemIndex] = txtGroupName.Text;
                };
            Add(txtGroupName);

            Button btnAdd = new Button(Manager);

            btnAdd.Init();

            btnAdd.Left = txtGroupName.Left;
            btnAdd.Top = txtGroupName.Top + txtGroupName.Height + txtGroupName.Margins.Bottom + btnAdd.Margins.Top;
            btnAdd.Text = Strings.UI.New;
            btnAdd.Width = 64;
            btnAdd.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            btnAdd.Click += (s, e) =>
                {
                    // At most 26 groups; once there are that many, the button does nothing.
                    if (GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.Count >= 26)
                        return;
                    TrackedItemGroup temp = new TrackedItemGroup();

                    GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.Add(temp);

                    // The new row reads "New" and is selected at once, and the new group also gets
                    // a HUD label.
                    lstGroups.Items.Add("New");
                    lstGroups.ItemIndex = lstGroups.Items.Count - 1;

                    GnomanEmpire.Instance.GuiManager.HUD.HUD.AddStockTrackLabel(temp, false);
                };
            Add(btnAdd);

            Button btnRemove = new Button(Manager);

            btnRemove.Init();

            btnRemove.Left = txtGroupName.Left + btnAdd.Width + btnAdd.Margins.Right + btnRemove.Margins.Left;
            btnRemove.Top = btnAdd.Top;
            btnRemove.Text = Strings.UI.Delete;
            btnRemove.Width = 64;
            btnRemove.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            btnRemove.Click += (s, e) =>
                {
                    if (lstGroups.ItemIndex == ListBox.InvalidIndex ||
                        lstGroups.ItemIndex >= GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.Count)
                        return;

                    // The HUD label and the group are removed by the selected index before the row
                    // is, while that index still points at the group being deleted.
                    GnomanEmpire.Instance.GuiManager.HUD.HUD.RemoveStockTrackLabel(lstGroups.ItemIndex);
                    GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.RemoveAt(lstGroups.ItemIndex);

                    lstGroups.Items.RemoveAt(lstGroups.ItemIndex);
                    // Clamps the selection to the last remaining row, so deleting the bottom one
                    // of three rows (index 2) selects index 1; once the list is empty, Count - 1
                    // is -1.
                    lstGroups.ItemIndex = Math.Min(lstGroups.ItemIndex, lstGroups.Items.Count - 1);
                };
            Add(btnRemove);

            Button btnMoveUp = new Button(Manager);

            btnMoveUp.Init();

            btnMoveUp.Left = txtGroupName.Left;
            btnMoveUp.Top = btnAdd.Top + btnAdd.Height + btnRemove.Margins.Bottom + btnMoveUp.Margins.Top;
            btnMoveUp.Text = Strings.UI.MoveUp;
            // Spans from the left edge of New to the right edge of Delete, so both move buttons
            // line up under that pair.
            btnMoveUp.Width = btnRemove.Left + btnRemove.Width - btnAdd.Left;
            btnMoveUp.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            btnMoveUp.Click += (s, e) =>
                {
                    // The top row, and any index past the end of the groups, cannot move up.
                    if (lstGroups.ItemIndex <= 0 ||
                        lstGroups.ItemIndex >= GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.Count)
                        return;

                    StockManager sm = GnomanEmpire.Instance.Fortress.StockManager;

                    // Moves the group one place higher by taking it out and reinserting it, then
                    // moves the HUD label and the list row the same way, all while ItemIndex still
                    // names the original position; a selection at index 2 ends at 1 in all three.
                    TrackedItemGroup temp = sm.TrackedItemGroups[lstGroups.ItemIndex];
                    sm.TrackedItemGroups.RemoveAt(lstGroups.ItemIndex);
                    sm.TrackedItemGroups.Insert(lstGroups.ItemIndex - 1, temp);
                    GnomanEmpire.Instance.GuiManager.HUD.HUD.MoveStockTrackLabelUp(lstGroups.ItemIndex);

                    object row = lstGroups.Items[lstGroups.ItemIndex];
                    lstGroups.Items.RemoveAt(lstGroups.ItemIndex);
                    lstGroups.Items.Insert(lstGroups.ItemIndex - 1, row);

                    // The selection follows the moved row.
                    lstGroups.ItemIndex = lstGroups.ItemIndex - 1;
                };
            Add(btnMoveUp);

            Button btnMoveDown = new Button(Manager);

            btnMoveDown.Init();

            btnMoveDown.Left = txtGroupName.Left;
            btnMoveDown.Top = btnMoveUp.Top + btnMoveUp.Height + btnMoveUp.Margins.Bottom + btnMoveDown.Margins.Top;
            btnMoveDown.Text = Strings.UI.MoveDown;
            btnMoveDown.Width = btnMoveUp.Width;
            btnMoveDown.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            btnMoveDown.Click += (s, e) =>
                {
                    // The bottom row, at Count - 1, cannot move down.
                    if (lstGroups.ItemIndex == ListBox.InvalidIndex ||
                        lstGroups.ItemIndex >= GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.Count - 1)
                        return;

                    StockManager sm = GnomanEmpire.Instance.Fortress.StockManager;

                    // Mirrors Move Up: the group, its HUD label and its row each shift one place
                    // lower, so a selection at index 1 ends at 2.
                    TrackedItemGroup temp = sm.TrackedItemGroups[lstGroups.ItemIndex];
                    sm.TrackedItemGroups.RemoveAt(lstGroups.ItemIndex);
                    sm.TrackedItemGroups.Insert(lstGroups.ItemIndex + 1, temp);
                    GnomanEmpire.Instance.GuiManager.HUD.HUD.MoveStockTrackLabelDown(lstGroups.ItemIndex);

                    object row = lstGroups.Items[lstGroups.ItemIndex];
                    lstGroups.Items.RemoveAt(lstGroups.ItemIndex);
                    lstGroups.Items.Insert(lstGroups.ItemIndex + 1, row);

                    lstGroups.ItemIndex = lstGroups.ItemIndex + 1;
                };
            Add(btnMoveDown);

            lstGroups.ItemIndexChanged += (s, e) =>
                {
                    // Loads the newly selected group into the name box and the check box tree.
                    if (lstGroups.ItemIndex == ListBox.InvalidIndex ||
                        lstGroups.ItemIndex >= GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups.Count)
                        return;

                    TrackedItemGroup tig = GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups[lstGroups.ItemIndex];

                    txtGroupName.Text = tig.Name.Value;

                    String sItmAll = Strings.UI.All;
                    loadingGroup = true;
                    foreach (KeyValuePair<String, Dictionary<String, CheckBox>> pair in checkBoxes)
                    {
                        // An item whose only box is keyed by Strings.UI.All is tracked as a whole;
                        // any other item has one box per material, and each box is set from
                        // whether the group allows that material.
                        if (pair.Value.Count == 1 && pair.Value.ContainsKey(sItmAll))
                        {
                            pair.Value[sItmAll].Checked = tig.IsItemAllowed(pair.Key);
                        }
                        else
                        {
                            foreach (var pairInner in pair.Value)
                            {
                                pairInner.Value.Checked = tig.IsMaterialAllowed(pair.Key, pairInner.Key);
                            }
                        }
                    }
                    loadingGroup = false;
                };

            Add(lstGroups);

            // List rows are filled from the groups in their stored order, and then the first row
            // is selected.
            foreach (TrackedItemGroup tig in GnomanEmpire.Instance.Fortress.StockManager.TrackedItemGroups)
            {
                lstGroups.Items.Add(tig.Name.Value);
            }

            lstGroups.ItemIndex = 0;
        }

        /// <summary>
        /// Creates the collapsed root of the item tree from the game's stock menu definitions; the
        /// caller sets its width and places it in the scrolling panel.
        /// </summary>
        private CheckBoxTree CreateStockList()
        {
            GameLibrary.StockMenuSettings menuSettings = GnomanEmpire.Instance.GameDefs.StockMenuSettings;
            CheckBoxTree chkItems = new CheckBoxTree(Manager);

            chkItems.Left = chkItems.Margins.Left;
            chkItems.Top = chkItems.Margins.Top;
            chkItems.Expanded = false;
            chkItems.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;

            CreateCheckBoxTree(chkItems, menuSettings.MenuItems);

            return chkItems;
        }

        /// <summary>
        /// Walks one level of menu entries. An entry with children becomes a nested tree built by
        /// recursing through CreateMenuItemGroupTree, and a leaf becomes the control for its item
        /// ID. A nested tree's state is evaluated only after it is attached and all its children
        /// exist.
        /// </summary>
        private void CreateCheckBoxTree(CheckBoxTree chkList, List<GameLibrary.StockMenuSettings.MenuItem> menuItems)
        {
            foreach (GameLibrary.StockMenuSettings.MenuItem item in menuItems)
            {
                if (item.Children.Count > 0)
                {
                    var chkGroup = CreateMenuItemGroupTree(item);

                    chkList.AddChild(chkGroup);
                    chkGroup.EvaluateState();
                }
                else
                {
                    chkList.AddChild(CreateMenuItemTree(item.ItemID));
                }
            }
        }

        /// <summary>
        /// Titled subtree for a menu entry with children; it returns null for an entry without any,
        /// which CreateCheckBoxTree never passes because it checks Children first.
        /// </summary>
        private CheckBoxTree CreateMenuItemGroupTree(GameLibrary.StockMenuSettings.MenuItem item)
        {
            if (item.Children.Count == 0)
                return null;

            CheckBoxTree chkList = new CheckBoxTree(Manager);

            chkList.Width = Width - ClientMargins.Horizontal;
            chkList.Text = item.Text;

            CreateCheckBoxTree(chkList, item.Children);

            return chkList;
        }

        /// <summary>
        /// Builds the control for one item ID and registers its boxes in checkBoxes. An item with
        /// no per-material stock data, or a corpse or limb, gets a single box for the whole item;
        /// any other item gets a titled tree with one box per material.
        /// </summary>
        private Control CreateMenuItemTree(string itemid)
        {
            var itemsbymat = GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(itemid);
            var materialCheckBoxes = new Dictionary<string, CheckBox>();

            if (itemsbymat == null || GnomanEmpire.Instance.GameDefs.ItemSettings.IsCorpseOrLimb(itemid))
            {
                CheckBox chkItem = new CheckBox(Manager);

                chkItem.Init();

                chkItem.Margins = new Margins(2);
                chkItem.Width = Width - ClientMargins.Horizontal;
                chkItem.Height = 18;
                chkItem.Text = Item.GroupName(itemid);

                // The Strings.UI.All key is what marks this as a whole-item box when a group is
                // loaded.
                materialCheckBoxes.Add(Strings.UI.All, chkItem);

                // If the same item ID appears again in the menu, only its first set of boxes is
                // registered, so only that set is updated when a group is selected.
                if (!checkBoxes.ContainsKey(itemid))
                    checkBoxes.Add(itemid, materialCheckBoxes);

                var stockManager = GnomanEmpire.Instance.Fortress.StockManager;

                // Adds the whole item to the selected group, or removes it, whenever this box
                // changes state.
                chkItem.CheckedChanged += (s, e) =>
                    {
                        if (lstGroups.ItemIndex == ListBox.InvalidIndex)
                            return;

                        TrackedItemGroup tig = stockManager.TrackedItemGroups[lstGroups.ItemIndex];

                        if (chkItem.Checked)
                            tig.AddAllowedItem(itemid);
                        else
                            tig.RemoveAllowedItem(itemid);
                    };

                return chkItem;
            }
            else
            {
                var gameDefs = GnomanEmpire.Instance.GameDefs;
                var stockManager = GnomanEmpire.Instance.Fortress.StockManager;

                CheckBoxTree chkList = new CheckBoxTree(Manager);

                chkList.Width = Width - ClientMargins.Horizontal;
                chkList.Text = Item.GroupName(itemid);

                foreach (var pair in itemsbymat)
                {
                    var chkItem = new CheckBox(Manager);

                    chkItem.Init();

                    chkItem.Margins = new Margins(2);
                    chkItem.Width = Width - ClientMargins.Horizontal;
                    GameLibrary.MaterialProperty matprop = gameDefs.MaterialDef(pair.Key);
                    // Labels the box with the material's group name when it has one, and otherwise
                    // with the material's own name.
                    if (matprop.GroupName != null)
                    {
                        chkItem.Text = matprop.GroupName;
                    }
                    else
                    {
                        chkItem.Text = matprop.Name;
                    }

                    materialCheckBoxes.Add(pair.Key, chkItem);

                    // The material key is held in Tag and read back on each click.
                    chkItem.Tag = pair.Key;
                    // Handles Click: each click adds or removes only this material, by the key in
                    // Tag, in the selected group.
                    chkItem.Click += (s, e) =>
                        {
                            if (lstGroups.ItemIndex == ListBox.InvalidIndex)
                                return;

                            TrackedItemGroup tig = stockManager.TrackedItemGroups[lstGroups.ItemIndex];
                            
                            if (chkItem.Checked)
                                tig.AddAllowedMaterial(itemid, (string)chkItem.Tag);
                            else
                                tig.RemoveAllowedMaterial(itemid, (string)chkItem.Tag);
                        };

                    chkList.AddChild(chkItem);
                }

                if (!checkBoxes.ContainsKey(itemid))
                    checkBoxes.Add(itemid, materialCheckBoxes);

                // A click on the header checks or unchecks the whole item: checking removes the
                // item from the group and adds it back, while unchecking only removes it.
                chkList.MainControl.Click += (s, e) =>
                    {
                        if (lstGroups.ItemIndex == ListBox.InvalidIndex)
                            return;

                        TrackedItemGroup tig = stockManager.TrackedItemGroups[lstGroups.ItemIndex];
                        
                        if (chkList.Checked)
                        {
                            tig.RemoveAllowedItem(itemid);
                            tig.AddAllowedItem(itemid);
                        }
                        else
                            tig.RemoveAllowedItem(itemid);
                    };

                // Also mirrors the header's check state when it changes without a click, for
                // example through the tree's own state evaluation, but not while a group is being
                // loaded.
                chkList.MainControl.CheckedChanged += (s, e) =>
                    {
                        if (lstGroups.ItemIndex == ListBox.InvalidIndex || loadingGroup)
                            return;

                        TrackedItemGroup tig = stockManager.TrackedItemGroups[lstGroups.ItemIndex];
                        if (chkList.Checked)
                            tig.AddAllowedItem(itemid);
                        else
                            tig.RemoveAllowedItem(itemid);
                    };

                // Sets the header's state from the material boxes under it, once all of them have
                // been added.
                chkList.EvaluateState();

                return chkList;
            }
        }
    }
}
