/*
 * Groups several resource-stocking jobs into one job that a single character works through,
 * optionally hauling everything in one container. Its required and claimed components are gathered
 * from all the sub-jobs; Claim tries to take the container holding the first sub-job's resource
 * and, when it keeps it, orders the claimed resources into a nearest-next route starting from the
 * container. Each Progress call finishes the first remaining sub-job and moves the job's position
 * to the next one, while Complete, Cancel and Clear pass on to the sub-jobs still listed. Saving
 * writes the base data, the sub-job count and each sub-job, read back in that order.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;
#endregion

namespace Game
{
    public sealed class StockResourcePileJob : Job
    {
        /// <summary>
        /// Sub-jobs still to do, in order; index 0 is the one Progress finishes next and the one
        /// whose drop and gathering checks are used.
        /// </summary>
        private List<StockResourceJob> mItemJobs;

        public StockResourcePileJob(Vector3 position, List<StockResourceJob> itemJobs)
            : base(JobType.StockResourcePile, position, false, 1f, 0, null, false)
        {
            mItemJobs = itemJobs;
            foreach (var item in mItemJobs)
            {
                foreach (var component in item.RequiredComponents)
                {
                    // Components are copied into this job's own lists, so Progress has to remove
                    // each finished sub-job's entries from them again.
                    RequiredComponents.Add(component);
                }
                foreach (var resource in item.ClaimedComponents)
                {
                    SetNextComponent(resource);
                }
            }
        }

        public StockResourcePileJob(BinaryReader reader)
            : base(reader)
        {
            int size = reader.ReadInt32();
            mItemJobs = new List<StockResourceJob>(size);
            for (int i = 0; i < size; i += 1)
            {
                mItemJobs.Add(new StockResourceJob(reader));
            }
        }

        public List<StockResourceJob> Jobs { get { return mItemJobs; } }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mItemJobs.Count);
            foreach (var job in mItemJobs)
            {
                job.Serialize(writer);
            }
        }

        public override void Claim(Character character)
        {
            base.Claim(character);
            // Needs at least one sub-job with a claimed resource or the indexing throws; the as
            // cast gives null when the holder is no StorageContainer, which skips the rest.
            mWheelbarrow = mItemJobs[0].ClaimedComponents[0].Parent as StorageContainer;
            if (mWheelbarrow != null)
            {
                if (mWheelbarrow.OpenSlots() < mClaimedComponents.Count)
                {
                    // Resources already inside need no free slot. Example: 3 open slots and 5
                    // claimed resources, 2 of them already in the container, gives 5 - 2 = 3,
                    // which is not below 3, so the container is kept.
                    int overlapCount = 0;
                    foreach (var resource in mWheelbarrow.ContainedResources)
                    {
                        if (mClaimedComponents.Contains(resource))
                        {
                            overlapCount += 1;
                        }
                    }
                    if (mWheelbarrow.OpenSlots() < mClaimedComponents.Count - overlapCount)
                    {
                        // Each rejection tells the sub-jobs to drop the container and leaves this
                        // job without one; PickingUpComponent can still take a container later.
                        ClearWheelbarrow();
                        mWheelbarrow = null;
                        return;
                    }
                }
                if (mWheelbarrow.HasReservations())
                {
                    ClearWheelbarrow();
                    mWheelbarrow = null;
                    return;
                }
                foreach (var resource in mWheelbarrow.ContainedResources)
                {
                    if (resource.Claimed)
                    {
                        // A resource in the container claimed by another character means the
                        // container is not taken.
                        if (resource.ClaimedBy != character)
                        {
                            ClearWheelbarrow();
                            mWheelbarrow = null;
                            return;
                        }
                    }
                }
                mWheelbarrow.Claim(character);
                if (mWheelbarrow.InStockpile)
                {
                    // Taken out of the stockpile designation on its cell and flagged as no longer
                    // in it before being handed to the sub-jobs.
                    Stockpile stockpile = mWheelbarrow.Cell().Designation as Stockpile;
                    mWheelbarrow.InStockpile = false;
                    stockpile.RemoveItem(mWheelbarrow);
                }
                foreach (var job in mItemJobs)
                {
                    job.SetWheelbarrow(mWheelbarrow);
                }
                // Rebuilds the claimed list as a greedy route: the resource nearest the container
                // first, then each time the one nearest the last added; removing each from the old
                // list makes the loop end when it is empty. NextComponent walks this order.
                List<Item> claimedComponents = new List<Item>();
                Item nextItem = NextWheelbarrowComponent(mWheelbarrow.Position);
                mClaimedComponents.Remove(nextItem);
                claimedComponents.Add(nextItem);
                while (mClaimedComponents.Count > 0)
                {
                    nextItem = NextWheelbarrowComponent(claimedComponents[claimedComponents.Count - 1].Position);
                    mClaimedComponents.Remove(nextItem);
                    claimedComponents.Add(nextItem);
                }
                mClaimedComponents = claimedComponents;
            }
        }

        private void ClearWheelbarrow()
        {
            foreach (var job in mItemJobs)
            {
                job.ClearingWheelbarrow(mWheelbarrow);
            }
        }

        private Item NextWheelbarrowComponent(Vector3 position)
        {
            Item closestResource = null;
            float minDistanceSquared = float.MaxValue;
            foreach (var resource in mClaimedComponents)
            {
                float distanceSquared = Map.DistanceSquaredWithBias(resource.Position, position);
                // Strict less-than keeps the first of equally distant resources; an empty list
                // returns null.
                if (distanceSquared < minDistanceSquared)
                {
                    closestResource = resource;
                    minDistanceSquared = distanceSquared;
                }
            }
            return closestResource;
        }

        public override bool Progress(Character character, float dt)
        {
            // One sub-job per call. Example with 3 sub-jobs: the first three calls each finish one
            // and return false, and the fourth finds the list empty, sets progression to the
            // difficulty plus dt and returns true.
            if (mItemJobs.Count > 0)
            {
                var job = mItemJobs[0];
                // Removed before completing it, so the loop in Complete never completes the same
                // sub-job twice.
                mItemJobs.RemoveAt(0);
                job.Progress(character, dt);
                job.Complete(character);
                foreach (var component in job.RequiredComponents)
                {
                    RequiredComponents.Remove(component);
                }
                foreach (var resource in job.ClaimedComponents)
                {
                    // Finished resources are released and taken out of this job's claimed list so
                    // NextComponent no longer returns them.
                    resource.Abandon();
                    ClaimedComponents.Remove(resource);
                }
                if (mItemJobs.Count > 0)
                {
                    MapCell cell = GnomanEmpire.Instance.Map.GetCell(mPosition);
                    // The old cell loses its proposal only if it still points at this job; the
                    // position then moves to the next sub-job's site.
                    if (cell.ProposedJob == this)
                    {
                        cell.ProposedJob = null;
                    }
                    mPosition = mItemJobs[0].Position;
                }
                return false;
            }
            mProgression = mDifficulty + dt;
            return true;
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            if (mWheelbarrow != null)
            {
                // A container held by this character is released whole; otherwise only the
                // resources in it that this character claimed are released.
                if (mWheelbarrow.ClaimedBy == character)
                {
                    mWheelbarrow.Abandon();
                }
                else
                {
                    foreach (var resource in mWheelbarrow.ContainedResources)
                    {
                        if (resource.ClaimedBy == character)
                        {
                            resource.Abandon();
                        }
                    }
                }
            }
            mWheelbarrow = null;
            // Normally empty after Progress has run to the end; any sub-job still listed is
            // completed here.
            foreach (var job in mItemJobs)
            {
                job.Complete(character);
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            // The proposal is cleared at the current position, which Progress moves from sub-job
            // to sub-job.
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(mPosition);
            if (cell.ProposedJob == this)
            {
                cell.ProposedJob = null;
            }
            foreach (var job in mItemJobs)
            {
                job.Cancel();
            }
        }

        public override void Clear()
        {
            base.Clear();
            foreach (var item in mItemJobs)
            {
                item.Clear();
            }
        }

        public override Item NextComponent()
        {
            foreach (var resource in mClaimedComponents)
            {
                // First resource in route order that is neither loaded in the container nor
                // already at the delivery spot.
                if (!ComponentInWheelbarrow(resource) && !ComponentInPosition(resource))
                {
                    return resource;
                }
            }
            return null;
        }

        public override Item NextComponentToDrop()
        {
            if (mItemJobs.Count > 0)
            {
                return mItemJobs[0].NextComponentToDrop();
            }
            return null;
        }

        public override void PickingUpComponent(Item item)
        {
            base.PickingUpComponent(item);
            // No container is picked up when one is already in use, when no sub-job is left, or
            // when the whole job is a single sub-job with one resource.
            if (mWheelbarrow != null)
            {
                return;
            }
            if (mItemJobs.Count == 0)
            {
                return;
            }
            if (mItemJobs.Count == 1)
            {
                if (mItemJobs[0].ClaimedComponents.Count == 1)
                {
                    return;
                }
            }
            // Otherwise the item is put down again and, when it sits in a resource pile, that pile
            // is claimed, picked up and set as the container on every sub-job.
            mClaimedBy.DropItem(item);
            if (item.Parent is ResourcePile)
            {
                mWheelbarrow = item.Parent as StorageContainer;
                mWheelbarrow.Claim(mClaimedBy);
                mClaimedBy.PickupItem(mWheelbarrow);
                foreach (var job in mItemJobs)
                {
                    job.SetWheelbarrow(mWheelbarrow);
                }
            }
        }

        public override bool AreComponentsGathered()
        {
            if (mItemJobs.Count > 0)
            {
                return mItemJobs[0].AreComponentsGathered();
            }
            return true;
        }

        private Vector3 NextComponentPosition()
        {
            if (mItemJobs.Count > 0)
            {
                return mItemJobs[0].ComponentPosition;
            }
            return base.ComponentPosition;
        }

        protected override bool ComponentInPosition(Item item)
        {
            // A resource counts as in position only on the component position, or next to it where
            // adjacency is allowed, while loose or in a resource pile, and held neither in the
            // container nor by the character.
            if (item.Position != ComponentPosition && (!AdjacentComponents || !Pathfinder.IsAdjacent(item.Position, ComponentPosition)))
            {
                return false;
            }
            if (item.Parent != null && !(item.Parent is ResourcePile))
            {
                return false;
            }
            if (mWheelbarrow != null && mWheelbarrow.ContainedResources.Contains(item))
            {
                return false;
            }
            return !mClaimedBy.HasItem(item);
        }
    }
}
