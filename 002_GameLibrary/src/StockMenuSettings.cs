/*
 * Loads stock menu definitions from XML as a tree of MenuItem nodes plus named groups of default
 * tracked item IDs, and merges other loaded sets into this one. A node with children is a
 * container matched by Text, and a node without children is a leaf matched by ItemID.
 * AddStockMenuSettings sends menus through AddMenuItemHelper, which recurses via
 * AddContainerHelper into matching containers. It sends tracked groups through
 * AddDefaultTrackedItemHelper. Both lists must be non-null on each object, which ParseXML
 * guarantees.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GameLibrary
{
    public sealed class StockMenuSettings
    {
        [ContentSerializer(FlattenContent = true, CollectionItemName = "MenuItem")]
        public List<StockMenuSettings.MenuItem> MenuItems;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "TrackedItems")]
        public List<StockMenuSettings.TrackedItem> DefaultTrackedItems;

        public StockMenuSettings()
        {
        }

        /// <summary>
        /// Example: existing Weapons &gt; Swords [Dagger] merged with Weapons &gt; Swords [Dagger,
        /// Sabre] walks into both matching containers and appends only the Sabre leaf.
        /// </summary>
        public void AddStockMenuSettings(StockMenuSettings newStockMenuSettings)
        {
            AddMenuItemHelper(this.MenuItems, newStockMenuSettings.MenuItems);
            AddDefaultTrackedItemHelper(newStockMenuSettings.DefaultTrackedItems);
        }

        /// <summary>
        /// Each new node is classified by its Children count, so Children must be non-null. A node
        /// with no children is always treated as a leaf, even if it has a Text caption.
        /// </summary>
        private void AddMenuItemHelper(List<StockMenuSettings.MenuItem> menuItems, List<StockMenuSettings.MenuItem> newMenus)
        { 
            foreach (StockMenuSettings.MenuItem newMenu in newMenus)
            {
                //Container
                if (newMenu.Children.Count > 0)
                {
                    AddContainerHelper(menuItems, newMenu);
                }
                //Leaf
                else
                {
                    AddLeafHelper(menuItems, newMenu);
                }
            }        
        }
        
        /// <summary>
        /// Only containers at the same list level are compared, so a leaf with the same Text never
        /// matches. On a match the new children merge recursively into the existing ones and the
        /// new container object itself is discarded. With no match it is appended whole, children
        /// included.
        /// </summary>
        private void AddContainerHelper(List<StockMenuSettings.MenuItem> menuItems, StockMenuSettings.MenuItem newMenu)
        {
            //Cannot have a container like this, ignore
            if (newMenu.Children.Count == 0)
                return;
            else
            {
                foreach (StockMenuSettings.MenuItem currentMenu in menuItems)
                {
                    if (currentMenu.Children.Count > 0)
                    {
                        if (currentMenu.Text == newMenu.Text)
                        {
                            AddMenuItemHelper(currentMenu.Children, newMenu.Children);
                            return;
                        }
                    }
                }

                menuItems.Add(newMenu);
            }
        }

        /// <summary>
        /// A childless node with no ItemID is dropped. A leaf whose ItemID already appears at this
        /// level is skipped and the existing entry is kept. The check does not look inside sibling
        /// containers, so the same ItemID can sit under different containers.
        /// </summary>
        private void AddLeafHelper(List<StockMenuSettings.MenuItem> menuItems, StockMenuSettings.MenuItem newMenu)
        {
            //Cannot have a leaf like this
            if (newMenu.ItemID == null)
                return;
            else
            {
                foreach (StockMenuSettings.MenuItem currentMenu in menuItems)
                {
                    if (currentMenu.ItemID == newMenu.ItemID)
                    {                        
                        return;
                    }
                }

                menuItems.Add(newMenu);
            }
        }

        /// <summary>
        /// Groups with the same Name merge by appending only missing IDs, so Ammo [A, B] plus Ammo
        /// [B, C] gives [A, B, C]. New groups are added as the same object, not a copy.
        /// </summary>
        private void AddDefaultTrackedItemHelper(List<StockMenuSettings.TrackedItem> newTrackedItems)
        {
            foreach (StockMenuSettings.TrackedItem newTrackedItem in newTrackedItems)
            {
                bool found = false;
                foreach (StockMenuSettings.TrackedItem trackedItem in this.DefaultTrackedItems)
                {
                    //Same Group, let's add the items
                    if (trackedItem.Name == newTrackedItem.Name)
                    {
                        foreach (string itemID in newTrackedItem.TrackedItemIDs)
                        {
                            if (!trackedItem.TrackedItemIDs.Contains(itemID))
                                trackedItem.TrackedItemIDs.Add(itemID);
                        }
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    this.DefaultTrackedItems.Add(newTrackedItem);
                }
            }
        }

        /// <summary>
        /// The root's MenuItem and TrackedItems children fill the two lists, and other element
        /// names are skipped. No resolver is set, so external DTDs or entities are not fetched.
        /// </summary>
        public static StockMenuSettings ParseXML(string path)
        {
            StockMenuSettings stockMenus = new StockMenuSettings();
            stockMenus.MenuItems = new List<MenuItem>();
            stockMenus.DefaultTrackedItems = new List<TrackedItem>();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "MenuItem":
                        stockMenus.MenuItems.Add(MenuItem.ParseXML(node));
                        break;
                    case "TrackedItems":
                        stockMenus.DefaultTrackedItems.Add(TrackedItem.ParseXML(node));
                        break;
                }

            }


            return stockMenus;
        }


        public sealed class MenuItem
        {
            [ContentSerializer(Optional = true)]
            public string Text;
            [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "MenuItem")]
            public List<StockMenuSettings.MenuItem> Children;
            [ContentSerializer(Optional = true)]
            public string ItemID;

            public MenuItem()
            {
            }

            /// <summary>
            /// Nested MenuItem elements are parsed recursively into Children, so nesting depth
            /// follows the file. If a node has both an ItemID and children, the merge code treats
            /// it as a container and never compares its ItemID.
            /// </summary>
            public static MenuItem ParseXML(XmlNode xmlNode)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Children = new List<StockMenuSettings.MenuItem>();

                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    switch (node.Name)
                    {                    
                        case "Text":
                            menuItem.Text = node.InnerText;
                            break;
                        case "MenuItem":
                            menuItem.Children.Add(ParseXML(node));
                            break;
                        case "ItemID":
                            menuItem.ItemID = node.InnerText;
                            break;
                    }
                }

                return menuItem;
            }
        }

        public sealed class TrackedItem
        {
            public string Name;
            [ContentSerializer(FlattenContent = true, CollectionItemName = "TrackedItemID")]
            public List<string> TrackedItemIDs;


            public TrackedItem()
            {
            }

            /// <summary>
            /// TrackedItemID elements are kept in file order, duplicates included. Name stays null
            /// if absent, and a null Name merges only with another null Name.
            /// </summary>
            public static TrackedItem ParseXML(XmlNode xmlNode)
            {
                TrackedItem trackedItem = new TrackedItem();
                trackedItem.TrackedItemIDs = new List<string>();

                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Name":
                            trackedItem.Name = node.InnerText;
                            break;
                        case "TrackedItemID":
                            trackedItem.TrackedItemIDs.Add(node.InnerText);
                            break;
                    }
                }

                return trackedItem;
            }
        }
    }
}
