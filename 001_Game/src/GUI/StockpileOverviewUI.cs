/*
 * Builds a tab panel that edits one stockpile: its name, priority, restock threshold and suspended
 * flag, a button that moves the camera to it, and a scrollable checkbox tree of the item types and
 * materials it accepts. SetupPanel stacks the controls from top to bottom, placing each from the
 * previous control's top, height and margins. Every change handler writes straight to the shared
 * stockpile, so edits take effect at once with no separate save step. The tree is built
 * recursively from the game's stock menu settings: entries with children become nested trees, and
 * leaf entries become a single checkbox or a per-material subtree.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class StockpileOverviewUI : TabbedWindowPanel
    {
        /// <summary>
        /// The stockpile being edited; every handler below reads from it and writes back to it
        /// directly.
        /// </summary>
        Stockpile m_stockpile;

        /// <summary>
        /// The owning window, kept so a rename can update its caption; dropped on dispose.
        /// </summary>
        StockpileUI m_window;

        public StockpileOverviewUI(Manager manager, Stockpile stockpile, StockpileUI window)
            : base(manager)
        {
            m_stockpile = stockpile;
            m_window = window;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only the window reference is cleared here; the stockpile reference stays.
            if (disposing)
            {
                m_window = null;
            }
        }

        public override void SetupPanel()
        {
            var manager = GnomanEmpire.Instance.GuiManager.Manager;
            {
                var name = new TextBox(manager);
                name.Init();

                name.Text = m_stockpile.Name;
                name.Top = name.Margins.Top;
                name.Left = name.Margins.Left;
                // Runs on each text change, so the stockpile name and the window caption follow
                // every keystroke.
                name.TextChanged += (sender, e) =>
                    {
                        m_stockpile.Name = name.Text;
                        // HACK: Need to update tab title
                        m_window.Text = m_stockpile.Name;
                    };
                Add(name);

                var priority = new SpinBox(Manager, SpinBoxMode.Number);
                priority.Init();

                // Stacking rule used for each control in the left column: own top = previous top +
                // previous height + previous bottom margin + own top margin.
                priority.Top = name.Top + name.Height + name.Margins.Bottom + priority.Margins.Top;
                priority.Left = priority.Margins.Left;
                priority.Width = 90;

                // Steps of 1 between 0 and 50; the handler below casts the value to int before
                // storing it.
                priority.Step = 1;
                priority.Minimum = 0;
                priority.Maximum = 50;
                priority.Rounding = 0;
                priority.ReverseDirection = false;

                priority.Value = m_stockpile.Priority;
                priority.ValueChanged += (sender, e) =>
                    {
                        m_stockpile.Priority = (int)priority.Value;
                    };
                Add(priority);

                var label_1 = new Label(Manager);
                label_1.Init();

                label_1.Left = priority.Left + priority.Width + priority.Margins.Right + label_1.Margins.Left;
                label_1.Top = priority.Top;
                // Sized so the label's right edge falls at x = 100 in client space.
                label_1.Width = 100 - label_1.Left;
                label_1.Text = "Priority";
                Add(label_1);

                var threshold = new TextBox(Manager);
                threshold.Init();

                threshold.Top = priority.Top + priority.Height + priority.Margins.Bottom + threshold.Margins.Top;
                threshold.Left = threshold.Margins.Left;
                threshold.Width = 90;

                threshold.Text = m_stockpile.RestockThreshold.ToString();
                threshold.ToolTip.Text = "For Adminstrator only";
                Add(threshold);

                // Text that does not parse leaves the stored threshold unchanged. A parsed value
                // outside 0..CountPotential() is corrected by rewriting the box and returning
                // without storing. For example, typing 120 when the potential count is 80 sets the
                // text to "80".
                threshold.TextChanged += (sender, e) =>
                    {
                        int result = 0;
                        if (int.TryParse(threshold.Text, out result))
                        {
                            if (result < 0)
                            {
                                threshold.Text = "0";
                                return;
                            }
                            // The upper bound is recomputed from the stockpile on every change
                            // rather than cached.
                            int potential = m_stockpile.CountPotential();
                            if (result > potential)
                            {
                                threshold.Text = potential.ToString();
                                return;
                            }
                            // The uint cast cannot wrap because negative values returned earlier.
                            m_stockpile.RestockThreshold = (uint)result;
                        }
                    };

                var label_2 = new Label(Manager);
                label_2.Init();

                label_2.Left = threshold.Left + threshold.Width + threshold.Margins.Right + label_2.Margins.Left;
                label_2.Top = threshold.Top;
                label_2.Width = 100 - label_2.Left;
                label_2.Text = "Restock belows";
                label_2.ToolTip.Text = "For Adminstrator only";
                Add(label_2);

                var suspended = new CheckBox(Manager);
                suspended.Init();

                suspended.Left = suspended.Margins.Left;
                suspended.Top = threshold.Top + threshold.Height + threshold.Margins.Bottom + suspended.Margins.Top;
                suspended.Width = 100;
                suspended.Text = "Suspended";
                suspended.Checked = m_stockpile.Suspended;
                suspended.CheckedChanged += (sender, e) =>
                    {
                        m_stockpile.Suspended = suspended.Checked;
                    };
                Add(suspended);

                var jump = new Button(Manager);
                jump.Init();

                jump.Margins = new Margins(0, 12, 0, 4);
                jump.Left = jump.Margins.Left;
                // Placed two checkbox heights below the suspended box, which leaves a blank row
                // above the button.
                jump.Top = suspended.Top + (suspended.Height * 2) + suspended.Margins.Bottom + jump.Margins.Top;
                jump.Text = "Jump There";
                jump.Width = 100;
                jump.Click += (sender, e) =>
                {
                    GnomanEmpire.Instance.Camera.MoveTo(m_stockpile.CenterPosition(), false);
                };
                Add(jump);

                var manageList = new LoweredPanel(Manager);
                manageList.Init();

                // The list fills the area right of the left column down to the panel's bottom and
                // right edges, and its anchors let it stretch when the panel resizes.
                manageList.Left = suspended.Left + suspended.Width + suspended.Margins.Right + manageList.Margins.Left;
                manageList.Top = manageList.Margins.Top;
                manageList.Width = ClientWidth - manageList.Left - manageList.Margins.Right;
                manageList.Height = ClientHeight - manageList.Top - manageList.Margins.Bottom;
                manageList.AutoScroll = true;
                manageList.Anchor = Anchors.Left | Anchors.Top | Anchors.Right | Anchors.Bottom;
                Add(manageList);

                // The tree is given the list's width, and each tree resize refreshes the list so
                // the scroll area follows nodes as they expand or collapse.
                var tree = CreateStockTree();
                tree.Width = manageList.Width;
                manageList.Add(tree);

                tree.Resize += (sender, e) =>
                    {
                        manageList.Refresh();
                    };
            }
        }

        /// <summary>
        /// Creates the expanded root tree and fills it from the game's stock menu definitions.
        /// </summary>
        private CheckBoxTree CreateStockTree()
        {
            var stock = GnomanEmpire.Instance.GameDefs.StockMenuSettings;

            var tree = new CheckBoxTree(Manager);
            tree.Left = tree.Margins.Left;
            tree.Top = tree.Margins.Top;
            tree.Expanded = true;
            tree.Anchor = Anchors.Left | Anchors.Top | Anchors.Right | Anchors.Bottom;

            AddStockItem(tree, stock.MenuItems);

            return tree;
        }

        /// <summary>
        /// Recurses together with CreateTopLevel. An entry with children becomes a nested tree; a
        /// leaf becomes the control that ItemOption returns for its item ID.
        /// </summary>
        private void AddStockItem(CheckBoxTree tree, List<GameLibrary.StockMenuSettings.MenuItem> items)
        {
            foreach (var item in items)
            {
                if (item.Children.Count > 0)
                {
                    var sub = CreateTopLevel(item);
                    tree.AddChild(sub);
                    // Evaluated only after the subtree is added and filled, so its checked state
                    // is derived from its populated children.
                    sub.EvaluateState();
                }
                else
                {
                    tree.AddChild(ItemOption(item.ItemID));
                }
            }
        }

        /// <summary>
        /// Returns null for an entry without children; AddStockItem only calls this for entries
        /// that have children.
        /// </summary>
        private CheckBoxTree CreateTopLevel(GameLibrary.StockMenuSettings.MenuItem menu)
        {
            if (menu.Children.Count == 0)
            {
                return null;
            }

            var tree = new CheckBoxTree(Manager);
            tree.Width = Width - ClientMargins.Horizontal;
            tree.Text = menu.Text;
            AddStockItem(tree, menu.Children);
            return tree;
        }

        /// <summary>
        /// Returns a single checkbox when the stock manager has no per-material entries for the
        /// item ID or the item is a corpse or limb. Otherwise it returns a tree with one checkbox
        /// per material key and a header that controls the whole item.
        /// </summary>
        private Control ItemOption(string item)
        {
            var gameDefs = GnomanEmpire.Instance.GameDefs;
            var stocks = GnomanEmpire.Instance.Fortress.StockManager;

            var items = stocks.ItemsByItemID(item);
            if (items == null || gameDefs.ItemSettings.IsCorpseOrLimb(item))
            {
                var option = new CheckBox(Manager);
                option.Init();

                option.Margins = new Margins(12);
                option.Width = Width - ClientMargins.Horizontal;
                option.Text = Item.GroupName(item);

                // Starting state comes from the stockpile's allowed-item rules.
                option.Checked = m_stockpile.AllowedItems.IsItemAllowed(item);

                // The rule is changed first and then the stockpile is asked to add or drop
                // matching items, so that pass already sees the new rule.
                option.CheckedChanged += (sender, e) =>
                    {
                        if (option.Checked)
                        {
                            m_stockpile.AddAllowedItem(item);
                            m_stockpile.AddAllowedItems();
                        }
                        else
                        {
                            m_stockpile.RemoveAllowedItem(item);
                            m_stockpile.RemoveDisallowedItems();
                        }
                    };

                return option;
            }
            else
            {
                var allByName = new CheckBoxTree(Manager);
                allByName.Width = Width - ClientMargins.Horizontal;
                allByName.Text = Item.GroupName(item);

                foreach (var type in items)
                {
                    var option = new CheckBox(Manager);
                    option.Init();

                    option.Margins = new Margins(12);
                    option.Width = Width - ClientMargins.Horizontal;
                    // The label uses the material's group name when it has one and falls back to
                    // its own name.
                    var material = gameDefs.MaterialDef(type.Key);
                    if (material.GroupName != null)
                    {
                        option.Text = material.GroupName;
                    }
                    else
                    {
                        option.Text = material.Name;
                    }

                    // Each material checkbox starts from the stockpile's rule for this item and
                    // material pair.
                    option.Checked = m_stockpile.IsMaterialAllowed(item, type.Key);

                    // The material key is stored in Tag, and the handler reads it back from there.
                    option.Tag = type.Key;
                    // This is tied to Click, not CheckedChanged, so only a click on this checkbox
                    // runs the per-material update.
                    option.Click += (sender, e) =>
                        {
                            if (option.Checked)
                            {
                                m_stockpile.AddAllowedMaterial(item, (string)option.Tag);
                                m_stockpile.AddAllowedItems();
                            }
                            else
                            {
                                m_stockpile.RemoveAllowedMaterial(item, (string)option.Tag);
                                m_stockpile.RemoveDisallowedItems();
                            }
                        };

                    allByName.AddChild(option);
                }

                // The header responds to both Click and CheckedChanged. Only the Click path clears
                // the item before re-adding it when checked.
                allByName.MainControl.Click += (sender, e) =>
                    {
                        if (allByName.Checked)
                        {
                            m_stockpile.RemoveAllowedItem(item); // remove first, ensure "all" mode
                            m_stockpile.AddAllowedItem(item);
                            m_stockpile.AddAllowedItems();
                        }
                        else
                        {
                            m_stockpile.RemoveAllowedItem(item); // ensure we keeping nothing
                            m_stockpile.RemoveDisallowedItems();
                        }
                    };
                // Handles header state changes that do not come through Click, using the same
                // add-then-refresh and remove-then-refresh order.
                allByName.MainControl.CheckedChanged += (sender, e) =>
                    {
                        if (allByName.Checked)
                        {
                            m_stockpile.AddAllowedItem(item);
                            m_stockpile.AddAllowedItems();
                        }
                        else
                        {
                            m_stockpile.RemoveAllowedItem(item); // ensure we keeping nothing
                            m_stockpile.RemoveDisallowedItems();
                        }
                    };

                // Called after all material checkboxes are added, so the header reflects how many
                // of them are checked.
                allByName.EvaluateState();
                return allByName;
            }
        }
    }
}
