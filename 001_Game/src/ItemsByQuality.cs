using GameLibrary;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    /// <summary>
    /// Stock index keyed first by quality, then by material; each list holds the items themselves.
    /// </summary>
    public sealed class ItemsByQuality
    {
        private Dictionary<ItemQuality, ItemsByMaterial> items;

        public ItemsByQuality()
        {
            items = new Dictionary<ItemQuality, ItemsByMaterial>();
        }

        public Dictionary<ItemQuality, ItemsByMaterial> Items
        {
            get { return items; }
        }

        public void AddItem(Item item)
        {
            this.AddItem(item, item.Quality, item.MaterialID);
        }

        ///<summary>
        ///Adds an item to the stocks.
        ///</summary>
        public void AddItem(Item item, ItemQuality itemQuality, string materialID)
        {
            ItemsByMaterial byMaterial = null;
            // The quality bucket is created on first use, so callers never need to pre-register a
            // quality.
            if (!items.TryGetValue(itemQuality, out byMaterial))
            {
                byMaterial = new ItemsByMaterial();
                items[itemQuality] = byMaterial;
            }
            byMaterial.AddItem(item, materialID);
        }

        ///<summary>
        ///Adds an empty entry for a quality and material to the stocks. The time complexity of this function is O(1).
        ///</summary>
        ///<param name="materialID">Add a material in the ItemsByMaterial dictionary</param>
        public void AddItem(ItemQuality itemQuality, string materialID)
        {
            ItemsByMaterial byMaterial = null;
            if (!items.TryGetValue(itemQuality, out byMaterial))
            {
                byMaterial = new ItemsByMaterial();
                items[itemQuality] = byMaterial;
            }
            byMaterial.AddItem(materialID);
        }

        ///<summary>
        ///Removes an item from the stocks. The time complexity of this function is O(n).
        ///</summary>
        ///<returns>True if the stocks contained the item.</returns>
        public bool RemoveItem(Item item)
        {
            // Looks the item up under its current Quality, so an item whose quality changed after
            // adding is not found and false is returned.
            ItemsByMaterial byMaterial = null;
            if (items.TryGetValue(item.Quality, out byMaterial))
            {
                return byMaterial.RemoveItem(item);
            }

            return false;
        }
        /// <summary>
        /// This function counts all the items that fulfil the criteria of quality and material. (altough you can give materialID=none to get all materials)
        /// </summary>
        /// <param name="quality"></param>
        /// <param name="materialID">pass Map.ANY to get all materials</param>
        /// <returns></returns>
        public int QuantityInStock(ItemQuality quality, string materialID)
        {
            // None acts as a wildcard over every quality bucket; materialID may also be
            // Map.ANY to count everything.
            if (quality == ItemQuality.Any)
            {
                int sum = 0;
                foreach (var itemsOfQ in items)
                {
                    sum += itemsOfQ.Value.QuantityInStock(materialID);
                }
                return sum;
            }

            ItemsByMaterial byMaterial = null;
            if (items.TryGetValue(quality, out byMaterial))
            {
                return byMaterial.QuantityInStock(materialID);
            }
            return 0;
        }

        /// <summary>
        /// This function returns all items of specific quality level. (atLeastQuality sets if we want all the items of this quality or higher)
        /// </summary>
        /// <param name="itemQuality"></param>
        /// <returns></returns>
        public ItemsByMaterial ItemsOfQuality(ItemQuality itemQuality, bool atLeastQuality = true)
        {
            // None returns every item regardless of atLeastQuality.
            if (itemQuality == ItemQuality.Any)
                return AllItems();

            if (atLeastQuality)
                return ItemsOfQualityOrHigher(itemQuality);

            ItemsByMaterial byMaterial = null;
            if (items.TryGetValue(itemQuality, out byMaterial))
            {
                return byMaterial;
            }
            // Null, not an empty set, when the exact quality has no bucket; callers must check for
            // it.
            return null;
        }

        /// <summary>
        /// This function returns all items of given quality level or higher, or, if quality=None, of every quality level
        /// </summary>
        /// <param name="itemQuality"></param>
        /// <returns></returns>
        public ItemsByMaterial ItemsOfQualityOrHigher(ItemQuality itemQuality)
        {
            // None is raised to Damaged, which assumes Damaged is the lowest real quality in the
            // enum order.
            if (itemQuality == ItemQuality.Any)
                itemQuality = ItemQuality.Poor;

            ItemsByMaterial itemsByMaterial = new ItemsByMaterial();
            foreach (var item in items)
            {
                // Relies on the enum ordering of ItemQuality so that >= means the same or better
                // quality.
                if (item.Key >= itemQuality)
                {
                    foreach (var itemsOfMaterial in item.Value.Items)
                    {
                        List<Item> itemlist;
                        if (itemsByMaterial.Items.TryGetValue(itemsOfMaterial.Key, out itemlist))
                        {
                            // Merges into a new list so a shared stock list is not altered.
                            itemsByMaterial.Items[itemsOfMaterial.Key] = itemsByMaterial.Items[itemsOfMaterial.Key].Concat(itemsOfMaterial.Value).ToList();
                        }
                        else
                        {
                            // The stock list itself is stored, not a copy, so changes to this
                            // result's first list per material reach the real stocks.
                            itemsByMaterial.Items.Add(itemsOfMaterial.Key, itemsOfMaterial.Value);
                        }
                    }
                }
            }
            return itemsByMaterial;
        }

        /// <summary>
        /// This function returns every item in the dictionary. The time complexity is O(n), depending on the amount of items in the whole dictionary.
        /// </summary>
        /// <returns></returns>
        public ItemsByMaterial AllItems()
        {
            // to all materials we are saying the bare minimum for quality is ItemQuality.None, that bring us all the Items.
            return ItemsOfQualityOrHigher(ItemQuality.Any);
        }
    }
}
