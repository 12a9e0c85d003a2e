/*
 * Turns a floor-building job into a finished floor once a character completes it. The job is saved
 * and reloaded as base job state followed by its construction data. While pending it is drawn as a
 * tinted ghost sprite. On completion it consumes its claimed components and either sets the cell's
 * natural floor material or spawns a ConstructedTerrain entity, then registers the floor with the
 * map, trains the character and removes a ramp anchored in the cell directly above.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class BuildFloorJob : Job
    {
        /// <summary>
        /// Work time is looked up from the game's BuildFloor job definition, so changing that
        /// definition changes how long every new floor job takes.
        /// </summary>
        public BuildFloorJob(Vector3 position, BuildConstructionJobData data, bool setInCell = true) : base(JobType.BuildFloor, position,
                                                                                                     false, GnomanEmpire.Instance.GameDefs.JobDef(JobType.BuildFloor).Time, 0x1, data, setInCell)
        {
            mAdjacentComponents = true;
            mAttributeUsed = CharacterAttributeType.Fitness;
        }


        /// <summary>
        /// Reads in the same order Serialize writes, base job state first and then the construction
        /// data; changing either order breaks saved games.
        /// </summary>
        public BuildFloorJob(BinaryReader reader) : base(reader)
        {
            mData = new BuildConstructionJobData(reader);
        }


        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
        }



        public override void Complete(Character character)
        {
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            // Nothing is built if the cell is no longer air when the work ends, although
            // base.Complete has already run.
            if (cell.IsAir())
            {
                BuildConstructionJobData data = getBuildData();
                if (data == null)
                    System.Console.WriteLine("Something is wrong, build floor job has bad data");

                GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
                // Without all components gathered, no floor is placed and no attribute or skill
                // gain happens.
                if (AreComponentsGathered())
                {
                    Fortress fortress = GnomanEmpire.Instance.Fortress;
                    // Each component is taken off the cell it lies in and out of the fortress
                    // inventory before it is consumed.
                    foreach (Item item in ClaimedComponents)
                    {
                        item.Cell().RemoveObject(item);
                        fortress.RemoveItem(item);
                    }


                    GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                    ConstructionSettings settings = gameDefs.ConstructionSettings;
                    // For constructions that convert to natural terrain, the floor takes the
                    // material index of the first claimed component only, and every component item
                    // is destroyed instead of being kept inside an entity.
                    if (settings.ConvertsToNaturalTerrainIDs((data.ConstructionID)))
                    {
                        cell.Floor = gameDefs.IndexOfMaterial(ClaimedComponents[0].MaterialID);
                        foreach (Item item in ClaimedComponents)
                        {
                            item.Destroy();
                        }
                    }
                    else
                    {
                        
                        // The entity gets its own new list of the components, so later clearing of
                        // ClaimedComponents does not empty it.
                        ConstructedTerrain terrain = new ConstructedTerrain(Position, data.ConstructionID, new List<Item>(ClaimedComponents), ConstructedTerrainType.Floor);
                        entityManager.SpawnEntityImmediate(terrain);
                    }

                    map.AddFloor(Position);
                    // Fitness grows by two thirds of the job difficulty, so a difficulty of 3 adds
                    // 1.98.
                    character.IncreaseAttribute(CharacterAttributeType.Fitness, 0.66f * mDifficulty);
                    IncreaseSkills(character);

                    // Coordinates are truncated to whole cells before stepping one level up in Z,
                    // and a ramp there is removed only when the ramp's own position is exactly
                    // that cell.
                    Vector3 positionAbove = new Vector3((int)Position.X, (int)Position.Y, (int)Position.Z + 1);
                    MapCell cellAbove = map.GetCell(positionAbove);
                    if (cellAbove != null)
                    {
                        if (cellAbove.HasRamp())
                        {
                            if (cellAbove.Ramp.Position == positionAbove)
                            {
                                cellAbove.Ramp.Deconstruct();
                            }
                        }
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Vector2 screenCoords = camera.MapIndexToScreenCoords(position);
            // Pending jobs render as translucent ghosts, dark green once claimed and dark red
            // while unclaimed.
            Color color = Claimed ? new Microsoft.Xna.Framework.Color(0, 100, 0, 150) : new Microsoft.Xna.Framework.Color(150, 0, 0, 150);
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef = gameDefs.ConstructionDef(getBuildData().ConstructionID);
            // Every sprite of the construction definition is stacked at the same screen spot,
            // computed from the position argument rather than the job's Position.
            foreach (SpriteDesc sprite in constructionDef.SpriteIDs)
            {
                entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(sprite.SpriteID), screenCoords, color);
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        public override string JobName()
        {
            // Returns the literal text "null" instead of throwing when the job data is not
            // construction data.
            BuildConstructionJobData data = getBuildData();
            if (data == null)
                return "null";
            return string.Format("Build {0}", Construction.GroupName(data.ConstructionID));
        }

        public override string JobActionName()
        {
            BuildConstructionJobData data = getBuildData();
            if (data == null)
                return "null";
            return string.Format("Build a {0}", Construction.GroupName(data.ConstructionID));
        }

        /// <summary>
        /// The as-cast yields null whenever Data holds some other kind of job data.
        /// </summary>
        private BuildConstructionJobData getBuildData()
        {
            return Data as BuildConstructionJobData;
        }
    }
}
