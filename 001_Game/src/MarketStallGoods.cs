/*
 * Tracks the goods a player offers at a market stall and the running value of that offer, then
 * carries out the trade by pulling matching unclaimed items out of fortress stock. Offers are
 * added with OfferNewItem and trimmed with RemoveItem or CheckOfferedItems, and each of these
 * recomputes the offer value from the merchant's buy rates. Trade picks concrete items and hands
 * them one by one to AddItemToTrade, which takes them out of the world and resets all trade state
 * once the expected count arrives. Saving writes trade items as entity IDs, and loading keeps
 * those IDs until OnSerializationComplete resolves them, so that call must follow loading before
 * the trade list is used.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;

namespace Game
{
    public sealed class MarketStallGoods
    {
        /// <summary>
        /// Starts with no offer; mTradeItemIDs stays null because it is only needed between loading
        /// and OnSerializationComplete.
        /// </summary>
        public MarketStallGoods()
        {
            mOfferedItems = new List<AvailableGood>();
            mTrading = false;
            mExpectedTradeItems = 0;
            mTradingItems = new List<Item>();
            mTradeItemIDs = null;
        }

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them: offered goods behind a count,
        /// offer amount, trading flag, expected count, then trade item IDs behind a count. A change
        /// to either method must be mirrored in the other.
        /// </summary>
        public MarketStallGoods(BinaryReader reader, GameEntityManager entMan)
        {
            var itemCount = reader.ReadInt32();
            mOfferedItems = new List<AvailableGood>(itemCount);

            for (int i = 0; i < itemCount; ++i)
            {
                mOfferedItems.Add(new AvailableGood(reader));
            }

            mYourOfferAmount = reader.ReadUInt32();
            mTrading = reader.ReadBoolean();
            mExpectedTradeItems = reader.ReadUInt32();

            itemCount = reader.ReadInt32();

            mTradeItemIDs = new List<uint>(itemCount);
            // Left empty here and filled from mTradeItemIDs in OnSerializationComplete, once the
            // entity manager can look the IDs up.
            mTradingItems = new List<Item>(itemCount);

            for (int i = 0; i < itemCount; ++i)
            {
                mTradeItemIDs.Add(reader.ReadUInt32());
            }
        }

        public List<AvailableGood> OfferedItems
        {
            get
            {
                return mOfferedItems;
            }
        }

        public uint YourOfferAmount
        {
            get
            {
                return mYourOfferAmount;
            }
        }

        public bool Trading
        {
            get
            {
                return mTrading;
            }
        }

        /// <summary>
        /// Resolves each stored ID through the entity manager and appends the result to
        /// mTradingItems in saved order; a result that is not an Item is added as null. The ID list
        /// is then discarded, so this runs once per load.
        /// </summary>
        public void OnSerializationComplete()
        {
            var entMan = GnomanEmpire.Instance.EntityManager;

            foreach (var id in mTradeItemIDs)
            {
                mTradingItems.Add(entMan.Entity(id) as Item);
            }

            mTradeItemIDs = null;
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mOfferedItems.Count);
            
            foreach (var itm in mOfferedItems)
            {
                itm.Serialize(writer);
            }

            writer.Write(mYourOfferAmount);
            writer.Write(mTrading);
            writer.Write(mExpectedTradeItems);

            // Trade items are stored by ID only, matching the ID read loop in the loading
            // constructor.
            writer.Write(mTradingItems.Count);

            foreach (var itm in mTradingItems)
            {
                writer.Write(itm.ID);
            }
        }

        /// <summary>
        /// If we already have a similar offer, it is added onto that one, else a new offer is added.
        /// This is because 'dropping' a product on the right quantity will offer multiple quantities in one go.
        /// Returns the index of the updated offer in the list, or 0 if a new offer was added.
        /// </summary>
        public int OfferNewItem(AvailableGood good, MerchantGoods merchantGoods, int quantity = 1)
        {
            // Matching uses AvailableGood.Equals, so an existing entry's quantity grows instead of
            // a duplicate entry being added.
            for (int i = 0; i < mOfferedItems.Count; ++i)
            {
                if (mOfferedItems[i].Equals(good))
                {
                    mOfferedItems[i].mQuantity += quantity;
                    CalculateYourAmount(merchantGoods);
                    return i;
                }
            }

            mOfferedItems.Add(new AvailableGood(good, quantity));
            CalculateYourAmount(merchantGoods);
            return 0;
        }

        /// <summary>
        /// Lowers the entry's quantity and removes the entry once it reaches zero or below, then
        /// reprices the offer. Returns the remaining quantity, which is zero or negative after a
        /// removal, and 0 for an out-of-range index. Example: an entry of 3 reduced by 5 leaves -2
        /// and is removed.
        /// </summary>
        public int RemoveItem(int itemIndex, MerchantGoods merchantGoods, int quantity = 1)
        {
            if (itemIndex < 0 || itemIndex >= mOfferedItems.Count)
                return 0;

            var good = mOfferedItems[itemIndex];

            good.mQuantity -= quantity;

            if (good.mQuantity <= 0)
                mOfferedItems.RemoveAt(itemIndex);

            CalculateYourAmount(merchantGoods);
            return good.mQuantity;
        }

        /// <summary>
        /// Sums buy rate times value times quantity over every offered good; starting at 0.5 before
        /// flooring rounds to the nearest whole amount. Example: a rate of 0.8, value 10 and
        /// quantity 3 give 24 + 0.5, floored to 24, while a raw 24.6 becomes 25.
        /// </summary>
        private void CalculateYourAmount(MerchantGoods merchantGoods)
        {
            float total = .5f;
            foreach (var good in mOfferedItems)
            {
                total += merchantGoods.BuyRate(good.ItemID) * good.Value() * good.mQuantity;
            }
            mYourOfferAmount = (uint)Math.Floor(total);
        }

        /// <summary>
        /// A trade needs at least one offered good and no trade already in progress.
        /// </summary>
        public bool CanTrade()
        {
            if (mTrading)
                return false;

            return mOfferedItems.Count > 0;
        }

        public bool Trade()
        {
            if (!CanTrade())
                return false;

            bool tradeMade = false;
            var stockManager = GnomanEmpire.Instance.Fortress.StockManager;

            int totalQuantity = 0;
            foreach (var good in mOfferedItems)
                totalQuantity += good.mQuantity;

            // AddItemToTrade compares against this count to know when the last item has arrived,
            // so it is set before any item is handed over.
            mExpectedTradeItems = (uint)totalQuantity;

            foreach (var good in mOfferedItems)
            {
                var stock = stockManager.ItemsByQuality(good.ItemID);
                var itemsByType = stock.ItemsOfQuality(good.Quality).Items;

                // Items are looked up by material within the stock of this item type and quality;
                // the while loop steps index past claimed items so only an unclaimed one is
                // traded.
                int index = 0;
                for (int i = 0; i < good.mQuantity; ++i)
                {
                    var item = itemsByType[good.MaterialID][index];
                    while (item.Claimed)
                    {
                        item = itemsByType[good.MaterialID][++index];
                    }

                    // A container drops its contents before it is handed to the trade.
                    if (item is StorageContainer)
                    {
                        (item as StorageContainer).DropAllItems();
                    }

                    if (AddItemToTrade(item))
                        tradeMade = true;
                }

                // AddItemToTrade clears mOfferedItems once the final item is added, which ends the
                // loop here.
                if (mOfferedItems.Count == 0)
                    break;
            }

            return tradeMade;
        }

        /// <summary>
        /// Resets every trade field and empties both the offer and the collected items.
        /// </summary>
        public void CancelTrade()
        {
            mTrading = false;
            mExpectedTradeItems = 0;
            mTradingItems.Clear();
            mOfferedItems.Clear();
            mYourOfferAmount = 0;
        }

        /// <summary>
        /// Records the item, detaches it from any container holding it, and removes it from the
        /// entity manager and the fortress. Returns true only for the call that brings the
        /// collected count up to mExpectedTradeItems, which then resets all trade state; earlier
        /// calls return false.
        /// </summary>
        public bool AddItemToTrade(Item item)
        {
            mTradingItems.Add(item);

            if (item.Parent is StorageContainer)
            {
                (item.Parent as StorageContainer).RemoveItem(item);
            }

            GnomanEmpire.Instance.EntityManager.DeleteEntity(item);

            GnomanEmpire.Instance.Fortress.RemoveItem(item);

            if (mTradingItems.Count == mExpectedTradeItems)
            {
                foreach (var delItem in mTradingItems)
                {
                    GnomanEmpire.Instance.EntityManager.DeleteEntity(delItem);
                }

                mTrading = false;
                mExpectedTradeItems = 0;
                mTradingItems.Clear();
                mOfferedItems.Clear();
                mYourOfferAmount = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prunes offers the stock can no longer supply near position. An offer fully covered by
        /// claimedItems is kept without a stock check, and any other offer whose whole quantity is
        /// not available is removed outright.
        /// </summary>
        public void CheckOfferedItems(Vector3 position, MerchantGoods merchantGoods, List<Item> claimedItems = null)
        {
            var stockManager = GnomanEmpire.Instance.Fortress.StockManager;

            int index = 0;
            while (index < mOfferedItems.Count)
            {
                var offeredItem = mOfferedItems[index];

                if (claimedItems != null)
                {
                    uint claimedQuantity = 0;
                    // Counts claimed items that match the offer on item type, material and
                    // quality.
                    foreach (var claimedItem in claimedItems)
                    {
                        if (offeredItem.ItemID == claimedItem.ItemID &&
                            offeredItem.MaterialID == claimedItem.MaterialID &&
                            offeredItem.Quality == claimedItem.Quality)
                        {
                            claimedQuantity += 1;
                        }
                    }

                    // This offer is in the claimed list, so at least one offer was accepted.
                    if (claimedQuantity >= offeredItem.mQuantity)
                    {
                        ++index;
                        continue;
                    }
                }

                if (stockManager.AreItemsAvailable(position, offeredItem.ItemID,
                    (uint)offeredItem.mQuantity, offeredItem.MaterialID, offeredItem.Quality))
                {
                    // index only advances when the entry stays; after a removal the next entry
                    // shifts into the same index, so nothing is skipped.
                    ++index;
                }
                else
                {
                    RemoveItem(index, merchantGoods, offeredItem.mQuantity);
                }
            }
        }

        private List<AvailableGood> mOfferedItems;
        /// <summary>
        /// mYourOfferAmount holds the rounded total from CalculateYourAmount and is zeroed whenever
        /// trade state is reset.
        /// </summary>
        private uint mYourOfferAmount;
        private bool mTrading;
        /// <summary>
        /// Number of items the current trade must collect before AddItemToTrade completes it.
        /// </summary>
        private uint mExpectedTradeItems;

        private List<Item> mTradingItems;
        /// <summary>
        /// Holds IDs only from loading until OnSerializationComplete, and is null otherwise.
        /// </summary>
        private List<uint> mTradeItemIDs;
    }
}
