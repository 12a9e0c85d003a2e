/*
 * Defines the data and the job for placing a construction at a map cell. BuildConstructionJobData
 * carries the construction ID and the facing that the job was created with, and it is saved and
 * loaded with the job. BuildConstructionJob reads that ID's ConstructionDef at each step. Progress
 * moves other characters off the cell when the construction blocks movement. Complete checks the
 * cell, consumes the claimed components and spawns the matching entity. Draw renders a tinted
 * preview of the construction while the job is pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
    /// <summary>
    /// Job payload naming which construction to build and which way it faces.
    /// </summary>
    public sealed class BuildConstructionJobData : JobData
    {
        private string mConstructionID;
        private CameraOrientation mOrientation;

        /// <summary>
        /// Orientation defaults to FrontLeft when the caller gives none.
        /// </summary>
        public BuildConstructionJobData(string constructionID, CameraOrientation orientation = CameraOrientation.FrontLeft)
        {
            mConstructionID = constructionID;
            mOrientation = orientation;
        }

        public string ConstructionID { get { return mConstructionID; } }

        public CameraOrientation Orientation { get { return mOrientation; } }

        /// <summary>
        /// Reads fields in the order Serialize writes them: ID, then orientation as an int. Saves
        /// older than version 13 stored the ID as the int value of the GameLibrary.ConstructionID
        /// enum, so that value is cast back and turned into its name string.
        /// </summary>
        public BuildConstructionJobData(BinaryReader reader)
        {
            if (GnomanEmpire.Instance.LoadingSaveVersion < 13)
            {
                GameLibrary.ConstructionID constructionID = (GameLibrary.ConstructionID)reader.ReadInt32();
                mConstructionID = constructionID.ToString();
            }
            else
            {
                mConstructionID = reader.ReadString();
            }

            mOrientation = (CameraOrientation)reader.ReadInt32();
        }

        /// <summary>
        /// Always writes the string form of the ID, so re-saving an old game moves it to the newer
        /// format.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(mConstructionID);
            writer.Write((int)mOrientation);
        }
    }

    public sealed class BuildConstructionJob
        : Job
    {
        #region Constructor
        /// <summary>
        /// The BuildAdjacent flag from the construction's definition is stored in both mAdjacent
        /// and mAdjacentComponents.
        /// </summary>
        public BuildConstructionJob(Vector3 position, BuildConstructionJobData data)
            : base(JobType.BuildConstruction, position, false, 1f, 0, data, true)
        {
            ConstructionDef def =  GnomanEmpire.Instance.GameDefs.ConstructionDef(ConstructionData().ConstructionID);
            mAdjacent = def.BuildAdjacent;
            mAdjacentComponents = mAdjacent;
            this.mAttributeUsed = CharacterAttributeType.Curiosity;
        }

        /// <summary>
        /// The base reader consumes the common job fields first, so the data must come next to
        /// match Serialize.
        /// </summary>
        public BuildConstructionJob(BinaryReader reader)
            : base(reader)
        {
            mData = new BuildConstructionJobData(reader);
        }
        #endregion
        #region Serialization

        /// <summary>
        /// Base fields first, then the data, in the order the reader constructor expects.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            mData.Serialize(writer);
        }
        #endregion
        #region Update

        /// <summary>
        /// Constructions that do not block movement advance normally. For blocking ones, every
        /// character in the target cell is sent to the worker's position. If any of them is still
        /// pathing, the method returns false for this tick without advancing, so the job waits.
        /// Characters earlier in the list have already been ordered to move by then.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            BuildConstructionJobData data = ConstructionData();
            ConstructionDef cw = GnomanEmpire.Instance.GameDefs.ConstructionDef(data.ConstructionID);
            
            if (!cw.Properties.HasFlag(ConstructionProperty.BlocksMovement))
            {
                return base.Progress(character, dt);
            }

            //Make sure no characters are in the way
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            for (int i = 0; i < cell.Characters.Count; i++)
            {
                if (cell.Characters[i].Pathfinder.Pathing)
                {
                    return false;
                }

                cell.Characters[i].MoveTo(character.Position, false);
            }

            return base.Progress(character, dt);
        }

        /// <summary>
        /// base.Complete runs before any check. If a check fails, the method returns without
        /// spawning anything.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            BuildConstructionJobData data = ConstructionData();
            if (data == null)
            {
                Console.WriteLine("BuildConstructionJobData was null!");
                return;
            }

            // Nothing is placed on a cell that already has a wall.
            if (!cell.HasWall())
            {
                GameEntityManager manager = GnomanEmpire.Instance.EntityManager;
                GameDefs gd = GnomanEmpire.Instance.GameDefs;
                ConstructionSettings cs = gd.ConstructionSettings;
                // A constructed container may only go into a cell designated as a Stockpile.
                if (cs.IsConstructedContainer(data.ConstructionID))
                {
                    if (!(cell.Designation is Stockpile))
                        return;
                }

                ConstructionDef cw = gd.ConstructionDef(data.ConstructionID);
                //check to see if a floor is required before placing construction.
                if (cw.RequiresFloor)
                {
                    if (!cell.HasFloor())
                        return;
                }
                if (cw.RequiresSupportWall)
                {
                    // Works out which neighbouring cell the construction backs onto. It does this
                    // by turning the map-space offset (0, -1) according to the saved orientation.
                    // If that cell is missing or gives no support, placement stops.
                    Vector2 baseVector = GnomanEmpire.Instance.Camera.InverseRotateMapVector(new Vector2(0, -1), data.Orientation);
                    MapCell supportWall = GnomanEmpire.Instance.Map.GetCell(mPosition + new Vector3(baseVector, 0));
                    if (supportWall == null || !supportWall.HasSupport())
                        return;
                }

                // Components are consumed and the entity is spawned only once every required
                // component has been gathered.
                if (AreComponentsGathered())
                {
                    Fortress fortress = GnomanEmpire.Instance.Fortress;

                    // Each claimed item is taken out of its map cell and out of the fortress
                    // inventory. The new entity then owns it.
                    foreach (Item i in ClaimedComponents)
                    {
                        i.Cell().RemoveObject(i);
                        fortress.RemoveItem(i);
                    }

                    //remove the floor if there is a plot of any kind in this cell
                    if (cell.HasEmbeddedFloor())
                    {
                        if (cell.EmbeddedFloor is FarmPlot)
                        {
                            GnomanEmpire.Instance.EntityManager.DeleteEntity(cell.EmbeddedFloor);
                        }
                    }
                    // Gives the new entity its own copy of the claimed list.
                    List <Item> components = new List<Item>(ClaimedComponents);

                    // Picks the entity type in this order: torch, fence, container, alarm bell,
                    // and otherwise a plain Construction. Only torches and plain constructions get
                    // the saved orientation.
                    if (cs.IsTorch(data.ConstructionID))
                    {
                        Torch torch = new Torch(Position, data.ConstructionID, components);
                        torch.Orientation = data.Orientation;
                        manager.SpawnEntity(torch);
                    }
                    else if (cs.IsFence(data.ConstructionID))
                    {
                        Fence fence = new Fence(Position, data.ConstructionID, components);
                        manager.SpawnEntityImmediate(fence);
                    }
                    else if (cs.IsConstructedContainer(data.ConstructionID))
                    {
                        // Repeats the stockpile check from above. The first component is also
                        // added to the stockpile's items.
                        if (cell.Designation is Stockpile)
                        {
                            ConstructedContainer container = new ConstructedContainer(Position, data.ConstructionID, components);
                            Stockpile stockpile = cell.Designation as Stockpile;
                            stockpile.AddItem(components[0]);
                            manager.SpawnEntity(container);
                        }
                    }
                    else if (cs.IsAlarmBell(data.ConstructionID))
                    {
                        AlarmBell alarmBell = new AlarmBell(Position, data.ConstructionID, components);
                        manager.SpawnEntityImmediate(alarmBell);
                    }
                    else
                    {
                        Construction construction = new Construction(Position, data.ConstructionID, components);
                        construction.Orientation = ConstructionData().Orientation;
                        manager.SpawnEntityImmediate(construction);
                    }

                    // Attribute gains scale with mDifficulty. For example, a difficulty of 2 gives
                    // twice JOB_ATTRIBUTE_INCREASE to both Curiosity and Fitness.
                    character.IncreaseAttribute(CharacterAttributeType.Curiosity, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                    character.IncreaseAttribute(CharacterAttributeType.Fitness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);

                    IncreaseSkills(character);

                    // Clears the cell of a newly placed blocking construction. While more than one
                    // object remains, the first object is removed if it sits somewhere other than
                    // Position. Otherwise the second object is sent to the worker. Then every
                    // character but the last is moved out. Each pass must shrink its list for
                    // these loops to end.
                    if (cw.Properties.HasFlag(ConstructionProperty.BlocksMovement) && character != null)
                    {
                        while (cell.Objects.Count > 1)
                        {
                            if (Position != cell.Objects[0].Position)
                                cell.RemoveObject(cell.Objects[0]);
                            else
                                cell.Objects[1].MoveTo(character.Position, false);
                        }

                        while (cell.Characters.Count > 1)
                        {
                            cell.Characters[0].MoveTo(character.Position, false);
                        }
                    }
                }
            }
        }
        #endregion
        #region Draw

        /// <summary>
        /// Preview tint: blue when a character has claimed the job, red otherwise. Each sprite in
        /// the definition is drawn in order at the same screen position. For definitions that
        /// rotate, the camera's suffix for the saved orientation is added to each sprite ID.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Vector2 mapPosition = camera.MapIndexToScreenCoords(position);
            Color color = (Claimed) ? new Color(110, 110, 255, 255) : new Color(255, 110, 110, 255);

            BuildConstructionJobData jobData = ConstructionData();
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef = gameDefs.ConstructionDef(jobData.ConstructionID);
            foreach (SpriteDesc spriteDesc in constructionDef.SpriteIDs)
            {
                string spriteID = spriteDesc.SpriteID;
                if (constructionDef.Rotates)
                    spriteID = spriteID + GnomanEmpire.Instance.Camera.RotationSpriteSuffix(jobData.Orientation);
                
                entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), mapPosition, color);
            }
        }
        #endregion
        #region UI

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this));
        }

        /// <summary>
        /// Falls back to "UNKNOWN" when the job's data is not construction data.
        /// </summary>
        public override string JobName()
        {
            BuildConstructionJobData constructionID = ConstructionData();
            if (constructionID == null)
                return "Gather: UNKNOWN";
            return string.Format("Gather: {0}", Construction.GroupName(constructionID.ConstructionID));
        }

        public override string JobActionName()
        {
            BuildConstructionJobData constructionID = ConstructionData();
            if (constructionID == null)
                return "Building Construction Component";
            return string.Format("Gathering {0}", Construction.GroupName(constructionID.ConstructionID));
        }
        #endregion

        /// <summary>
        /// The `as` cast returns null when Data is missing or of another type. Complete, JobName
        /// and JobActionName check for that case.
        /// </summary>
        private BuildConstructionJobData ConstructionData()
        {
            return Data as BuildConstructionJobData;
        }
    }
}
