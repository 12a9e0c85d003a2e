/*
 * Shows the fortress's stockpiles filtered by a tree of item checkboxes, with one button per
 * stockpile whose allowed items pass AreAllAllowed against the checked items. SetupPanel must run
 * first: it creates the shared filter, builds the tree on the left and the scrolling button panel
 * on the right, then fills the buttons. Each checkbox toggle edits the filter and rebuilds the
 * button list, and activating the panel rebuilds it again from the current stockpiles.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using GameLibrary;

using Game.GUI;
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class StockStockpilesUI : TabbedWindowPanel
	{
		private LoweredPanel stockpileButtonsPanel;
		private List<Button> stockpileButtons;
		/// <summary>
		/// Item IDs ticked in the tree. The checkboxes write it and RefreshStockpileButtons reads
		/// it. It is created in SetupPanel, so no refresh may run before that.
		/// </summary>
		private ItemGroup itemFilter;

		public StockStockpilesUI(Manager manager) : 
			base(manager)
		{
		}

		public override void SetupPanel()
		{
			this.itemFilter = new ItemGroup();

			LoweredPanel treePanel = new LoweredPanel(this.Manager);
			treePanel.Init();
			treePanel.Left = treePanel.Margins.Left;
			treePanel.Top = treePanel.Margins.Top;
			treePanel.Width = 250;
			treePanel.Height = this.Height - treePanel.Top - treePanel.Margins.Bottom;
			treePanel.AutoScroll = true;
			treePanel.Passive = false;
			treePanel.CanFocus = false;
			treePanel.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
			this.Add(treePanel);

			CheckBoxTree itemTree = this.CreateItemTree();
			itemTree.Width = treePanel.Width;
			treePanel.Add(itemTree);
			// Refreshes the scrolling container whenever the tree changes size, so the container
			// keeps up with the tree's new extent.
			itemTree.Resize += delegate(object sender, Game.GUI.Controls.ResizeEventArgs e)
			{
				treePanel.Refresh();
			};

			this.stockpileButtonsPanel = new LoweredPanel(this.Manager);
			this.stockpileButtonsPanel.Init();
			this.stockpileButtonsPanel.Anchor = Anchors.Left | Anchors.Top | Anchors.Right | Anchors.Bottom;
			this.stockpileButtonsPanel.Top = treePanel.Top;
			// Sits just right of the tree, separated by the tree's right margin plus this panel's
			// left margin.
			this.stockpileButtonsPanel.Left = treePanel.Left + treePanel.Width + treePanel.Margins.Right + this.stockpileButtonsPanel.Margins.Left;
			this.stockpileButtonsPanel.Width = this.ClientWidth - this.stockpileButtonsPanel.Left - this.stockpileButtonsPanel.Margins.Right;
			this.stockpileButtonsPanel.Height = this.Height - this.stockpileButtonsPanel.Top - this.stockpileButtonsPanel.Margins.Bottom;
			this.stockpileButtonsPanel.AutoScroll = true;
			this.stockpileButtonsPanel.HorizontalScrollBarEnabled = false;
			this.stockpileButtonsPanel.VerticalScrollBarShow = true;
			this.stockpileButtonsPanel.ScrollTo(0, 0);
			this.Add(this.stockpileButtonsPanel);

			this.stockpileButtons = new List<Button>();
			this.RefreshStockpileButtons();
		}

		private void RefreshStockpileButtons()
		{
			// Old buttons are disposed and detached before rebuilding; without this, each refresh
			// would stack a new set of buttons on top of the old ones.
			foreach (Button button in this.stockpileButtons)
			{
				button.Dispose();
				this.stockpileButtonsPanel.Remove(button);
			}
			this.stockpileButtons.Clear();
			Dictionary<uint, Stockpile> stockpiles = GnomanEmpire.Instance.Fortress.StockManager.Stockpiles;
			// Running y offset. With margins of 5 and height 20, the first button's Top is 20
			// (15+5), and the second's is 50 (20+20+5+5).
			int top = 15;
			foreach (KeyValuePair<uint, Stockpile> entry in stockpiles)
			{
				Stockpile stockpile = entry.Value;
				if (stockpile.AllowedItems.AreAllAllowed(this.itemFilter))
				{
					Button button = new Button(this.Manager);
					button.Init();
					button.Margins = new Margins(5);
					button.Text = stockpile.Name;
					button.Width = this.stockpileButtonsPanel.ClientWidth - button.Margins.Horizontal;
					button.Height = 20;
					button.Left = button.Margins.Left;
					button.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;

					button.Tag = stockpile;
					// The stockpile is read back from Tag when clicked, which opens that
					// stockpile's own UI.
					button.Click += delegate(object sender, Game.GUI.Controls.EventArgs e)
					{
						(button.Tag as Stockpile).ShowUI();
					};
					top += button.Margins.Top;
					button.Top = top;
					top += button.Height + button.Margins.Bottom;
					this.stockpileButtonsPanel.Add(button);
					this.stockpileButtons.Add(button);
				}
			}
		}

		private CheckBoxTree CreateItemTree()
		{
			StockMenuSettings stockMenuSettings = GnomanEmpire.Instance.GameDefs.StockMenuSettings;
			CheckBoxTree result = new CheckBoxTree(this.Manager);
			result.Left = result.Margins.Left;
			result.Top = result.Margins.Top;
			result.Expanded = false;
			result.Anchor = (Anchors.Left | Anchors.Top | Anchors.Right);
			this.AddMenuItems(result, stockMenuSettings.MenuItems);
			return result;
		}

		private void AddMenuItems(CheckBoxTree parent, List<GameLibrary.StockMenuSettings.MenuItem> menuItems)
		{
			foreach (GameLibrary.StockMenuSettings.MenuItem menuItem in menuItems)
			{
				// Menu entries with children become nested trees; CreateMenuItemTree calls back
				// into AddMenuItems, so nesting may go to any depth. Leaf entries become
				// checkboxes keyed by ItemID. EvaluateState runs only after the subtree is
				// attached and filled.
				if (menuItem.Children.Count > 0)
				{
					CheckBoxTree checkBoxTree = this.CreateMenuItemTree(menuItem);
					parent.AddChild(checkBoxTree);
					checkBoxTree.EvaluateState();
				}
				else
				{
					parent.AddChild(this.CreateItemCheckBox(menuItem.ItemID));
				}
			}
		}

		private CheckBoxTree CreateMenuItemTree(GameLibrary.StockMenuSettings.MenuItem menuItem)
		{
			CheckBoxTree result;
			// AddMenuItems only calls this for entries with children, so the null branch is not
			// reached from there.
			if (menuItem.Children.Count == 0)
			{
				result = null;
			}
			else
			{
				CheckBoxTree checkBoxTree = new CheckBoxTree(this.Manager)
				{
					Width = this.Width - this.ClientMargins.Horizontal,
					Text = menuItem.Text
				};
				this.AddMenuItems(checkBoxTree, menuItem.Children);
				result = checkBoxTree;
			}
			return result;
		}

		private CheckBox CreateItemCheckBox(string itemID)
		{
			CheckBox checkBox = new CheckBox(this.Manager);
			checkBox.Init();
			checkBox.Margins = new Margins(0, 0, 0, 1);
			checkBox.Width = base.Width - base.ClientMargins.Horizontal;
			checkBox.Height = 18;
			checkBox.Text = Item.GroupName(itemID);
			// The initial tick mirrors the filter as it is when the tree is built.
			checkBox.Checked = this.itemFilter.IsItemAllowed(itemID);
			checkBox.CheckedChanged += delegate(object sender, Game.GUI.Controls.EventArgs e)
			{
				// Either branch updates the filter and then rebuilds the buttons, so the list
				// always matches the current ticks.
				if (checkBox.Checked)
				{
					this.itemFilter.AddItem(itemID);
					this.RefreshStockpileButtons();
				}
				else
				{
					this.itemFilter.RemoveItem(itemID);
					this.RefreshStockpileButtons();
				}
			};
			return checkBox;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Relies on SetupPanel having already created the button list and panel.
			this.RefreshStockpileButtons();
		}
	}
}
