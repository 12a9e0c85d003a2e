/*
 * Carves the wall at one cell into stairs. A BuildConstructionJobData names the construction and
 * its orientation. The position constructor passes that data to the base Job. The reader
 * constructor reads it after the base state, matching Serialize, which writes it after the base
 * state, so the two orders must stay the same. Complete checks the cell below the same way the
 * ramp job does, and also stops if removing the wall yields no item. It tells both cells about the
 * floor change and spawns a Stairs entity. Draw previews the planned stairs as half-transparent
 * sprites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// A mining job
    /// </summary>
    public sealed class MineStairsUp : Job
    {
        /// <summary>
        /// Create a new mining job
        /// </summary>
        public MineStairsUp(Vector3 position, BuildConstructionJobData data)
            : base(JobType.MineStairsUp, position, false, JobConstants.JOB_AVERAGE_AMT, JobConstants.JOB_AVERAGE_TIME, data, false)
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

        public MineStairsUp(BinaryReader reader)
            : base(reader)
        {
            // The base reader has consumed its fields by now, so mData is read from the point
            // where Serialize wrote it.
            mData = new BuildConstructionJobData(reader);

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            if (defs.MaterialDef(cell.Wall).Type == MaterialType.Metal)
                mSFX = new SFXEvent("chop_heavy", mPosition);
            else
                mSFX = new SFXEvent("chop_soft", mPosition);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
        }

        public override bool Progress(Character character, float dt)
        {
            return base.Progress(character, dt);
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        public override Item FindTool()
        {
            if (!ToolRequired())
                return null;
            // The search starts from mClaimedBy's position, so the job must already be claimed.
            return GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(mClaimedBy.Position, mRequiredTool, Map.ANY, ItemQuality.Average, true, true, true);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            Map map = GnomanEmpire.Instance.Map;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            // Remove the embedded item
            MapCell cell = map.GetCell(Position);
            // Without a cell or a wall, nothing is built.
            if (cell == null || !cell.HasWall())
                return;
            Item removedItem = map.RemoveWall(Position, true);
            // With no removed item there is no material for the stairs, so the job stops.
            if (removedItem == null)
                return;

            // Put the item we removed into a list
            List<Item> items = new List<Item>();
            items.Add(removedItem);

            // The cell one world level down. If GetCell returns null, the stairs are built without
            // touching anything below.
            Vector3 underPosition = new Vector3(Position.X, Position.Y, Position.Z - JobConstants.Z_LEVELS_PER_WORLD_LEVEL);
            MapCell underCell = GnomanEmpire.Instance.Map.GetCell(underPosition);
            if (underCell != null)
            {
                if (underCell.HasWall())
                {
                    // If there's a natural wall, remove it
                    if (underCell.HasNaturalWall())
                    {
                        map.RemoveWall(underPosition);
                    }
                    // If there's an artificial wall in the way, drop the item here and let it be moved
                    else if (underCell.HasEmbeddedWall())
                    {
                        GnomanEmpire.Instance.Fortress.AddItem(removedItem);
                        return;
                    }
                }

                // If there's some construction in the way, drop the item here and let it be moved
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
                // Drop this item and move on
                else if (underCell.HasEmbeddedFloor())
                {
                    GnomanEmpire.Instance.Fortress.AddItem(removedItem);
                    return;
                }
                // This runs whenever nothing below blocked, whether or not a natural floor was
                // removed. Both calls receive underCell as the argument.
                underCell.OnFloorRemoved(underCell);
                cell.OnFloorRemoved(underCell);
            }

            // Remove the embedded wall
            cell.RemoveObject(removedItem);

            // Finish building the construction
            BuildConstructionJobData data = getData();
            // The stairs use the construction ID and orientation stored when the job was made, and
            // hold the mined item as material.
            Stairs down = new Stairs(Position, data.ConstructionID, items);
            down.Orientation = data.Orientation;
            entityManager.SpawnEntityImmediate(down);

            // The reward comes only when stairs are spawned; every early return skips it.
            character.IncreaseAttribute(CharacterAttributeType.Fitness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
            IncreaseSkills(character);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            // Screen placement uses the position argument, not the job's own Position.
            Vector2 loc = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);
            // Alpha 128 draws the preview half transparent. It is green once claimed and light
            // grey while unclaimed.
            Color color = (this.Claimed) ? (new Color(68, 255, 68, 128)) : (new Color(192, 192, 192, 128));

            BuildConstructionJobData data = getData();

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef conDef = defs.ConstructionDef(data.ConstructionID);

            // Each sprite of the construction is drawn in list order. For rotating constructions,
            // the camera's suffix for the stored orientation is added, so the preview faces the
            // way the built stairs will.
            foreach (SpriteDesc desc in conDef.SpriteIDs)
            {
                string spriteID = desc.SpriteID;
                if (conDef.Rotates)
                    spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(data.Orientation);
                entityManager.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(spriteID), loc, color);
            }
        }

        /// <summary>
        /// The as-cast gives null if Data is not a BuildConstructionJobData, and Complete and Draw
        /// both read fields from the result.
        /// </summary>
        private BuildConstructionJobData getData()
        {
            return Data as BuildConstructionJobData;
        }
    }
}
