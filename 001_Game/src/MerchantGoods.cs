/*
 * Holds one merchant's trade state: the goods it has, the goods moved into the current offer, and
 * per-item buy and sell rate multipliers. It is built either by rolling goods and rates from
 * definitions or by reading a saved stream in the same order Serialize writes it. OfferGood and
 * RetractGood move quantities between the two lists, merging into an equal entry when one exists,
 * and each move recomputes the offer amount from the sell rates. SpawnGoods turns the offer into
 * items or characters, CancelTrade returns it to the available list, and both then empty the offer
 * and zero the amount.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using GameLibrary;

namespace Game
{
	public sealed class MerchantGoods
	{
        /// <summary>
        /// Rounded sum of sell rate times value times quantity over the offered goods;
        /// UpdateOfferAmount recomputes it and it is set to zero after a spawn or cancel.
        /// </summary>
        private uint mOfferAmount;
		private List<AvailableGood> mAvailableGoods;
		private List<AvailableGood> mOfferedGoods;
		/// <summary>
		/// Only rates that differ from 1 are stored here; BuyRate and SellRate answer 1 for any
		/// item without an entry.
		/// </summary>
		private Dictionary<string, float> mBuyRates;
		private Dictionary<string, float> mSellRates;

        public MerchantGoods( TradeGood[] tradeGoods, TradeModifier[] tradeModifiers )
        {
            // The offer list starts empty, so the amount it is worth starts at zero.
            mOfferAmount = 0;

            GenerateGoods( tradeGoods );
            GenerateRates( tradeModifiers );
        }

        public MerchantGoods( BinaryReader reader, GameEntityManager entMan )
        {
            // Reads must follow Serialize's order exactly: available goods, offered goods, offer
            // amount, buy rates, then sell rates.
            int count = reader.ReadInt32();
            mAvailableGoods = new List<AvailableGood>( count );
            for ( int i = 0; i < count; ++i )
                mAvailableGoods.Add( new AvailableGood( reader ) );

            count = reader.ReadInt32();
            mOfferedGoods = new List<AvailableGood>( count );
            for ( int i = 0; i < count; ++i )
                mOfferedGoods.Add( new AvailableGood( reader ) );

            mOfferAmount = reader.ReadUInt32();

            count = reader.ReadInt32();
            mBuyRates = new Dictionary<string, float>( count );
            // Saves older than version 5 stored rate keys as integers, which Item.ConvertItemID
            // turns into string IDs; newer saves store the strings directly.
            if ( GnomanEmpire.Instance.LoadingSaveVersion < 5 )
            {
                // The indexer is used rather than Add, so two old IDs converting to the same key
                // leave the later rate instead of throwing.
                for ( int i = 0; i < count; ++i )
                    mBuyRates[ Item.ConvertItemID( reader.ReadInt32(), true ) ] = reader.ReadSingle();
            }
            else
            {
                for ( int i = 0; i < count; ++i )
                    mBuyRates[ reader.ReadString() ] = reader.ReadSingle();
            }

            count = reader.ReadInt32();
            mSellRates = new Dictionary<string, float>( count );
            if ( GnomanEmpire.Instance.LoadingSaveVersion < 5 )
            {
                for ( int i = 0; i < count; ++i )
                    mSellRates[ Item.ConvertItemID( reader.ReadInt32(), true ) ] = reader.ReadSingle();
            }
            else
            {
                for ( int i = 0; i < count; ++i )
                    mSellRates[ reader.ReadString() ] = reader.ReadSingle();
            }
        }

        public List<AvailableGood> AvailableGoods { get { return mAvailableGoods; } }
        public List<AvailableGood> OfferedGoods { get { return mOfferedGoods; } }
        public Dictionary<string, float> BuyRates { get { return mBuyRates; } }
        public Dictionary<string, float> SellRates { get { return mSellRates; } }
        public uint OfferAmount { get { return mOfferAmount; } }

        /// <summary>
        /// Each list and dictionary is preceded by its count so the reading constructor can size it
        /// and know how many entries to read; keys are always written as strings.
        /// </summary>
        public void Serialize( BinaryWriter writer )
        {
            writer.Write( mAvailableGoods.Count );
            foreach ( AvailableGood g in mAvailableGoods )
                g.Serialize( writer );
            writer.Write( mOfferedGoods.Count );
            foreach ( AvailableGood g in mOfferedGoods )
                g.Serialize( writer );
            writer.Write( mOfferAmount );
            writer.Write( mBuyRates.Count );
            foreach ( var r in mBuyRates )
            {
                writer.Write( r.Key );
                writer.Write( r.Value );
            }
            writer.Write( mSellRates.Count );
            foreach ( var r in mSellRates )
            {
                writer.Write( r.Key );
                writer.Write( r.Value );
            }
        }

        private void GenerateGoods( TradeGood[] tradeGoods )
        {
            Random rand = GnomanEmpire.Instance.Rand;

            mAvailableGoods = new List<AvailableGood>();
            mOfferedGoods = new List<AvailableGood>();

            foreach ( TradeGood good in tradeGoods )
            {
                // NextDouble returns a value in [0, 1), so a Chance of 0.25 passes about a quarter
                // of the time and a Chance of 1 always passes.
                if ( rand.NextDouble() <= good.Chance )
                {
                    // The upper bound of Next is exclusive, so the +1 makes Max inclusive: Min 2
                    // and Max 4 yield 2, 3 or 4. A Min of zero or less can roll an empty amount,
                    // which is skipped.
                    int amount = rand.Next( good.Min, good.Max + 1 );
                    if ( amount <= 0 )
                        continue;

                    // Goods with no item ID are recruits built from race and gender; all others are
                    // item stacks.
                    if ( good.ItemID == ItemDef.ITEMID_NONE )
                        mAvailableGoods.Add( new AvailableGood( good.RaceID, good.Gender, amount, good.FixedValue ) );
                    else
                        mAvailableGoods.Add( new AvailableGood( good.ItemID, good.MaterialID, good.Quality, amount, good.FixedValue ) );
                }
            }
        }

        private void GenerateRates( TradeModifier[] tradeModifiers )
        {
            mBuyRates = new Dictionary<string, float>();
            mSellRates = new Dictionary<string, float>();

            // first copy the defaults in
            foreach ( TradeModifier r in GnomanEmpire.Instance.GameDefs.CharacterSettings.DefaultTradeModifiers )
            {
                // A modifier of exactly 1 changes nothing, so it is not stored; Add throws if the
                // defaults list the same item twice.
                if ( r.BuyModifier != 1f )
                    mBuyRates.Add( r.ItemID, r.BuyModifier );
                if ( r.SellModifier != 1f )
                    mSellRates.Add( r.ItemID, r.SellModifier );
            }

            // With no custom modifiers the merchant keeps just the defaults.
            if ( tradeModifiers == null )
                return;

            // then overwrite with any custom rates
            foreach ( TradeModifier r in tradeModifiers )
            {
                // A custom rate of exactly 1 is skipped, so a default of 1.5 for the same item
                // stays 1.5 rather than being reset.
                if ( r.BuyModifier != 1f )
                {
                    if ( mBuyRates.ContainsKey( r.ItemID ) )
                        mBuyRates[ r.ItemID ] = r.BuyModifier;
                    else
                        mBuyRates.Add( r.ItemID, r.BuyModifier );
                }
                if ( r.SellModifier != 1f )
                {
                    if ( mSellRates.ContainsKey( r.ItemID ) )
                        mSellRates[ r.ItemID] = r.SellModifier;
                    else
                        mSellRates.Add( r.ItemID, r.SellModifier );
                }
            }
        }

        /// <summary>
        /// Repeats GenerateRates' steps on fresh dictionaries, discarding earlier rates. The offer
        /// amount is not recomputed here, so it reflects the old sell rates until the next offer
        /// change.
        /// </summary>
        public void RegenerateRates( TradeModifier[] tradeModifiers )
        {
            mBuyRates = new Dictionary<string, float>();
            mSellRates = new Dictionary<string, float>();
            foreach ( TradeModifier r in GnomanEmpire.Instance.GameDefs.CharacterSettings.DefaultTradeModifiers )
            {
                if ( r.BuyModifier != 1f )
                    mBuyRates.Add( r.ItemID, r.BuyModifier );
                if ( r.SellModifier != 1f )
                    mSellRates.Add( r.ItemID, r.SellModifier );
            }

            if ( tradeModifiers == null )
                return;

            foreach ( TradeModifier r in tradeModifiers )
            {
                if ( r.BuyModifier != 1f )
                {
                    if ( mBuyRates.ContainsKey( r.ItemID ) )
                        mBuyRates[ r.ItemID ] = r.BuyModifier;
                    else
                        mBuyRates.Add( r.ItemID, r.BuyModifier );
                }
                if ( r.SellModifier != 1f )
                {
                    if ( mSellRates.ContainsKey( r.ItemID ) )
                        mSellRates[ r.ItemID] = r.SellModifier;
                    else
                        mSellRates.Add( r.ItemID, r.SellModifier );
                }
            }
        }

        /// <summary>
        /// Returns the index in the offered list of the entry that received the quantity, or -1
        /// when the index is out of range.
        /// </summary>
        public int OfferGood( int index, int quantity = 1 )
        {
            if ( index < 0 || index >= mAvailableGoods.Count )
                return -1;

            AvailableGood good = mAvailableGoods[ index ];
            // The entry object is kept in good after removal, so it can still be compared with
            // offered entries and used to build a new one.
            good.mQuantity -= quantity;
            // An entry whose quantity falls to zero or below leaves the available list.
            if ( good.mQuantity <= 0 )
                mAvailableGoods.RemoveAt( index );

            // find the equivalent offer good
            for ( int i = 0; i < mOfferedGoods.Count; ++i )
            {
                // An offered entry that Equals the source good takes the extra quantity instead of
                // a second entry being added.
                if ( mOfferedGoods[ i ].Equals( good ) )
                {
                    mOfferedGoods[ i ].mQuantity += quantity;
                    UpdateOfferAmount();
                    return i;
                }
            }

            // With no match a new entry is appended, so its index is the last one.
            mOfferedGoods.Add( new AvailableGood( good, quantity ) );
            UpdateOfferAmount();
            return mOfferedGoods.Count - 1;
        }
		
        /// <summary>
        /// Mirrors OfferGood in the other direction and returns the index in the available list
        /// that received the quantity, or -1 for an out-of-range index.
        /// </summary>
        public int RetractGood( int index, int quantity = 1 )
        {
            if ( index < 0 || index >= mOfferedGoods.Count )
                return -1;

            AvailableGood good = mOfferedGoods[ index ];
            good.mQuantity -= quantity;
            if ( good.mQuantity <= 0 )
                mOfferedGoods.RemoveAt( index );

            // AddAvailableGood also recomputes the offer amount, which is needed because the
            // offered list just shrank.
            return AddAvailableGood( good, quantity );
        }

        /// <summary>
        /// Each entry is merged with its full quantity, matching or appending as AddAvailableGood
        /// does.
        /// </summary>
        public void AddAvailableGoods( List<AvailableGood> goods )
        {
            foreach ( AvailableGood good in goods )
            {
                AddAvailableGood( good, good.mQuantity );
            }
        }

        private int AddAvailableGood( AvailableGood good, int quantity )
        {
            // check for an equivalent
            for ( int i = 0; i < mAvailableGoods.Count; ++i )
            {
                if ( mAvailableGoods[ i ].Equals( good ) )
                {
                    mAvailableGoods[ i ].mQuantity += quantity;
                    UpdateOfferAmount();
                    return i;
                }
            }

            mAvailableGoods.Add( new AvailableGood( good, quantity ) );
            UpdateOfferAmount();
            return mAvailableGoods.Count - 1;
        }

        private void UpdateOfferAmount()
        {
            float newScore = 0f;
            foreach ( AvailableGood availGood in mOfferedGoods )
                newScore += SellRate( availGood.ItemID ) * availGood.Value() * availGood.mQuantity;
            // Math.Round uses banker's rounding by default, so a total of 2.5 becomes 2 and 3.5
            // becomes 4; for example one good of value 10, quantity 3 and sell rate 1.5 gives 45.
            mOfferAmount = ( uint ) Math.Round( newScore );
        }

        /// <summary>
        /// Spawns one item or character per unit of every offered good at the given position, then
        /// empties the offer; the available list is untouched.
        /// </summary>
        public void SpawnGoods( Vector3 newItemPos )
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            AIDirector director = GnomanEmpire.Instance.World.AIDirector;
            foreach ( AvailableGood good in mOfferedGoods )
            {
                for ( int i = 0; i < good.mQuantity; ++i )
                {
                    if ( good.IsItem() )
                    {
                        ItemDef itemDef = gameDefs.ItemDef( good.ItemID );
                        // Goods whose definition has the storage effect are made as storage
                        // containers; all other goods go through the plain item generator.
                        Item newItem = ( itemDef.HasEffect( ItemEffectType.Storage ) )
                            ? director.GenerateStorageContainer( newItemPos, good.ItemID, good.MaterialID, ItemQuality.Legendary )
                            : director.GenerateItem( newItemPos, good.ItemID, good.MaterialID, ItemQuality.Legendary );
                        // Items are generated as Legendary and then given the quality stored on
                        // the good.
                        newItem.Quality = good.Quality;
                        GnomanEmpire.Instance.Fortress.CreateItem( newItem );
                    }
                    else
                    {
                        // The returned character is not used, so a race with no matching class
                        // spawns nothing for that unit.
                        GenerateCharacter( newItemPos, good.RaceID, good.Gender );
                    }
                }
            }
            mOfferedGoods.Clear();
            mOfferAmount = 0;
        }

        public void CancelTrade()
        {
            // AddAvailableGood recomputes the amount while the offer is still full, so the clear
            // and reset below are what bring it back to zero.
            AddAvailableGoods( mOfferedGoods );
            mOfferedGoods.Clear();
            mOfferAmount = 0;
        }

        /// <summary>
        /// Takes the first class whose race matches, searching the neutral faction's squads in
        /// order, and returns null when none matches; the gender is applied after spawning.
        /// </summary>
        private Character GenerateCharacter( Vector3 pos, string raceID, GenderType gender )
        {
            Faction faction = GnomanEmpire.Instance.World.AIDirector.NeutralFaction;
            RaceClassDef classDef = null;
            foreach ( SquadDef squadDef in faction.FactionDef.Squads )
            {
                foreach ( RaceClassDef rClassDef in squadDef.Classes )
                {
                    if ( rClassDef.RaceID == raceID )
                    {
                        classDef = rClassDef;
                        break;
                    }
                }
                if ( classDef != null )
                    break;
            }
            if ( classDef == null )
                return null;

            Character character = faction.SpawnMember( pos, classDef, BehaviorType.None );
            character.History.SetGender( gender );
            return character;
        }

        /// <summary>
        /// Returns the stored buy multiplier for the item, or 1 when none was stored.
        /// </summary>
        public float BuyRate( string itemID )
		{
            float result;
            if ( mBuyRates.TryGetValue( itemID, out result ) )
                return result;
            return 1f;
		}
		
        /// <summary>
        /// Returns the stored sell multiplier, or 1 when none was stored; UpdateOfferAmount prices
        /// every offered good with it.
        /// </summary>
        public float SellRate( string itemID )
		{
            float result;
            if ( mSellRates.TryGetValue( itemID, out result ) )
                return result;
            return 1f;
		}
	}
}
