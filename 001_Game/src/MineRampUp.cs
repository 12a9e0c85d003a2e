/*
 * Carves the wall at one cell into a ramp. Both constructors choose the chopping sound from the
 * wall material, and the difficulty is not scaled by strength. Complete removes the wall, keeps
 * the removed item, then checks the cell one world level below. A natural wall there is dug out.
 * An embedded wall, a designation or an embedded floor there stops the job, and the removed item
 * goes to the fortress instead of into a ramp. Otherwise any natural floor below is removed, and a
 * Ramp built from the removed item is spawned in this cell.
 */
using System;
using System.Collections.Generic;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Game
{
    /// <summary>
    /// A mining job
    /// </summary>
    public sealed class MineRampUp : Job
    {
        /// <summary>
        /// Create a new mining job
        /// </summary>
        public MineRampUp(Vector3 position)
            : base(JobType.MineRampUp, position, false, JobConstants.JOB_AVERAGE_AMT, JobConstants.JOB_AVERAGE_TIME)
        {
            mAttributeUsed = CharacterAttributeType.Fitness;
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            if (defs.MaterialDef(cell.Wall).Type == MaterialType.Metal)
                mSFX = new SFXEvent("chop_heavy", mPosition);
            else
                mSFX = new SFXEvent("chop_soft", mPosition);
        }

        public MineRampUp(BinaryReader reader)
            : base(reader)
        {
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            if (defs.MaterialDef(cell.Wall).Type == MaterialType.Metal)
                mSFX = new SFXEvent("chop_heavy", mPosition);
            else
                mSFX = new SFXEvent("chop_soft", mPosition);
        }

        public override Item FindTool()
        {
            if (!ToolRequired())
                return null;
            // Unlike MineJob, this search passes one more true argument to FindClosestItem.
            return GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(mClaimedBy.Position, mRequiredTool, Map.ANY, ItemQuality.Average, true, true, true);
        }
        public override void Complete(Character character)
        {
            base.Complete(character);
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            // Get the configuration for the ramp
            MapCell cell = map.GetCell(Position);
            // The material name is read before the wall is removed, because the ramp ID is later
            // derived from it.
            String wallMaterial = defs.MaterialFromIndex(cell.Wall);
            // If the wall is already gone, nothing happens beyond base.Complete.
            if (!cell.HasWall())
                return;
            // The returned item becomes the ramp's only material, or is handed to the fortress on
            // an early return.
            Item removedItem = map.RemoveWall(Position, true);
            List<Item> items = new List<Item>();
            items.Add(removedItem);

            // This is the same X and Y, one world level down. If GetCell returns null, every check
            // on that cell is skipped and the ramp is still built.
            Vector3 underPosition = new Vector3(Position.X, Position.Y, Position.Z - JobConstants.Z_LEVELS_PER_WORLD_LEVEL);
            MapCell underCell = GnomanEmpire.Instance.Map.GetCell(underPosition);
            if (underCell != null)
            {
                if (underCell.HasWall())
                {
                    if (underCell.HasNaturalWall())
                    {
                        map.RemoveWall(underPosition);
                    }
                    else if (underCell.HasEmbeddedWall())
                    {
                        GnomanEmpire.Instance.Fortress.AddItem(removedItem);
                        return;
                    }
                }
                // A designation below blocks the ramp even if a natural wall there was just
                // removed.
                if (underCell.Designation != null)
                {
                    GnomanEmpire.Instance.Fortress.AddItem(removedItem);
                    return;
                }

                // Remove a natural floor
                if (underCell.HasNaturalFloor())
                {
                    map.RemoveFloor(underPosition, true);
                }
                // A built floor blocks the ramp, and only the mined item goes to the fortress.
                else if (underCell.HasEmbeddedFloor())
                {
                    GnomanEmpire.Instance.Fortress.AddItem(removedItem);
                    return;
                }
            }

            // Remove the embedded wall
            cell.RemoveObject(removedItem);

            // Finish building the construction
            String rampID = defs.TerrainSettings.MaterialToRampID(wallMaterial);
            // The ramp ID comes from the wall material captured before removal.
            entityManager.SpawnEntityImmediate(new Ramp(Position, rampID, items));

            // The reward comes only when a ramp is spawned; the early returns above give none.
            character.IncreaseAttribute(CharacterAttributeType.Fitness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
            IncreaseSkills(character);
        }
    }
}
