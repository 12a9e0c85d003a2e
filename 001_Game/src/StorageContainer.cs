/*
 * Keeps a container item's contents, its slot reservations and its queue of stocking jobs, with
 * capacity taken from the item def's Storage effect amount. Contents and reserved slots together
 * count against that capacity. Claiming, abandoning and destroying the container pass on to every
 * item inside. On load, the constructor reads only item IDs, and OnSerializationComplete turns
 * them into items once all entities exist. The stock job list drives the proposed job of the
 * container's map cell.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Game.GUI;
using GameLibrary;

namespace Game
{
    public class StorageContainer : Item
    {
        protected List<Item> mContainedResources;
        /// <summary>
        /// Holds the IDs read by the load constructor until OnSerializationComplete resolves them;
        /// it is null outside that window.
        /// </summary>
        List<uint> mContainedResourcesIDs;
        /// <summary>
        /// Slots promised to incoming stock jobs; they count as used in OpenSlots and HasOpenSlot
        /// but not in HasOpenRealSlot.
        /// </summary>
        protected int mReservedSlots;
        protected List<Job> mStockJobs;
        
        public StorageContainer(Vector3 position, string itemID, string materialID)
            : base(position, itemID, materialID)
        {
            mContainedResources = new List<Item>();
            mContainedResourcesIDs = null;
            mReservedSlots = 0;
            mStockJobs = new List<Job>();
        }

        public StorageContainer(Vector3 position, string itemID, List<Item> components)
            : base(position, itemID, components)
        {
            mContainedResources = new List<Item>();
            mContainedResourcesIDs = null;
            mReservedSlots = 0;
            mStockJobs = new List<Job>();
        }

        public StorageContainer(System.IO.BinaryReader reader, GameEntityManager entMan)
            : base(reader,entMan)
        {
            // Reads the layout Serialize writes: item count, one uint ID per item, then the
            // reserved slot count.
            int size = reader.ReadInt32();
            mContainedResourcesIDs = new List<uint>(size);
            mContainedResources = new List<Item>(size);

            for (int i = 0; i < size; i += 1)
            {
                mContainedResourcesIDs.Add(reader.ReadUInt32());
            }

            mReservedSlots = reader.ReadInt32();
            mStockJobs = new List<Job>();
        }

        /// <summary>
        /// The container counts as claimed if it is claimed itself or if any item inside is
        /// claimed.
        /// </summary>
        public override bool Claimed
        {
            get
            {
                if (!base.Claimed)
                {
                    return ClaimedByAnotherComponent();
                }
                else
                    return true;           
            }
        }
        
        bool ClaimedByAnotherComponent()
        {
            foreach (Item c in mContainedResources)
            {
                if (c.Claimed)
                {
                    return true;
                }
            }

            return false;
        }

        public List<Item> ContainedResources { get { return mContainedResources; } }
        public List<Job> StockJobs { get { return mStockJobs; } }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            // Only IDs whose entity is an Item still naming this container as parent are kept; the
            // rest are skipped.
            foreach (uint id in mContainedResourcesIDs)
            {
                Item item = entMan.Entity(id) as Item;
                if (item != null)
                {
                    if (item.Parent == this || item.ParentID == this.ID)
                        mContainedResources.Add(item);
                    else
                        continue;
                    // A container found inside another container is taken out again and moved to
                    // this container's position.
                    if (item is StorageContainer)
                    {
                        RemoveItem(item);
                        item.MoveTo(Position, false);
                    }
                }
            }
            mContainedResourcesIDs = null;
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mContainedResources.Count);
            foreach (Item item in mContainedResources)
            {
                writer.Write(item.ID);
            }
            writer.Write(mReservedSlots);
        }

        public void FixWheelbarrow()
        {
            // Only acts on wheelbarrows, compared by the string form of the ItemID enum value.
            if (ItemID != GameLibrary.ItemID.Wheelbarrow.ToString())
                return;
            // Releases the barrow unless its claimant's current job uses this barrow.
            if (ClaimedBy == null || ClaimedBy.Job == null || ClaimedBy.Job.Wheelbarrow != this)
            {
                // base.Abandon is used rather than this.Abandon so that contents are not all
                // released; each item is checked below.
                base.Abandon();
                foreach (Item resource in mContainedResources)
                {
                    // An item keeps its claim if its claimant wants it as the current need goal,
                    // already holds it, or has it among the job's claimed components.
                    if (resource.Claimed && resource.ClaimedBy.CurrentNeedGoal != resource)
                    {
                        if (!resource.ClaimedBy.HasItem(resource))
                        {
                            if (resource.ClaimedBy.Job == null || !resource.ClaimedBy.Job.ClaimedComponents.Contains(resource))
                                resource.Abandon();
                        }
                    }
                }
                DropAllItems();
            }
                       
        }

        public override int TypeID()
        {
            return (int)(GameEntityType.StorageContainer);
        }

        public override string Name()
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            GameLibrary.ItemDef itemDef = gameDefs.ItemDef(ItemID);
            ItemSettings itemSettings = gameDefs.ItemSettings;
            StorageDef storageDef = gameDefs.StorageDef(itemSettings.ItemIDToStorageID(ItemID));

            // With RequireSame, the name shows the first item's name, e.g. "Crate [Plank (3/10)]";
            // otherwise only counts, e.g. "Crate [(3/10)]".
            if (storageDef.RequireSame)
            {
                if (mContainedResources.Count > 0)
                {
                    return string.Format("{0} [{1} ({2}/{3})]", base.Name(), mContainedResources[0].Name(), mContainedResources.Count, itemDef.EffectAmount(ItemEffectType.Storage));
                }
            }

            return string.Format("{0} [({1}/{2})]", base.Name(), mContainedResources.Count, itemDef.EffectAmount(ItemEffectType.Storage));
        }

        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewContainerUI(GnomanEmpire.Instance.GuiManager.Manager,this), true);
        }

        public override void Claim(Character owner)
        {
            base.Claim(owner);

            foreach (Item c in mContainedResources)
            {
                c.Claim(owner);
            }
        }

        public override void Abandon()
        {
            base.Abandon();

            foreach (Item c in mContainedResources)
            {
                c.Abandon();
            }
        }

        public override void Destroy()
        {
            // The loop ends only once the called code takes the item out of mContainedResources;
            // this body does not remove it.
            while (mContainedResources.Count > 0)
            {
                Item item = mContainedResources[0];
                item.Parent = null;
                item.Destroy();
            }
             base.Destroy();
        }

        public bool HasReservations()
        {
            return mReservedSlots > 0;
        }

        public virtual int OpenSlots()
        {
            GameLibrary.ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(ItemID);
            // Example: capacity 10, 2 reserved, 5 contained gives 3; the result can go below zero.
            return (int)itemDef.EffectAmount(ItemEffectType.Storage) - (mReservedSlots + mContainedResources.Count);
        }

        public virtual bool HasOpenSlot()
        {
            GameLibrary.ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(ItemID);
            return itemDef.EffectAmount(ItemEffectType.Storage) > (mReservedSlots + mContainedResources.Count);
        }

        public virtual bool HasOpenRealSlot()
        {
            GameLibrary.ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(ItemID);
            // Ignores reservations, so an item whose slot was reserved can still fit.
            return itemDef.EffectAmount(ItemEffectType.Storage) > (mContainedResources.Count);
        }
        
        /// <summary>
        /// The container's storage def decides which items go in; a def that requires the same
        /// contents takes only the item and material already inside.
        /// </summary>
        protected virtual bool IsAllowed(string materialID, string itemID)
        {
            ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            StorageDef storage = GnomanEmpire.Instance.GameDefs.StorageDef(itemSettings.ItemIDToStorageID(ItemID));
            if (storage == null || !storage.AllowedItems.IsItemAllowed(itemID))
                return false;
            // Once a RequireSame container holds anything, only items matching both item ID and
            // material of the first item are allowed.
            if (storage.RequireSame && mContainedResources.Count > 0)
                return mContainedResources[0].ItemID == itemID && mContainedResources[0].MaterialID == materialID;
            return true;
        }

        protected virtual bool IsAllowed(Item item)
        {
            return IsAllowed(item.MaterialID, item.ItemID);
        }

        public virtual bool CanContain(string materialID, string itemID)
        {
            if (!HasOpenSlot())
            {
                return false;
            }

            return IsAllowed(materialID, itemID);
        }

        public virtual bool CanContain(Item item)
        {
            if (!HasOpenSlot())
            {
                return false;
            }

            return IsAllowed(item);
        }

        /// <summary>
        /// Used where the incoming item's own slot is already among the reservations, so checking
        /// against reservations would refuse it.
        /// </summary>
        public virtual bool CanContainIgnoreReserve(Item item)
        {
            if (!HasOpenRealSlot())
            {
                return false;
            }

            return IsAllowed(item);
        }

        public virtual void ReserveSlot(Item item)
        {
            mReservedSlots += 1;
            GameLibrary.ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(ItemID);
            int max = (int)itemDef.EffectAmount(ItemEffectType.Storage);
            // Clamps reservations to free capacity. Example: capacity 10, 8 contained, 2 reserved;
            // the increment makes 3, 11 > 10, so reservations are set back to 2 and a message is
            // shown.
            if (mReservedSlots + mContainedResources.Count > max)
            {
                mReservedSlots = max-mContainedResources.Count;
                GnomanEmpire.Instance.GuiManager.AddMessage("While stocking it, someone has claimed the last reservation on a stockpile storage.", ConsoleWindow.Channel.General);
            }
        }

        public void CancelReservations(int amount)
        {
            // Reservations never drop below zero; cancelling more than are held resets to 0 and
            // shows a message.
            mReservedSlots -= amount;
            if (mReservedSlots < 0)
            {
                mReservedSlots=0;
                GnomanEmpire.Instance.GuiManager.AddMessage("While stocking it, someone has claimed the last reservation on a stockpile storage.", ConsoleWindow.Channel.General);
            }
        }

        public void CancelReservation()
        {
            CancelReservations(1);
        }

        public virtual bool AddItem(Item item)
        {
            // CanContain counts reservations, so this fails when every free slot is reserved.
            if (CanContain(item))
            {
                ActuallyAddItem(item);
                return true;
            }

            return false;
        }

        protected virtual void ActuallyAddItem(Item item)
        {
            mContainedResources.Add(item);
            // Parent is set after the list add; RemoveItem and OnSerializationComplete rely on
            // this link.
            item.Parent = this;
        }

        public virtual void RemoveItem(Item item)
        {
            // Nothing happens unless the item was actually in the list.
            if (mContainedResources.Remove(item))
            {
                item.Parent = null;
                // Stockpile state changes only when this container's cell is a stockpile and the
                // item was counted as in stock.
                Stockpile stockpile = Cell().Designation as Stockpile;
                if (stockpile!=null)
                {
                    if(item.InStockpile)
                    {
                        item.InStockpile=false;
                        stockpile.StockStateChanged(item);
                    }
                }
            }            
        }

        public virtual void DropAllItems()
        {
            // As in Destroy, the loop ends only when the called code removes the item from the
            // list.
            while (mContainedResources.Count > 0)
            {
                Item item = mContainedResources[0];
                item.Parent = null;
                item.Abandon();
                item.MoveTo(Position, true);
            }

            mContainedResources.Clear();
        }
        
        public virtual bool AllItemsAllowed(Stockpile stockpile)
        {
            foreach (Item cr in mContainedResources)
            {
                // Each item must pass the stockpile's item and material filter; an empty container
                // always passes.
                if (!stockpile.IsMaterialAllowed(cr.ItemID, cr.MaterialID))
                    return false;
            }
            return true;
        }

        public virtual void AddStockJob(Job job)
        {
            if (!mStockJobs.Contains(job))
            {
                mStockJobs.Add(job);

                // Only the first job queued becomes the cell's proposed job; later ones wait in
                // order.
                if (mStockJobs.Count == 1)
                {
                    MapCell cell = Cell();
                    cell.ProposedJob = job;
                }
            }
        }
        
        public virtual void CompleteStockJob(Job job)
        {
            if (mStockJobs.Contains(job))
            {
                mStockJobs.Remove(job);
                
                // The next queued job becomes the cell's proposed job; when none remain, the
                // cell's job is cleared and all reservations are dropped.
                if(mStockJobs.Count>0)
                {
                    MapCell cell=Cell();
                    cell.ProposedJob=mStockJobs[0];
                }
                else
                {
                    Cell().ProposedJob=null;
                    mReservedSlots=0;
                }
            }
        }

        public virtual void ClearJobs()
        {
            while (mStockJobs.Count > 0)
            {
                // Clears from the end; the loop ends only once each Clear call takes its job out
                // of mStockJobs.
                mStockJobs[mStockJobs.Count-1].Clear();
            }
            // Reservations are reset even if a job's Clear left some in place.
            mReservedSlots = 0;
        }
    } 
}
