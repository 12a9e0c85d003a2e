/*
 * Holds one sprite name and tint for a piece of a body section. It is built in one of three ways:
 * from a definition with random picks, from explicit values, or from a save stream. The definition
 * constructor prefixes the race visual's sprite name unless the tile is a decoration or the picked
 * sprite is exactly "残". Left-side tiles then get "右" swapped for "左". Serialize writes the name
 * and then R, G, B, A bytes, the same layout the reader constructor reads for saves of version 17
 * or later.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
namespace Game
{
    public sealed class BodySectionTile
    {
        private string tilename;
        private Color color;

        /// <summary>
        /// Color is chosen in priority order: skin color wins over hair color, and only if neither
        /// flag is set is a random color picked.
        /// </summary>
        public BodySectionTile(BodySectionTileDef tileID, Body body, bool left, bool decoration = false)
        {
            GnomanEmpire.Instance.GameDefs.BodyDef(body.Character.RaceDef.BodyID);
            BodySectionTileDetails randomTile = tileID.RandomTileDetails(GnomanEmpire.Instance.Rand);
            if (randomTile.SpriteID == "残")
                tilename = randomTile.SpriteID;
            else if (decoration)
                tilename = randomTile.SpriteID;
            else
                tilename = body.GetRaceVisual().SpriteID + randomTile.SpriteID;
            // Every "右" in the name is replaced, and a name without one is left unchanged.
            if (left)
                tilename = tilename.Replace("右", "左");
            if (randomTile.UseSkinColor)
                this.color = body.SkinColor;
            else if (randomTile.UseHairColor)
                this.color = body.HairColor;
            else
            {
                Vector4 randomColor = randomTile.RandomColor(GnomanEmpire.Instance.Rand);
                // Each vector component is truncated to an int, so 200.7 becomes 200.
                color = new Color((int)randomColor.X, (int)randomColor.Y, (int)randomColor.Z, (int)randomColor.W);
            }
        }

        public BodySectionTile(string tile, Color color, bool left)
        {
            tilename = tile;
            if (left)
                tilename = tilename.Replace("右", "左");
            this.color = color;
        }

        public BodySectionTile(BinaryReader reader)
        {
            // Older saves store an int, which is cast to the TileID enum and turned into its
            // member name, so that name becomes the sprite name.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 17)
            {
                tilename = ((TileID)reader.ReadInt32()).ToString();
            }
            else
            {
                tilename = reader.ReadString();
            }
            // Bytes are read in R, G, B, A order to match Serialize.
            color = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), (int)reader.ReadByte());
        }

        public string SpriteID
        {
            get
            {
                return tilename;
            }
        }

        public Color Color
        {
            get
            {
                return color;
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(tilename);
            writer.Write(color.R);
            writer.Write(color.G);
            writer.Write(color.B);
            writer.Write(color.A);
        }

        /// <summary>
        /// Prefixes "残" onto the listed decoration names and leaves any other name as is. A second
        /// call changes nothing, because a prefixed name no longer matches a case.
        /// </summary>
        public void FixAutomatonDecorationTiles()
        {
            switch (tilename)
            {
                case "左MaleDecoration1":
                case "右MaleDecoration1":
                case "左FemaleDecoration1":
                case "右FemaleDecoration1":
                case "左MaleDecoration2":
                case "右MaleDecoration2":
                case "左FemaleDecoration2":
                case "右FemaleDecoration2":
                case "左FemaleDecoration3":
                case "右FemaleDecoration3":
                    tilename = "残" + tilename;
                    break;
            }
        }
    }
}
