/*
 * Keeps an index of every registered item by item ID, quality and material, keeps the map's
 * stockpiles by numeric ID, and builds the hauling jobs that move items into stockpiles. AddItem,
 * RemoveItem and StockStateChanged keep two parallel item-ID dictionaries in step: one holds every
 * item and the other only items whose InStockpile flag is false. Loading runs in two stages. The
 * BinaryReader constructor reads a version-dependent layout, and OnSerializationComplete must run
 * afterwards to finish legacy data and stockpiles. Serialize writes the newest layout in the same
 * block order the constructor reads. FindStockJob is the entry point for choosing hauling work: it
 * tries clear-floor jobs first, then each stockpile in priority order, and can bundle several
 * claimed item jobs into one container trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using GameLibrary;

namespace Game
{
    /// <summary>
    /// Item bookkeeping has two layers. The item-ID dictionaries are used throughout. The per-index
    /// arrays (allItems, unstockedItems, legacyItems) are used only by the post-load steps for
    /// older saves and by FixClaimedItems.
    /// </summary>
    public sealed class StockManager
    {
        /// <summary>
        /// Hands out stockpile IDs with post-increment in CreateStockpile and in the legacy branch
        /// of OnSerializationComplete. With a value of 7, the new pile gets 7 and the counter
        /// becomes 8. Serialize writes it last, so IDs keep counting up across save and load.
        /// </summary>
        private uint nextStockpileID = 0;
        /// <summary>
        /// Per-index item groups built by CreateAllItemsGroups from legacyItems. This array and
        /// unstockedItems always share one length, and slot i in both refers to the same index.
        /// </summary>
        private ItemsByQuality[] allItems;
        private ItemsByQuality[] unstockedItems;
        /// <summary>
        /// Despite the name, AddItem and both load layouts put every item here whether or not it is
        /// InStockpile. It is the only item index Serialize writes, and most queries below read
        /// from it.
        /// </summary>
        private Dictionary<string, ItemsByQuality> stockedItemsByItemID = new Dictionary<string, ItemsByQuality>();
        /// <summary>
        /// Holds only items whose InStockpile is false. It is never serialized: the constructor
        /// rebuilds it from each loaded item's flag, and AddItem, RemoveItem and StockStateChanged
        /// keep it current afterwards.
        /// </summary>
        private Dictionary<string, ItemsByQuality> unstockedItemsByItemID = new Dictionary<string, ItemsByQuality>();
        /// <summary>
        /// Read once by CreateAllItemsGroups, which then sets it to null.
        /// </summary>
        private ItemsByMaterial[] legacyItems;
        /// <summary>
        /// Each key must equal the pile's own ID, because RemoveStockpile and Stockpile(id) look
        /// piles up by pile.ID.
        /// </summary>
        private Dictionary<UInt32, Stockpile> stockpiles = new Dictionary<UInt32, Stockpile>();
        /// <summary>
        /// Non-null only between loading a pre-V0_10_1 save and OnSerializationComplete. During
        /// that window it holds piles that have no ID yet.
        /// </summary>
        private List<Stockpile> stockpileList;
        /// <summary>
        /// Every group is told about each AddItem call and about each RemoveItem call that actually
        /// removed something.
        /// </summary>
        private List<TrackedItemGroup> trackedItemGroups = new List<TrackedItemGroup>();
        /// <summary>
        /// Counts registered items that have a Food or Drink effect. AddItem adds one, RemoveItem
        /// subtracts one with a floor of zero, and loading either reads the value or recomputes it.
        /// </summary>
        private int foodDrinkCount = 0;

        /// <summary>
        /// Starting state for a new game: the dictionaries and list come from the field
        /// initializers, while the legacy arrays and stockpileList stay null.
        /// </summary>
        public StockManager()
        {
            foodDrinkCount = 0;
            nextStockpileID = 0;
        }

        /// <summary>
        /// Reads the blocks in the order Serialize writes them: item index, stockpiles, tracked
        /// groups, food/drink count, next stockpile ID. The layout of each block depends on
        /// LoadingSaveVersion. Item IDs are resolved through the entity manager while reading, so
        /// entities have to be registered before this runs. OnSerializationComplete must be called
        /// afterwards.
        /// </summary>
        public StockManager( System.IO.BinaryReader reader )
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            foodDrinkCount = 0;
            // Counts item slots in the integer-indexed layouts. The oldest saves store it in the
            // stream, so it has to be read to keep the reader aligned. Later versions take the NUM
            // of the storage enum matching the save. If no condition matches, the initial 4 stays.
            int versionItems = 4;
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_5 ) versionItems = reader.ReadInt32();
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_8 ) versionItems = (int)Map.StorageID.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_15 ) versionItems = (int)Map.StorageID_Pre37.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_18 ) versionItems = (int)Map.StorageID_Pre75.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_23 ) versionItems = (int)Map.StorageID_Pre89.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_27 ) versionItems = (int)Map.StorageID_Pre98.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4202) ) versionItems = (int)Map.StorageID_Pre101.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4209) ) versionItems = (int)Map.StorageID_Pre102.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4214) ) versionItems = (int)Map.StorageID_Pre107.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4227) ) versionItems = (int)Map.StorageID_Pre116.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4239) ) versionItems = (int)Map.StorageID_Pre118.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4246) ) versionItems = (int)Map.StorageID_Pre120.NUM;
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4249) ) versionItems = (int)Map.StorageID_Pre122.NUM;

            // There are three item-index layouts: the oldest handled by LoadStocks, an
            // integer-indexed one, and a string-keyed one, which is the layout Serialize writes.
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_23 )
            {
                // previous versions only saved a set amount of each item
                // we then created new items to fill those up
                LoadStocks( reader, versionItems );
            }
            else if( GnomanEmpire.Instance.LoadingSaveVersion < (4212) )
            {
                // In this layout, entries are addressed by integer index 0 to versionItems-1 and
                // turned into string IDs. ConvertItemID gets true for saves up to and including
                // V0_9_95.
                stockedItemsByItemID = new Dictionary<string, ItemsByQuality>();
                unstockedItemsByItemID = new Dictionary<string, ItemsByQuality>();
                for( int i = 0; i < versionItems; ++i )
                {
                    string itemID = Item.ConvertItemID( i, GnomanEmpire.Instance.LoadingSaveVersion <= (uint)Version.V0_9_95 );
                    // A zero quality count means nothing more is stored for this index, and no
                    // dictionary entry is created for it.
                    int qualityCount = reader.ReadInt32();
                    if( qualityCount != 0 )
                    {
                        ItemsByQuality items = new ItemsByQuality();
                        ItemsByQuality unstockedItems = new ItemsByQuality();
                        for( int j = 0; j < qualityCount; ++j )
                        {
                            ItemQuality quality = (ItemQuality)reader.ReadInt32();
                            int materialCount = reader.ReadInt32();
                            if( materialCount > 0 )
                            {
                                for( int k = 0; k < materialCount; ++k )
                                {
                                    // Materials are stored as integers here and converted to
                                    // string material IDs.
                                    string materialID = Map.ConvertMaterialID( reader.ReadInt32() );
                                    int itemCount = reader.ReadInt32();

                                    // This is called before the item loop, so it runs even when
                                    // itemCount is zero.
                                    items.AddItem( quality, materialID );
                                    for( int l = 0; l < itemCount; ++l )
                                    {
                                        // Every ID is read even when it resolves to nothing or to
                                        // a non-Item entity, so the reader stays aligned. Such IDs
                                        // are simply dropped.
                                        Item item = entityManager.Entity( reader.ReadUInt32() ) as Item;
                                        if( item != null )
                                        {
                                            items.AddItem( item, quality, materialID.ToString() );

                                            // The unstocked index is rebuilt from each item's
                                            // current InStockpile flag, not from anything stored
                                            // in the save.
                                            if( !item.InStockpile )
                                            {
                                                unstockedItems.AddItem( item, quality, materialID );
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Dictionary.Add throws ArgumentException if two indexes convert to the
                        // same item ID.
                        stockedItemsByItemID.Add( itemID, items );
                        unstockedItemsByItemID.Add( itemID, unstockedItems );
                    }
                }
            }
            else
            {
                // The string-keyed layout starts with an explicit entry count. Entries are kept
                // even when their quality count is zero, unlike the integer-indexed branch above.
                stockedItemsByItemID = new Dictionary<string, ItemsByQuality>();
                unstockedItemsByItemID = new Dictionary<string, ItemsByQuality>();
                int count = reader.ReadInt32();
                for( int i = 0; i < count; ++i )
                {
                    string itemID = reader.ReadString();

                    int qualityCount = reader.ReadInt32();
                    ItemsByQuality items = new ItemsByQuality();
                    ItemsByQuality unstockedItems = new ItemsByQuality();
                    for( int j = 0; j < qualityCount; ++j )
                    {
                        ItemQuality quality = (ItemQuality)reader.ReadInt32();
                        int materialCount = reader.ReadInt32();
                        for( int k = 0; k < materialCount; ++k )
                        {
                            string materialID;
                            // The material encoding depends on the save: an int for the oldest
                            // saves, strings converted by the Pre76 or Pre78 routines for later
                            // ones, and raw strings from V0_10_2, which is the form Serialize
                            // writes.
                            if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_19)
                                materialID = Map.ConvertMaterialID(reader.ReadInt32());
                            else if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_10_0)
                                materialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
                            else if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_10_2)
                                materialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
                            else
                                materialID = reader.ReadString();

                            int itemCount = reader.ReadInt32();
                            items.AddItem( quality, materialID );

                            for( int l = 0; l < itemCount; ++l )
                            {
                                Item item = entityManager.Entity( reader.ReadUInt32() ) as Item;
                                if( item != null )
                                {
                                    items.AddItem( item, quality, materialID.ToString() );

                                    if (!item.InStockpile)
                                    {
                                        unstockedItems.AddItem(item, quality, materialID);
                                    }
                                }
                            }
                        }
                    }
                    stockedItemsByItemID.Add( itemID, items );
                    unstockedItemsByItemID.Add( itemID, unstockedItems );
                }
            }

            // The stockpile count is also used as the initial dictionary capacity.
            int size = reader.ReadInt32();
            stockpiles = new Dictionary<uint, Stockpile>( size );
            // Saves before V0_10_1 carry no usable pile IDs. Piles are parked in stockpileList,
            // and OnSerializationComplete assigns their IDs and registers them.
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_10_1 )
            {
                stockpileList = new List<Stockpile>( size );
                for( int i = 0; i < size; ++i )
                {
                    stockpileList.Add( new Stockpile( reader ) );
                }
            }
            else 
            {
                for (int i = 0; i < size; ++i )
                {
                    Stockpile pile = new Stockpile( reader );
                    // Keys come from each pile's own ID, so a repeated ID in the save makes Add
                    // throw.
                    stockpiles.Add( pile.ID, pile );
                }
            }

            // These saves hold two ints in the tracked-group position. They are read and discarded
            // so the following fields line up, and the groups start empty.
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_23 )
            {
                reader.ReadInt32();
                reader.ReadInt32();
                trackedItemGroups = new List<TrackedItemGroup>();
            }
            else
            {
                int count = reader.ReadInt32();
                trackedItemGroups = new List<TrackedItemGroup>( count );
                for( int i = 0; i < count; ++i )
                {
                    trackedItemGroups.Add( new TrackedItemGroup( reader ) );
                }
            }

            // The count is stored only from V0_11_0. OnSerializationComplete recomputes it for
            // every save before V0_11_2, overwriting a value read here from saves between those
            // two versions.
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_11_0 )
            {
                foodDrinkCount = 0;
            }            
            else
            {
                foodDrinkCount = reader.ReadInt32();
            }

            // Saves before V0_9_11 have no stored counter, so ID assignment restarts at 0.
            if( GnomanEmpire.Instance.LoadingSaveVersion >= (uint)Version.V0_9_11 )
            {
                nextStockpileID = reader.ReadUInt32();
            }
            else
            {
                nextStockpileID = 0;
            }
        }

        /// <summary>
        /// Returns the live dictionary. Adding to it directly skips the ID assignment done in
        /// CreateStockpile.
        /// </summary>
        public Dictionary<UInt32, Stockpile> Stockpiles
        {
            get
            {
                return stockpiles;
            }
        }

        public List<TrackedItemGroup> TrackedItemGroups
        {
            get { return trackedItemGroups; }
            set { }
        }

        public int FoodDrinkCount
        {
            get { return foodDrinkCount; }
        }


        #region Saving/Loading
        void LoadStocks( System.IO.BinaryReader reader, int savedStockCount )
        {
        }

        /// <summary>
        /// Writes the string-keyed layout. First the item-ID count. Then for each ID: its string,
        /// the quality count, and for each quality its int value and material count. Then for each
        /// material: its string, the item count and the item IDs, which the constructor reads back
        /// with ReadUInt32. Only the all-items index is written, and the block order must match the
        /// constructor.
        /// </summary>
        public void Serialize( System.IO.BinaryWriter writer )
        {
            writer.Write( stockedItemsByItemID.Count );
            foreach( var kvp in stockedItemsByItemID )
            {
                writer.Write( kvp.Key );
                writer.Write( kvp.Value.Items.Count );

                foreach( var qualityKVP in kvp.Value.Items )
                {
                    writer.Write( (int)qualityKVP.Key );
                    writer.Write( qualityKVP.Value.Items.Count );

                    foreach( var itemsKVP in qualityKVP.Value.Items )
                    {
                        writer.Write( itemsKVP.Key );
                        writer.Write( itemsKVP.Value.Count );
                        foreach( var item in itemsKVP.Value )
                        {
                            writer.Write( item.ID );
                        }
                    }
                }
            }

            writer.Write( stockpiles.Count );
            foreach( var stockpile in stockpiles )
            {
                stockpile.Value.Serialize( writer );
            }

            writer.Write( trackedItemGroups.Count );
            foreach( var group in trackedItemGroups )
            {
                group.Serialize( writer );
            }

            writer.Write( foodDrinkCount );
            writer.Write( nextStockpileID );
        }
        #endregion

        #region Post-Load Setup
        /// <summary>
        /// Runs once after the constructor, in a fixed order. The legacy item fixes run before food
        /// counting and stockpile finalization. On pre-V0_10_1 loads the final branch consumes
        /// stockpileList and sets it to null.
        /// </summary>
        public void OnSerializationComplete()
        {
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_18 )
            {
                // Flattens legacyItems into the per-index groups that the next two steps walk.
                CreateAllItemsGroups();
            }
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_9_18 )
            {
                VerifyAllItemPlacement();
            }
            // Uses <=, so saves of exactly V0_9_18 also get this cleanup when the array index
            // exists, unlike the two steps above.
            if( GnomanEmpire.Instance.LoadingSaveVersion <= (uint)Version.V0_9_18 && allItems != null )
            {
                RemoveAllOkayAllItems();
            }
            // Recounts from the loaded item index using the item-ID list in IsFoodOrDrink.
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_11_2 )
            {
                SetInitialFoodDrinkCount();
            }
            // IDs are assigned in list order starting from the loaded counter. For example, three
            // piles with a counter of 0 get 0, 1 and 2, and the counter ends at 3. Each pile
            // finishes its own load before it receives its ID.
            if( GnomanEmpire.Instance.LoadingSaveVersion < (uint)Version.V0_10_1 )
            {
                foreach( var pile in stockpileList )
                {
                    pile.OnSerializationComplete();
                    pile.ID = nextStockpileID++;
                    stockpiles.Add( pile.ID, pile );
                }
                stockpileList = null;
            }
            else
            {
                // IDs were read with the piles, so each pile only finishes its own load.
                foreach( var kvp in stockpiles )
                {
                    kvp.Value.OnSerializationComplete();
                }
            }
        }
        /// <summary>
        /// Each index becomes an ItemsByQuality filled from every material list of the matching
        /// legacy slot, plus a parallel group of the items not InStockpile. Null legacy slots
        /// become empty groups rather than null, so later loops see an object in every slot.
        /// </summary>
        void CreateAllItemsGroups()
        {
            allItems = new ItemsByQuality[legacyItems.Length];
            unstockedItems = new ItemsByQuality[allItems.Length];
            for( int i = 0; i < allItems.Length; ++i )
            {
                ItemsByQuality lists = new ItemsByQuality();
                ItemsByQuality unstockedLists = new ItemsByQuality();
                if( legacyItems[i] != null )
                {
                    foreach( var matList in legacyItems[i].Items )
                    {
                        foreach( var item in matList.Value )
                        {
                            lists.AddItem( item );
                            if( !item.InStockpile )
                            {
                                unstockedLists.AddItem( item );
                            }
                        }
                    }
                }
                allItems[i] = lists;
                unstockedItems[i] = unstockedLists;
            }
            legacyItems = null;
        }

        // There were issues with items not being in the correct place, this tries to fix that
        void VerifyAllItemPlacement()
        {
            // Misfiled items are gathered here and re-added through AddItem only after all the
            // nested loops end, so the enumerations over allItems finish first.
            List<Item> removed = new List<Item>();
            for( int i = 0; i < allItems.Length; ++i )
            {
                if( allItems[i] != null )
                {
                    foreach( var qualityList in allItems[i].Items )
                    {
                        foreach( var matList in qualityList.Value.Items )
                        {
                            // j advances only when the item stays, because RemoveAt shifts the
                            // next item into slot j. For example, with [A misfiled, B fine]: j=0
                            // removes A, B moves to index 0 and is checked next, then j becomes 1
                            // and the loop ends.
                            int j = 0;
                            while( j < matList.Value.Count )
                            {
                                if( matList.Value[j].Quality != qualityList.Key )
                                {
                                    // The item is also taken out of the unstocked group at the
                                    // same index and bucket quality, so both groups drop it
                                    // together.
                                    if( unstockedItems[i] != null )
                                    {
                                        ItemsByMaterial l = null;
                                        if( unstockedItems[i].Items.TryGetValue( qualityList.Key, out l ) )
                                        {
                                            bool r = l.RemoveItem( matList.Value[j] );
                                        }
                                    }

                                    // The item is re-added later through AddItem, which files it
                                    // into the item-ID dictionaries using its own quality.
                                    removed.Add( matList.Value[j] );
                                    matList.Value.RemoveAt( j );
                                }
                                else
                                {
                                    ++j;
                                }
                            }
                        }
                    }
                }
            }

            foreach( var item in removed )
            {
                AddItem( item );
            }
        }

        /// <summary>
        /// Finds items whose Parent is a Character but which that character neither holds nor has
        /// equipped. Each one is moved to the character's position, abandoned, and given a null
        /// parent. Nothing is removed from the lists, so a plain index loop is enough.
        /// </summary>
        void RemoveAllOkayAllItems()
        {
            for( int i = 0; i < allItems.Length; ++i )
            {
                if( allItems[i] != null )
                {
                    foreach( var qualityList in allItems[i].Items )
                    {
                        foreach( var matList in qualityList.Value.Items )
                        {
                            for( int j = 0; j < matList.Value.Count; ++j )
                            {
                                if( matList.Value[j].Parent is Character )
                                {
                                    Character character = matList.Value[j].Parent as Character;
                                    if( !character.Body.HeldItems.Contains( matList.Value[j] ) )
                                    {
                                        if( !character.Body.EquippedItems.Contains( matList.Value[j] ) )
                                        {
                                            matList.Value[j].MoveTo( character.Position, true );
                                            matList.Value[j].Abandon();
                                            matList.Value[j].Parent = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from zero and sums, for each item ID in the all-items index that IsFoodOrDrink
        /// accepts, the ItemsByQuality quantity queried with ItemQuality.Poor and Map.ANY. AddItem
        /// decides by effects instead.
        /// </summary>
        void SetInitialFoodDrinkCount()
        {
            foodDrinkCount = 0;
            foreach( KeyValuePair<string, ItemsByQuality> kvp in stockedItemsByItemID )
            {
                string itemID = kvp.Key;
                if( IsFoodOrDrink( itemID ) )
                {
                    ItemsByQuality items = ItemsByQuality( itemID );
                    if( items != null )
                    {
                        foodDrinkCount += items.QuantityInStock( ItemQuality.Poor, Map.ANY );
                    }
                }
            }
        }

        /// <summary>
        /// Compares against enum member names through ToString, so only item IDs spelled exactly
        /// like those members match.
        /// </summary>
        bool IsFoodOrDrink( string itemID )
        {
            if( itemID == ItemID.Herb.ToString() ) return true;
            if( itemID == ItemID.Insect.ToString() ) return true;
            if( itemID == ItemID.Mushroom.ToString() ) return true;
            if( itemID == ItemID.Meat.ToString() ) return true;
            if( itemID == ItemID.Meat.ToString() ) return true;
            if( itemID == ItemID.Fruit.ToString() ) return true;
            if( itemID == ItemID.Beer.ToString() ) return true;
            if( itemID == ItemID.Wine.ToString() ) return true;
            if( itemID == ItemID.Food.ToString() ) return true;
            return false;
        }

        /// <summary>
        /// Walks the per-index allItems groups built by CreateAllItemsGroups and lets each item
        /// repair its own claim state.
        /// </summary>
        public void FixClaimedItems()
        {
            for( int i = 0; i < allItems.Length; ++i )
            {
                if( allItems[i] != null )
                {
                    foreach( var qualityList in allItems[i].Items )
                    {
                        foreach( var matList in qualityList.Value.Items )
                        {
                            for( int j = 0; j < matList.Value.Count; ++j )
                            {
                                matList.Value[j].FixClaimedItems();
                            }
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Clears the current groups and builds one group per default entry in the game
        /// definitions. Each new group starts with only its allowed item IDs; existing items are
        /// not pushed into it here.
        /// </summary>
        public void CreateDefaultTrackedItemGroups()
        {
            trackedItemGroups.Clear();
            List<GameLibrary.StockMenuSettings.TrackedItem> trackedItems = GnomanEmpire.Instance.GameDefs.StockMenuSettings.DefaultTrackedItems;
            foreach( var trackItem in trackedItems )
            {
                TrackedItemGroup group = new TrackedItemGroup();
                group.Name.Value = trackItem.Name;
                foreach( var itemID in trackItem.TrackedItemIDs )
                {
                    group.AddAllowedItem( itemID );
                }
                trackedItemGroups.Add( group );
            }
        }

        /// <summary>
        /// The item is spawned in the entity manager before it is indexed.
        /// </summary>
        public void CreateItem( Item item )
        {
            GnomanEmpire.Instance.EntityManager.SpawnEntity( item );
            AddItem( item );
        }

        /// <summary>
        /// Every item goes into the all-items index. The unstocked index receives it only when
        /// InStockpile is false. Every tracked group is notified. An item with both a Food and a
        /// Drink effect still adds only one to the count.
        /// </summary>
        public void AddItem( Item item )
        {
            ItemsByQuality lists;
            // The per-ID bucket is created the first time an item ID is seen.
            if( !stockedItemsByItemID.TryGetValue( item.ItemID, out lists ) )
            {
                lists = new ItemsByQuality();
                stockedItemsByItemID.Add( item.ItemID, lists );
            }

            lists.AddItem( item );

            addUnstockedItem( item );

            foreach( var kvp in trackedItemGroups )
            {
                kvp.AddItem( item );
            }

            if( item.HasEffect( ItemEffectType.Food ) || item.HasEffect( ItemEffectType.Drink ) )
            {
                foodDrinkCount += 1;
            }
        }

        void addUnstockedItem( Item item )
        {
            // Stocked items are left out of this index.
            if( item.InStockpile )
                return;

            ItemsByQuality lists;
            if( !unstockedItemsByItemID.TryGetValue( item.ItemID, out lists ) )
            {
                lists = new ItemsByQuality();
                unstockedItemsByItemID.Add( item.ItemID, lists );
            }

            lists.AddItem( item );
        }

        /// <summary>
        /// If the item ID has no entry in the all-items index, the method returns before touching
        /// the unstocked index as well. Tracked groups and the food/drink count change only when
        /// the removal succeeded, so removing the same item twice decrements once.
        /// </summary>
        public void RemoveItem( Item item )
        {
            ItemsByQuality lists;
            if( !stockedItemsByItemID.TryGetValue( item.ItemID, out lists ) )
                return;

            if( lists.RemoveItem( item ) )
            {
                foreach( var kvp in trackedItemGroups )
                {
                    kvp.RemoveItem( item );
                }

                if( item.HasEffect( ItemEffectType.Food ) || item.HasEffect( ItemEffectType.Drink ) )
                {
                    // The count is clamped at zero, so a count of 0 stays 0 instead of becoming
                    // -1.
                    foodDrinkCount = Math.Max( foodDrinkCount - 1, 0 );
                }
            }

            // Unstocked removal is tried whether or not the main removal found the item.
            removeUnstockedItem( item );
        }

        void removeUnstockedItem( Item item )
        {
            ItemsByQuality lists;
            if( !unstockedItemsByItemID.TryGetValue( item.ItemID, out lists ) )
                return;

            lists.RemoveItem( item );
        }

        /// <summary>
        /// If the dragged area touches exactly one existing pile, that pile is extended instead.
        /// Touching none or two or more piles creates a new pile. A new pile with no allowed areas
        /// is discarded, and no ID is used up.
        /// </summary>
        public void CreateStockpile( Rectangle area, int level )
        {
            if( resizeConnectedStockpile( area, level ) )
            {
                return;
            }

            Stockpile pile = new Stockpile( level );
            pile.DivideIntoAllowedAreas( area );

            if( pile.Areas.Count > 0 )
            {
                pile.ID = nextStockpileID++;
                stockpiles.Add( pile.ID, pile );
                pile.ShowUI();
            }
        }

        /// <summary>
        /// Visits every cell from Left to Right and from Top to Bottom, both ends inclusive, on the
        /// given level. With the XNA Rectangle, Right is X+Width, so a 3-wide area at X=10 visits x
        /// 10 through 13. Cells off the map are skipped, and each pile is listed once, in the order
        /// it is first met.
        /// </summary>
        public List<Stockpile> ConnectedStockpiles( Rectangle area, int level )
        {
            List<Stockpile> connectedPiles = new List<Stockpile>();

            Map map = GnomanEmpire.Instance.Map;
            for( int y = area.Top; y <= area.Bottom; ++y )
            {
                for( int x = area.Left; x <= area.Right; ++x )
                {
                    Vector3 pos = new Vector3( x, y, level );
                    MapCell cell = map.GetCell( pos );
                    if( cell != null )
                    {
                        if( cell.Designation is Stockpile )
                        {
                            Stockpile stockpile = cell.Designation as Stockpile;
                            if( !connectedPiles.Contains( stockpile ) )
                            {
                                connectedPiles.Add( stockpile );
                            }
                        }
                    }
                }
            }

            return connectedPiles;
        }
        /// <summary>
        /// Returns true only when exactly one pile was found and that pile has absorbed the area.
        /// </summary>
        private bool resizeConnectedStockpile( Rectangle area, int level )
        {
            List<Stockpile> connectedPiles = ConnectedStockpiles( area, level );
            if( connectedPiles.Count == 1 )
            {
                connectedPiles[0].DivideIntoAllowedAreas( area );
                return true;
            }

            return false;
        }

        /// <summary>
        /// Nothing happens unless the pile is registered. Other piles that use it as their
        /// InputPile are cleared before the pile removes itself, so none of them keeps a link to a
        /// removed pile.
        /// </summary>
        public void RemoveStockpile( Stockpile stockpile )
        {
            if( stockpiles.Remove( stockpile.ID ) )
            {
                foreach( var kvp in stockpiles )
                {
                    if( kvp.Value.InputPile == stockpile )
                    {
                        kvp.Value.InputPile = null;
                    }
                }

                stockpile.Remove();
            }
        }


        public Job FindStockJob( Character character )
        {
            // Sorts by ascending Priority, then by distance to the character. The query is lazy,
            // so it re-sorts each time it is enumerated, both inside findClearStockJobs and in the
            // pile loop below.
            IOrderedEnumerable<KeyValuePair<uint, Stockpile>> orderedStockpile = stockpiles.OrderBy( piles => piles.Value.Priority ).ThenBy( piles => piles.Value.Distance( character.Position ) );

            // These are shared by reference with findStockItemJobFromPile and the item scan. Once
            // a container type has been chosen, later candidates must fit it, and stockJobs
            // collects one batch for one trip.
            StorageDef storage = null;
            ItemDef itemDef = null;
            List<StockItemJob> stockJobs = new List<StockItemJob>();
            Map map = GnomanEmpire.Instance.Map;

            // Clearing marked floor tiles takes precedence. A found clear job is claimed on the
            // job board for this character and returned before any stockpile is considered.
            ClearTileJob clearJob = findClearStockJobs( character, orderedStockpile );
            if (clearJob != null)
            {
                bool claimed = GnomanEmpire.Instance.Fortress.JobBoard.ClaimJob(clearJob, character);
                return clearJob;
            }

            foreach( var kvp in orderedStockpile )
            {
                Stockpile pile = kvp.Value;
                if( !pile.HasRoom() )
                    continue;

                // resources need to be handled special because there aren't always enough --
                // to stock properly, it may need to hold multiple items; also multiple piles may want a resource
                StockResourcePileJob job;
                // A true result means the pile's input source settled the search. A non-null job
                // is a resource-pile job returned directly. A null job stops the pile loop, and
                // the batch collected so far is returned below.
                if( findStockItemJobFromPile( character, pile.InputPile, pile, ref stockJobs, ref storage, ref itemDef, out job ) )
                {
                    if( job == null )
                        break;
                    return job;
                }
                foreach( var reservePile in pile.ReservePiles )
                {
                    // A break here leaves only the reserve-pile loop, so the same pile still goes
                    // on to the item-definition scan.
                    if( findStockItemJobFromPile( character, reservePile, pile, ref stockJobs, ref storage, ref itemDef, out job ) )
                    {
                        if( job == null )
                            break;
                        return job;
                    }
                }

                bool breakWhile = false;
                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                
                ItemSettings itemSettings = gameDefs.ItemSettings;
                Dictionary<string, ItemDef> itemDefs = gameDefs.ItemDefs;
                // Scans every item definition. Non-transport storage items are skipped so they
                // cannot be picked up by this general search.
                foreach (var itemID in itemDefs.Keys)
                {
                    // items that can go in storage create complications so don't confuse things by letting them use the all item finder
                    if ( itemSettings.IsStorage(itemID) && !itemSettings.IsTransportContainer(itemID) )
                        continue;

                    // container item needs to be findable
                    string materialID = Map.ANY;
                    // Once a batch has started, an item must be allowed in the chosen container.
                    // If the container RequireSame, the item must also match the first job's item
                    // ID, and its material becomes fixed to that job's material.
                    if( stockJobs.Count > 0 )
                    {
                        if( storage != null && !storage.AllowedItems.IsItemAllowed( itemID ) )
                        {
                            continue;
                        }
                        if( storage != null && storage.RequireSame )
                        {
                            JobComponent requiredItem = stockJobs[0].RequiredComponents[0];
                            if( requiredItem.ItemID != itemID )
                            {
                                continue;
                            }
                            materialID = requiredItem.MaterialID;
                        }
                    }

                    StockItemJob stockJob = findStockItemJob( character, pile, itemID, materialID );
                    while( stockJob != null )
                    {
                        // Items that turn into resource piles are handed to the resource-pile
                        // builder, and its result ends the search.
                        if( itemSettings.ConvertsToResourcePile( stockJob.ClaimedComponents[0].ItemID ) )
                        {
                            job = findStockResourcePileJob( character, stockJob );
                            return job;
                        }

                        // see if any container storage is available nearby
                        if( storage == null )
                        {
                            // A container type is picked only when one is available near the
                            // character and its storage allows this item. The first matching entry
                            // in the set's iteration order wins.
                            HashSet<string> handledContainers = itemSettings.TransportContainers;
                            GameEntityManager gameEntityManager = GnomanEmpire.Instance.EntityManager;
                            foreach( var storageID in handledContainers )
                            {
                                StorageDef itemStorage = gameDefs.StorageDef( itemSettings.ItemIDToStorageID( storageID ) );
                                if( IsItemAvailable( character.Position, storageID, Map.ANY ) && itemStorage.AllowedItems.IsItemAllowed( itemID ) )
                                {
                                    storage = itemStorage;
                                    itemDef = gameDefs.ItemDef( storageID );
                                    if( storage == null || !storage.RequireSame )
                                        break;

                                    JobComponent requiredItem = stockJob.RequiredComponents[0];
                                    materialID = requiredItem.MaterialID;
                                    break;
                                }
                            }
                        }
                        if( storage == null )
                        {
                            // With no container, the single job is returned as it is, without
                            // being claimed here.
                            return stockJob;
                        }

                        // The job is claimed so later searches in this loop skip its item.
                        stockJob.Claim( character );
                        stockJobs.Add( stockJob );

                        if( itemDef != null )
                        {
                            // When the batch reaches the container's Storage effect amount, it
                            // becomes one multi-item job. With an amount of 3, the third claimed
                            // job triggers findStockMultiple.
                            if( stockJobs.Count >= itemDef.EffectAmount( ItemEffectType.Storage ) )
                            {
                                return findStockMultiple( stockJobs );
                            }
                        }
                        // A full pile ends both the while loop and the item-definition scan.
                        if( !pile.HasRoom() )
                        {
                            breakWhile = true;
                            break;
                        }

                        stockJob = findStockItemJob( character, pile, itemID, materialID );
                    }
                    if( breakWhile )
                        break;
                }


                // only break if we have enough in this one group to fully load the container
                if( stockJobs.Count > 0 )
                    break;
            }
            
            // Found enough items for at least one job!
            if( stockJobs.Count > 0 )
            {
                // there is no point converting a single compined item to a multiple because it will just wait
                // for the other jobs there aren't any
                if( stockJobs.Count == 1 )
                    return stockJobs[0];
                // Two or more claimed jobs are wrapped into one StockMultiple.
                return findStockMultiple( stockJobs );
            }

            // Null means no pile produced any work for this character.
            return null;
        }

        /// <summary>
        /// Tries to move items from currPile, which is an input or reserve pile, into theirPile. It
        /// returns false when currPile is null or nothing fits. Otherwise it returns true after
        /// claiming a job, with job set only on the resource-pile path. That path can still leave
        /// job null.
        /// </summary>
        bool findStockItemJobFromPile( Character character, Stockpile currPile, Stockpile theirPile, ref List<StockItemJob> stockJobs, ref StorageDef storage, ref ItemDef itemDef, out StockResourcePileJob job )
        {
            job = null;
            if( currPile == null )
                return false;

            ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;

            foreach( var kvp in currPile.StockedItems )
            {
                // Merges every quality of one stocked entry into a single material-to-items view.
                ItemsByMaterial items = kvp.Value.AllItems();
                foreach( var kvp2 in items.Items )
                {
                    if( kvp2.Value == null )
                        continue;
                    if( kvp2.Value.Count == 0 )
                        continue;

                    // this item can't be used here at all
                    string itemID = kvp2.Value[0].ItemID;
                    // The first item of a material list stands for the whole list when checking
                    // the item ID and material.
                    if( !theirPile.IsMaterialAllowed( itemID, kvp2.Key ) )
                    {
                        continue;
                    }

                    // A resource pile is accepted only if its first contained resource is also
                    // allowed in the destination.
                    if( kvp2.Value[0] is ResourcePile )
                    {
                        ResourcePile rPile = kvp2.Value[0] as ResourcePile;
                        if( rPile.ContainedResources.Count == 0 || !theirPile.IsMaterialAllowed( rPile.ContainedResources[0].ItemID, rPile.ContainedResources[0].MaterialID ) )
                        {
                            continue;
                        }
                    }

                    // if the container isn't available with the item, then that item is useless
                    if( stockJobs.Count > 0 )
                    {
                        if( storage != null && !storage.AllowedItems.IsItemAllowed( itemID ) )
                            continue;
                        if( storage != null && storage.RequireSame )
                        {
                            JobComponent requiredItem = stockJobs[0].RequiredComponents[0];
                            if( requiredItem.ItemID != itemID || requiredItem.MaterialID != kvp2.Key )
                                continue;
                        }
                    }

                    foreach( var item in kvp2.Value )
                    {
                        if( item.Claimed )
                            continue;

                        StockItemJob stockJob = findStockItemJob( character, theirPile, item );
                        if( stockJob != null )
                        {
                            // if you can pull a resource pile then we need to stop 
                            if( itemSettings.ConvertsToResourcePile( stockJob.ClaimedComponents[0].ItemID ) )
                            {
                                // The resource-pile builder gathers more of the same resources
                                // from this material list, and its result ends the search.
                                job = findStockResourcePileJob( character, stockJob, kvp2.Value );
                                return true;
                            }

                            // decide if we need to grab a container
                            if( storage == null )
                            {
                                // Unlike FindStockJob, this checks the container's allowed items
                                // before looking for an available container near the character.
                                HashSet<string> handledContainers = itemSettings.TransportContainers;
                                GameEntityManager gameEntityManager = GnomanEmpire.Instance.EntityManager;
                                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                                foreach( var storageID in handledContainers )
                                {
                                    StorageDef itemStorage = gameDefs.StorageDef( itemSettings.ItemIDToStorageID( storageID ) );
                                    if( itemStorage.AllowedItems.IsItemAllowed( itemID ) )
                                    {
                                        if( IsItemAvailable( character.Position, storageID, Map.ANY ) )
                                        {
                                            storage = itemStorage;
                                            itemDef = gameDefs.ItemDef( storageID );
                                            break;
                                        }
                                    }
                                }
                            }

                            // Returns true once there is no container, the container is full, or
                            // the destination has no room. Otherwise it keeps adding jobs to the
                            // shared batch.
                            stockJob.Claim( character );
                            stockJobs.Add( stockJob );
                            if( storage == null )
                                return true;
                            if( itemDef != null )
                            {
                                if( stockJobs.Count >= itemDef.EffectAmount( ItemEffectType.Storage ) )
                                    return true;
                            }

                            if( !theirPile.HasRoom() )
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        ClearTileJob findClearStockJobs( Character character, IOrderedEnumerable<KeyValuePair<uint, Stockpile>> orderedStockpile )
        {
            StorageDef storage = null;
            ItemDef itemDef = null;
            List<StockItemJob> stockJobs = new List<StockItemJob>();
            Map map = GnomanEmpire.Instance.Map;

            // The query is copied with ToList, so RemoveJob below cannot disturb the iteration.
            // Jobs are ordered by biased squared distance from the character.
            List<Job> clearJobs = GnomanEmpire.Instance.Fortress.JobBoard.Jobs.Where( j => j.Type == JobType.CleanFloor ).OrderBy( j => Map.DistanceSquaredWithBias( character.Position, j.Position ) ).ToList();
            // The foreach casts each CleanFloor job to ClearTileJob, so any CleanFloor job of
            // another type would throw InvalidCastException.
            foreach( ClearTileJob clearJob in clearJobs )
            {
                // A claimed child job means someone is already working on the tile, so it is
                // skipped. An unclaimed child is discarded and recomputed below.
                if( clearJob.ChildJob != null )
                {
                    if( clearJob.ChildJob.Claimed )
                    {
                        continue;
                    }
                    else
                    {
                        clearJob.ChildJob = null;
                    }
                }

                MapCell cell = map.GetCell( clearJob.Position );
                // A tile with no objects, or with exactly one object while HasBlood reports true,
                // leaves nothing to haul, so its job is taken off the board.
                if( cell.Objects.Count == 0 || (cell.Objects.Count == 1 && cell.HasBlood()))
                {
                    GnomanEmpire.Instance.Fortress.JobBoard.RemoveJob( clearJob );
                    continue;
                }
                if( !character.CanReach( clearJob.Position, false ) )
                    continue;

                foreach( var entity in cell.Objects )
                {
                    Item tileItem = entity as Item;
                    if( tileItem == null )
                        continue;

                    // Items already claimed by another job are left alone.
                    if( tileItem.Claimed )
                        continue;

                    // container item needs to be findable
                    if( stockJobs.Count > 0 )
                    {
                        if( storage != null && !storage.AllowedItems.IsItemAllowed( tileItem.ItemID ) )
                        {
                            continue;
                        }
                        if( storage != null && storage.RequireSame )
                        {
                            JobComponent requiredItem = stockJobs[0].RequiredComponents[0];
                            if( requiredItem.ItemID != tileItem.ItemID || requiredItem.MaterialID != tileItem.MaterialID )
                            {
                                continue;
                            }
                        }
                    }

                    // Tries the stockpiles in priority order and stops at the first one that
                    // yields a job for this item.
                    foreach( var kvp in orderedStockpile )
                    {
                        Stockpile pile = kvp.Value;
                        if( !pile.HasRoom() )
                            continue;

                        if( !pile.IsMaterialAllowed( tileItem.ItemID, tileItem.MaterialID ) )
                            continue;

                        bool isResourcePile = tileItem is ResourcePile;
                        if( isResourcePile )
                        {
                            ResourcePile rPile = tileItem as ResourcePile;
                            if( rPile.ContainedResources.Count == 0 || !pile.IsMaterialAllowed( rPile.ContainedResources[0].ItemID, rPile.ContainedResources[0].MaterialID ) )
                            {
                                continue;
                            }
                        }
                        // For a resource pile, the job is built for its first contained resource
                        // rather than for the pile itself.
                        Item claimedItem = isResourcePile ? (tileItem as ResourcePile).ContainedResources[0] : tileItem;

                        StockItemJob stockJob = findStockItemJob( character, pile, claimedItem );
                        if( stockJob != null )
                        {
                            if( isResourcePile )
                            {
                                // The child job gathers matching resources from every object on
                                // this tile.
                                clearJob.ChildJob = findStockResourcePileJob( character, stockJob, cell.Objects );
                                return clearJob;
                            }

                            // decide if we need to grab a container
                            if( storage == null )
                            {
                                ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                                HashSet<string> handledContainers = itemSettings.TransportContainers;
                                GameEntityManager gameEntityManager = GnomanEmpire.Instance.EntityManager;
                                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                                foreach( var storageID in handledContainers )
                                {
                                    StorageDef itemStorage = gameDefs.StorageDef( itemSettings.ItemIDToStorageID( storageID ) );
                                    if( itemStorage.AllowedItems.IsItemAllowed( tileItem.ItemID ) )
                                    {
                                        if( IsItemAvailable( character.Position, storageID, Map.ANY ) )
                                        {
                                            storage = itemStorage;
                                            itemDef = gameDefs.ItemDef( storageID );
                                            break;
                                        }
                                    }
                                }
                            }
                            if( storage == null )
                            {
                                // With no container, the clear job carries this single stock job
                                // as its child.
                                clearJob.ChildJob = stockJob;
                                return clearJob;
                            }

                            stockJob.Claim( character );
                            stockJobs.Add( stockJob );
                            if( itemDef != null )
                            {
                                // When the chosen container is full, the batch becomes one
                                // multi-item child job.
                                if( stockJobs.Count >= itemDef.EffectAmount( ItemEffectType.Storage ) )
                                {
                                    StockMultiple multi = findStockMultiple( stockJobs );
                                    clearJob.ChildJob = multi;
                                    return clearJob;
                                }
                            }
                            // Moves on to the next item on the tile after the first pile that
                            // accepts this one.
                            break;
                        }
                    }
                }
                // Items batched from this tile become the child job: a lone job as it is, or
                // several wrapped in StockMultiple.
                if( stockJobs.Count > 0 )
                {
                    if( stockJobs.Count == 1 )
                    {
                        clearJob.ChildJob = stockJobs[0];
                        return clearJob;
                    }
                    else
                    {
                        StockMultiple multi = findStockMultiple( stockJobs );
                        clearJob.ChildJob = multi;
                        return clearJob;
                    }
                }
            }
            return null;
        }

        #region Stocking Job Finders

        /// <summary>
        /// Looks for more resources of the claimed item's ID among all unstocked items.
        /// </summary>
        StockResourcePileJob findStockResourcePileJob( Character character, StockItemJob job )
        {
            Item item = job.ClaimedComponents[0];
            Dictionary<string, List<Item>> items = UnstockedItemsByItemID( item.ItemID );
            return findStockResourcePileJob( character, job, items );
        }
        /// <summary>
        /// Collects the contained resources, of any material, that share the claimed item's ID from
        /// every ResourcePile in the list. Other objects are ignored.
        /// </summary>
        StockResourcePileJob findStockResourcePileJob( Character character, StockItemJob job, List<GameEntity> items )
        {
            string itemID = job.ClaimedComponents[0].ItemID;
            List<Item> itemlist = new List<Item>();
            foreach( var obj in items )
            {
                ResourcePile pile = obj as ResourcePile;
                if( pile != null )
                {
                    foreach( var cItem in pile.ContainedResources )
                    {
                        if( cItem.ItemID == itemID )
                        {
                            itemlist.Add( cItem );
                        }
                    }
                }
            }

            return findStockResourcePileJob( character, job, itemlist );
        }
        StockResourcePileJob findStockResourcePileJob( Character character, StockItemJob job, Dictionary<string, List<Item>> items, bool unsafe_autohaul = false )
        {
            // Narrows to the claimed item's material. The dictionary indexer throws
            // KeyNotFoundException if that material has no entry.
            return findStockResourcePileJob( character, job, items[job.ClaimedComponents[0].MaterialID], unsafe_autohaul );
        }
        /// <summary>
        /// Turns one claimed stock job into trips that each carry up to the source container's
        /// Storage effect amount. The claimed item goes first, and the nearest other resources fill
        /// each load. It returns null when the item is already in the target container or is not in
        /// a transport or ammo container.
        /// </summary>
        StockResourcePileJob findStockResourcePileJob( Character character, StockItemJob job, List<Item> items, bool unsafe_autohaul = false )
        {
            Vector3 pos = job.Position;
            Dictionary<string, StorageContainer> containersByMaterialID = new Dictionary<string, StorageContainer>();
            Dictionary<string, Vector3> posByMaterialID = new Dictionary<string, Vector3>();

            List<StockResourceJob> resourceJobs = new List<StockResourceJob>();

            List<Item> conCont = new List<Item>();
            Item uncClaimedItem = job.ClaimedComponents[0];
            conCont.Add(uncClaimedItem);
            List<Item> con = conCont;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            // The target container comes from the job data, and the stockpile is the designation
            // of the cell at the job position.
            StorageContainer stockedContainer = entityManager.Entity( ((StockItemJobData)job.Data).ContainerGUID) as StorageContainer;
            Stockpile stockpile = GnomanEmpire.Instance.Map.GetCell( job.Position ).Designation as Stockpile;

            // if the container is the same container this resource pile is on, just do it
            if( stockedContainer != null )
            {
                // If the item already sits in the target container, it is only marked as stocked
                // and no trip is made.
                if( stockedContainer == con[0].Parent )
                {
                    con[0].InStockpile = true;
                    job.Clear();
                    return null;
                }
            }

            // The original single job is cleared because the trips built below replace it.
            job.Clear();
            if( stockedContainer != null )
            {
                stockedContainer.ReserveSlot( con[0] );
            }
            // Candidates are ordered by biased squared distance from the destination.
            IOrderedEnumerable<Item> resourceList = items.OrderBy( i => Map.DistanceSquaredWithBias( pos, i.Position ) );

            resourceJobs = new List<StockResourceJob>();
            ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            StorageContainer existingContainer = con[0].Parent as StorageContainer;
            // Bundling needs the item to be in a transport or ammo container. Otherwise the
            // reservation made above is cancelled and nothing is returned.
            if( existingContainer == null || !(itemSettings.IsTransportContainer( existingContainer.ItemID ) || itemSettings.IsAmmoContainer( existingContainer.ItemID )) )
            {
                if( stockedContainer != null )
                {
                    stockedContainer.CancelReservation();
                }
                return null;
            }

            // containers
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // The load limit comes from the Storage effect of the container the item is already
            // in.
            ItemDef theItemDef = gameDefs.ItemDef( existingContainer.ItemID );
            int itemCountSoFar = 0;

            // can we fill up this pile with these items?
            foreach( Item rItem in resourceList )
            {
                // bad item, skip
                if( !isResourceItemAvailable( rItem ) )
                    continue;

                // Stocked items are taken only when unsafe_autohaul is set.
                if( rItem.InStockpile && !unsafe_autohaul )
                    continue;

                if( rItem.Claimed )
                    continue;

                if( !character.CanReach( rItem.Position, false ) )
                    continue;

                if( !con.Contains( rItem ) )
                {
                    if( stockedContainer != null )
                    {
                        if( stockedContainer.HasOpenSlot() )
                        {
                            // The check comes before adding. With a limit of 3 and itemCountSoFar
                            // 0, a load grows from 1 to 2 to 3 items, and the next candidate stops
                            // the loop.
                            if( itemCountSoFar + con.Count >= theItemDef.EffectAmount( ItemEffectType.Storage ) )
                                break;
                            
                            con.Add( rItem );
                            if( !stockedContainer.ContainedResources.Contains( rItem ) )
                            {
                                stockedContainer.ReserveSlot( rItem );
                            }
                        }
                        else
                        {
                            // The target is full: the current load becomes a trip, and the next
                            // item must go to another open spot.
                            StockResourceJob newJob = new StockResourceJob( pos, con, stockedContainer );
                            newJob.Claim( character );
                            resourceJobs.Add( newJob );
                            if( stockedContainer != null )
                            {
                                stockedContainer.AddStockJob( newJob );
                            }
                            else
                            {
                                MapCell tmpCell = GnomanEmpire.Instance.Map.GetCell( pos );
                                tmpCell.ProposedJob = newJob;
                            }

                            itemCountSoFar += con.Count;
                            con.Clear();
                            // Setting pos to -Vector3.One once the limit is reached tells the step
                            // after the loop not to create a leftover job.
                            if( itemCountSoFar >= theItemDef.EffectAmount( ItemEffectType.Storage ) )
                            {
                                pos = -Vector3.One;
                                break;
                            }
                            // Finds the next open spot for this item. If there is none, pos stays
                            // at the sentinel, so the item is dropped and no further job is made.
                            pos = stockpile.OpenSpot( rItem.MaterialID, rItem.ItemID, out stockedContainer );
                            if( pos == -Vector3.One )
                                break;
                            con.Add( rItem );
                        }
                    }
                    else
                    {
                        if( itemCountSoFar + con.Count >= theItemDef.EffectAmount( ItemEffectType.Storage ) )
                            break;
                        con.Add( rItem );
                    }
                }
            }
            
            // if there were leftovers we need to create one more last job
            if( pos != -Vector3.One )
            {
                // The leftover load goes to the target container, or back toward the existing
                // container when there is no target.
                StockResourceJob newJob = new StockResourceJob( pos, con, (stockedContainer == null) ? existingContainer : stockedContainer);
                newJob.Claim( character );
                resourceJobs.Add( newJob );

                if( stockedContainer != null )
                {
                    stockedContainer.AddStockJob( newJob );
                }
                else
                {
                    MapCell tmpCell = GnomanEmpire.Instance.Map.GetCell( pos );
                    tmpCell.ProposedJob = newJob;
                }
            }
            // All trips are wrapped into one job located at the original job's position.
            return new StockResourcePileJob( job.Position, resourceJobs );
        }

        /// <summary>
        /// Checks that an item is still where its Parent says: on the map cell, inside its pile's
        /// resources, or held by its character. Any other kind of parent passes.
        /// </summary>
        bool isResourceItemAvailable( Item item )
        {
            // lets not have a bunch of exceptions, okay
            if( !item.IsValid() )
                return false;
            
            // new item
            if( !item.HasSpawned )
                return false;            

            // item on the ground
            if( item.Parent == null )
            {
                MapCell cell = GnomanEmpire.Instance.Map.GetCell( item.Position );
                if( !cell.Objects.Contains( item ) )
                    return false;
            }
            // item in a container
            else if( item.Parent is ResourcePile )
            {
                StorageContainer pile = item.Parent as StorageContainer;
                if( !pile.ContainedResources.Contains(item) )
                    return false;
            }
                // item held by a wielder
            else if( item.Parent is Character )
            {
                Character wielder = item.Parent as Character;
                if( !wielder.HasItem( item ) )
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null for zero or one job, because a single job needs no bundling. The bundle is
        /// placed at the first job's position.
        /// </summary>
        StockMultiple findStockMultiple( List<StockItemJob> jobs )
        {
            if( jobs.Count <= 1 )
                return null;
            StockMultiple job = new StockMultiple( jobs[0].Position, jobs );
            return job;
        }

        /// <summary>
        /// Builds a job that carries one specific item to an open spot in the pile. Non-transport
        /// storage containers qualify only if everything inside them is allowed in the pile and
        /// their storage shares at least one allowed item with it.
        /// </summary>
        StockItemJob findStockItemJob( Character character, Stockpile pile, Item item )
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ItemSettings itemSettings = gameDefs.ItemSettings;
            if( item is StorageContainer )
            {
                StorageContainer container = item as StorageContainer;
                if( itemSettings.IsStorage( container.ItemID ) )
                {
                    if( !itemSettings.IsTransportContainer( container.ItemID ) )
                    {
                        if( !container.AllItemsAllowed( pile ) )
                            return null;

                        GameLibrary.StorageDef containerStorage = gameDefs.StorageDef( itemSettings.ItemIDToStorageID(item.ItemID) );
                        if( !containerStorage.AllowedItems.AreAnyAllowed( pile.AllowedItems ) )
                        {
                            return null;
                        }
                    }
                }
            }

            StorageContainer theContainer = null;
            // resource pile wants it somewhere it can stack
            Vector3 openSpot = pile.OpenSpot( item.MaterialID, item.ItemID, out theContainer );
            MapCell cell = GnomanEmpire.Instance.Map.GetCell( openSpot );

            // A null cell means OpenSpot found no usable position.
            if( cell == null )
                return null;

            if( theContainer != null )
            {
                // The container slot is reserved before the reachability and path checks.
                theContainer.ReserveSlot( item );
            }

            uint theeContainerGuid = (theContainer == null) ? GameEntity.INVALID : theContainer.ID;
            StockItemJob job = new StockItemJob( openSpot, item, new StockItemJobData( item.ID, theeContainerGuid ) );
            if( character.CanReach( item.Position, false ) )
            {
                if( job.PathTo( character ) )
                {
                    // On success the job is registered with the pile, and either proposed on the
                    // target cell or attached to the target container.
                    pile.AddJob( job );
                    
                    if( theContainer == null )
                    {
                        cell.ProposedJob = job;
                    }
                    else
                    {
                        theContainer.AddStockJob( job );
                    }
                    
                    return job;
                }
            }

            job.Clear();

            return null;
        }


        /// <summary>
        /// Picks the nearest reachable unstocked item of this ID that the pile accepts. The
        /// material filter accepts an entry when materialID is Map.ANY or equals the entry's key.
        /// Every caller in this class passes materialID explicitly.
        /// </summary>
        StockItemJob findStockItemJob( Character character, Stockpile pile, string itemID, string materialID = "MATERIALID_NONE" )
        {
            Dictionary<string, List<Item>> dict = UnstockedItemsByItemID( itemID );
            if( dict == null )
                return null;

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ItemSettings itemSettings = gameDefs.ItemSettings;

            if( !pile.AllowedItems.IsItemAllowed( itemID ) )
                return null;

            // The open spot and container are computed once per allowed material. Materials
            // without an open spot contribute no candidates.
            Dictionary<string, StorageContainer> containerByMat = new Dictionary<string, StorageContainer>();
            Dictionary<string, Vector3> positionsByMat = new Dictionary<string, Vector3>();
            StorageContainer theContainer = null;
            Vector3 openPos = -Vector3.One;
            MapCell cell = null;
            List<Item> thisList = new List<Item>();
            foreach( var matItem in dict )
            {
                if( pile.IsMaterialAllowed(itemID, matItem.Key) )
                {
                    if( materialID == Map.ANY || materialID == matItem.Key )
                    {
                        theContainer = null;
                        // first empty spot for item
                        openPos = pile.OpenSpot( matItem.Key, itemID, out theContainer );
                        cell = GnomanEmpire.Instance.Map.GetCell( openPos );
                        if( cell != null )
                        {
                            containerByMat[matItem.Key] = theContainer;
                            positionsByMat[matItem.Key] = openPos;
                            thisList = thisList.Concat( matItem.Value ).ToList();
                        }
                    }
                }
            }

            // Distances are measured from one random position in the pile, not from the character.
            Vector3 pilePosition = pile.RandomPosition();
            IOrderedEnumerable<Item> items = thisList.OrderBy( i => Map.DistanceSquaredWithBias( pilePosition, i.Position ) );
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            GameDefs gameDefs_ = GnomanEmpire.Instance.GameDefs;
            ItemSettings itemSettings_ = gameDefs_.ItemSettings;
            foreach( Item theItem in items )
            {
                if( theItem.InStockpile )
                    continue;
                if( theItem.Claimed )
                    continue;

                StorageContainer containr = theItem as StorageContainer;
                if( containr != null )
                {
                    if( itemSettings_.IsStorage( containr.ItemID ) )
                    {
                        if( !itemSettings_.IsTransportContainer( containr.ItemID ) )
                        {
                            if( !containr.AllItemsAllowed( pile ) )
                                continue;

                            GameLibrary.StorageDef containerStorage = gameDefs_.StorageDef( itemSettings_.ItemIDToStorageID( theItem.ItemID ) );
                            if( !containerStorage.AllowedItems.AreAnyAllowed( pile.AllowedItems ) )
                            {
                                continue;
                            }
                        }
                    }
                }

                // The lookup uses the item's own MaterialID, which must match the key it was filed
                // under, or the indexer throws KeyNotFoundException.
                theContainer = containerByMat[ theItem.MaterialID ];
                openPos = positionsByMat[theItem.MaterialID];
                MapCell mapCell = GnomanEmpire.Instance.Map.GetCell( openPos );
                if( theContainer != null )
                {
                    theContainer.ReserveSlot( theItem );
                }
                
                uint theeContainerGuid = (theContainer == null) ? GameEntity.INVALID : theContainer.ID;
                StockItemJob job = new StockItemJob( openPos, theItem, new StockItemJobData( theItem.ID, theeContainerGuid ) );
                if( character.CanReach( theItem.Position, false ) )
                {
                    if( job.PathTo( character ) )
                    {
                        pile.AddJob( job );
                        
                        if( theContainer == null )
                        {
                            mapCell.ProposedJob = job;
                        }
                        else
                        {
                            theContainer.AddStockJob( job );
                        }
                        
                        return job;
                    }
                }

                // A candidate that cannot be reached or pathed is cleared, and the next nearest
                // one is tried.
                job.Clear();
            }

            return null;
        }


        #endregion
        #region Resource Getters

        /// <summary>
        /// By default this searches the all-items index, which includes unstocked items. Setting
        /// unstocked limits the search to items outside stockpiles. An unknown item ID, or no items
        /// of the requested quality, gives an empty list rather than null.
        /// </summary>
        public List<Item> FindClosestItems( Vector3 pos, string itemID, uint quantity, string materialID, ItemQuality itemQuality = ItemQuality.Any, bool atLeastQuality = true, bool prioritizeQuality = false, bool prioritizeValue = false, bool unstocked = false )
        {
            List<Item> found = new List<Item>();

            ItemsByQuality qualities;
            if( unstocked )
            {
                if( !unstockedItemsByItemID.TryGetValue( itemID, out qualities ) )
                {
                    return found;
                }
            }
            else
            {
                if( !stockedItemsByItemID.TryGetValue( itemID, out qualities ) )
                {
                    return found;
                }
            }

            ItemsByMaterial items = qualities.ItemsOfQuality( itemQuality, atLeastQuality );
            if( items == null )
            {
                return found;
            }

            return items.FindClosestItems( pos, quantity, materialID, prioritizeQuality, prioritizeValue );
        }

        /// <summary>
        /// Same search as FindClosestItems with a quantity of 1, on the all-items index. Returns
        /// null when nothing is found.
        /// </summary>
        public Item FindClosestItem( Vector3 pos, string itemID, string materialID, ItemQuality itemQuality = ItemQuality.Any, bool atLeastQuality = true, bool prioritizeQuality = false, bool prioritizeValue = false )
        {
            List<Item> found = FindClosestItems( pos, itemID, 1, materialID, itemQuality, atLeastQuality, prioritizeQuality, prioritizeValue );
            if( found.Count > 0 )
            {
                return found[0];
            }
            return null;
        }

        /// <summary>
        /// Counts across all qualities in the all-items index. Returns 0 when the item ID is
        /// unknown.
        /// </summary>
        public int QuantityInStock( string itemID, string materialID )
        {
            ItemsByQuality qualities;
            if( !stockedItemsByItemID.TryGetValue( itemID, out qualities ) )
            {
                return 0;
            }

            ItemsByMaterial items = qualities.AllItems();
            if( items == null )
            {
                return 0;
            }

            return items.QuantityInStock( materialID );
        }
        /// <summary>
        /// Passes false as the second argument of ItemsOfQuality, whereas FindClosestItems defaults
        /// to true.
        /// </summary>
        public int QuantityInStock( string itemID, string materialID, ItemQuality quality )
        {
            ItemsByQuality qualities;
            if( !stockedItemsByItemID.TryGetValue( itemID, out qualities ) )
            {
                return 0;
            }

            ItemsByMaterial items = qualities.ItemsOfQuality( quality, false );
            if( items == null )
            {
                return 0;
            }

            return items.QuantityInStock( materialID );
        }


        // needed for checking if we can find enough containers nearby
        public bool AreItemsAvailable( Vector3 pos, string itemID, uint quantity, string materialID, ItemQuality itemQuality = ItemQuality.Any, bool atLeastQuality = true )
        {
            Map map = GnomanEmpire.Instance.Map;
            // pos must map to an existing cell, because the cell is dereferenced before any other
            // check.
            MapCell cell = map.GetCell( pos );
            // A cell without a navigation node is treated as unreachable.
            if( cell.NavGraphNode == null )
                return false;

            ItemsByQuality qualities;
            if( !stockedItemsByItemID.TryGetValue( itemID, out qualities ) )
            {
                return false;
            }

            ItemsByMaterial mats = qualities.ItemsOfQuality( itemQuality, atLeastQuality );
            if( mats == null )
            {
                return false;
            }
            return mats.AreItemsAvailable( pos, quantity, materialID );
        }
        public bool IsItemAvailable( Vector3 pos, string itemID, string materialID, ItemQuality itemQuality = ItemQuality.Any, bool atLeastQuality = true )
        {
            return AreItemsAvailable( pos, itemID, 1, materialID, itemQuality, atLeastQuality );
        }

        /// <summary>
        /// Returns the all-items entry for the ID, or null.
        /// </summary>
        public ItemsByQuality ItemsByQuality( string itemID )
        {
            ItemsByQuality qualities;
            if( !stockedItemsByItemID.TryGetValue( itemID, out qualities ) )
            {
                return null;
            }

            return qualities;
        }

        /// <summary>
        /// Material-to-items view over all qualities from the all-items index, or null when the ID
        /// is unknown.
        /// </summary>
        public Dictionary<string, List<Item>> ItemsByItemID( string itemID )
        {
            ItemsByQuality qualities;
            if( !stockedItemsByItemID.TryGetValue( itemID, out qualities ) )
            {
                return null;
            }

            ItemsByMaterial mats = qualities.AllItems();
            if( mats == null )
            {
                return null;
            }
            return mats.Items;
        }

        /// <summary>
        /// The same view taken from the unstocked index. The stock job finders use it as their
        /// candidate source.
        /// </summary>
        public Dictionary<string, List<Item>> UnstockedItemsByItemID( string itemID )
        {
            ItemsByQuality qualities;
            if( !unstockedItemsByItemID.TryGetValue( itemID, out qualities ) )
            {
                return null;
            }

            ItemsByMaterial mats = qualities.AllItems();
            if( mats == null )
            {
                return null;
            }
            return mats.Items;
        }

        /// <summary>
        /// Must be called whenever an item's InStockpile flag changes, because the unstocked index
        /// is keyed on that flag and nothing else updates it.
        /// </summary>
        public void StockStateChanged( Item item )
        {
            if( item.InStockpile )
            {
                removeUnstockedItem( item );
            }
            else
            {
                addUnstockedItem( item );
            }
        }


        public bool IsItemInStocks( Item item )
        {
            ItemsByQuality qualities;
            if( !stockedItemsByItemID.TryGetValue( item.ItemID, out qualities ) )
            {
                return false;
            }

            ItemsByMaterial mats = qualities.AllItems();
            if( mats != null )
                return mats.IsItemInStocks( item );
            return false;
        }

        /// <summary>
        /// Despite the name of the called method, this tests membership in the unstocked index.
        /// </summary>
        public bool IsItemUnstocked( Item item )
        {
            ItemsByQuality qualities;
            if( !unstockedItemsByItemID.TryGetValue( item.ItemID, out qualities ) )
            {
                return false;
            }

            ItemsByMaterial mats = qualities.AllItems();
            if( mats != null )
                return mats.IsItemInStocks( item );
            return false;
        }

        /// <summary>
        /// Returns null for an ID that is not registered.
        /// </summary>
        public Stockpile Stockpile(uint id)
        {
            Stockpile stockpile;
            if( stockpiles.TryGetValue( id, out stockpile ) )
            {
                return stockpile;
            }

            return null;
        }
        #endregion
    }
}
