/*
 * A job that builds a wall in the cell one level above the job position (Z+1), provided the cell
 * at the job position is air. Both constructors reserve that upper cell by setting its ProposedJob
 * to this job. Clear releases the reservation on both cells, but only where this job still holds
 * it. Progress waits while characters stand in the upper cell. Complete drops the reservation and
 * then builds only after a chain of checks on both cells, consuming claimed items much as a wall
 * build does.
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
    public sealed class FillHoleJob : Job
    {
        // Constructor used when allocating a new job
        public FillHoleJob(Vector3 position, BuildConstructionJobData data)
            : base(JobType.FillHole, position, true, 1.0f, 1, data, true)
        {
            mAdjacentComponents = true;
            // Nimbleness is the attribute raised as experience in Complete.
            mAttributeUsed = CharacterAttributeType.Nimbleness;

            // Reserve the construction spot with the job it will have when we're done with it
            MapCell cell = GnomanEmpire.Instance.Map.GetCell((int)mPosition.Z + 1, (int)mPosition.Y, (int)mPosition.X);
            // The int overload of GetCell takes z, y, x. Any job already proposed for the upper
            // cell is removed, so the newest fill job owns the reservation.
            if (cell.ProposedJob != null)
            {
                cell.ProposedJob.RemoveJob();
            }
            cell.ProposedJob = this;
        }

        // Constructor used when deserializing from a savegame
        public FillHoleJob(BinaryReader reader)
            : base(reader)
        {
            // The data is read after the base state, which matches the order used in Serialize.
            mData = new BuildConstructionJobData(reader);
            
            // Reserve the construction spot with the job it will have when we're done with it
            MapCell cell = GnomanEmpire.Instance.Map.GetCell((int)mPosition.Z + 1, (int)mPosition.Y, (int)mPosition.X);
            // When loading, the reservation is simply restored, and an existing ProposedJob is not
            // removed first.
            cell.ProposedJob = this;
        }
        
        // Serialize the job
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            mData.Serialize(writer);
        }

        public override bool Progress(Character character, float dt)
        {
            Map map = GnomanEmpire.Instance.Map;
            // This checks the upper cell, where the wall will appear, not the job's own cell.
            MapCell cell = map.GetCell((int)mPosition.Z + 1, (int)mPosition.Y, (int)mPosition.X);

            if (cell.Characters.Count > 0)
            {
                // When anyone stands in the upper cell, the method returns true without calling
                // base Progress.
                return true;
            }

            return base.Progress(character, dt);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);

            Vector3 upPos = new Vector3((int)mPosition.X, (int)mPosition.Y, (int)mPosition.Z + 1);
            MapCell upCell = map.GetCell(upPos);
            if (upCell != null)
            {
                // The reservation is dropped before any checks, so it is released even when
                // nothing gets built.
                upCell.ProposedJob = null;
            }

            // The build needs all of these: the job cell is air, and the upper cell exists, has no
            // wall, has a floor, has no ramp, has no designation and is walkable.
            if (cell.IsAir() && upCell != null)
            {
                if (!upCell.HasWall())
                {
                    if (upCell.HasFloor())
                    {
                        if (!upCell.HasRamp())
                        {
                            if (!upCell.HasDesignation())
                            {
                                if (map.IsWalkable(upPos))
                                {
                                    BuildConstructionJobData data = BuildConstructionData();
                                    // A wrong data type is only logged here.
                                    if (data == null)
                                    {
                                        Console.WriteLine("JobData type mismatch");
                                    }

                                    // Building needs the upper cell to be free of characters, the
                                    // same as the occupancy check in Progress.
                                    if (upCell.Characters.Count == 0)
                                    {
                                        GameEntityManager gameEntities = GnomanEmpire.Instance.EntityManager;
                                        if (AreComponentsGathered())
                                        {
                                            Fortress fortress = GnomanEmpire.Instance.Fortress;

                                            // Claimed items leave their cells and the fortress
                                            // stock before they are consumed.
                                            foreach (Item item in ClaimedComponents)
                                            {
                                                item.Cell().RemoveObject(item);
                                                fortress.RemoveItem(item);
                                            }

                                            if (upCell.HasEmbeddedFloor())
                                            {
                                                if (upCell.EmbeddedFloor is FarmPlot)
                                                {
                                                    GnomanEmpire.Instance.EntityManager.DeleteEntity(upCell.EmbeddedFloor);
                                                }
                                            }

                                            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                                            ConstructionSettings settings = gameDefs.ConstructionSettings;
                                            // Natural-terrain constructions set the wall material
                                            // from the first claimed item and destroy the items.
                                            // Otherwise a ConstructedTerrain at upPos keeps a copy
                                            // of them. No room privacy refresh is done here.
                                            if (settings.ConvertsToNaturalTerrainIDs(data.ConstructionID))
                                            {
                                                upCell.Wall = gameDefs.IndexOfMaterial(ClaimedComponents[0].MaterialID);

                                                foreach (Item item in ClaimedComponents)
                                                {
                                                    item.Destroy();
                                                }
                                            }
                                            else
                                            {
                                                List<Item> attachedItems = new List<Item>(ClaimedComponents);
                                                gameEntities.SpawnEntityImmediate(new ConstructedTerrain(upPos, data.ConstructionID, attachedItems, ConstructedTerrainType.Wall));
                                            }

                                            // XP for dwarf who completed the job
                                            character.IncreaseAttribute(CharacterAttributeType.Nimbleness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);

                                            // Increase skill for dwarf who completed the job
                                            IncreaseSkills(character);

                                            // Modify the navgraph to prevent pathing through new wall
                                            map.NavGraph.RemoveTile(upPos);

                                            if (upCell.EmbeddedFloor is Grass)
                                            {
                                                gameEntities.DeleteEntity(upCell.EmbeddedFloor);
                                            }
                                        }

                                        if (character != null)
                                        {
                                            // This loop runs until one object is left. Objects
                                            // positioned elsewhere are removed, and otherwise the
                                            // second object is moved to the worker's position.
                                            while (upCell.Objects.Count > 1)
                                            {
                                                // If there is something else on the cell drop it
                                                if (upPos != upCell.Objects[0].Position)
                                                {
                                                    upCell.RemoveObject(upCell.Objects[0]);
                                                }
                                                else
                                                {
                                                    upCell.Objects[1].MoveTo(character.Position);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void Clear()
        {
            // Unreserve the construction spots
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(mPosition);
            // Each reservation is cleared only if it still points at this job, so one that a newer
            // job has taken over is left alone.
            if (cell.ProposedJob == this)
            {
                cell.ProposedJob = null;
            }
            cell = GnomanEmpire.Instance.Map.GetCell(new Vector3(mPosition.X, mPosition.Y, mPosition.Z + 1));
            if (cell.ProposedJob == this)
            {
                cell.ProposedJob = null;
            }
            // Cancel runs after both cells are released.
            Cancel();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            // Draw the spot that we are planning to fill
            if (position.Z > mPosition.Z)
            {
                Camera camera = GnomanEmpire.Instance.Camera;
                GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

                Color color = Claimed ? new Color(128, 255, 128, 128) : new Color(128, 128, 128, 128);
                Vector2 pos = camera.MapIndexToScreenCoords(position);

                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                ConstructionDef def = gameDefs.ConstructionDef(BuildConstructionData().ConstructionID);
                foreach (SpriteDesc desc in def.SpriteIDs)
                {
                    entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(desc.SpriteID), pos, color);
                }
                return;
            }

            base.Draw(spriteBatch, position);
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        public override String JobName()
        {
            BuildConstructionJobData data = BuildConstructionData();
            if (data == null)
            {
                return Fortress.FillHoleName;
            }
            else
            {
                return String.Format(Fortress.FillHoleFormattedName, Construction.GroupName(data.ConstructionID));
            }
        }

        /// <summary>
        /// This returns the same fill-hole strings as JobName.
        /// </summary>
        public override String JobActionName()
        {
            BuildConstructionJobData data = BuildConstructionData();
            if (data == null)
            {
                return Fortress.FillHoleName;
            }
            else
            {
                return String.Format(Fortress.FillHoleFormattedName, Construction.GroupName(data.ConstructionID));
            }
        }

        private BuildConstructionJobData BuildConstructionData()
        {
            // The as-cast yields null when Data is of another type, and the name methods fall back
            // to the plain name in that case.
            return Data as BuildConstructionJobData;
        }
    }
}
