/*
 * Describes how tiles are drawn and chosen. TileDef gives a sprite's source rectangle, flip and
 * offset, and TileDesc maps a material to a tile ID, falling back to a default. Optional fields
 * may be left out of serialized content and then keep their field defaults.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
#endregion
namespace GameLibrary
{
    public sealed class TileDef
    {
        public Rectangle SourceRectangle;
        [ContentSerializer(Optional = true)]
        public SpriteEffects SpriteEffect;
        /// <summary>
        /// If the content omits it, the offset is half a tile on each axis.
        /// </summary>
        [ContentSerializer(Optional = true)]

        public Vector2 Offset = new Vector2(WorldConstants.HalfTileSize, WorldConstants.HalfTileSize);
        /// <summary>
        /// Mid-grey at 0.5 per channel with full alpha; NoTintColor is built from it and relies on
        /// this field being initialized first in textual order.
        /// </summary>
        public static Vector4 NoTintVector = new Vector4(0.5f, 0.5f, 0.5f, 1f);
        public static Color NoTintColor = new Color(TileDef.NoTintVector.X, TileDef.NoTintVector.Y, TileDef.NoTintVector.Z, TileDef.NoTintVector.W);
    }

    public sealed class TileDesc
    {
        public TileID TileID;
        [ContentSerializer(Optional = true)]
        public int MaterialIndex;
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName="TileIDByMaterial")]
        public Dictionary<Material, TileID> TileIDByMaterial = new Dictionary<Material, TileID>();

        /// <summary>
        /// Returns the material's own entry if present, else the shared TileID; with an empty map
        /// the result is always TileID.
        /// </summary>
        public TileID GetTileID(Material material)
        {
            TileID result;
            if (this.TileIDByMaterial.TryGetValue(material, out result))
            {
                return result;
            }
            return this.TileID;
        }

    }
}
