using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// A designated area where haulers put items. It takes only the item IDs in AllowedItems and,
    /// per item, only the materials listed for it (an item with no list takes every material).
    /// StockedItems holds the items that are on the pile and marked as stocked, by item ID.
    /// A pile pulls from its InputPile and from the piles that name it as their OutputPile.
    /// </summary>
    public sealed class Stockpile : Designation
    {
        private uint mID;
        private int mPriority;
        private bool mSuspended;
        private uint mRestockThreshold;
        private ItemGroup mAllowedItems;
        private Dictionary<string, HashSet<string>> mAllowedMaterials;
        private Dictionary<string, ItemsByQuality> mStockedItems;
        private List<StockItemJob> mJobs;
        private Stockpile mInputPile;
        private Stockpile mOutputPile;
        private uint mInputPileID;
        private uint mOutputPileID;

        private const uint NoPile = uint.MaxValue;

        public Stockpile(int level) : base(level)
        {
            mColor = new Color(160, 128, 0, 128);
            mPriority = 1;
            mSuspended = false;
            mRestockThreshold = 0;
            mAllowedItems = new ItemGroup();
            mAllowedMaterials = new Dictionary<string, HashSet<string>>();
            mStockedItems = new Dictionary<string, ItemsByQuality>();
            mJobs = new List<StockItemJob>();
            mInputPileID = NoPile;
            mOutputPileID = NoPile;
        }

        /// <summary>
        /// Reads what Serialize writes. The pile links are kept as IDs until
        /// OnSerializationComplete, when every pile exists.
        /// </summary>
        public Stockpile(BinaryReader reader) : base(reader)
        {
            if (GnomanEmpire.Instance.LoadingSaveVersion >= (uint)Version.V0_10_1)
                mID = reader.ReadUInt32();
            mPriority = reader.ReadInt32();
            mSuspended = reader.ReadBoolean();
            mRestockThreshold = reader.ReadUInt32();
            mAllowedItems = new ItemGroup();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
                mAllowedItems.AddItem(reader.ReadString());
            count = reader.ReadInt32();
            mAllowedMaterials = new Dictionary<string, HashSet<string>>(count);
            for (int i = 0; i < count; ++i)
            {
                string itemID = reader.ReadString();
                int numMaterials = reader.ReadInt32();
                HashSet<string> materials = new HashSet<string>();
                for (int j = 0; j < numMaterials; ++j)
                    materials.Add(reader.ReadString());
                mAllowedMaterials[itemID] = materials;
            }
            mInputPileID = reader.ReadUInt32();
            mOutputPileID = reader.ReadUInt32();
            mStockedItems = new Dictionary<string, ItemsByQuality>();
            mJobs = new List<StockItemJob>();
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mID);
            writer.Write(mPriority);
            writer.Write(mSuspended);
            writer.Write(mRestockThreshold);
            writer.Write(mAllowedItems.AllowedItems.Count);
            foreach (string itemID in mAllowedItems.AllowedItems)
                writer.Write(itemID);
            writer.Write(mAllowedMaterials.Count);
            foreach (KeyValuePair<string, HashSet<string>> kvp in mAllowedMaterials)
            {
                writer.Write(kvp.Key);
                writer.Write(kvp.Value.Count);
                foreach (string materialID in kvp.Value)
                    writer.Write(materialID);
            }
            writer.Write(mInputPile == null ? NoPile : mInputPile.ID);
            writer.Write(mOutputPile == null ? NoPile : mOutputPile.ID);
        }

        /// <summary>
        /// Links the input and output piles and gathers the stocked items lying on the pile.
        /// </summary>
        public override void OnSerializationComplete()
        {
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            mInputPile = mInputPileID == NoPile ? null : stockManager.Stockpile(mInputPileID);
            mOutputPile = mOutputPileID == NoPile ? null : stockManager.Stockpile(mOutputPileID);
            foreach (Item item in ItemsOnPile())
            {
                if (item.InStockpile)
                    AddItem(item);
            }
        }

        public uint ID
        {
            get { return mID; }
            set { mID = value; }
        }

        public int Priority
        {
            get { return mPriority; }
            set { mPriority = value; }
        }

        public bool Suspended
        {
            get { return mSuspended; }
            set { mSuspended = value; }
        }

        public uint RestockThreshold
        {
            get { return mRestockThreshold; }
            set { mRestockThreshold = value; }
        }

        public ItemGroup AllowedItems { get { return mAllowedItems; } }

        public Dictionary<string, ItemsByQuality> StockedItems { get { return mStockedItems; } }

        public Stockpile InputPile
        {
            get { return mInputPile; }
            set { mInputPile = value; }
        }

        public Stockpile OutputPile
        {
            get { return mOutputPile; }
            set { mOutputPile = value; }
        }

        /// <summary>
        /// The piles that send their items here, that is the piles whose OutputPile is this one.
        /// </summary>
        public IEnumerable<Stockpile> ReservePiles
        {
            get { return GnomanEmpire.Instance.Fortress.StockManager.Stockpiles.Values.Where(pile => pile.OutputPile == this); }
        }

        public float Distance(Vector3 position)
        {
            return Vector3.Distance(CenterPosition(), position);
        }

        #region Allowed items

        public void AddAllowedItem(string itemID)
        {
            mAllowedItems.AddItem(itemID);
        }

        /// <summary>
        /// Also drops the item's material list, so adding it again takes every material.
        /// </summary>
        public void RemoveAllowedItem(string itemID)
        {
            mAllowedItems.RemoveItem(itemID);
            mAllowedMaterials.Remove(itemID);
        }

        public bool IsMaterialAllowed(string itemID, string materialID)
        {
            if (!mAllowedItems.IsItemAllowed(itemID))
                return false;
            HashSet<string> materials;
            return !mAllowedMaterials.TryGetValue(itemID, out materials) || materials.Contains(materialID);
        }

        public void AddAllowedMaterial(string itemID, string materialID)
        {
            HashSet<string> materials;
            if (!mAllowedItems.IsItemAllowed(itemID))
            {
                mAllowedItems.AddItem(itemID);
                mAllowedMaterials[itemID] = new HashSet<string> { materialID };
            }
            else if (mAllowedMaterials.TryGetValue(itemID, out materials))
                materials.Add(materialID);
        }

        /// <summary>
        /// An item that took every material gets a list of all the materials it is stocked in,
        /// less this one. An item left with no material is no longer allowed.
        /// </summary>
        public void RemoveAllowedMaterial(string itemID, string materialID)
        {
            if (!mAllowedItems.IsItemAllowed(itemID))
                return;
            HashSet<string> materials;
            if (!mAllowedMaterials.TryGetValue(itemID, out materials))
            {
                Dictionary<string, List<Item>> stocks = GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(itemID);
                materials = stocks == null ? new HashSet<string>() : new HashSet<string>(stocks.Keys);
                mAllowedMaterials[itemID] = materials;
            }
            materials.Remove(materialID);
            if (materials.Count == 0)
                RemoveAllowedItem(itemID);
        }

        /// <summary>
        /// Items lying loose on the pile that are now allowed become stocked.
        /// </summary>
        public void AddAllowedItems()
        {
            foreach (Item item in ItemsOnPile())
            {
                if (!item.InStockpile && item.Parent == null && IsMaterialAllowed(item.ItemID, item.MaterialID))
                    item.InStockpile = true;
            }
        }

        /// <summary>
        /// Stocked items that are no longer allowed are unstocked, so haulers take them away.
        /// </summary>
        public void RemoveDisallowedItems()
        {
            foreach (Item item in ItemsOnPile())
            {
                if (item.InStockpile && !IsMaterialAllowed(item.ItemID, item.MaterialID))
                    item.InStockpile = false;
            }
        }

        #endregion

        #region Items

        public void AddItem(Item item)
        {
            ItemsByQuality items;
            if (!mStockedItems.TryGetValue(item.ItemID, out items))
            {
                items = new ItemsByQuality();
                mStockedItems[item.ItemID] = items;
            }
            items.AddItem(item);
        }

        public void RemoveItem(Item item)
        {
            ItemsByQuality items;
            if (mStockedItems.TryGetValue(item.ItemID, out items))
                items.RemoveItem(item);
        }

        public void StockStateChanged(Item item)
        {
            if (item.InStockpile)
                AddItem(item);
            else
                RemoveItem(item);
        }

        /// <summary>
        /// A loose item goes into a container standing on its own cell (one built after the item
        /// was stocked) when that container can take it. Returns true when it was moved in.
        /// </summary>
        public bool CheckForNewContainers(Item item)
        {
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(item.Position);
            StorageContainer container = ContainerIn(cell);
            if (container == null || container == item || !container.CanContain(item))
                return false;
            cell.RemoveObject(item);
            container.AddItem(item);
            return true;
        }

        /// <summary>
        /// Material ID to items, for the stocked items of one item ID; null when there are none.
        /// </summary>
        public Dictionary<string, List<Item>> ItemsByItemID(string itemID)
        {
            ItemsByQuality items;
            if (!mStockedItems.TryGetValue(itemID, out items))
                return null;
            return items.AllItems().Items;
        }

        public void AddJob(StockItemJob job)
        {
            mJobs.Add(job);
        }

        public void RemoveJob(StockItemJob job)
        {
            mJobs.Remove(job);
        }

        #endregion

        #region Room

        /// <summary>
        /// Where an item of this material and ID can go: a container on the pile that can take
        /// it, else the first empty cell. Gives -Vector3.One (no cell) when the pile is full.
        /// A null materialID asks for any open spot.
        /// </summary>
        public Vector3 OpenSpot(string materialID, string itemID, out StorageContainer container)
        {
            container = null;
            Vector3 freeCell = -Vector3.One;
            Map map = GnomanEmpire.Instance.Map;
            foreach (Vector3 pos in Cells())
            {
                MapCell cell = map.GetCell(pos);
                StorageContainer cellContainer = ContainerIn(cell);
                if (cellContainer != null)
                {
                    if (materialID == null ? cellContainer.HasOpenSlot() : cellContainer.CanContain(materialID, itemID))
                    {
                        container = cellContainer;
                        return pos;
                    }
                }
                else if (freeCell == -Vector3.One && cell.Objects.Count == 0 && cell.ProposedJob == null && map.IsWalkable(pos))
                    freeCell = pos;
            }
            return freeCell;
        }

        /// <summary>
        /// A suspended pile takes nothing; a restock threshold stops the pile once it holds that
        /// many items.
        /// </summary>
        public bool HasRoom()
        {
            if (mSuspended)
                return false;
            if (mRestockThreshold > 0 && CountStocked() + mJobs.Count >= mRestockThreshold)
                return false;
            StorageContainer container;
            return GnomanEmpire.Instance.Map.GetCell(OpenSpot(null, null, out container)) != null;
        }

        /// <summary>
        /// How many items the pile can hold: one a cell, or a container's capacity.
        /// </summary>
        public int CountPotential()
        {
            int potential = 0;
            Map map = GnomanEmpire.Instance.Map;
            foreach (Vector3 pos in Cells())
            {
                StorageContainer container = ContainerIn(map.GetCell(pos));
                if (container == null)
                    potential += 1;
                else
                    potential += (int)GnomanEmpire.Instance.GameDefs.ItemDef(container.ItemID).EffectAmount(ItemEffectType.Storage);
            }
            return potential;
        }

        private int CountStocked()
        {
            int count = 0;
            foreach (ItemsByQuality items in mStockedItems.Values)
            {
                foreach (List<Item> list in items.AllItems().Items.Values)
                    count += list.Count;
            }
            return count;
        }

        #endregion

        private IEnumerable<Vector3> Cells()
        {
            foreach (Rectangle rec in mAreas)
            {
                for (int y = rec.Top; y <= rec.Bottom; y += 1)
                {
                    for (int x = rec.Left; x <= rec.Right; x += 1)
                        yield return new Vector3(x, y, mLevel);
                }
            }
        }

        /// <summary>
        /// The items on the pile's cells, with the contents of the containers there.
        /// </summary>
        private List<Item> ItemsOnPile()
        {
            List<Item> items = new List<Item>();
            Map map = GnomanEmpire.Instance.Map;
            foreach (Vector3 pos in Cells())
                items.AddRange(ItemsIn(map.GetCell(pos)));
            return items;
        }

        private static List<Item> ItemsIn(MapCell cell)
        {
            List<Item> items = new List<Item>();
            foreach (GameEntity obj in cell.Objects)
            {
                if (obj is Item)
                    items.Add(obj as Item);
            }
            StorageContainer container = ContainerIn(cell);
            if (container != null)
                items.AddRange(container.ContainedResources);
            return items;
        }

        /// <summary>
        /// The storage on a cell: a container item or a built container. Transport containers
        /// (wheelbarrows) are not storage.
        /// </summary>
        private static StorageContainer ContainerIn(MapCell cell)
        {
            ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            foreach (GameEntity obj in cell.Objects)
            {
                StorageContainer container = obj is ConstructedContainer ? (obj as ConstructedContainer).Container : obj as StorageContainer;
                if (container != null && !itemSettings.IsTransportContainer(container.ItemID))
                    return container;
            }
            return null;
        }

        protected override string GenerateName()
        {
            return "Stockpile " + mID;
        }

        protected override bool CanDesignateCell(MapCell cell, Vector3 pos)
        {
            return GnomanEmpire.Instance.Map.IsWalkable(pos) && !cell.HasWall() && !cell.HasDesignation();
        }

        protected override void FinishedDividingAreas()
        {
        }

        public override void RemoveFromManager()
        {
            GnomanEmpire.Instance.Fortress.StockManager.RemoveStockpile(this);
        }

        /// <summary>
        /// Pending stock jobs are cancelled first, while their cells still belong to the pile.
        /// </summary>
        public override void Remove()
        {
            foreach (StockItemJob job in mJobs.ToList())
                job.RemoveJob();
            base.Remove();
        }

        /// <summary>
        /// Loose items already lying on a cell that joins the pile are stocked when allowed, as
        /// AddAllowedItems does; RemovingCell undoes it.
        /// </summary>
        protected override void AddingCell(MapCell cell)
        {
            foreach (Item item in ItemsIn(cell))
            {
                if (!item.InStockpile && item.Parent == null && IsMaterialAllowed(item.ItemID, item.MaterialID))
                    item.InStockpile = true;
            }
        }

        /// <summary>
        /// Items on a cell that leaves the pile are no longer stocked.
        /// </summary>
        protected override void RemovingCell(MapCell cell)
        {
            foreach (Item item in ItemsIn(cell))
            {
                RemoveItem(item);
                item.InStockpile = false;
            }
        }

        protected override bool ShouldDraw()
        {
            return mMouseHovered ||
                GnomanEmpire.Instance.Region.TileSelectionManager.NextJob == JobType.CreateStockpile ||
                GnomanEmpire.Instance.Settings.ShowStockpiles;
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.StockpileUI(GnomanEmpire.Instance.GuiManager.Manager, this));
        }
    }
}
