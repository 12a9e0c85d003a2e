using GameLibrary;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    /// <summary>
    /// Items of one quality grouped by material ID; Contains checks make each list hold an item at
    /// most once.
    /// </summary>
    public sealed class ItemsByMaterial
    {
        private Dictionary<string, List<Item>> items;

        ///<summary>
        ///Constructor, sets all members to default values.
        ///</summary>
        public ItemsByMaterial()
        {
            items = new Dictionary<string, List<Item>>();
        }

        ///<summary>
        ///Get dictionary item
        ///</summary>
        public Dictionary<string, List<Item>> Items
        {
            get { return items; }
            set { items = value; }
        }

        ///<summary>
        ///Adds an item to the stocks. The time complexity of this function is O(n).
        ///</summary>
        public void AddItem(Item item)
        {
            this.AddItem(item, item.MaterialID);
        }

        ///<summary>
        ///Adds an item to the stocks. The time complexity of this function is O(n).
        ///</summary>
        ///<param name="materialID">Add a material in the ItemsByMaterial dictionary</param>
        public void AddItem(Item item, string materialID)
        {
            List<Item> itemlist = null;
            if (!items.TryGetValue(materialID, out itemlist))
            {
                itemlist = new List<Item>();
                items[materialID] = itemlist;
            }
            // Skips duplicates, at a linear cost in the list length.
            if (!itemlist.Contains(item))
            {
                itemlist.Add(item);
            }
        }

        ///<summary>
        ///Adds an empty entry for a material to the stocks. The time complexity of this function is O(1).
        ///</summary>
        ///<param name="materialID">Add a material in the ItemsByMaterial dictionary</param>
        public void AddItem(string materialID)
        {
            List<Item> itemlist = null;

            if (!items.TryGetValue(materialID, out itemlist))
            {
                itemlist = new List<Item>();
                items[materialID] = itemlist;
            }
        }

        ///<summary>
        ///Removes an item from the stocks. The time complexity of this function is O(n).
        ///</summary>
        ///<returns>True if the stocks contained the item.</returns>
        public bool RemoveItem(Item item)
        {
            List<Item> itemlist = null;
            // Uses the item's current MaterialID, so an item whose material changed after adding
            // is not found.
            if (items.TryGetValue(item.MaterialID, out itemlist))
            {
                return itemlist.Remove(item);
            }

            return false;
        }

        ///<summary>
        ///Finds the (closest) items in the stocks relative to some internal navpath system.
        ///</summary>
        ///<returns>The desired list of items, possibly empty.</returns>
        ///<param name="pos">World coordinates, is used to calculate the closest items.</param>
        ///<param name="quantity">Amount of items wanted.</param>
        ///<param name="materialID"> The name of the material </param>
        public List<Item> FindClosestItems(Vector3 pos, uint quantity, string materialID, bool prioritizeQuality = false, bool prioritizeValue = false)
        {
            List<Item> itemlist = new List<Item>();
            //Find every item in the stocks
            if (materialID == Map.ANY)
            {
                List<List<Item>> lists = new List<List<Item>>();
                foreach (var entry in items)
                {
                    List<Item> newItemList = new List<Item>();
                    ExistingWorkOnly(pos, entry.Value, quantity, ref newItemList, prioritizeQuality, prioritizeValue);
                    // Only materials that can supply the full quantity qualify; with quantity 0
                    // every non-empty material qualifies.
                    if (newItemList.Count > 0 && newItemList.Count >= quantity)
                    {
                        lists.Add(newItemList);
                    }
                }

                // Closest appliable item
                float min = float.MaxValue;
                foreach (var list in lists)
                {
                    // Closeness is judged by the first item in each list, which is the best match
                    // under the chosen sort order.
                    float newsq = Map.DistanceSquaredWithBias(list[0].Position, pos);
                    if (newsq < min)
                    {
                        min = newsq;
                        itemlist = list;
                    }
                }
            }
            else
            {
                ExistingWorkOnly(pos, materialID, quantity, ref itemlist, prioritizeQuality, prioritizeValue);
            }

            return itemlist;
        }

        private void ExistingWorkOnly(Vector3 pos, string materialID, uint quantity, ref List<Item> itemList, bool prioritizeQuality, bool prioritizeValue = false)
        {
            List<Item> itemsOfMaterial;
            if (items.TryGetValue(materialID, out itemsOfMaterial))
            {
                ExistingWorkOnly(pos, itemsOfMaterial, quantity, ref itemList, prioritizeQuality, prioritizeValue);
            }
        }

        /// <summary>
        /// Fills itemList with unclaimed items in the same nav graph as pos, in sort order,
        /// stopping once quantity is reached.
        /// </summary>
        private void ExistingWorkOnly(Vector3 pos, List<Item> itemsOfMaterial, uint quantity, ref List<Item> itemList, bool prioritizeQuality, bool prioritizeValue = false)
        {
            var map = GnomanEmpire.Instance.Map;
            var cellPosition = map.GetCell(pos);

            // A position off the nav graph can reach nothing, so the list stays as given.
            if (cellPosition.NavGraphNode == null)
                return;

            var navGraphId = cellPosition.NavGraphNode.NavGraphID;

            var sortedItems = GetSortedItems(pos, itemsOfMaterial, prioritizeQuality, prioritizeValue);

            foreach (var item in sortedItems)
            {
                if (!item.Claimed)
                {
                    var itemCell = item.Cell();
                    if (itemCell.NavGraphNode != null)
                    {
                        if (itemCell.NavGraphNode.NavGraphID == navGraphId)
                        {
                            // Items in a cell that suffocates or has lava are skipped unless the
                            // searcher's own cell already has one of these.
                            if (cellPosition.WillSuffocate() || (cellPosition.HasLava() || ((!itemCell.WillSuffocate() && !itemCell.HasLava()))))
                            {
                                itemList.Add(item);
                                if (itemList.Count >= quantity)
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private IOrderedEnumerable<Item> GetSortedItems(Vector3 pos, List<Item> itemsOfMaterial, bool prioritizeQuality, bool prioritizeValue = false)
        {
            // Value beats quality when both flags are set; distance only breaks ties.
            if (prioritizeValue)
                return itemsOfMaterial.OrderByDescending(item => item.Value()).ThenBy(item => Map.DistanceSquaredWithBias(item.Position, pos));
            if (prioritizeQuality)
                return itemsOfMaterial.OrderByDescending(item => item.Quality).ThenBy(item => Map.DistanceSquaredWithBias(item.Position, pos));
            return itemsOfMaterial.OrderBy(item => Map.DistanceSquaredWithBias(item.Position, pos));
        }

        /// <summary>
        /// Same filter as ExistingWorkOnly but in stored order, without sorting by distance.
        /// </summary>
        private void ExistingWork(Vector3 pos, string materialID, uint quantity, ref List<Item> itemList)
        {
            var map = GnomanEmpire.Instance.Map;
            var cellPosition = map.GetCell(pos);

            if (cellPosition.NavGraphNode == null)
                return;

            var navGraphId = cellPosition.NavGraphNode.NavGraphID;

            List<Item> itemsOfMaterial;
            if (items.TryGetValue(materialID, out itemsOfMaterial))
            {
                foreach (var item in itemsOfMaterial)
                {
                    if (!item.Claimed)
                    {
                        var itemCell = item.Cell();
                        if (itemCell.NavGraphNode != null)
                        {
                            if (itemCell.NavGraphNode.NavGraphID == navGraphId)
                            {
                                if (cellPosition.WillSuffocate() || (cellPosition.HasLava() || ((!itemCell.WillSuffocate() && !itemCell.HasLava()))))
                                {
                                    itemList.Add(item);
                                    if (itemList.Count >= quantity)
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        ///<summary>
        ///Gets number of items of a material which are in stocks
        ///</summary>
        public int QuantityInStock(string materialID)
        {
            if (materialID == Map.ANY)
            {
                int sum = 0;
                foreach (var itemlist in items)
                {
                    sum += itemlist.Value.Count;
                }
                return sum;
            }

            List<Item> value;
            if (items.TryGetValue(materialID, out value))
            {
                return value.Count;
            }

            return 0;
        }

        ///<summary>
        ///Checks if there are items in the stocks.
        ///</summary>
        ///<returns>True if there are as many items in stocks as wanted.</returns>
        ///<param name="pos">World coordinates, is used to determine to which navgraphs the items will be possible got in.</param>
        ///<param name="quantity">Amount of items wanted.</param>
        ///<param name="materialID">Name of the material.</param>
        public bool AreItemsAvailable(Vector3 pos, uint quantity, string materialID)
        {
            var map = GnomanEmpire.Instance.Map;
            var cellPosition = map.GetCell(pos);

            if (cellPosition.NavGraphNode == null)
                return false;

            var navGraphId = cellPosition.NavGraphNode.NavGraphID;
            List<Item> itemList = new List<Item>();

            //Find every item in the stocks
            if (materialID == Map.ANY)
            {
                // Each material is checked alone; enough items spread across several materials
                // still gives false.
                foreach (var entry in items)
                {
                    if (AreItemsAvailable(pos, quantity, entry.Key))
                        return true;
                }
            }
            else
            {
                this.ExistingWork(pos, materialID, quantity, ref itemList);
            }

            // For NONE itemList is still empty here, so a nonzero quantity falls through to false.
            if (itemList.Count < quantity)
                return false;

            // Repeats the reachability filter that ExistingWork already applied, so it counts the
            // same items.
            int counter = 0;
            foreach (var item in itemList)
            {
                var itemCell = item.Cell();
                if (itemCell.NavGraphNode != null)
                {
                    if (itemCell.NavGraphNode.NavGraphID == navGraphId)
                    {
                        if (cellPosition.WillSuffocate() || (cellPosition.HasLava() || ((!itemCell.WillSuffocate() && !itemCell.HasLava()))))
                        {
                            if (++counter >= quantity)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool IsItemInStocks(Item item)
        {
            List<Item> itemlist = null; 
            if (items.TryGetValue(item.MaterialID, out itemlist))
            {
                return itemlist.Contains(item);
            }

            return false;
        }
    }
}
