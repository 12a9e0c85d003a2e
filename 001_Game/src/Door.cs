/*
 * Draws a door construction and keeps the rooms around it aware of it as a border. On spawn it
 * registers itself with each room designated on any of the eight cells around it on the same
 * level. On deconstruction it removes itself from those rooms through the same helper. Drawing
 * picks an open or closed state from whether a character stands in its cell. It tints that state's
 * sprites with the first component's material colour under the cell's light level, and draws
 * nothing when the definition has no sprites for the state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class Door : Construction
    {
        /// <summary>
        /// Door Constructor
        /// </summary>
        public Door(Vector3 position, string constructionID, List<Item> components) :
            base(position, constructionID, components)
        {
        }
        /// <summary>
        /// Deserializing constructor.
        /// </summary>
        public Door(BinaryReader reader, GameEntityManager entMan) :
            base(reader, entMan)
        {
        }
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }
        public override int TypeID()
        {
            return (int)GameEntityType.Door;
        }
        public override void OnSpawn()
        {
            base.OnSpawn();

            // Passing false adds the door as a border to neighbouring rooms, so rooms next to a
            // new door count it as soon as it appears.
            DoorBorderConstructionContribution(false);
        }
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Map map = GnomanEmpire.Instance.Map;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            // Needs at least one component, since the first component's material alone decides the
            // tint.
            Color color = gameDefs.MaterialDef(mComponents[0].MaterialID).ConvertColor(Cell().LightLevel);
            Vector2 screenCoords = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

            string state = GetCurrentState();
            // An empty state means the definition lacks sprites for the open or closed state, so
            // nothing is drawn.
            if (state == "")
            {
                return;
            }

            // Every sprite listed for the state is drawn in order at the same screen position,
            // layering them.
            SpriteDesc[] spriteDescs = mConstructionDef.StateSprites[state];
            for (int i = 0; i < spriteDescs.Length; ++i)
            {
                SpriteDesc spriteDesc = spriteDescs[i];
                GnomanEmpire.Instance.EntityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID), screenCoords, color);
            }
        }
        /// <summary>
        /// The door stands open while a character is in its cell; a state the definition has no
        /// sprites for draws nothing.
        /// </summary>
        private string GetCurrentState()
        {
            string state = Cell().Characters.Count > 0 ? "Open" : "Closed";
            return mConstructionDef.StateSprites.ContainsKey(state) ? state : "";
        }
        public override void Deconstruct()
        {
            base.Deconstruct();

            // Passing true undoes what OnSpawn added, so deconstructed doors don't linger as room
            // borders.
            DoorBorderConstructionContribution(true);
        }
        ////////////////////////////////////////////////////////////////////////////////
        //Private Methods
        ////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Adds this door to, or removes it from, the rooms around it as a bordering construction.
        /// </summary>
        private void DoorBorderConstructionContribution(bool removeContribution)
        {
            // The eight neighbours on the door's own z level, corners and edges alike, with no
            // cells above or below.
            Vector3[] offsets =
            {
                new Vector3(-1,  1,  0), new Vector3(1,  -1,  0),
                new Vector3(-1, -1,  0), new Vector3(1,   1,  0),
                new Vector3(-1,  0,  0), new Vector3( 0, -1,  0),
                new Vector3( 1,  0,  0), new Vector3( 0,  1,  0),
            };

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell;
            foreach (Vector3 offset in offsets)
            {
                cell = map.GetCell(offset + Position);
                // Cells off the map come back null and are skipped, as are neighbours with no room
                // designation.
                if (cell != null && cell.Designation is Room)
                {
                    Room room = (cell.Designation as Room);
                    if (removeContribution)
                    {
                        room.RemoveBorderingConstruction(this, true);
                    }
                    else
                    {
                        room.AddBorderingConstruction(this, true);
                    }
                }
            }
        }
    }
}
