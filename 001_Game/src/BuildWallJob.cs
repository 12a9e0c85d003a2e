/*
 * A build job that turns the floor cell at Position into a wall once a character finishes working
 * there. Progress holds back while anyone standing in the target cell is still pathing, and
 * otherwise sends those occupants to the worker's position before the base class advances the
 * work. Complete runs only when the cell still has a floor, has no wall and holds no characters.
 * It then consumes the claimed component items, either writes a natural wall material or spawns a
 * ConstructedTerrain, and updates the nav graph and the neighbouring cells. Save and load write
 * the base job state first and the BuildConstructionJobData after it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;

namespace Game
{
    public sealed class BuildWallJob : OrderedJob
    {
        // Constructor used when allocating a new job
        public BuildWallJob(Vector3 position, BuildConstructionJobData data, bool setInCell = true)
            : base(JobType.BuildWall, position, true, 1.0f, 1, data, setInCell)
        {
            // Nimbleness is the attribute that Complete later raises as experience for this job.
            mAttributeUsed = CharacterAttributeType.Nimbleness;
            mAdjacentComponents = true;
        }

        // Constructor used when deserializing from a savegame
        public BuildWallJob(BinaryReader reader) : base(reader)
        {
            // The data is read right after the base state, so this order must match Serialize
            // exactly.
            mData = new BuildConstructionJobData(reader);
        }

        // Serialize the job
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // This is written after the base state so that the reading constructor can consume it
            // in the same order.
            mData.Serialize(writer);
        }

        /// <summary>
        /// Occupants are handled one at a time. Those checked before a pathing occupant is found
        /// have already been sent moving when false is returned.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);

            for (int i = 0; i < cell.Characters.Count; i++)
            {
                // If any character in the cell is already pathing, the method returns false before
                // base Progress, so no work is added this tick.
                if(cell.Characters[i].Pathfinder.Pathing)
                {
                    return false;
                }
                else
                {
                    // An idle occupant is told to walk to the worker's position, which clears the
                    // spot where the wall will go.
                    cell.Characters[i].MoveTo(character.Position, true);
                }
            }

            // This is reached only when the cell is empty or every occupant has been sent moving.
            return base.Progress(character, dt);
        }

        public override void Complete(Character character)
        {
            // The base class completes first, before any of the checks below, so an early return
            // still leaves the base completion done.
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);

            // Nothing is built if a wall already stands here or the floor has gone since the job
            // was placed.
            if (cell.HasWall())
            {
                return;
            }

            if (!cell.HasFloor())
            {
                return;
            }

            // The cast yields null when Data is not a BuildConstructionJobData, and that case is
            // only logged.
            BuildConstructionJobData data = BuildConstructionData();
            if (data == null)
            {
                Console.WriteLine("JobData type mismatch");
            }

            // The wall, the object cleanup and the neighbour update all happen only when no
            // character stands in the cell.
            if (cell.Characters.Count == 0)
            {
                GameEntityManager gameEntities = GnomanEmpire.Instance.EntityManager;
                // If the components are not all gathered, no wall is built, but the object cleanup
                // and UpdateNeighbours below still run.
                if (AreComponentsGathered())
                {
                    Fortress fortress = GnomanEmpire.Instance.Fortress;

                    // Each claimed item is taken out of its current cell and out of the fortress
                    // stock before it is used up.
                    foreach (Item item in ClaimedComponents)
                    {
                        item.Cell().RemoveObject(item);
                        fortress.RemoveItem(item);
                    }

                    // A farm plot embedded in the floor is deleted so it does not stay under the
                    // new wall.
                    if (cell.HasEmbeddedFloor())
                    {
                        if (cell.EmbeddedFloor is FarmPlot)
                        {
                            GnomanEmpire.Instance.EntityManager.DeleteEntity(cell.EmbeddedFloor);
                        }
                    }

                    GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                    ConstructionSettings settings = gameDefs.ConstructionSettings;
                    // Some construction IDs become natural terrain: the wall takes the material of
                    // the first claimed component, so at least one component is needed. Other IDs
                    // spawn a ConstructedTerrain that keeps its own copy of the claimed item list.
                    if (settings.ConvertsToNaturalTerrainIDs(data.ConstructionID))
                    {
                        cell.Wall = gameDefs.IndexOfMaterial(ClaimedComponents[0].MaterialID);

                        foreach (Item item in ClaimedComponents)
                        {
                            item.Destroy();
                        }

                        // Nearby rooms get a privacy refresh only in this natural-terrain branch.
                        CheckForNeighboringRooms(Position);
                    }
                    else
                    {
                        List<Item> attachedItems = new List<Item>(ClaimedComponents);
                        gameEntities.SpawnEntityImmediate(new ConstructedTerrain(Position, data.ConstructionID, attachedItems, ConstructedTerrainType.Wall));
                    }

                    // XP for dwarf who completed the job
                    character.IncreaseAttribute(CharacterAttributeType.Nimbleness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);

                    // Increase skill for dwarf who completed the job
                    IncreaseSkills(character);

                    // Modify the navgraph to prevent pathing through new wall
                    map.NavGraph.RemoveTile(Position);

                    // Grass under the wall is deleted after the nav graph change.
                    if (cell.EmbeddedFloor is Grass)
                    {
                        gameEntities.DeleteEntity(cell.EmbeddedFloor);
                    }
                }

                if (character != null)
                {
                    // This loop runs until one object is left. If the first object lies elsewhere,
                    // it is removed from the cell; otherwise the second object is moved to the
                    // worker's position.
                    while (cell.Objects.Count > 1)
                    {
                        // If there is something else on the cell drop it
                        if (Position != cell.Objects[0].Position)
                        {
                            cell.RemoveObject(cell.Objects[0]);
                        }
                        else
                        {
                            cell.Objects[1].MoveTo(character.Position);
                        }
                    }
                }

                // Neighbouring cells are updated whenever the cell held no characters, even if no
                // wall was built.
                UpdateNeighbours();
            }
        }

        /// <summary>
        /// This visits the eight cells around the position on the same Z level and refreshes
        /// privacy for each one designated as a Room. A missing centre or neighbour cell is
        /// skipped.
        /// </summary>
        protected void CheckForNeighboringRooms(Vector3 position)
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(position);
            if (cell == null)
            {
                return;
            }

            Vector3[] adjacentPositions = new Vector3[8] { new Vector3(-1, -1, 0), new Vector3(0, -1, 0), new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
                                                           new Vector3(1, 1, 0), new Vector3(-1, 1, 0), new Vector3(0, 1, 0), new Vector3(1, -1, 0)};
            foreach (Vector3 pos in adjacentPositions)
            {
                MapCell adjCell = map.GetCell(position + pos);
                if (adjCell != null)
                {
                    if (adjCell.Designation is Room)
                    {
                        (adjCell.Designation as Room).UpdatePrivacyStatus();
                    }
                }
            }
        }

        /// <summary>
        /// The position argument, not the job Position, sets where the ghost is drawn on screen.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Vector2 pos = camera.MapIndexToScreenCoords(position);

            // Claimed jobs are tinted green and unclaimed ones grey, both at alpha 128.
            Color color = Claimed ? new Color(128, 255, 128, 128) : new Color(128, 128, 128, 128);

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // Every sprite of the construction definition is drawn at the same screen spot,
            // stacked in list order.
            ConstructionDef def = gameDefs.ConstructionDef(BuildConstructionData().ConstructionID);
            foreach (SpriteDesc desc in def.SpriteIDs)
            {
                string spriteId = desc.SpriteID;
                entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteId), pos, color);
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        /// <summary>
        /// Without build data the plain name is returned; otherwise the formatted name is filled
        /// with the construction's group name.
        /// </summary>
        public override String JobName()
        {
            BuildConstructionJobData data = BuildConstructionData();
            if (data == null)
            {
                return Fortress.BuildWallName;
            }
            else
            {
                return String.Format(Fortress.BuildWallFormattedName, Construction.GroupName(data.ConstructionID));
            }
        }

        public override String JobActionName()
        {
            BuildConstructionJobData data = BuildConstructionData();
            if (data == null)
            {
                return Fortress.BuildWallActionName;
            }
            else
            {
                return String.Format(Fortress.BuildWallFormattedActionName, Construction.GroupName(data.ConstructionID));
            }
        }

        /// <summary>
        /// The as-cast gives null instead of throwing when Data holds another job data type.
        /// </summary>
        private BuildConstructionJobData BuildConstructionData()
        {
            return Data as BuildConstructionJobData;
        }
    }
}
