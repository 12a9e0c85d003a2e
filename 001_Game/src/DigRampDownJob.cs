/*
 * Digs out a map cell so that a natural wall directly above it can become a ramp leading down into
 * it. Each job picks a digging sound from its cell's floor material, both when created and when
 * loaded. CanReach and PathTo decide whether the worker stands on the cell itself or beside it,
 * and record this in mAdjacent. Complete reads mAdjacent to decide where the removed floor item
 * goes. Unless the cell carries a designation, Complete clears the cell's wall, converts a
 * supported natural wall above into a Ramp, removes the floor and trains the worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class DigRampDownJob : Job
    {
        public DigRampDownJob(Vector3 position) :
            base(JobType.DigRampDown, position, false, 0.75f, 0)
        {
            // Dexterity, not Strength,
            // is the attribute used; Strength is still trained on completion.
            mAttributeUsed = CharacterAttributeType.Nimbleness;

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(Position);

            // A stone floor plays the rock-digging sound and any other material plays the cavern
            // sound; the cell at Position must exist, since its Floor is read without a null
            // check.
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
        /// The load path chooses the sound again from the current map rather than taking it from
        /// the reader.
        /// </summary>
        public DigRampDownJob(BinaryReader reader) : base (reader)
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
            // Standing on the target cell is tried first, and only if that fails is a reach from a
            // neighbouring cell tried; mAdjacent keeps which case applied for Complete.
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
            // This uses the same two-step fallback as CanReach, so whichever of the two runs last
            // decides mAdjacent.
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

        public override void Complete(Character character)
        {
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(Position);

            // A designation still on the cell skips every terrain change and all attribute and
            // skill gains, although base.Complete has already run.
            if (mapCell.HasDesignation() == false)
            {
                // remove any tile from this cell
                if (mapCell.HasNaturalWall() == true)
                {
                    map.RemoveWall(Position, true);
                }
                else if (mapCell.EmbeddedWall is ConstructedTerrain)
                {
                    ConstructedTerrain constructedTerrain = mapCell.EmbeddedWall as ConstructedTerrain;
                    if (constructedTerrain != null)
                    {
                        constructedTerrain.Deconstruct();
                    }
                }
                // is there something above this cell that needs to become a ramp?
                Vector3 upOne = new Vector3(Position.X, Position.Y, Position.Z + 1);
                MapCell mapCellAbove = map.GetCell(upOne);

                if (mapCellAbove != null)
                {
                    if (mapCellAbove.HasNaturalWall())
                    {
                        // Arguments go in Z, Y, X order; a natural wall above is converted only
                        // while a neighbour still supports it, and otherwise it stays a wall.
                        if (map.NeighbourHasSupport((int)upOne.Z, (int)upOne.Y, (int)upOne.X))
                        {
                            // The removed wall item is detached from the cell above and handed to
                            // the new Ramp as its only component, and its material selects the
                            // ramp ID.
                            Item tile = map.RemoveWall(upOne, true);

                            List<Item> components = new List<Item>();
                            components.Add(tile);

                            mapCellAbove.RemoveObject(tile);

                            string rampID = GnomanEmpire.Instance.GameDefs.TerrainSettings.MaterialToRampID(tile.MaterialID);
                            GnomanEmpire.Instance.EntityManager.SpawnEntity(new Ramp(upOne, rampID, components));
                        }
                    }
                    else if (mapCellAbove.HasEmbeddedWall())
                    {
                        ConstructedTerrain constructedTerrain = mapCellAbove.EmbeddedWall as ConstructedTerrain;
                        if (constructedTerrain != null)
                        {
                            constructedTerrain.Deconstruct();
                        }
                    }
                }
                // remove any floor from this cell
                Item floorItem = map.RemoveFloor(Position, mAdjacent == false || character == null);

                if (floorItem != null && mAdjacent == true && character != null)
                {
                    // When the floor item has a parent, the parent is moved instead so the two
                    // stay together; the item is then registered with the fortress.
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

                // A null character is accepted here, in which case attribute and skill gains are
                // skipped.
                if (character == null)
                {
                    return;
                }
                // Fitness grows by the base increase multiplied by the job difficulty.
                character.IncreaseAttribute(CharacterAttributeType.Fitness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                this.IncreaseSkills(character);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(position);

            // While the natural wall is still present, the job draws its Skeleton state sprites,
            // tinted cyan if claimed and white otherwise, both at alpha 128; otherwise the base
            // drawing is used.
            if (mapCell.HasNaturalWall() == true)
            {
                Camera camera = GnomanEmpire.Instance.Camera;
                GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
                Color colorTint = (Claimed == true) ? new Color(0, 255, 255, 128) : new Color(255, 255, 255, 128);
                Vector2 screenPosition = camera.MapIndexToScreenCoords(position);

                JobSetting jobSetting = GnomanEmpire.Instance.GameDefs.JobSettings.GetJobSetting(mType);
                SpriteDesc[] sprites = jobSetting.StateSprites["Skeleton"];

                foreach (SpriteDesc spriteDesc in sprites)
                {
                    entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID), screenPosition, colorTint);
                }
            }
            else
            {
                base.Draw(spriteBatch, position);
            }
        }
    }
}
