/*
 * Shows a stockpile's contents as two side-by-side lists: the left one lists the item types the
 * stockpile holds with their counts, and the right one shows entries for the selected type.
 * RefreshItemTypes rebuilds the left rows and the parallel itemIds list together. Selecting a row
 * drives ShowContents through the ItemIndexChanged handler. SetupPanel must run before OnActivate
 * or any resize, since both use the lists it creates.
 */
using System.Collections.Generic;
using Game.GUI;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
    public sealed class StockpileContentsUI : TabbedWindowPanel
	{
        // Fields
        private Stockpile stockpile;
        /// <summary>
        /// Parallel to itemTypeList's rows: row i shows item type itemIds[i], so the two are always
        /// rebuilt together in RefreshItemTypes.
        /// </summary>
        private List<string> itemIds;
        private Game.GUI.Controls.ListBox itemTypeList;

        // Constructor
        public StockpileContentsUI(Manager manager, Stockpile stockpile)
			: base(manager)
		{
            this.stockpile = stockpile;
		}

        // Methods
        public override void SetupPanel()
		{
            Game.GUI.Controls.ListBox contentsList;
            base.AutoScroll = false;
            this.itemTypeList = new Game.GUI.Controls.ListBox(this.Manager);
            this.itemTypeList.Init();
            this.itemTypeList.HideSelection = false;
            this.itemTypeList.Top = this.itemTypeList.Margins.Top;
            this.itemTypeList.Left = this.itemTypeList.Margins.Left;
            // The left list fills half the client width less its own margins, e.g. ClientWidth 400
            // with margins of 4 gives 200 - 4 - 4 = 192; the right list then starts at 4 + 192 + 4
            // + 4 = 204 and is 400 - 204 - 4 = 192 wide.
            this.itemTypeList.Width = (int)(this.ClientWidth * 0.5f) - this.itemTypeList.Left - this.itemTypeList.Margins.Right;
            this.itemTypeList.Height = this.ClientHeight - this.itemTypeList.Top - this.itemTypeList.Margins.Bottom;
            base.Add(this.itemTypeList);
            contentsList = new Game.GUI.Controls.ListBox(this.Manager);
            contentsList.Init();
            contentsList.Top = contentsList.Margins.Top;
            contentsList.Left = this.itemTypeList.Left + this.itemTypeList.Width + this.itemTypeList.Margins.Right + contentsList.Margins.Left;
            contentsList.Width = this.ClientWidth - contentsList.Left - contentsList.Margins.Right;
            contentsList.Height = this.ClientHeight - contentsList.Top - contentsList.Margins.Bottom;
            base.Add(contentsList);
            this.RefreshItemTypes();
            this.itemTypeList.ItemIndexChanged += (sender, e) => this.ShowContents(contentsList);
            base.Resize += (sender, e) => this.LayoutLists(contentsList);
            // The handler is attached before the index is set, so this assignment runs
            // ShowContents for the first row; on an empty stockpile ShowContents just clears the
            // right list.
            this.itemTypeList.ItemIndex = 0;
		}

		private void RefreshItemTypes()
		{
            this.itemTypeList.Items.Clear();
            this.itemIds = new List<string>();
			ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            Dictionary<string, ItemDef> itemDefs = GnomanEmpire.Instance.GameDefs.ItemDefs;
            foreach (string itemID in itemDefs.Keys)
			{
                // Storage item types are skipped unless they are transport containers, ammo
                // containers, or corpses or limbs; every other type goes on to the count check.
                if (itemSettings.IsStorage(itemID))
				{
                    if (!itemSettings.IsTransportContainer(itemID) && !itemSettings.IsAmmoContainer(itemID) && !itemSettings.IsCorpseOrLimb(itemID))
					{
						continue;
					}
				}
                // A type gets a row only if the stockpile returns a dictionary whose lists hold at
                // least one item in total; a null or all-empty result adds nothing.
                Dictionary<string, List<Item>> itemsByMaterial = this.stockpile.ItemsByItemID(itemID);
				if (itemsByMaterial != null)
				{
                    int count = 0;
					foreach (KeyValuePair<string, List<Item>> entry in itemsByMaterial)
					{
						count += entry.Value.Count;
					}
					if (count != 0)
					{
                        this.itemIds.Add(itemID);
                        this.itemTypeList.Items.Add(string.Format("$(2137)", count, Item.GroupName(itemID)));
					}
				}
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();
            this.RefreshItemTypes();
            // Passing through InvalidIndex makes the following assignment of 0 a real change, so
            // ShowContents reruns against the freshly rebuilt itemIds even when row 0 was already
            // selected.
            this.itemTypeList.ItemIndex = ListBox.InvalidIndex;
            this.itemTypeList.ItemIndex = 0;
		}

        /// <summary>
        /// An ItemIndex of -1, or one past the rows (an empty stockpile), leaves the right list empty.
        /// </summary>
        private void ShowContents(Game.GUI.Controls.ListBox contentsList)
		{
            contentsList.Items.Clear();
            if (this.itemTypeList.ItemIndex == ListBox.InvalidIndex || this.itemTypeList.ItemIndex >= this.itemIds.Count)
			{
				return;
			}
            string itemID = this.itemIds[this.itemTypeList.ItemIndex];
            Dictionary<string, List<Item>> itemsByMaterial = this.stockpile.ItemsByItemID(itemID);
			if (itemsByMaterial == null)
			{
				return;
			}
			// Corpses and limbs collapse into one row with the summed count; other types get one
			// row per dictionary key whose list is non-empty, named from that key.
			if (GnomanEmpire.Instance.GameDefs.ItemSettings.IsCorpseOrLimb(itemID))
			{
                int count = 0;
				foreach (KeyValuePair<string, List<Item>> entry in itemsByMaterial)
				{
					count += entry.Value.Count;
				}
                contentsList.Items.Add(string.Format("$(2137)", count, Item.GroupName(itemID)));
			}
			else
			{
				foreach (KeyValuePair<string, List<Item>> entry in itemsByMaterial)
				{
					if (entry.Value.Count != 0)
					{
                        contentsList.Items.Add(string.Format("$(2137)", entry.Value.Count, Item.Name(itemID, entry.Key, null)));
					}
				}
			}
		}

        private void LayoutLists(Game.GUI.Controls.ListBox contentsList)
		{
            // On resize both lists get the same width, which is half the client width less
            // itemTypeList's horizontal margins; Top is kept as SetupPanel set it.
            int width = this.ClientWidth / 2 - this.itemTypeList.Margins.Horizontal;
            this.itemTypeList.Width = width;
            contentsList.Left = this.itemTypeList.Left + width + this.itemTypeList.Margins.Right + contentsList.Margins.Left;
            contentsList.Width = width;
            int height = this.ClientHeight - this.itemTypeList.Margins.Vertical;
            this.itemTypeList.Height = height;
            contentsList.Height = height;
		}
	}
}
