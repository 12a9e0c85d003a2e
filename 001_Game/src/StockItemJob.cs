/*
 * Defines a job that carries one item into a storage container or onto the stockpile designation
 * at the job's cell. StockItemJobData carries the item GUID and the container GUID, where 0 means
 * no container, and is serialized after the base job fields. Validate clears the job when its data
 * is missing or the target container is a backpack type. Claim, Cancel and Complete keep the
 * container's reservation and the stockpile's job list in step with the job. Complete stores the
 * item only once it has been carried to the job position.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    public sealed class StockItemJobData : JobData
    {
        private uint mItemGUID;
        /// <summary>
        /// Zero means the target is the stockpile cell itself rather than a container.
        /// </summary>
        private uint mContainerGUID;

        public StockItemJobData(uint itemGUID, uint containerGUID)
        {
            mItemGUID = itemGUID;
            mContainerGUID = containerGUID;
        }
        public StockItemJobData(BinaryReader reader)
        {
            mItemGUID = reader.ReadUInt32();
            mContainerGUID = reader.ReadUInt32();	
        }

        public uint ItemGUID { get { return mItemGUID; } }
        public uint ContainerGUID { get { return mContainerGUID; } }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(mItemGUID);
            writer.Write(mContainerGUID);
        }
    }

    public sealed class StockItemJob : Job
    {
        public StockItemJob(Vector3 position, Item item, StockItemJobData data)
            : base(JobType.StockItem, position, true, 0.0f, 0, data, false)
        {
            // The job requires a single component matching the item's ID and material, and the
            // given item is preset as the one to fetch.
            RequiredComponents.Add(new JobComponent(item.ItemID, item.MaterialID));
            SetNextComponent(item);
        }

        public StockItemJob(BinaryReader reader)
            : base(reader)
        {
            // The job data is read after the base fields, matching the order Serialize writes
            // them.
            mData = new StockItemJobData(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
        }

        public override void Validate()
        {
            base.Validate();

            StockItemJobData stockData = this.GetStockData();
            if (stockData == null)
            {
                this.Clear();
                return;
            }
            StorageContainer container = GnomanEmpire.Instance.EntityManager.Entity(stockData.ContainerGUID) as StorageContainer;
            if (container != null)
            {
                // Crafted and mule backpacks are not valid stocking targets, so a job aimed at one
                // is cleared.
                if (container.ItemID == ItemID.CraftedBackpack.ToString() ||
                    container.ItemID == ItemID.MuleBackpack.ToString())
                {
                    this.Clear();
                    return;
                }
            }
        }

        /// <summary>
        /// Only the target position changes. The old cell's ProposedJob and any stockpile job list
        /// are not touched here.
        /// </summary>
        public void RedirectPosition(Vector3 position)
        {
            mPosition = position;
        }

        public override void Claim(Character character)
        {
            base.Claim(character);
            // After the base claim, the job is dropped if no component was claimed, or if the
            // first component is already held by a different character. In that case the claimant
            // is cleared before the job is removed.
            if (mClaimedComponents.Count == 0 || (mClaimedComponents[0].Claimed && mClaimedComponents[0].ClaimedBy != character))
            {
                mClaimedBy = null;
                this.RemoveJob();
                return;
            }
            foreach (Item item in mClaimedComponents)
                item.Claim(character);
        }

        public override bool Progress(Character character, float dt)
        {
            // Progress is set to the difficulty plus dt in a single step, so it passes the
            // difficulty on the first call whenever dt is positive.
            mProgression = mDifficulty + dt;
            return true;
        }

        public override void Cancel()
        {
            base.Cancel();

            MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(mPosition);
            // The cell's ProposedJob is cleared only if it still points at this job.
            if (mapCell.ProposedJob == this)
                mapCell.ProposedJob = null;

            StockItemJobData stockData = this.GetStockData();
            // A container GUID of 0 skips the entity lookup. For a container, its reservation is
            // released and it is told the stock job has ended.
            StorageContainer storage = stockData.ContainerGUID == 0 ? null : GnomanEmpire.Instance.EntityManager.Entity(stockData.ContainerGUID) as StorageContainer;
            if (storage != null)
            {
                storage.CancelReservation();
                storage.CompleteStockJob(this);
            }
            Stockpile stockpile = mapCell.Designation as Stockpile;
            if (stockpile != null)
                stockpile.RemoveJob(this);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(Position);
            StockItemJobData stockData = this.GetStockData();
            // Without job data the job only logs the error and stops, and no item is moved.
            if (stockData == null) { Console.WriteLine("ERROR: StockItemJob has no JobData!"); return; }

            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            Item item = entMan.Entity(stockData.ItemGUID) as Item;

            StorageContainer storage = stockData.ContainerGUID == 0 ? null : entMan.Entity(stockData.ContainerGUID) as StorageContainer;
            Stockpile stockpile = mapCell.Designation as Stockpile;
            // The job leaves the stockpile's job list before the item is checked, so this happens
            // in every remaining path.
            if (stockpile != null)
                stockpile.RemoveJob(this);
            if (item == null)
            {
                // If the item no longer exists, only the container's reservation and stock job are
                // released.
                if (storage != null)
                {
                    storage.CancelReservation();
                    storage.CompleteStockJob(this);
                }
                return;
            }

            // Put the item in the stockpile if the item is done moving.
            if (item.Position == Position)
            {
                if (storage != null)
                {
                    storage.CancelReservation();
                    // If the container cannot hold the item, the method returns with the
                    // reservation already cancelled. The item then stays on the cell, is not
                    // marked InStockpile, and the container's CompleteStockJob is not called.
                    if (storage.CanContain(item))
                    {
                        storage.AddItem(item);
                        mapCell.RemoveObject(item);
                    }
                    else
                        return;
                }
                else if (stockpile != null)
                {
                    stockpile.AddItem(item);
                }
                item.InStockpile = true;

                if (storage != null)
                    storage.CompleteStockJob(this);
                else if (stockpile != null)
                {
                    // Only an item with no parent triggers the stockpile's search for new
                    // containers.
                    if (item.Parent == null)
                    {
                        stockpile.CheckForNewContainers(item);
                    }
                }

                // Skills are raised only when the item has actually been stored. The early returns
                // above grant nothing.
                this.IncreaseSkills(character);
            }
        }

        private StockItemJobData GetStockData()
        {
            return Data as StockItemJobData;
        }
    }
}
