/*
 * Builds stairs at the job's cell once a character completes the job. Completion first clears the
 * cell one level down (Z - 1). Natural walls and floors there are removed and a constructed floor
 * is deconstructed, while an embedded wall or a missing cell stops the build. If components are
 * gathered, they leave the cell and fortress inventory and go into a new Stairs entity with the
 * job's orientation. Grass, farm plots and a ramp anchored in the cell are then cleared.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using GameLibrary;

namespace Game
{
    public sealed class BuildStairsUpJob : Job
    {
        /// <summary>
        /// Duration comes from the BuildStairsUp job definition.
        /// </summary>
        public BuildStairsUpJob(Vector3 position, BuildConstructionJobData data, bool setInCell = true) :
            base(JobType.BuildStairsUp, position, false, GnomanEmpire.Instance.GameDefs.JobDef(JobType.BuildStairsUp).Time, 0x1, data, setInCell)
        {
            mAttributeUsed = CharacterAttributeType.Fitness;
        }

        /// <summary>
        /// Must read base state and then construction data, matching the order Serialize writes.
        /// </summary>
        public BuildStairsUpJob( BinaryReader reader ) : base( reader )
        {
            mData = new BuildConstructionJobData(reader);
        }

        public override void Serialize( BinaryWriter writer )
        {
            base.Serialize( writer );
            mData.Serialize( writer );
        }

        public override void Complete( Character character )
        {
            base.Complete( character );
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            // Only Z changes, so the cell examined is the one directly beneath Position.
            Vector3 loc0 = new Vector3( base.Position.X, base.Position.Y, base.Position.Z - 1);
            MapCell map_cell = GnomanEmpire.Instance.Map.GetCell(loc0);
            if (map_cell != null) //below me
            {
                // A natural wall below is dug out. An embedded wall ends the completion at once,
                // so no components are removed and no stairs spawn.
                if (map_cell.HasWall())
                {
                    if (map_cell.HasNaturalWall())
                    {
                        map.RemoveWall(loc0);
                    }
                    else if (map_cell.HasEmbeddedWall())
                    {
                        return;
                    }
                }

                // Natural floor below is removed, passing false as the second argument.
                if (map_cell.HasNaturalFloor())
                {
                    map.RemoveFloor(loc0, false);
                }
                else if (map_cell.HasEmbeddedFloor())
                {
                    // Only an embedded floor that is a Construction is handled. It is
                    // deconstructed at the character's position, both cells are notified of the
                    // removed floor, and the lower cell's outside flag is propagated from the
                    // character's position.
                    if (map_cell.EmbeddedFloor is Construction)
                    {
                        Construction construction = (map_cell.EmbeddedFloor as Construction);
                        construction.Deconstruct(character.Position, true); 
                        map_cell.OnFloorRemoved(map_cell);
                        cell.OnFloorRemoved(map_cell);
                        map.PropagateOutside(character.Position, map_cell.Outside);
                    }
                }
            }
            else
            {
                // With no cell below, the job ends here having run only base.Complete.
                return;
            }

            if (AreComponentsGathered())
            {
                Fortress fortress = GnomanEmpire.Instance.Fortress;
                // Components are removed from this job's cell and from the fortress inventory,
                // then handed to the Stairs as a fresh list.
                foreach (Item item in ClaimedComponents)
                {
                    cell.RemoveObject(item);
                    fortress.RemoveItem(item);
                }

                List<Item> list = new List<Item>(ClaimedComponents);
                Stairs stairs = new Stairs(Position, (mData as BuildConstructionJobData).ConstructionID, list);
                // Orientation is copied from the job data, so the built stairs use the same
                // orientation that Draw uses for the ghost.
                stairs.Orientation = (mData as BuildConstructionJobData).Orientation;
                entityManager.SpawnEntityImmediate(stairs);
                // Fitness and Curiosity each rise by 0.66 × difficulty, so a difficulty of 2 adds
                // 1.32 to each.
                character.IncreaseAttribute(CharacterAttributeType.Fitness, 0.66f * mDifficulty); 
                character.IncreaseAttribute(CharacterAttributeType.Curiosity, 0.66f * mDifficulty); 
                IncreaseSkills(character);

                // Grass and farm plot floor entities in the stairs' cell are deleted, while other
                // floors remain.
                if ((cell.EmbeddedFloor is Grass) || (cell.EmbeddedFloor is FarmPlot))
                {
                    entityManager.DeleteEntity(cell.EmbeddedFloor);
                }

                // A ramp is removed only when its own position equals this cell.
                if (cell.HasRamp())
                {
                    if (cell.Ramp.Position == Position)
                    {
                        cell.Ramp.Deconstruct();
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Vector2 screenCoords = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);
            Color color = Claimed ? new Microsoft.Xna.Framework.Color(0, 100, 0, 150) : new Microsoft.Xna.Framework.Color(150, 0, 0, 150);
            BuildConstructionJobData data = getBuildData();
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef = gameDefs.ConstructionDef(data.ConstructionID);
            foreach (SpriteDesc sprite in constructionDef.SpriteIDs)
            {
                string spriteID = sprite.SpriteID;
                // Rotating constructions append a camera-dependent suffix, derived from the stored
                // orientation, to each sprite ID, so the ghost turns with the view.
                if (constructionDef.Rotates)
                {
                    spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(data.Orientation);
                }

                entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), screenCoords, color);
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        public override string JobName()
        {
            BuildConstructionJobData data = getBuildData();
            if (data == null)
                return "null";
            return String.Format("Build {0}", Construction.GroupName(data.ConstructionID));
        }

        public override string JobActionName()
        {
            // Returns the text "null" when Data is not construction data.
            BuildConstructionJobData data = getBuildData();
            if (data == null)
                return "null";
            return String.Format("Build a {0}", Construction.GroupName(data.ConstructionID));
        }

        private BuildConstructionJobData getBuildData()
        {
            return Data as BuildConstructionJobData;
        }

    }
} 
