/*
 * Groups a body section's main tile with its decoration tiles, a draw order and a screen offset,
 * and draws them as isometric sprites. The definition constructor either builds tiles from random
 * picks or, when given already-built right-side tiles, copies their sprite names and colors so the
 * left side mirrors them. Serialize writes the body tile, the decoration count, each decoration,
 * the draw order and the offset X and Y; the reader constructor reads them in that order. The
 * drawDecorations flag is not saved and is reset to true on load.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
namespace Game
{
    public sealed class BodySectionTiles
    {
        /// <summary>
        /// Always drawn; the decoration tiles are drawn only while drawDecorations is true.
        /// </summary>
        private BodySectionTile bodyTile;
        private List<BodySectionTile> decorationTiles;
        private float drawOrder;
        private Vector2 offset;
        private bool drawDecorations;

        /// <summary>
        /// Creates a section with no decorations, draw order 0, zero offset and decorations
        /// switched off.
        /// </summary>
        public BodySectionTiles(string tile, Color color, bool left)
        {
            bodyTile = new BodySectionTile(tile, color, left);
            decorationTiles = new List<BodySectionTile>();
            drawOrder = 0;
            offset = new Vector2(0, 0);
            drawDecorations = false;
        }

        public BodySectionTiles(BodySectionTilesDef def, Body body, bool left, BodySectionTiles rightTiles)
        {
            // Passing true for decoration keeps the picked sprite name without the race visual
            // prefix.
            if (rightTiles == null)
                bodyTile = new BodySectionTile(def.BodyTiles, body, left, true);
            else
                bodyTile = new BodySectionTile(rightTiles.bodyTile.SpriteID, rightTiles.bodyTile.Color, left);
            decorationTiles = new List<BodySectionTile>();
            if (rightTiles == null)
            {
                List<BodySectionTileDef> decorations = null;
                // Male, female and neuter each select their own list; any other gender leaves the
                // list null, so no decorations are added.
                if (body.Character.History.Gender == GenderType.Male)
                    decorations = def.MaleDecorations;
                else if (body.Character.History.Gender == GenderType.Female)
                    decorations = def.FemaleDecorations;
                else if (body.Character.History.Gender == GenderType.Neuter)
                    decorations = def.NeuterDecorations;
                if (decorations != null)
                {
                    foreach (BodySectionTileDef bstd in decorations)
                    {
                        BodySectionTile tile = new BodySectionTile(bstd, body, left, true);
                        // A picked sprite of exactly "残" means no decoration, so that tile is
                        // dropped.
                        if (tile.SpriteID != "残")
                            decorationTiles.Add(tile);
                    }
                }
            }
            else
            {
                // New tile objects are made, so in-place changes to one side's tiles do not reach
                // the other side.
                foreach (BodySectionTile bst in rightTiles.decorationTiles)
                    decorationTiles.Add(new BodySectionTile(bst.SpriteID, bst.Color, left));
            }
            // Left sits one below the definition's order and right one above, e.g. a definition
            // order of 5 gives 4 for left and 6 for right.
            drawOrder = def.DrawOrder + (left ? -1 : 1);
            offset = def.Offset;
                // The left side mirrors the offset horizontally, e.g. (3, 2) becomes (-3, 2).
                if (left)
                    offset.X = -offset.X;
            drawDecorations = true;
        }

        public BodySectionTiles(BinaryReader reader)
        {
            bodyTile = new BodySectionTile(reader);
            int dCount = reader.ReadInt32();
            decorationTiles = new List<BodySectionTile>(dCount);
            for (int index = 0; index < dCount; index++)
            {
                decorationTiles.Add(new BodySectionTile(reader));
            }
            drawOrder = reader.ReadSingle();
            offset = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            // Not stored in the stream, so every loaded section starts with decorations shown.
            drawDecorations = true;
        }

        public BodySectionTile BodyTile
        {
            get
            {
                return bodyTile;
            }
        }

        public float DrawOrder
        {
            get
            {
                return drawOrder;
            }

            set
            {
                drawOrder = value;
            }
        }

        public Vector2 Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }

        public bool DrawDecorations
        {
            get
            {
                return drawDecorations;
            }

            set
            {
                drawDecorations = value;
            }
        }

        /// <summary>
        /// The write order must match the BinaryReader constructor exactly.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            bodyTile.Serialize(writer);
            writer.Write(decorationTiles.Count);
            foreach (BodySectionTile bst in decorationTiles)
            {
                bst.Serialize(writer);
            }
            writer.Write(drawOrder);
            writer.Write(offset.X);
            writer.Write(offset.Y);
        }

        /// <summary>
        /// The body tile is drawn first and the decorations on top of it, all at the same position,
        /// effect and rotation, with each color darkened by lightLevel.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 pos, float lightLevel, SpriteEffects spriteEffect, float rotation)
        {
            GameEntityManager gameEntityManager = GnomanEmpire.Instance.EntityManager;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            gameEntityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(bodyTile.SpriteID), pos, GameEntity.Darken(bodyTile.Color, lightLevel), spriteEffect, rotation);
            if (!drawDecorations)
                return;
            foreach (BodySectionTile d in decorationTiles)
            {
                gameEntityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(d.SpriteID), pos, GameEntity.Darken(d.Color, lightLevel), spriteEffect, rotation);
            }
        }

        public void MatchDecorations(BodySectionTiles sectionTiles)
        {
            // The list reference is shared rather than copied, so later changes made through
            // either section show up in both.
            this.decorationTiles = sectionTiles.decorationTiles;
        }

        public void FixAutomatonDecorationTiles()
        {
            foreach (BodySectionTile bst in decorationTiles)
            {
                // Changes each tile object in place.
                bst.FixAutomatonDecorationTiles();
            }
        }
    }
}
