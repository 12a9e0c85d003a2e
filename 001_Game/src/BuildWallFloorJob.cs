/*
 * Wraps one inner job that first builds a floor and then a wall in the same cell. makeJob picks
 * the stage from the cell: an air cell gets an inner BuildFloorJob using the floor matched to the
 * wall construction, and any other cell gets an inner BuildWallJob. Progress drives the inner job.
 * When the floor stage finishes, Progress completes it and rebuilds the inner job as the wall
 * stage without reporting completion. Most other members forward to the inner job. Saving writes
 * base state, construction data and the inner job in that order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Building a floor in a cell with a wall.
    /// </summary>
    public sealed class BuildWallFloorJob : OrderedJob
    {
        /// <summary>
        /// Current stage's job. makeJob replaces it after the floor stage, and the forwarding
        /// members below all read it.
        /// </summary>
        private Job job;
        public override uint Priority
        {
            get
            {
                // During the wall stage the priority is fixed at 5; otherwise it is read from the
                // inner job.
                if (job.Type == JobType.BuildWall)
                {
                    return 5u;
                }

                OrderedJob orJob = job as OrderedJob;
                return orJob.Priority;
            }
        }

        public JobType CurrentJobType
        {
            get
            {
                return job.Type;
            }
        }

        /// <summary>
        /// Uses the BuildFloor job definition's time and passes false for setInCell. The inner job
        /// is built at once from the cell's current contents.
        /// </summary>
        public BuildWallFloorJob(Vector3 position, BuildConstructionJobData data):
            base(JobType.BuildWallFloor, position, false, GnomanEmpire.Instance.GameDefs.JobDef(JobType.BuildFloor).Time, 0x1, data, false)
        {
            mAttributeUsed = CharacterAttributeType.Fitness;
            mAdjacentComponents = true;
            this.makeJob();
        }

        /// <summary>
        /// Reads base state, construction data and then the inner job, mirroring the order of
        /// Serialize.
        /// </summary>
        public BuildWallFloorJob(BinaryReader reader): base(reader)
        {
            mData = new BuildConstructionJobData(reader);
            this.job = JobBoard.CreateJob(reader);
        }

        public override void Serialize( BinaryWriter writer )
        {
            base.Serialize( writer );
            mData.Serialize( writer );
            JobBoard.SerializeJob( writer, this.job );
        }

        private void makeJob()
        {
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.mPosition);
            if (cell == null)
            {
                return;
            }

            // An air cell needs a floor first. Its construction comes from GetMatchingFloor for
            // the wall's construction ID, with a fixed FrontLeft orientation, and it receives
            // every required component of this job.
            if (cell.IsAir())
            {
                this.job = new BuildFloorJob(this.mPosition, new BuildConstructionJobData(this.MatchingFloorConstructionID(), CameraOrientation.FrontLeft));
                foreach (JobComponent comp in this.mRequiredComponents)
                {
                    this.job.RequiredComponents.Add(comp);
                }
            }
            else
            {
                // Otherwise the wall stage starts with this job's own construction data and every
                // required component of this job.
                this.job = new BuildWallJob(this.mPosition, (this.mData as BuildConstructionJobData), false);
                
                foreach (JobComponent comp in this.mRequiredComponents)
                {
                    this.job.RequiredComponents.Add(comp);
                }

                (this.job as BuildWallJob).UpdatePriority();

                // Once the wall stage is created, including right after the floor stage ends in
                // Progress, the claiming character is told to cancel with a null argument.
                if (mClaimedBy != null)
                {
                    mClaimedBy.CancelJob(null);
                }
            }
        }

        /// <summary>
        /// Every added component is recorded on this job. The inner job receives only those whose
        /// ItemID appears in its construction definition, and the break adds each one at most once
        /// even if the definition lists that item twice.
        /// </summary>
        public void AddComponents( System.Collections.Generic.List<JobComponent> components )
        {
            BuildConstructionJobData data = this.job.Data as BuildConstructionJobData;
            ConstructionDef construction = GnomanEmpire.Instance.GameDefs.ConstructionDef(data.ConstructionID);
            foreach (JobComponent comp in components)
            {
                mRequiredComponents.Add(comp);
                foreach (ItemComponent item in construction.Components)
                {
                    if (item.ItemID == comp.ItemID)
                    {
                        this.job.RequiredComponents.Add(comp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the floor construction paired with this job's construction ID in the game's
        /// ConstructionSettings.
        /// </summary>
        private string MatchingFloorConstructionID()
        {
            BuildConstructionJobData data = this.mData as BuildConstructionJobData;
            ConstructionSettings settings = GnomanEmpire.Instance.GameDefs.ConstructionSettings;

            return settings.GetMatchingFloor( data.ConstructionID );
        }


        /// <summary>
        /// Records the claimer here and claims the inner job directly; base.Claim is not called.
        /// </summary>
        public override void Claim(Character character)
        {
            mClaimedBy = character;
            job.Claim(character);
        }


        /// <summary>
        /// Finishing the floor stage finishes only the inner floor job and rebuilds the inner job
        /// as a wall, and reports not done to the caller.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            // Complete must run before makeJob, because makeJob chooses the stage by whether the
            // cell is still air. Returning false keeps this job active for the wall stage, and
            // once the wall job finishes, true lets the caller complete this job.
            if (job.Progress(character, dt))
            {
                if (job.Type == JobType.BuildFloor)
                {
                    job.Complete(character);
                    job.ClearClaimedComponents();
                    this.makeJob();
                    return false;
                }

                return true;
            }
            return false;
        }


        public override void Complete(Character character)
        {
            base.Complete(character);
            // After Progress has returned true, the inner job completed here is the wall stage.
            job.Complete(character);
        }


        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            job.Draw(spriteBatch, position);
            // While the floor stage is pending, the wall is also previewed in translucent grey
            // over the floor ghost.
            if (job.Type == JobType.BuildFloor)
            {
                drawCharacterPerspective(spriteBatch, position);
            }
        }

        private void drawCharacterPerspective(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera cam = GnomanEmpire.Instance.Camera;
            GameEntityManager manager = GnomanEmpire.Instance.EntityManager;
            Vector2 screenCoords = cam.MapIndexToScreenCoords(position);
            Color color = new Microsoft.Xna.Framework.Color(128, 128, 128, 150);

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // Uses this job's construction data, which is the wall, not the inner floor job's
            // data.
            ConstructionDef constructionDef = gameDefs.ConstructionDef(getBuildData().ConstructionID);
            foreach (SpriteDesc sprite in constructionDef.SpriteIDs)
            {
                manager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(sprite.SpriteID), screenCoords, color);
            }
        }


        /// <summary>
        /// Cancel, Clear and ClearClaimedComponents act on both this job and the inner job.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            job.Cancel();
        }
        public override void Clear()
        {
            base.Clear();
            job.Clear();
        }

        /// <summary>
        /// Components are fetched and checked through the current inner job only.
        /// </summary>
        public override Item NextComponent()
        {
            return job.NextComponent();
        }

        public override bool AreComponentsGathered()
        {
            return job.AreComponentsGathered();
        }

        public override void ClearClaimedComponents()
        {
            base.ClearClaimedComponents();
            job.ClearClaimedComponents();
        }


        public override void ShowUI()
        {
            // The window is given the inner job, so it reflects whichever stage is current.
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, job), false);
        }


        public override string JobName()
        {
            // Names come from the inner job, so they switch from the floor wording to the wall
            // wording between stages.
            return job.JobName();
        }

        public override string JobActionName()
        {
            return job.JobActionName();
        }

        private BuildConstructionJobData getBuildData()
        {
            return Data as BuildConstructionJobData;
        }

        public override void UpdatePriority(bool ignoreNeighbors)
        {
            // Only the wall stage recalculates its priority; during the floor stage this call does
            // nothing.
            if (this.job.Type == JobType.BuildWall)
            {
                OrderedJob job = this.job as OrderedJob;
                job.UpdatePriority(ignoreNeighbors);
            }
        }
    }
}
