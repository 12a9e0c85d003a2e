/*
 * Removes the natural floor of a cell as an ordered job, choosing a digging sound from the floor's
 * material. CanReach and PathTo set mAdjacent according to whether the worker stands on the cell
 * or beside it. Progress first moves other characters off the cell. Complete then takes the floor
 * out, hands loose objects and the floor item to an adjacent worker, raises Fitness and skills and
 * updates neighbouring cells.
 */
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    public sealed class RemoveFloorJob : OrderedJob
    {
        public RemoveFloorJob(Vector3 position) :
            base(JobType.RemoveFloor, position, false, 0.75f, 0, null, true)
        {
            mAttributeUsed = CharacterAttributeType.Nimbleness;

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(Position);

            // A stone floor plays the rock-digging sound and any other material plays the cavern
            // sound.
            if (gameDefs.MaterialDef(mapCell.Floor).Type == MaterialType.Stone)
            {
                mSFX = new SFXEvent("DigRock", mPosition);
            }
            else
            {
                mSFX = new SFXEvent("DigCavern", mPosition);
            }
        }

        /// <summary>
        /// Loaded jobs choose their sound again from the current floor material.
        /// </summary>
        public RemoveFloorJob(BinaryReader reader) : base(reader)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(Position);

            if (gameDefs.MaterialDef(mapCell.Floor).Type == MaterialType.Stone)
            {
                mSFX = new SFXEvent("DigRock", mPosition);
            }
            else
            {
                mSFX = new SFXEvent("DigCavern", mPosition);
            }
        }

        public override bool CanReach(Character character)
        {
            // Standing on the cell is tried before reaching it from a neighbour, and mAdjacent
            // records which case Complete must handle.
            if (character.CanReach(mPosition, false) == false)
            {
                mAdjacent = true;
                return character.CanReach(mPosition, true);
            }
            else
            {
                mAdjacent = false;
                return true;
            }
        }

        public override bool PathTo(Character character)
        {
            if (character.PathTo(mPosition, false) == false)
            {
                mAdjacent = true;
                return character.PathTo(mPosition, true);
            }
            else
            {
                mAdjacent = false;
                return true;
            }
        }

		public override bool Progress(Character character, float dt)
		{
			Map map = GnomanEmpire.Instance.Map;
			MapCell mapCell = map.GetCell(Position);
			// Each character on the cell is moved to the worker's position; if one is still
			// following a path, the method returns false without calling base.Progress, so the
			// work waits for a later tick.
			for (int i = 0; i < mapCell.Characters.Count; i++)
			{
				Character occupant = mapCell.Characters[i];
				if (occupant.Pathfinder.Pathing)
				{
					return false;
				}
				occupant.MoveTo(character.Position, true);
			}
			return base.Progress(character, dt);
		}

        public override void Complete(Character character)
        {
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(Position);

            //this gets rid of the issue with multiple removefloor jobs removing floors over a wall
            if (!mapCell.HasWall())
            {
                // Only a natural floor on a cell without a designation is removed; in any other
                // case nothing changes beyond base.Complete.
                if (mapCell.HasNaturalFloor())
                {
                    if (mapCell.HasDesignation() == false)
                    {
                        // drop any items in the tile that isn't adjacent or a bed
                        if (mAdjacent == true)
                        {
                            // With an adjacent worker, objects are handled while more than one
                            // remains: if the first object's position differs from the cell, the
                            // second is taken out of the cell, and otherwise the first is moved to
                            // the worker.
                            while (mapCell.Objects.Count > 1)
                            {
                                if (Position != mapCell.Objects[0].Position) // bed
                                {
                                    mapCell.RemoveObject(mapCell.Objects[1]);
                                }
                                else
                                {
                                    mapCell.Objects[0].MoveTo(character.Position, false);
                                }
                            }
                        }
                        // remove any floor from this cell
                        Item floorItem = map.RemoveFloor(Position, mAdjacent == false);

                        // An adjacent worker receives the floor item, or its parent if it has one,
                        // at its own position, and the item is registered with the fortress.
                        if (floorItem != null && mAdjacent == true)
                        {
                            if (floorItem.Parent != null)
                            {
                                floorItem.Parent.MoveTo(character.Position, false);
                            }
                            else
                            {
                                floorItem.MoveTo(character.Position, false);
                            }
                            GnomanEmpire.Instance.Fortress.AddItem(floorItem);
                        }
                        character.IncreaseAttribute(CharacterAttributeType.Fitness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                        this.IncreaseSkills(character);

                        // Neighbouring cells are refreshed once the floor has been taken out.
                        this.UpdateNeighbours();
                    }
                }
            }
        }
    }
} // Namespace: Game
