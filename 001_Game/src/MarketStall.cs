using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

using Game.GUI;

namespace Game
{
    /// <summary>
    /// A workshop where the player trades with a visiting merchant. The merchant link is held both
    /// ways: this stall points to the merchant, and SetMerchant clears the old merchant's pointer
    /// back to the stall.
    /// </summary>
    public sealed class MarketStall : Workshop
    {
        #region Merchant
        /// <summary>
        /// The merchant may be null or even not exist on
        /// the map, so use ToCraftPos as the criteria for
        /// liveliness
        /// </summary>
        private Merchant mMerchant;
        /// <summary>
        /// Holds the merchant's entity ID between the serialization constructor and
        /// OnSerializationComplete, because the merchant entity may not exist yet while loading.
        /// GameEntity.INVALID means there was no merchant.
        /// </summary>
        uint mSerializedMerchant;
        #endregion

        #region Goods
        /// <summary>
        /// An aggregate object that handles operations
        /// that are the user's viewpoint.
        /// </summary>
        MarketStallGoods mGoods;
        #endregion

        #region Constructors
        /// <summary>
        /// Primary constructor
        /// </summary>
        /// <param name="pos">Position of the market stall</param>
        /// <param name="components">The components used to create the workshop</param>
        public MarketStall(Vector3 pos, List<Item> components)
            : base(pos, GnomanEmpire.Instance.GameDefs.WorkshopSettings.MarketStallID, components)
        {           
            // A new stall starts with no merchant, so HasMerchant and CanTrade are false until
            // SetMerchant is called.
            mMerchant = null;

            mGoods = new MarketStallGoods();
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="reader">Reader stream to read state from</param>
        /// <param name="entMan">The entity manager that owns the instance being created</param>
        public MarketStall(BinaryReader reader, GameEntityManager entMan) : base(reader, entMan)
        {
            mMerchant = null;
            // The read order must match Serialize: base state, merchant ID, then goods.
            mSerializedMerchant = reader.ReadUInt32();

            // The goods read their own block straight after the merchant ID, so they must stay
            // last in both Serialize and this constructor.
            mGoods = new MarketStallGoods(reader, entMan);
        }
        #endregion

        #region Accessors
        public Merchant Merchant { get { return mMerchant; } }
        /// <summary>
        /// A stored merchant only counts once it stands on CraftPos(). A merchant that is still
        /// walking to the stall, or has gone from the map, gives false here.
        /// </summary>
        public bool HasMerchant { get { return mMerchant != null ? mMerchant.Position == CraftPos() : false; } }
        public List<AvailableGood> OfferedItems { get { return mGoods.OfferedItems; } }
        public uint YourOfferAmount { get { return mGoods.YourOfferAmount; } }
        public bool Trading { get { return mGoods.Trading; } }
        #endregion

        #region Events
        /// <summary>
        /// When we finish serializing and everything exists, we get a notification
        /// to hookup to any entities that we need.
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            GameEntityManager gem = GnomanEmpire.Instance.EntityManager;
            // The entity lookup happens only here, after every entity is loaded. The "as" cast
            // leaves mMerchant null if the ID no longer names a Merchant.
            if (GameEntity.INVALID != mSerializedMerchant)
            {
                mMerchant = gem.Entity(mSerializedMerchant) as Merchant;
            }
            // Resets the cache so a second completion call cannot resolve the merchant again.
            mSerializedMerchant = GameEntity.INVALID;

            //
            // Resolve any referenced goods.
            //
            mGoods.OnSerializationComplete();
        }

        /// <summary>
        /// Write state to the given stream
        /// </summary>
        /// <param name="writer">Stream to write state to</param>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // A null merchant is written as GameEntity.INVALID, which OnSerializationComplete skips on
            // load.
            if (null == mMerchant)
            {
                writer.Write(GameEntity.INVALID);
            }
            else
            {
                writer.Write(mMerchant.ID);
            }

            //
            // Serialize our goods.
            //
            mGoods.Serialize(writer);
        }

        /// <summary>
        /// All entities need a type id
        /// </summary>
        /// <returns>Type ID</returns>
        public override int TypeID()
        {
            return (int)GameEntityType.MarketStall;
        }
        #endregion

        /// <summary>
        /// Clean up references when entity is deleted
        /// </summary>
        public override void OnDelete()
        {
            base.OnDelete();

            // Clears the merchant's pointer back to this stall, so the merchant is not left
            // pointing at a deleted stall.
            SetMerchant(null);
        }

        /// <summary>
        /// Convenience function to show the UI action for the market stall.
        /// </summary>
        public override void ShowBuildMenu()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new MarketStallUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        #region Merchant
        /// <summary>
        /// Marks the stall as "occupied" by the merchant.
        /// The merchant doesn't occupy the stall though.
        /// </summary>
        public void SetMerchant(Merchant merchant)
        {
            // mMerchant is set to null before calling oldMerchant.SetMarketStall(null). If that
            // call comes back into this stall, it then finds no merchant and does not loop.
            if (null != mMerchant)
            {
                //
                // Temp hold the old merchant.
                //
                Merchant oldMerchant = mMerchant;

                //
                // Clear our object.
                //
                mMerchant = null;

                //
                // It was valid, tell them we don't point to them anymore.
                //
                oldMerchant.SetMarketStall(null);
            }
            mMerchant = merchant;
        }
        #endregion

        #region Trading
        /// <summary>
        /// Adds a new item to the trading table of items
        /// that the player has selected to sell.
        /// </summary>
        /// <returns>The number of spaces left on the trade table.</returns>
        public int OfferNewItem(AvailableGood good, int quantity = 1)
        {
            // This needs a merchant. mMerchant is dereferenced with no null check, so callers must
            // make sure one is set first.
            return mGoods.OfferNewItem(good, mMerchant.TradeGoods, quantity);
        }
        /// <summary>
        /// Removes an item from the trading table of items the player has selected.
        /// </summary>
        /// <param name="itemIndex">Index into the OfferedItems list</param>
        /// <returns>Number of items left on the offering table.</returns>
        public int RemoveItem(int itemIndex, int quantity = 1)
        {
            // As with OnNewItem, this dereferences mMerchant without a null check.
            return mGoods.RemoveItem(itemIndex, mMerchant.TradeGoods, quantity);
        }
        /// <summary>
        /// Is it legal to fire the trade?
        /// </summary>
        /// <returns></returns>
        public bool CanTrade()
        {
            // The trade is refused when there is no merchant, or when the player's offer is below
            // the merchant's asking amount. For example, an offer of 40 against an asking amount
            // of 50 fails. Only after both checks pass do the goods make their own check.
            if (null == mMerchant || mGoods.YourOfferAmount < mMerchant.OfferAmount)
            {
                return false;
            }
            else
            {
                return mGoods.CanTrade();
            }
        }
        /// <summary>
        /// The player changed their mind and wants their items back. No harm no foul.
        /// </summary>
        public void CancelTrade()
        {
            mGoods.CancelTrade();
        }
        /// <summary>
        /// The player is done changing their mind and wants to initiate the
        /// good trade now. Gnomes offer both physical items as well as potential
        /// buyer types.
        /// </summary>
        public void Trade()
        {
            // The merchant spawns goods only when the goods report that the trade went through.
            if (mGoods.Trade())
            {
                mMerchant.SpawnGoods();
            }
        }

        /// <summary>
        /// Ask the merchant for an item to add to their inventory.
        /// </summary>
        /// <param name="item">Which item for the merchant to sell.</param>
        public void AddItemToTrade(Item item)
        {
            if (mGoods.AddItemToTrade(item))
            {
                mMerchant.SpawnGoods();
            }
        }
        #endregion

        /// <summary>
        /// Remove all items that are no longer in our outbound list, or are not stockpiled.
        /// </summary>
        public void CheckOfferedItems()
        {
            // This dereferences mMerchant, so it requires a merchant to be present.
            mGoods.CheckOfferedItems(Position, mMerchant.TradeGoods, null);
        }
    }
}
