/*
 * Holds the data and the job for building a workshop that covers several map cells.
 * BuildWorkshopJobData stores the workshop ID and orientation and is written after the base job
 * data. The job marks every cell in the workshop's rotated bounds as proposed for itself when it
 * is created or loaded, and clears those marks when it is removed or completed. Completion uses up
 * the gathered components, picks a workshop class by comparing the ID with the IDs in the workshop
 * settings, and spawns it with the job's orientation. Draw renders a tinted preview of whichever
 * workshop tile falls on the cell being drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;
using Game.GUI;

namespace Game
{
	/// <summary>
	/// Creates a Build Workshop JobData instance with options set.
    /// </summary>
    public sealed class BuildWorkshopJobData : JobData
    {
        /// <summary>
        /// Workshop definition ID, used to look up bounds, tiles and name, and to choose the class
        /// that is built on completion.
        /// </summary>
        private string mWorkshopID;
		/// <summary>
		/// Rotation applied to the workshop's bounds, tiles and sprites; FrontLeft is the default.
		/// </summary>
		private CameraOrientation mOrientation;

        public BuildWorkshopJobData(string workshopID, CameraOrientation orientation = CameraOrientation.FrontLeft)
        {
            mWorkshopID = workshopID;
			mOrientation = orientation;
        }

        public BuildWorkshopJobData(BinaryReader reader)
        {
			// Older saves stored the workshop as an Int32 of the WorkshopID enum, which is turned
			// into the enum member's name so the rest of the code works only with string IDs;
			// newer saves store the string directly.
			if (GnomanEmpire.Instance.LoadingSaveVersion < AttributeDef.WorkshopIDSaveVersion)
			{
				mWorkshopID = ((WorkshopID)reader.ReadInt32()).ToString();
			}
			else
			{
				mWorkshopID = reader.ReadString();
			}
			// Orientation is read as an Int32 in both save formats, after the ID.
			this.mOrientation = (CameraOrientation)reader.ReadInt32();
        }

        public string WorkshopID
        {
            get
            {
                return mWorkshopID;
            }
        }

		public CameraOrientation Orientation
		{
			get
			{
				return mOrientation;
			}
			set
			{
				mOrientation = value;
			}
		}

        /// <summary>
        /// Always writes the newer layout, a string and then an Int32, which the reader constructor
        /// reads back when the save version is current.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
			writer.Write(mWorkshopID);
            writer.Write((Int32)this.mOrientation);
        }
    }

	/// <summary>
	/// Creates a Build Workshop Job instance with options set.
    /// </summary>
    public sealed class BuildWorkshopJob : Job
    {
        public BuildWorkshopJob(Microsoft.Xna.Framework.Vector3 position, BuildWorkshopJobData data)
            : base(JobType.BuildWorkshop, position, false, GnomanEmpire.Instance.GameDefs.JobDef(JobType.BuildWorkshop).Time, 0, data, false)
        {
            mAttributeUsed = CharacterAttributeType.Count;

            // Claims every cell under the rotated footprint. Bounds are inclusive at both ends, so
            // a Left of 0 and a Right of 2 covers three rows. i offsets Y and j offsets X, so for
            // a job at X=10, Y=5, the values i=1 and j=2 reach the cell at X=12, Y=6.
            WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(this.JobData.WorkshopID);
            Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect(def.Bounds, this.JobData.Orientation);
            for (int i = bounds.Left; i <= bounds.Right; i += 1)
            {
                for (int j = bounds.Top; j <= bounds.Bottom; j += 1)
                {
                    MapCell cell = GnomanEmpire.Instance.Map.GetCell((Int32)this.mPosition.Z, (Int32)this.mPosition.Y + i, (Int32)this.mPosition.X + j);
                    // Another job already proposed for this cell is removed first, so the cell
                    // ends up proposed only for this job; the job's own mark is left alone.
                    if (cell.ProposedJob != null)
                    {
                        if (cell.ProposedJob != this)
                        {
                            cell.ProposedJob.RemoveJob();
                        }
                    }
                    cell.ProposedJob = this;
                }
            }
        }

        public BuildWorkshopJob(BinaryReader reader)
            : base(reader)
        {
            // The workshop data must be read before the footprint loop, which needs its ID and
            // orientation.
            mData = new BuildWorkshopJobData(reader);

            WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(this.JobData.WorkshopID);
            Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect(def.Bounds, this.JobData.Orientation);
            for (int i = bounds.Left; i <= bounds.Right; i += 1)
            {
                for (int j = bounds.Top; j <= bounds.Bottom; j += 1)
                {
                    MapCell cell = GnomanEmpire.Instance.Map.GetCell((Int32)this.mPosition.Z, (Int32)this.mPosition.Y + i, (Int32)this.mPosition.X + j);
                    // On load, cells are assigned to this job without removing any other job
                    // proposed for them.
                    cell.ProposedJob = this;
                }
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            mData.Serialize(writer);
        }

        public override void RemoveJob()
        {
            // After the base removal, clears the same rotated footprint that the constructors
            // marked.
            base.RemoveJob();

            Map map = GnomanEmpire.Instance.Map;

            WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(this.JobData.WorkshopID);
            Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect(def.Bounds, this.JobData.Orientation);
            for (int i = bounds.Left; i <= bounds.Right; i += 1)
            {
                for (int j = bounds.Top; j <= bounds.Bottom; j += 1)
                {
                    MapCell cell = map.GetCell((Int32)this.mPosition.Z, (Int32)this.mPosition.Y + i, (Int32)this.mPosition.X + j);
                    cell.ProposedJob = null;
                }
            }
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            // Components are removed from the cell at the job's origin position.
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);
			BuildWorkshopJobData jobData = this.JobData;
            if (jobData == null)
            {
                Console.WriteLine("No Job data found for build workshop job completion");
            }
            else
            {
                if (AreComponentsGathered() == true)
                {
                    Fortress fortress = GnomanEmpire.Instance.Fortress;
                    foreach (Item component in this.ClaimedComponents)
                    {
					    // Storage containers drop all their items before being removed, so their
					    // contents are not consumed with them.
					    if (component is StorageContainer)
                        {
						    (component as StorageContainer).DropAllItems();
                        }
                        cell.RemoveObject(component);
                        fortress.RemoveItem(component);
                    }

                    WorkshopSettings settings = GnomanEmpire.Instance.GameDefs.WorkshopSettings;
                    // The workshop gets a new list built from the claimed components.
                    List<Item> components = new List<Item>(this.ClaimedComponents);

                    Workshop workshop;
                    // Each special workshop ID from the settings selects its own class, and any
                    // other ID falls back to a plain Workshop built from the ID; only
                    // TrainingGrounds also takes the ID and orientation in its constructor.
                    if (jobData.WorkshopID == settings.ButcherShopID)
                    {
                        workshop = new ButcherShop(this.Position, components);
                    }
                    else if (jobData.WorkshopID == settings.TinkerBenchID)
                    {
                        workshop = new TinkerBench(this.Position, components);
                    }
                    else if (jobData.WorkshopID == settings.MarketStallID)
                    {
                        workshop = new MarketStall(this.Position, components);
                    }
                    else if (jobData.WorkshopID == settings.TrainingGroundsID)
                    {
                        workshop = new TrainingGrounds(this.Position, jobData.WorkshopID, this.JobData.Orientation, components);
                    }
                    else if (jobData.WorkshopID == settings.SmelterID)
                    {
                        workshop = new Smelter(this.Position, components);
                    }
                    else if (jobData.WorkshopID == settings.ProspectorID)
                    {
                        workshop = new Prospector(this.Position, components);
                    }
                    else
                    {
                        workshop = new Workshop(this.Position, jobData.WorkshopID, components);
                    }

				    // Orientation is set on the workshop after construction, whichever class was
				    // chosen.
				    workshop.Orientation = this.JobData.Orientation;
                    GnomanEmpire.Instance.EntityManager.SpawnEntity(workshop);

                    character.IncreaseAttribute(CharacterAttributeType.Nimbleness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                    character.IncreaseAttribute(CharacterAttributeType.Curiosity, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);

                    IncreaseSkills(character);
                }
            }

            // The footprint marks are cleared whether or not the workshop was built, including
            // when the components were not gathered.
            WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(this.JobData.WorkshopID);
            Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect(def.Bounds, this.JobData.Orientation);
            for (int i = bounds.Left; i <= bounds.Right; i += 1)
            {
                for (int j = bounds.Top; j <= bounds.Bottom; j += 1)
                {
					MapCell tileCell = GnomanEmpire.Instance.Map.GetCell((Int32)this.mPosition.Z, (Int32)this.mPosition.Y + i, (Int32)this.mPosition.X + j);
                    tileCell.ProposedJob = null;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            // Green at half alpha once the job is claimed, red while it is unclaimed.
            Color tint = this.Claimed == true ? new Color(0, 255, 0, 127) : new Color(255, 0, 0, 127);

			GameEntityManager mgr = GnomanEmpire.Instance.EntityManager;

			CameraOrientation orientation = this.JobData.Orientation;
            // The drawn cell's offset from the job origin is rotated by the job's orientation and
            // then matched against the definition's tile positions; only the first matching tile
            // is drawn.
            Vector2 tileOffset = camera.RotateMapVector(new Vector2(position.X - Position.X, position.Y - Position.Y), orientation);
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            WorkshopDef def = defs.WorkshopDef(this.JobData.WorkshopID);

            foreach (WorkshopTile tile in def.Tiles)
            {
                if (tile.Position == tileOffset)
                {
                    foreach (WorkshopTilePart tilePart in tile.TileParts)
                    {
                        string spriteID = tilePart.SpriteID;
                        // Parts with a non-default orientation add a sprite suffix for the sum of
                        // the job's and the part's orientation values, while FrontLeft parts use
                        // the plain sprite ID.
                        if (tilePart.Orientation != CameraOrientation.FrontLeft)
                        {
							spriteID = spriteID + GnomanEmpire.Instance.Camera.RotationSpriteSuffix((int)orientation + (int)tilePart.Orientation);
                        }
						// Each part is drawn at the cell's screen point shifted by the part's own
						// offset.
						mgr.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(spriteID), camera.MapIndexToScreenCoords(position) + tilePart.Offset, tint);
                    }
                    break;
                }
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        public override string JobName()
        {
            BuildWorkshopJobData jobData = this.JobData;
            // The as-cast gives null for missing data or data of another type, and a placeholder
            // name is returned in that case.
            if (jobData == null)
            {
                return "!!NO JOB NAME!!";
            }
            // The shown name comes from the workshop definition's Name, not from the ID.
            WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(jobData.WorkshopID);
            return String.Format("Build {0}", def.Name);
        }

        public override string JobActionName()
        {
            BuildWorkshopJobData jobData = this.JobData;
            if (jobData == null)
            {
                return "!!NO JOB DESC!!";
            }
            WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(jobData.WorkshopID);
            return String.Format("Building {0}", def.Name);
        }

        private BuildWorkshopJobData JobData
        {
            get
            {
                return this.Data as BuildWorkshopJobData;
            }
        }
    }
}
