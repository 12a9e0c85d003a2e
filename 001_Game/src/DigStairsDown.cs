/*
 * Digs out a cell and carves the natural wall directly above it into stairs described by
 * BuildConstructionJobData. On creation and on load, the job registers itself as the ProposedJob
 * of the cell above; Clear and Complete remove that link. Serialize writes the construction data
 * after the base state, and the load constructor reads it back in the same order. CanReach and
 * PathTo record in mAdjacent whether the worker stands on the cell or next to it, which Complete
 * uses when disposing of the removed floor. Draw renders either the planned stairs on the level
 * above or the digging marker at the cell.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class DigStairsDown : Job
    {
        public DigStairsDown(Vector3 position, BuildConstructionJobData data) :
            base(JobType.DigStairsDown, position, false, 0.75f, 0, data, false)
        {
            mAttributeUsed = CharacterAttributeType.Nimbleness;

            // GetCell takes Z, Y, X here; the cell above must exist, because its ProposedJob is
            // read without a null check, and any earlier proposal there is removed so only this
            // job claims it.
            MapCell mapCell = GnomanEmpire.Instance.Map.GetCell((int)mPosition.Z + 1, (int)mPosition.Y, (int)mPosition.X);
            if (mapCell.ProposedJob != null)
            {
                mapCell.ProposedJob.RemoveJob();
            }
            mapCell.ProposedJob = this;

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell2 = map.GetCell(Position);

            // A stone floor plays the rock-digging sound and any other material plays the cavern
            // sound.
            if (gameDefs.MaterialDef(mapCell2.Floor).Type == MaterialType.Stone)
            {
                mSFX = new SFXEvent("DigRock", mPosition);
            }
            else
            {
                mSFX = new SFXEvent("DigCavern", mPosition);
            }
        }

        public DigStairsDown(BinaryReader reader) : base(reader)
        {
            // This read must come right after base(reader), because Serialize writes mData
            // immediately after the base data.
            mData = new BuildConstructionJobData(reader);

            // Unlike the creating constructor, this re-links the cell above without removing any
            // proposal already stored there.
            GnomanEmpire.Instance.Map.GetCell((int)mPosition.Z + 1, (int)mPosition.Y, (int)mPosition.X).ProposedJob = this;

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

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // Order matters, since the load constructor reads the construction data straight after
            // the base fields.
            mData.Serialize(writer);
        }
        public override bool CanReach(Character character)
        {
            // Standing on the target cell is tried first; failing that, a neighbouring cell is
            // used, and mAdjacent is set so Complete hands the floor item to the worker.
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
            // This mirrors CanReach, so whichever of the two runs last decides mAdjacent.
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

            // With a designation still on the cell, nothing is dug and no attributes or skills are
            // raised; only base.Complete has taken effect.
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
                // is there something above this cell that needs to become stairs?
                Vector3 upOne = new Vector3(Position.X, Position.Y, Position.Z+1);
                MapCell mapCellAbove = map.GetCell(upOne);

                if (mapCellAbove != null)
                {
                    // The proposal on the cell above is dropped before any conversion, whether or
                    // not a wall is found there.
                    mapCellAbove.ProposedJob = null;

                    if (mapCellAbove.HasNaturalWall())
                    {
                        // The wall above is converted without a neighbour-support check; its item
                        // becomes the stairs' only component, and the construction ID and
                        // orientation come from the job data.
                        Item tile = map.RemoveWall(upOne, true);

                        List<Item> components = new List<Item>();
                        components.Add(tile);

                        mapCellAbove.RemoveObject(tile);

                        BuildConstructionJobData data = this.Data as BuildConstructionJobData;
                        Stairs stairs = new Stairs(upOne, data.ConstructionID, components);
                        stairs.Orientation = data.Orientation;
                        GnomanEmpire.Instance.EntityManager.SpawnEntity(stairs);
                    }
                    else if (mapCellAbove.HasEmbeddedWall())
                    {
                        // A constructed wall above is deconstructed instead of being turned into
                        // stairs.
                        ConstructedTerrain constructedTerrain = mapCellAbove.EmbeddedWall as ConstructedTerrain;
                        if (constructedTerrain != null)
                        {
                            constructedTerrain.Deconstruct();
                        }
                    }
                }
                // remove any floor from this cell
                Item floorItem = map.RemoveFloor(Position, mAdjacent == false);

                // When the worker stood beside the cell, the floor item, or its parent if it has
                // one, is moved to the worker's position and added to the fortress.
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

                // The character must be non-null here; Fitness grows by the base increase
                // multiplied by the job difficulty.
                character.IncreaseAttribute(CharacterAttributeType.Fitness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                this.IncreaseSkills(character);
            }
        }

        public override void Clear()
        {
            // The link on each cell is cleared only if it still points to this job, so a proposal
            // set by another job survives; Cancel runs after both cells are handled.
            MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(mPosition);
            if (mapCell.ProposedJob == this)
            {
                mapCell.ProposedJob = null;
            }
            mapCell = GnomanEmpire.Instance.Map.GetCell(new Vector3(mPosition.X, mPosition.Y, mPosition.Z + 1));
            if (mapCell.ProposedJob == this)
            {
                mapCell.ProposedJob = null;
            }

            this.Cancel();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            // Claimed jobs are tinted cyan and the rest white, both at alpha 128.
            Color colorTint = (Claimed == true) ? new Color(0, 255, 255, 128) : new Color(255, 255, 255, 128);
            Vector2 screenPosition = camera.MapIndexToScreenCoords(position);

            // Drawing the level above shows the planned stairs, appending the camera's rotation
            // suffix to each sprite ID when the construction rotates, so the preview follows the
            // chosen orientation.
            if (position.Z > mPosition.Z)
            {
                BuildConstructionJobData data = getData();

                ConstructionDef def = gameDefs.ConstructionDef(data.ConstructionID);

                foreach (SpriteDesc spriteDesc in def.SpriteIDs)
                {
                    string spriteID = spriteDesc.SpriteID;
                    if (def.Rotates == true)
                    {
                        spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(data.Orientation);
                    }

                    entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), screenPosition, colorTint);
                }
            }
            else
            {
                MapCell mapCell = map.GetCell(position);

                JobSettings jobSettings = gameDefs.JobSettings;
                // The sprite choice falls from the default job sprite, to this job type's sprites
                // when a setting exists, to its Skeleton state sprites while the cell still has a
                // natural wall.
                SpriteDesc[] sprites = jobSettings.DefaultJobSprite;
                JobSetting jobSetting = jobSettings.GetJobSetting(mType);

                if (jobSetting != null)
                {
                    sprites = jobSetting.Sprites;
                }

                if (mapCell.HasNaturalWall() == true)
                {
                    sprites = jobSetting.StateSprites["Skeleton"];
                }

                foreach (SpriteDesc spriteDesc in sprites)
                {
                    entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID), screenPosition, colorTint);
                }
            }
        }
        /// <summary>
        /// The as-cast yields null when Data holds some other type.
        /// </summary>
        private BuildConstructionJobData getData()
        {
            return this.Data as BuildConstructionJobData;
        }
    }
} // Namespace: Game
