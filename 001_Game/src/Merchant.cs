using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using GameLibrary;
namespace Game
{
    /// <summary>
    /// A visiting trader bound to at most one market stall. It is registered with the region's
    /// night-start event from OnSpawn or OnSerializationComplete, and unregistered in OnDelete, so
    /// each live merchant holds exactly one subscription.
    /// </summary>
    public sealed class Merchant : Character
    {
        #region == Private Data Members ==

        //Where the merchant spawns and leaves the region
        private Vector3 m_CampPosition;

        //Gets set true when all goods are brought
        //When true, the merchant returns to camp position
        private bool m_MerchantLeaving;

        //The trade day that this merchant was spawned
        private uint m_SpawnDay;

        //The market stall that this merchant is associated with
        //Unsaved
        private MarketStall m_MarketStall;

        //Used for save/load, the market stall id that this merchant trades at (or zero if not yet decided)
        private uint m_MarketStallID;

        //The goods that this merchant trades
        private MerchantGoods m_TradeGoods;

        #endregion

        #region == Constructors/Loading/Saving ==

        public Merchant(Vector3 position, RaceClassDef raceClass, uint factionID) :
            base(position, raceClass, factionID)
        {
            m_CampPosition = position;
            m_MerchantLeaving = false;
            m_MarketStall = null;
            m_MarketStallID = GameEntity.INVALID;

            //We're just going to use the class trade properties
            m_TradeGoods = new MerchantGoods(raceClass.TradeGoods, raceClass.TradeModifiers);
        }

        /// <summary>
        /// Read order must match the write order in Serialize: camp X, Y, Z, leaving flag, spawn
        /// day, stall id, then goods.
        /// </summary>
        public Merchant(System.IO.BinaryReader reader, GameEntityManager entMan) :
            base(reader, entMan)
        {
            //Load persisted data members
            m_CampPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            m_MerchantLeaving = reader.ReadBoolean();
            m_SpawnDay = reader.ReadUInt32();
            m_MarketStall = null; //Will get proper reference later
            m_MarketStallID = reader.ReadUInt32();

            //Load the merchant goods
            m_TradeGoods = new MerchantGoods(reader, entMan);
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            //Load in the market stall if possible
            if (m_MarketStallID != GameEntity.INVALID)
            {
                // The stall is resolved by id only after every entity has loaded. If the entity is
                // missing or not a MarketStall, the reference stays null.
                m_MarketStall = GnomanEmpire.Instance.EntityManager.Entity(m_MarketStallID) as MarketStall;
            }

            //If the save version is pre-change, we want to regen the goods
            if (GnomanEmpire.Instance.LoadingSaveVersion < GameConstants.TRADERS_COMPLETE_SAVE_VERSION)
            {
                // Saves older than the trader-complete version get fresh rates, and any trade in
                // progress is cancelled on both sides. This applies only to goblin factions.
                Faction fact = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID);
                if (fact is GoblinFaction)
                {
                    m_TradeGoods.RegenerateRates(RaceClassDef.TradeModifiers);
                    m_TradeGoods.CancelTrade();
                    if (m_MarketStall != null)
                        m_MarketStall.CancelTrade();
                }
            }

            //Register with the night start event
            Game.Region reg = GnomanEmpire.Instance.Region;
            // Loading does not go through OnSpawn, so the night-start subscription must be made
            // again here.
            reg.OnNightStart = (NightStartEventHandler)Delegate.Combine(reg.OnNightStart, new NightStartEventHandler(OnNightStart));
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);

            //Save all persisted entity data
            writer.Write(m_CampPosition.X);
            writer.Write(m_CampPosition.Y);
            writer.Write(m_CampPosition.Z);
            writer.Write(m_MerchantLeaving);
            writer.Write(m_SpawnDay);

            //Save the market stall ID, or invalid if there is none
            if (m_MarketStall == null)
                writer.Write(GameEntity.INVALID);
            else 
                writer.Write(m_MarketStall.ID);

            //Save the merchant goods
            m_TradeGoods.Serialize(writer);
        }
        #endregion

        #region == Properties ==

        public override int TypeID()
        {
            return (int)GameEntityType.Merchant;
        }

        //Whether the merchant is ready to leave
        public bool ReadyToLeave
        {
            get
            {
                return m_MerchantLeaving;
            }
        }

        //The market stall the merchant trades at - will likely be NULL
        public MarketStall MarketStall
        {
            get
            {
                return m_MarketStall;
            }
        }

        public List<AvailableGood> AvailableGoods
        {
            get
            {
                return m_TradeGoods.AvailableGoods;
            }
        }

        public List<AvailableGood> OfferedGoods
        {
            get
            {
                return m_TradeGoods.OfferedGoods;
            }
        }

        //The goods that the merchant can buy - by id with rate
        public Dictionary<string, float> BuyRates
        {
            get
            {
                return m_TradeGoods.BuyRates;
            }
        }

        //The goods that the merchant offers - by id with rate
        public Dictionary<string, float> SellRates
        {
            get
            {
                return m_TradeGoods.SellRates;
            }
        }

        public uint OfferAmount
        {
            get
            {
                return m_TradeGoods.OfferAmount;
            }
        }

        public MerchantGoods TradeGoods
        {
            get
            {
                return m_TradeGoods;
            }
        }

        #endregion

        #region == Public Methods ==

        public override void OnSpawn()
        {
            base.OnSpawn();

            //Set spawn day
            m_SpawnDay = GnomanEmpire.Instance.Region.Day;

            //Register with the night start event
            Game.Region reg = GnomanEmpire.Instance.Region;
            reg.OnNightStart = (NightStartEventHandler)Delegate.Combine(reg.OnNightStart, new NightStartEventHandler(OnNightStart));
        }

        public override void OnDelete()
        {
            base.OnDelete();

            //Remove from market stall
            SetMarketStall(null);

            //Remove from night start event
            Game.Region reg = GnomanEmpire.Instance.Region;
            // Delegate.Remove matches on the same target and method, so a new delegate instance
            // still unsubscribes this merchant.
            reg.OnNightStart = (NightStartEventHandler)Delegate.Remove(reg.OnNightStart, new NightStartEventHandler(OnNightStart));
        }

        //Pathing is overridden for merchants, and when the merchant arrives at their
        //camp position while leaving, they are "gone"
        public override void MoveTo(Vector3 position, bool stopPathing = false)
        {
            base.MoveTo(position, stopPathing);

            //If we're at out "exit" position, we're "gone"
            if (m_MerchantLeaving)
            {
                // Departure triggers only on an exact position match with the camp after a move,
                // and only once the leaving flag is set.
                if (Position == m_CampPosition)
                {
                   LeftRegion();
                }
            }
        }

        //Sets our market stall, which is NULL for no market stall
        public void SetMarketStall(MarketStall marketStall)
        {
            //If we already have a market stall, remove us from it
            if (m_MarketStall != null)
            {
                // The field is cleared before calling SetMerchant(null), so any call from the
                // stall back into this merchant sees it as already unassigned.
                MarketStall oldStall = m_MarketStall;
                m_MarketStall = null;
                oldStall.SetMerchant(null);
            }

            //Assign to new market stall
            m_MarketStall = marketStall;
            if (m_MarketStall != null)
            {
                m_MarketStall.SetMerchant(this);
                PathToMarketStall();
            }
        }

        //Determines if the merchant is at their market stall
        public bool IsAtMarketStall()
        {
            if (m_MarketStall == null)
                return false;

            // This reports whether the stall currently has a merchant present. It does not check
            // this merchant's own position.
            return m_MarketStall.HasMerchant;
        }

        public bool IsHeadingToMarketStall()
        {
            if (m_MarketStall == null)
                return false;
            
            GnomanEmpire.Instance.GameDefs.WorkshopDef(m_MarketStall.WorkshopID);

            // True when the current pathing target is the stall's craft position.
            return DesiredPosition == m_MarketStall.CraftPos();
        }

        public bool PathToMarketStall()
        {
            if (m_MarketStall == null)
                return false;

            GnomanEmpire.Instance.GameDefs.WorkshopDef(m_MarketStall.WorkshopID);
            return PathTo(m_MarketStall.CraftPos());
        }

        //Do we have the camp position as our target?
        public bool IsLeaving()
        {
            if (!m_MerchantLeaving)
                return false;

            return DesiredPosition == m_CampPosition;
        }

        //Path to the tent, and then finally, DESPAWN!
        public bool PathToExit()
        {
            //We say we're going to camp, unless we're at trade at the market stall!
            bool continuePathing = false;
            // A merchant still trading at its stall does not leave yet. It returns true so the
            // caller treats the job as done for now.
            if (m_MarketStall == null || !m_MarketStall.Trading)
            {
                //Path to the tent
                if (!PathTo(m_CampPosition))
                {
                    //We failed to path to the camp position
                    //We must have moved, find the world entry point instead
                    Vector3 worldEntryLocation = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID).FindRegionEntryPosition();
                    // -Vector3.One marks "no entry position found". In that case the camp is kept
                    // and pathing continues as true.
                    if (worldEntryLocation != -Vector3.One)
                    {
                        // The camp is moved to the faction's region entry point, so arriving there
                        // ends the visit.
                        m_CampPosition = worldEntryLocation;
                        return PathTo(m_CampPosition);
                    }
                }
                continuePathing = true;
            }

            //If this is still true, we're "NOT" leaving, and we "complete" our job
            return continuePathing;
        }

        public bool FindNewMarketStall()
        {
            //List of valid market stalls
            List<MarketStall> validStalls = new List<MarketStall>();

            //Search for all valid market stalls
            List<Workshop> workshops = GnomanEmpire.Instance.Fortress.Workshops;
            foreach (Workshop workshop in workshops)
            {
                //If this is a market stall
                MarketStall marketStall = workshop as MarketStall;
                if (marketStall != null)
                {
                    //If there is no merchant
                    if (marketStall.Merchant == null)
                    {
                        // Only stalls without an assigned merchant qualify, so two merchants never
                        // share a stall.
                        validStalls.Add(marketStall);
                    }
                }
            }

            //If none are valid, we didn't find one
            if (validStalls.Count() == 0)
                return false;

            //Pick a random spot from the valid stalls
            SetMarketStall(validStalls[GnomanEmpire.Instance.Rand.Next(validStalls.Count)]);
            return true;
        }

        public int OfferGood(int index, int quantity = 1)
        {
            return m_TradeGoods.OfferGood(index, quantity);
        }

        public int RetractGood(int index, int quantity = 1)
        {
            return m_TradeGoods.RetractGood(index, quantity);
        }

        /// <summary>
        /// Requires an assigned stall; m_MarketStall must not be null here.
        /// </summary>
        public void SpawnGoods()
        {
            //Determine where to spawn the item
            Vector3 position = m_MarketStall.NewItemPos();

            //Spawn actual goods
            m_TradeGoods.SpawnGoods(position);

            //If leaving, path to tent first
            if (m_MerchantLeaving)
            {
                // A leaving merchant sets off for camp only after its goods are placed.
                PathToExit();
            }
        }

        public float BuyRate(string itemID)
        {
            return m_TradeGoods.BuyRate(itemID);
        }

        public float SellRate(string itemID)
        {
            return m_TradeGoods.SellRate(itemID);
        }

        #endregion

        #region == Private Methods ==

        void OnNightStart(object sender, EventArgs e)
        {
            // Both values are uint. If the region day were ever below the spawn day, the
            // subtraction would wrap to a large value and meet the threshold. For example, with a
            // stay duration of 3, a merchant spawned on day 5 leaves at the night start of day 8.
            if (GnomanEmpire.Instance.Region.Day - m_SpawnDay >= GameConstants.TRADER_STAY_DURATION)
            {
                m_MerchantLeaving = true;
                PathToExit();
            }
        }

        #endregion
    }
}
