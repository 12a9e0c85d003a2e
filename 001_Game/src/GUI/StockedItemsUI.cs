/*
 * Builds a stock panel with a scrolling tree of checkboxes on the left and two stacked lists on
 * the right. Ticking or clearing a leaf checkbox adds or removes its item id in i_allowedItems and
 * rebuilds the upper list, which has one row per allowed item id with stock, showing the total
 * count. Selecting an upper row fills the lower list with that id's counts, either as one summed
 * line or split per dictionary key. i_itemValuesRevArr runs parallel to the upper rows and maps a
 * selected index back to its item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;
using Game.GUI;
using Game.GUI.Controls;
using EventArgs = Game.GUI.Controls.EventArgs;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class StockedItemsUI : TabbedWindowPanel
    {
        /// <summary>
        /// Upper list; its rows are rebuilt from scratch by PopulateItems.
        /// </summary>
        private ListBox i_lstItems;
        /// <summary>
        /// Row index i of i_lstItems holds the item id at index i here; both are refilled together,
        /// so indices only match the current rows.
        /// </summary>
        private List<string> i_itemValuesRevArr;
        /// <summary>
        /// Item ids whose checkboxes are ticked; it filters PopulateItems and gives each checkbox
        /// its starting state.
        /// </summary>
        private ItemGroup i_allowedItems;

        public StockedItemsUI(Manager manager)
            : base(manager)
        {
        }

        public override void SetupPanel()
        {
            // Must exist before CreateCheckTree and PopulateItems, which both read it.
            this.i_allowedItems = new ItemGroup();

            GameEntityManager entity_manager = GnomanEmpire.Instance.EntityManager;

            LoweredPanel pan_selection = new LoweredPanel(Manager);
            pan_selection.Init();
            pan_selection.Left = pan_selection.Margins.Left;
            pan_selection.Top = pan_selection.Margins.Top;
            pan_selection.Width = 200;
            // Fills the panel height, less the top offset and bottom margin.
            pan_selection.Height = Height - pan_selection.Top - pan_selection.Margins.Bottom;
            pan_selection.AutoScroll = true;
            pan_selection.Passive = false;
            pan_selection.CanFocus = false;
            pan_selection.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            this.Add(pan_selection);

            CheckBoxTree check_tree  = this.CreateCheckTree();
            check_tree.Width = pan_selection.Width;
            pan_selection.Add(check_tree);

            // Expanding or collapsing nodes changes the tree's size, so the scrolling panel is
            // refreshed to follow it.
            check_tree.Resize += delegate(object sender, ResizeEventArgs e)
            {
                pan_selection.Refresh();
            };


            this.i_lstItems = new ListBox(Manager);
            this.i_lstItems.Init();
            this.i_lstItems.HideSelection = false;
            this.i_lstItems.Top = i_lstItems.Margins.Top;
            // Placed to the right of the selection panel, with both controls' margins between
            // them.
            this.i_lstItems.Left = pan_selection.Left + pan_selection.Width + pan_selection.Margins.Right + this.i_lstItems.Margins.Left;
            this.i_lstItems.Width = ClientWidth - this.i_lstItems.Left - this.i_lstItems.Margins.Right;
            // Takes half the remaining height, e.g. ClientHeight 400, Vertical 8, Margins.Top 4
            // and Top 4 give (400-8-4-4)/2 = 192.
            this.i_lstItems.Height = (ClientHeight - this.i_lstItems.Margins.Vertical - this.i_lstItems.Margins.Top - this.i_lstItems.Top) / 2;
            this.i_lstItems.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            // The selection handler is attached further down, so the row-0 selection made here
            // does not fill the lower list.
            this.PopulateItems();
            this.Add(this.i_lstItems);

            ListBox lst_totals = new ListBox(Manager);
            lst_totals.Init();
            // Sits directly under the upper list, with the same width and height.
            lst_totals.Top = this.i_lstItems.Top + this.i_lstItems.Height + this.i_lstItems.Margins.Bottom + lst_totals.Margins.Top;
            lst_totals.Left = this.i_lstItems.Left;
            lst_totals.Width = this.i_lstItems.Width;
            lst_totals.Height = this.i_lstItems.Height;
            lst_totals.Anchor = Anchors.Left | Anchors.Top | Anchors.Right | Anchors.Bottom;

            this.Add(lst_totals);

            Map map = GnomanEmpire.Instance.Map;
            StockManager stock_manager = GnomanEmpire.Instance.Fortress.StockManager;

            // Rebuilds the lower list for the selected row, mapping the row index through
            // i_itemValuesRevArr to an item id.
            this.i_lstItems.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                lst_totals.Items.Clear();

                // Nothing is selected, so the lower list stays empty.
                if (this.i_lstItems.ItemIndex == ListBox.InvalidIndex)
                    return;

                string itemid = i_itemValuesRevArr[this.i_lstItems.ItemIndex];

                // Each entry's key is passed to Item.Name below, and its value is the list of
                // stocked items for that key.
                Dictionary<string, List<Item>> item_list = stock_manager.ItemsByItemID(itemid);
                if (item_list == null)
                    return;

                // Corpses and limbs get one summed line under the group name; e.g. lists of 3 and
                // 2 give "5 x" plus the group name.
                if (GnomanEmpire.Instance.GameDefs.ItemSettings.IsCorpseOrLimb(itemid))
                {
                    int count = 0;
                    foreach (KeyValuePair<string, List<Item>> entry in item_list)
                    {
                        count += entry.Value.Count;
                    }
                    lst_totals.Items.Add(string.Format("{0} x {1}", count, Item.GroupName(itemid)));
                }
                else
                {
                    foreach (KeyValuePair<string, List<Item>> entry in item_list)
                    {
                        // Keys with empty lists are skipped, so no "0 x" rows appear.
                        if (entry.Value.Count > 0)
                        {
                            lst_totals.Items.Add(string.Format("{0} x {1}", entry.Value.Count, Item.Name(itemid, entry.Key, null)));
                        }
                    }
                }
            };

            this.Resize += delegate(object sender, ResizeEventArgs e)
            {
                // The upper list keeps half the panel height less its vertical margins, e.g.
                // Height 500 and Vertical 6 give 244; the lower list takes what remains.
                int height = (int)(Height / 2f);
                this.i_lstItems.Height = height - this.i_lstItems.Margins.Vertical;


                lst_totals.Top = this.i_lstItems.Top + this.i_lstItems.Height + this.i_lstItems.Margins.Bottom + lst_totals.Margins.Top;
                lst_totals.Height = Height - lst_totals.Top - lst_totals.Margins.Bottom;
            };
        }

        /// <summary>
        /// Root tree, built expanded, filled from the stock menu settings.
        /// </summary>
        private CheckBoxTree CreateCheckTree()
        {
            StockMenuSettings menu_settings = GnomanEmpire.Instance.GameDefs.StockMenuSettings;

            CheckBoxTree tree = new CheckBoxTree(Manager);
            tree.Left = tree.Margins.Left;
            tree.Top = tree.Margins.Top;
            tree.Expanded = true;
            tree.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            this.AddCheckTreeItems(tree, menu_settings.MenuItems);
            return tree;
        }

        /// <summary>
        /// Recursive with CreateChild: a menu item with children becomes a nested subtree, and a
        /// leaf becomes a checkbox bound to its item id.
        /// </summary>
        private void AddCheckTreeItems(CheckBoxTree rCheckBox, List<StockMenuSettings.MenuItem> itemList)
        {
            CheckBoxTree chk_item;

            foreach (StockMenuSettings.MenuItem tree_item in itemList)
            {
                if (tree_item.Children.Count > 0)
                {
                    chk_item = CreateChild(tree_item);
                    rCheckBox.AddChild(chk_item);
                    // Called only after the whole subtree is built and attached to its parent.
                    chk_item.EvaluateState();
                }
                else
                {
                    rCheckBox.AddChild(this.CreateCheckBox(tree_item.ItemID));
                }
            }
        }

        /// <summary>
        /// Returns null for a leaf; AddCheckTreeItems only calls it when children exist.
        /// </summary>
        private CheckBoxTree CreateChild(StockMenuSettings.MenuItem item)
        {
            if (item.Children.Count == 0)
                return null;

            CheckBoxTree tree = new CheckBoxTree(Manager);
            tree.Width = Width - ClientMargins.Horizontal;
            tree.Text = item.Text;
            this.AddCheckTreeItems(tree, item.Children);

            return tree;
        }

        /// <summary>
        /// Toggling the checkbox updates i_allowedItems and then rebuilds the upper list, which
        /// resets its selection to row 0.
        /// </summary>
        private CheckBox CreateCheckBox(string itemid)
        {
            CheckBox chk_list = new CheckBox(Manager);
            chk_list.Init();

            chk_list.Margins = new Margins(0);
            chk_list.Width = Width - ClientMargins.Horizontal;
            chk_list.Height = 20;
            chk_list.Text = Item.GroupName(itemid);
            chk_list.Checked = i_allowedItems.IsItemAllowed(itemid);
            chk_list.CheckedChanged += delegate(object sender, EventArgs e)
            {
                if (chk_list.Checked)
                {
                    this.i_allowedItems.AddItem(itemid);
                    this.PopulateItems();
                }
                else
                {
                    this.i_allowedItems.RemoveItem(itemid);
                    this.PopulateItems();
                }
            };

            return chk_list;
        }

        /// <summary>
        /// Walks every item definition in dictionary order and keeps ids that are allowed and have
        /// a non-null stock dictionary. Each kept id adds a row even when its summed total is zero,
        /// and it is appended to i_itemValuesRevArr in the same step so the indices line up.
        /// </summary>
        private void PopulateItems()
        {
            StockManager smgr = GnomanEmpire.Instance.Fortress.StockManager;
            this.i_itemValuesRevArr = new List<string>();
            this.i_lstItems.Items.Clear();

            Dictionary<string, ItemDef> itm_defs = GnomanEmpire.Instance.GameDefs.ItemDefs;
            foreach (string itemid in itm_defs.Keys)
            {
                if (this.i_allowedItems.IsItemAllowed(itemid))
                {
                    Dictionary<string, List<Item>> item_dict = smgr.ItemsByItemID(itemid);
                    if (item_dict == null)
                        continue;

                    int total = 0;
                    foreach (KeyValuePair<string, List<Item>> item_list in item_dict)
                    {
                        total += item_list.Value.Count;
                    }

                    this.i_itemValuesRevArr.Add(itemid);
                    this.i_lstItems.Items.Add(String.Format("{0} x {1}", total, Item.GroupName(itemid)));
                }
            }

            // Once the handler from SetupPanel is attached, this selection also refreshes the
            // lower list.
            this.i_lstItems.ItemIndex = 0;
        }
    }
}
