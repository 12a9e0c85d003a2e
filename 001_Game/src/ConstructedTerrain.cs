/*
 * Places a construction in a map cell as either a wall or a floor, and saves that kind as one byte
 * after the base construction data. Spawning ties it to its cell and to the fortress: a wall also
 * detaches from the rooms around it, and a floor joins the navigation graph and the room it sits
 * in. Deletion undoes these links. Deconstructing a wall may turn it into the floor one level
 * below instead of deleting it. Drawing picks a sprite set by kind and half-wall mode and shades
 * each sprite by material and cell light.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using System.IO;

namespace Game
{
    public sealed class ConstructedTerrain : Construction
    {
        #region Public Properties

        public ConstructedTerrainType Type
        {
            get { return mType; }
        }

        #endregion
        #region Constructors

        public ConstructedTerrain(Vector3 position, string constructionID, List<Item> components, ConstructedTerrainType type)
            : base(position, constructionID, components)
        {
            mType = type;
        }

        /// <summary>
        /// Reads in the same order Serialize writes: base data first, then one byte for the kind,
        /// so the two methods must change together.
        /// </summary>
        public ConstructedTerrain(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            mType = (ConstructedTerrainType)reader.ReadByte();
        }

        #endregion
        #region GameEntity Overrides

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write((byte)mType);
        }

        #endregion
        #region Entity Overrides

        public override int TypeID()
        {
            return (int)GameEntityType.ConstructedTerrain;
        }

        /// <summary>
        /// Each sprite is tinted by the light level of the cell at the given position. Sprites on
        /// the construction top material index get the untinted colour darkened by light. All
        /// others get their own material colour converted for that light.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Map map = GnomanEmpire.Instance.Map;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            // Calculate the colors for the generated sprites
            float lightLevel = map.GetCell(position).LightLevel;

            gameDefs.MaterialDef(MaterialID).ConvertColor(lightLevel);
            Color secondaryColor = GameEntity.Darken(SpriteDef.NoTintColor, lightLevel);

            Vector2 screenCoords = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);

            SpriteDesc[] spritesToDraw = mConstructionDef.SpriteIDs;

            // Walls on a map in half-wall mode use the HalfWalls state sprites only when the
            // definition has them; otherwise they keep the default sprite list.
            if (mType == ConstructedTerrainType.Wall) {
                if (map.HalfWalls) {
                    if (mConstructionDef.StateSprites.ContainsKey(Constants.ConstructionState.HalfWalls)) {
                        spritesToDraw = mConstructionDef.StateSprites[Constants.ConstructionState.HalfWalls];
                    }
                }
            }

            foreach (SpriteDesc desc in spritesToDraw) {
                string material = MaterialAtIndex(desc.MaterialIndex);
                string spriteID = desc.GetSpriteID(material);

                entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), screenCoords,
                    desc.MaterialIndex == Constants.Material.ConstructionTopMaterialIndex ? secondaryColor : gameDefs.MaterialDef(material).ConvertColor(lightLevel)); ;
            }
        }

        /// <summary>
        /// Walls go into the cell's wall slot and drop out of the bordering lists of neighbouring
        /// rooms. Floors go into the floor slot, add their tile to the navigation graph, and count
        /// as furniture of a room designated on their cell.
        /// </summary>
        public override void OnSpawn()
        {
            if (mType == ConstructedTerrainType.Wall) {
                Cell().SetInWall(this);

                SetEmbeddedFloorWall(true);
            } else {
                Map map = GnomanEmpire.Instance.Map;
                MapCell cell = map.GetCell(Position);

                cell.SetInFloor(this);
                map.NavGraph.AddTile(Position);

                if (cell.Designation is Room) {
                    Room room = cell.Designation as Room;
                    room.AddFurniture(this);
                }
            }

            // track this item
            GnomanEmpire.Instance.Fortress.TrackConstruction(this);
        }

        /// <summary>
        /// With cleanUp set, the navigation graph is left untouched, but cell and room links are
        /// still removed. Removing a wall that blocks movement adds its tile back to the graph.
        /// </summary>
        public override void PrepareForDeletion(bool cleanUp = false)
        {
            if (mType == ConstructedTerrainType.Wall) {
                Cell().SetInWall(null);

                if (!cleanUp) {
                    if (mProperties.HasFlag(ConstructionProperty.BlocksMovement)) {
                        GnomanEmpire.Instance.Map.NavGraph.AddTile(Position);
                    }
                }
            } else {
                MapCell cell = Cell();
                cell.SetInFloor(null);

                Map map = GnomanEmpire.Instance.Map;

                if (!cleanUp) {
                    map.NavGraph.RemoveTile(Position);
                }

                if (cell.Designation is Room) {
                    Room room = cell.Designation as Room;
                    room.RemoveFurniture(this);
                }
            }

            // The base cleanup runs after the cell and room links are cleared.
            base.PrepareForDeletion(cleanUp);
        }

        /// <summary>
        /// A wall first rejoins the bordering lists of neighbouring rooms. Then it checks the cell
        /// one level down, with coordinates truncated to integers: position (4, 7, 3) checks (4, 7,
        /// 2).
        /// </summary>
        public override void Deconstruct(Vector3 componentPos, bool deleteImmediate = false)
        {
            if (mType == ConstructedTerrainType.Wall) {
                SetEmbeddedFloorWall(false);

                Map map = GnomanEmpire.Instance.Map;
                Vector3 newFloorPos = new Vector3((int)Position.X, (int)Position.Y, (int)(Position.Z - 1));
                MapCell cell = map.GetCell(newFloorPos);

                if (cell != null) {
                    // If that lower cell's embedded floor is this object and the cell has an
                    // embedded wall or a designation, the wall is not deleted. It leaves its wall
                    // slot, stops blocking movement, moves down, and becomes the matching floor
                    // construction while keeping its components.
                    if (cell.EmbeddedFloor == this) {
                        if (cell.EmbeddedWall != null || cell.Designation != null) {
                            Cell().SetInWall(null);

                            if (mProperties.HasFlag(ConstructionProperty.BlocksMovement)) {
                                mProperties.ClearFlag(ConstructionProperty.BlocksMovement);
                                GnomanEmpire.Instance.Map.NavGraph.AddTile(Position);
                            }

                            Position = newFloorPos;
                            mType = ConstructedTerrainType.Floor;
                            mConstructionID = GnomanEmpire.Instance.GameDefs.ConstructionSettings.GetMatchingFloor(mConstructionID);
                            mConstructionDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(mConstructionID);

                            // self destruction has made this construction something else
                            return;
                        }
                    }
                }
            }

            // The components are released to componentPos and handed to the fortress before the
            // construction itself is deleted.
            Fortress fortress = GnomanEmpire.Instance.Fortress;

            foreach (Item component in mComponents) {
                component.Parent = null;
                component.MoveTo(componentPos);
                fortress.AddItem(component);
            }

            if (deleteImmediate) {
                GnomanEmpire.Instance.EntityManager.DeleteEntityImmediate(this);
            } else {
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Visits the eight horizontal neighbours on the same level, skipping cells where GetCell
        /// returns null. For set true it removes this construction from the bordering lists of any
        /// room in those cells, and for false it adds it back. A room covering several neighbours
        /// receives one call per cell.
        /// </summary>
        private void SetEmbeddedFloorWall(bool set)
        {
            Vector3[] offsets = new Vector3[] {
                new Vector3(-1, -1, 0),
                new Vector3(0, -1, 0),
                new Vector3(1, -1, 0),
                new Vector3(-1, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(-1, 1, 0),
                new Vector3(0, 1, 0),
                new Vector3(1, 1, 0)
            };

            Map map = GnomanEmpire.Instance.Map;

            foreach (Vector3 offset in offsets) {
                MapCell cell = map.GetCell(offset + Position);

                if (cell != null) {
                    if (cell.Designation is Room) {
                        Room room = cell.Designation as Room;

                        if (set) {
                            room.RemoveBorderingConstruction(this, true);
                        } else {
                            room.AddBorderingConstruction(this, true);
                        }
                    }
                }
            }
        }

        #endregion
        #region Member Variables

        /// <summary>
        /// Stored as a byte. Within this class it changes after construction only when Deconstruct
        /// turns a wall into a floor.
        /// </summary>
        protected ConstructedTerrainType mType;

        #endregion
    }
}
