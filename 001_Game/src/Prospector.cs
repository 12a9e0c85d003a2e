/*
 * Runs a workshop that turns its queued orders into prospect jobs, one at a time. GetJob walks the
 * queue in order, DetermineProspectTarget builds a ProspectJob with one JobComponent per required
 * unit when the stock can supply it, and nextJobToDo remembers which queue entry the job came from
 * so JobComplete, MoveJob and CancelJob can keep that index valid. Only nextJobToDo is saved;
 * after loading, the job itself is recovered from the proposed job on the crafting cell. Static
 * helpers roll a silica chance from a skill value and pick a weighted random material for a
 * material type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class Prospector : Workshop
    {
        #region Private Variables

        /// <summary>
        /// Index into JobQueue of the entry that produced currentJob, or -1 when there is none;
        /// every path that clears currentJob resets it too.
        /// </summary>
        private int nextJobToDo;
        /// <summary>
        /// The single job offered to workers; null while nothing is pending.
        /// </summary>
        private ProspectJob currentJob;

        #endregion

        #region Constructors

        public Prospector(Vector3 pos, List<Item> components)
            : base(pos, GnomanEmpire.Instance.GameDefs.WorkshopSettings.ProspectorID, components)
        {
            this.nextJobToDo = -1;
            this.currentJob = null;
        }

        public Prospector(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // Read after the base data to mirror the order in Serialize; changing one side without
            // the other breaks saved games.
            this.nextJobToDo = reader.ReadInt32();
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.CraftPos());
            // Yields null when the cell has no proposed job or one of another type, so a loaded
            // workshop simply searches its queue again.
            this.currentJob = cell.ProposedJob as ProspectJob;
        }

        #endregion

        #region Methods

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(this.nextJobToDo);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Prospector;
        }

        public override void ShowBuildMenu()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.WorkshopUI(GnomanEmpire.Instance.GuiManager.Manager, this));
        }

        protected override Color FloorColor()
        {
            // The floor colour shows whether a worker has claimed the current job.
            if (null != this.currentJob && this.currentJob.Claimed)
            {
                return new Color(71, 185, 242, 150);
            }

            // No prospecting going on :(
            return new Color(242, 211, 71, 150);
        }

        public override Job GetJob(Character character)
        {
            if (this.IsCluttered() || this.Suspended)
            {
                return null;
            }

            // Already started a job.
            if (null != this.currentJob)
            {
                // An unclaimed job is offered again only while its components are still in stock;
                // otherwise it is withdrawn and the queue is searched anew below.
                if (false == this.currentJob.Claimed)
                {
                    // Check whether the components of the current job are still in stock.
                    if (this.MaterialsAvailable())
                    {
                        return this.currentJob;
                    }
                    else
                    {
                        this.currentJob.RemoveJob();

                        this.currentJob = null;
                        this.nextJobToDo = -1;
                    }
                }
                else
                {
                    // A claimed job is in progress, so no second job is handed out.
                    return null;
                }
            }

            // Another kind of job is already proposed at the crafting position.
            {
                MapCell currentCell;
                // When the crafting position is the workshop's own cell, a job of another kind
                // already proposed there blocks prospecting instead of being replaced.
                if (this.CraftPos() == this.Position && (currentCell = this.Cell()).ProposedJob != null && !(currentCell.ProposedJob is ProspectJob))
                {
                    return null;
                }
            }

            // currentJob is null here, so the first queue entry that yields a job wins and queue
            // order acts as priority.
            for (int i = 0; i < this.JobQueue.Count; i += 1)
            {
                WorkshopJob job = this.JobQueue[i];

                // If the the job is set to stop when job reaches or passes the target.
                if (job.CraftTo > 0)
                {
                    // Stock is counted in the first material, or in the conversion material when
                    // the item has one. Example: CraftTo 5 with 3 in stock builds a job; with 5 in
                    // stock the entry is skipped.
                    string matId = job.MaterialIDs[0];
                    if (job.CraftableItem.ConversionMaterial != CraftableItem.CONVERSIONMATERIAL_NONE)
                    {
                        matId = job.CraftableItem.ConversionMaterial;
                    }

                    // Check to see if the target items quantity is below that of the job.
                    if (GnomanEmpire.Instance.Fortress.StockManager.QuantityInStock(job.CraftableItem.ItemID, matId) < job.CraftTo)   
                    {
                        // Below target, build the job.
                        DetermineProspectTarget(job);
                    }
                }
                else
                {
                    // Does not require qty to stop at, build the job.
                    DetermineProspectTarget(job);
                }                

                // Create job if any materials are matching.
                if (null != this.currentJob)
                {
                    // Remembered so JobComplete can drop one-off entries and MoveJob and CancelJob
                    // can track the entry.
                    this.nextJobToDo = i;

                    return this.currentJob;
                }
            }

            return null;
        }

        public override bool IsIdle()
        {
            if (null != this.currentJob)
            {
                // Idle means a job may be waiting but no worker has taken it yet.
                return false == this.currentJob.Claimed;
            }

            return true;
        }

        public void JobComplete(ProspectJob job)
        {
            // Completions of any job other than the current one are ignored.
            if (job == this.currentJob)
            {
                // The bounds check guards against an index that queue edits have left out of
                // range.
                if (this.nextJobToDo >= 0 && this.nextJobToDo < this.JobQueue.Count)
                {
                    WorkshopJob workshopJob = this.JobQueue[this.nextJobToDo];

                    // One-off jobs leave the queue once they are done.
                    if (false == workshopJob.Repeat && workshopJob.CraftTo == 0u)
                    {
                        // Repeating entries and entries with a CraftTo target stay queued for
                        // later passes.
                        this.JobQueue.RemoveAt(this.nextJobToDo);
                    }
                }

                this.currentJob = null;
                this.nextJobToDo = -1;
            }
        }

        public override void MoveJob(int jobIndex, bool moveUp)
        {
            if (jobIndex >= this.JobQueue.Count || jobIndex < 0)
            {
                return;
            }

            if (moveUp && jobIndex == 0)
            {
                return;
            }

            if (false == moveUp && jobIndex == this.JobQueue.Count - 1)
            {
                return;
            }

            WorkshopJob job = this.JobQueue[jobIndex];
            int newIndex = moveUp ? jobIndex - 1 : jobIndex + 1;
            // Removing and inserting at the neighbouring index swaps the entry with its neighbour.
            this.JobQueue.RemoveAt(jobIndex);
            this.JobQueue.Insert(newIndex, job);

            // Moving the job in progress starts the search over.
            if (jobIndex == this.nextJobToDo || newIndex == this.nextJobToDo)
            {
                // If either index touches the in-progress entry, nextJobToDo would name the wrong
                // order, so the job is withdrawn and GetJob searches afresh. Example: moving entry
                // 2 up while nextJobToDo is 1 pushes that order to index 2.
                this.RemoveJob();
            }
        }

        public override void CancelJob(int jobIndex)
        {
            if (jobIndex >= this.JobQueue.Count)
            {
                return;
            }

            this.JobQueue.RemoveAt(jobIndex);

            if (jobIndex == this.nextJobToDo)
            {
                // Cancelling the order in progress also withdraws the job built from it.
                this.RemoveJob();
                return;
            }

            if (jobIndex < this.nextJobToDo)
            {
                // Removing an earlier entry shifts the in-progress order down one: nextJobToDo 3
                // becomes 2 after cancelling entry 1.
                this.nextJobToDo -= 1;
            }
        }

        /// <summary>
        /// Both cells need a navigation node with the same NavGraphID, and a crafting cell free of
        /// suffocation and lava rejects an item cell that has either hazard.
        /// </summary>
        private bool AreCellsConnected(GameEntity ge)
        {
            Map m = GnomanEmpire.Instance.Map;
            MapCell prospectorCell = m.GetCell(this.CraftPos());
            if (prospectorCell == null || prospectorCell.NavGraphNode == null)
                return false;
            MapCell itemCell = m.GetCell(ge.Position);
            if (itemCell == null || itemCell.NavGraphNode == null)
                return false;
            if (!prospectorCell.WillSuffocate() && !prospectorCell.HasLava()
                && (itemCell.WillSuffocate() || itemCell.HasLava()))
                return false;
            if (prospectorCell.NavGraphNode.NavGraphID != itemCell.NavGraphNode.NavGraphID)
                return false;
            return true;
        }

        /// <summary>
        /// Creates a prospect job for the queued job when its components are in stock.
        /// </summary>
        private void DetermineProspectTarget(WorkshopJob job)
        {
            // Get the object being requested.
            CraftableItem item = job.CraftableItem;

            // Get the materials for task.
            List<string> materials = job.MaterialIDs;

            // This won't work if components aren't a 1:1 ratio with materials
            if (item.Components.Length != materials.Count)
            {
                return;
            }

            // Get the stock.
            StockManager stockman = GnomanEmpire.Instance.Fortress.StockManager;

            // The job is built before the stock checks and withdrawn again on any failure below.
            this.currentJob = new ProspectJob(this.CraftPos(),
                                                    this.ComponentsPos(),
                                                    item.Difficulty,
                                                    item.SkillUsed,
                                                    item.RequiredSkillLevel,
                                                    new CraftItemJobData(this.ID, item));

            // Loop through the quality levels until we find quality that has enough components;
            // an at-most order starts from Poor, as the smelter's does.
            ItemQuality qualityAchieved = job.AtMostQuality ? ItemQuality.Poor : job.Quality;

            // Determine if the stock holds the first component at any allowed quality.
            bool completed = false;

            // Without AtMostQuality the loop runs once, at exactly job.Quality; with it every
            // quality from Poor up to job.Quality is tried.
            for (ItemQuality quality = qualityAchieved; quality <= job.Quality; ++quality)
            {
                if (stockman.AreItemsAvailable(this.CraftPos(), item.Components[0].ItemID, item.Components[0].Quantity, materials[0], quality, true))
                {
                    completed = true;

                    break;
                }
            }

            // Resource was not available in stock or map to claim.
            if (false == completed)
            {
                this.currentJob.RemoveJob();
                this.currentJob = null;
                this.nextJobToDo = -1;

                return;
            }

            // Build the required components for prospect job.
            for (uint i = 0; i < (long)item.Components[0].Quantity; ++i)
            {
                // One entry per unit: a Quantity of 3 adds three identical entries, kept adjacent
                // so MaterialsAvailable can count them as one run.
                this.currentJob.RequiredComponents.Add(new JobComponent(item.Components[0].ItemID, materials[0]));
            }

            // The first component has already been checked above.
            for (int x = 1; x < item.Components.Length; ++x)
            {
                // Components after the first accept any quality.
                if (false == stockman.AreItemsAvailable(this.CraftPos(), item.Components[x].ItemID, item.Components[x].Quantity, materials[x], ItemQuality.Any, true))
                {
                    // Any missing component withdraws the half-built job and clears the queue
                    // link.
                    this.currentJob.RemoveJob();
                    this.currentJob = null;
                    this.nextJobToDo = -1;

                    return;
                }

                for (uint i = 0; i < (long)item.Components[x].Quantity; ++i)
                {
                    this.currentJob.RequiredComponents.Add(new JobComponent(item.Components[x].ItemID, materials[x]));
                }
            }
        }

        /// <summary>
        /// Check if all materials available in stock.
        /// </summary>
        private bool MaterialsAvailable()
        {
            if (null == this.currentJob)
            {
                return false;
            }

            StockManager stockman = GnomanEmpire.Instance.Fortress.StockManager;
            int i = 0;
            // Adjacent entries with equal ItemID and MaterialID merge into one request: entries A,
            // A, B ask for 2 of A and then 1 of B. Only adjacent entries merge, which the layout
            // from DetermineProspectTarget provides.
            while (i < this.currentJob.RequiredComponents.Count)
            {
                uint quantity = 1u;

                JobComponent comp = this.currentJob.RequiredComponents[i];
                ++i;

                // Count successive components to see how many we need at once
                while (i < this.currentJob.RequiredComponents.Count &&
                    comp.ItemID == this.currentJob.RequiredComponents[i].ItemID &&
                    comp.MaterialID == this.currentJob.RequiredComponents[i].MaterialID)
                {
                    ++quantity;
                    ++i;
                }

                // Checked at the job's position with any quality, unlike the quality-bound check
                // made when the job was built.
                if (false == stockman.AreItemsAvailable(this.currentJob.Position, comp.ItemID, quantity, comp.MaterialID, ItemQuality.Any, true))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shared by MoveJob, CancelJob and OnDelete to drop the pending job and its queue link
        /// together.
        /// </summary>
        protected override void RemoveJob()
        {
            if (null != this.currentJob)
            {
                this.currentJob.RemoveJob();
            }

            this.currentJob = null;
            this.nextJobToDo = -1;
        }

        public override void OnDelete()
        {
            // Withdrawn before the base deletion so no job outlives the workshop.
            this.RemoveJob();

            base.OnDelete();
        }

        public override bool IsActiveJob(Job job)
        {
            if (this.currentJob != job)
            {
                return false;
            }

            // A null job never counts as active, even when currentJob is also null.
            return null != job;
        }

        public static bool ProspectForSilica(int skill)
        {
            double r = GnomanEmpire.Instance.Rand.NextDouble();
            float skillPercent = Math.Min(skill / 20f, 1f);
            // skillPercent caps at skill 20, so probability runs from 0.1 at skill 0 to 0.14 at
            // skill 20. Example at skill 10: 0.1 + 0.025 × 0.8 = 0.12.
            float probability = 0.1f + MathHelper.Lerp(0.0f, 0.05f, skillPercent) * 0.8f;

            // The comparison binds tighter than the equality, so this returns true when the roll
            // is at or above probability: a chance of 0.9 at skill 0 and 0.86 at skill 20.
            return r < probability == false;
        }

        /// <summary>
        ///  Picks a random prospected material for the given material type.
        /// </summary>
        public static void Prospect(MaterialType materialType, out string prospectedMaterial)
        {
            prospectedMaterial = Prospect(materialType);
        }

        public static string Prospect(MaterialType materialType)
        {
            List<WeightedMaterial> weightedMaterials;
            // Material types without a weighted list yield MATERIALID_NONE.
            if (false == GnomanEmpire.Instance.GameDefs.ProspectorSettings.WeightedMaterialIDsByMaterialType.TryGetValue(materialType, out weightedMaterials))
            {
                return MaterialProperty.MATERIALID_NONE;
            }

            float weightSum = 0.0f;
            foreach (WeightedMaterial wm in weightedMaterials)
            {
                weightSum += wm.Weight;
            }

            // Roulette pick: weights 1 and 3 give a sum of 4; a roll of 2.5 passes the first
            // partial sum of 1 and falls under 4, choosing the second material.
            float randVal = (float)GnomanEmpire.Instance.Rand.NextDouble() * weightSum;
            float partialSum = 0.0f;
            foreach (WeightedMaterial wm in weightedMaterials)
            {
                partialSum += wm.Weight;
                if (randVal < partialSum)
                {
                    return wm.MaterialID;
                }
            }

            // Reached when the list is empty or every weight is zero, since a roll of 0 never
            // falls below a partial sum of 0.
            return MaterialProperty.MATERIALID_NONE;
        }

        #endregion
    }
}
