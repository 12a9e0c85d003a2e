/*
 * Carries out a DigHole job on one map cell. The constructors pick a mining sound from the floor
 * material. The reach and path checks decide whether the worker stands on the cell or beside it.
 * Completion clears what sits at Z+1, removes the floor and rewards the worker. The mAdjacent
 * flag, last set by CanReach or PathTo, steers both Progress and Complete. Completion ends by
 * re-ranking neighbouring same-type jobs through the inherited ordering.
 */
namespace Game
{
    using GameLibrary;
    using Microsoft.Xna.Framework;
    using System;
    using System.IO;

    public sealed class DigFloorJob : OrderedJob
    {
        public DigFloorJob(Vector3 position) : base(JobType.DigHole, position, true, JobConstants.JOB_AVERAGE_AMT, JobConstants.JOB_AVERAGE_TIME, null, true)
        {
            this.mAttributeUsed = CharacterAttributeType.Count;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(base.Position);
            // Stone floors get the MineTile sound and every other material gets Mine1. The loading
            // constructor repeats the same choice after base(reader) has restored Position.
            if (gameDefs.MaterialDef(cell.Floor).Type == MaterialType.Stone)
            {
                this.mSFX = new SFXEvent("MineTile", this.mPosition);
            }
            else
            {
                this.mSFX = new SFXEvent("Mine1", this.mPosition);
            }
        }

        public DigFloorJob(BinaryReader reader) : base(reader)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(base.Position);
            if (gameDefs.MaterialDef(cell.Floor).Type == MaterialType.Stone)
            {
                this.mSFX = new SFXEvent("MineTile", this.mPosition);
            }
            else
            {
                this.mSFX = new SFXEvent("Mine1", this.mPosition);
            }
        }

        public override bool CanReach(Character character)
        {
            // Standing on the cell itself is tried first, and a spot beside it is accepted only
            // when that fails. mAdjacent records which case succeeded, for Progress and Complete
            // to use; PathTo below follows the same order.
            if (character.CanReach(this.mPosition, false))
            {
                this.mAdjacent = false;
                return true;
            }
            this.mAdjacent = true;
            return character.CanReach(this.mPosition, true);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            Map map = GnomanEmpire.Instance.Map;
            MapCell a = map.GetCell(base.Position);
            // If the cell holds a wall or a designation, these early returns skip the Z+1
            // clearing, the floor removal, the attribute and skill gains and the neighbour update,
            // although base.Complete has already run.
            if (a.HasWall())
            {
                return;
            }
            if (a.HasDesignation())
            {
                return;
            }
            // The cell at Z+1 loses at most one of a natural wall, a constructed embedded wall or
            // a ramp, checked in that order. An embedded wall that is not ConstructedTerrain is
            // left in place.
            Vector3 cellPos = new Vector3(this.Position.X, this.Position.Y, this.Position.Z + 1f);
            MapCell cell = map.GetCell(cellPos);
            if (cell != null)
            {
                if (cell.HasNaturalWall())
                {
                    map.RemoveWall(cellPos, true);
                }
                else if (cell.HasEmbeddedWall())
                {
                    ConstructedTerrain embeddedWall = cell.EmbeddedWall as ConstructedTerrain;
                    if (embeddedWall != null)
                    {
                        embeddedWall.Deconstruct();
                    }
                }
                else if (cell.HasRamp())
                {
                    cell.Ramp.Deconstruct();
                }
            }
            if (this.mAdjacent)
            {
                // Objects are cleared only when the worker stands beside the cell. Those whose
                // Position differs from the job cell are dropped from the list, and those on it
                // are moved to the worker. The loop ends only once a.Objects is empty, so each
                // branch has to take the first object out of the list.
                while (a.Objects.Count > 0)
                {
                    if (this.Position != a.Objects[0].Position)
                    {
                        a.RemoveObject(a.Objects[0]);
                    }
                    else
                    {
                        a.Objects[0].MoveTo(character.Position, true);
                    }
                }
            }
            // The second argument is true only when the worker stands on the cell. When working
            // from beside it, the returned floor item, or its parent if it has one, is moved to
            // the worker and registered with the fortress.
            Item floorItem = map.RemoveFloor(this.Position, this.mAdjacent == false);
            if ((floorItem != null) && this.mAdjacent)
            {
                if (floorItem.Parent != null)
                {
                    floorItem.Parent.MoveTo(character.Position, true);
                }
                else
                {
                    floorItem.MoveTo(character.Position, true);
                }
                GnomanEmpire.Instance.Fortress.AddItem(floorItem);
            }
            // The attribute gain is half the job difficulty, e.g. 2 for a difficulty of 4.
            // UpdateNeighbours then re-ranks surrounding same-type jobs now that this cell is
            // done.
            character.IncreaseAttribute(this.mAttributeUsed, 0.5f * this.mDifficulty);
            this.IncreaseSkills(character);
            this.UpdateNeighbours();
        }

        public override bool PathTo(Character character)
        {
            if (character.PathTo(this.mPosition, false))
            {
                this.mAdjacent = false;
                return true;
            }
            this.mAdjacent = true;
            return character.PathTo(this.mPosition, true);
        }

        public override bool Progress(Character character, float dt)
        {
            // When the worker digs from beside the cell, characters standing in it are moved to
            // the worker's position first. If any of them is still pathing, this tick makes no
            // progress, although characters earlier in the list have already been moved.
            if (this.mAdjacent)
            {
                Map map = GnomanEmpire.Instance.Map;
                MapCell cell = map.GetCell(base.Position);
                for (int i = 0; i < cell.Characters.Count; i++)
                {
                    if (cell.Characters[i].Pathfinder.Pathing)
                    {
                        return false;
                    }
                    cell.Characters[i].MoveTo(character.Position, false);
                }
            }
            return base.Progress(character, dt);
        }
    }
}
