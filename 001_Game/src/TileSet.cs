/*
 * Maps the pieces of a tile's border to source rectangles in a sprite-sheet texture, along with a
 * per-piece draw offset and origin. Each source cell is twice the tile size in both dimensions.
 * GetRectangle, OffSet and Origin all take the same TileSection value, and for any given piece
 * their results are computed from the same tile size. Neither texture nor size is validated, so a
 * zero tile size yields empty rectangles.
 */
namespace Game
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public sealed class TileSet
    {
        /// <summary>
        /// Sheet the rectangles from GetRectangle index into.
        /// </summary>
        public Texture2D mTexture;
        /// <summary>
        /// Tile size in pixels; every source cell measures twice this size.
        /// </summary>
        public Vector2 mTileSize;

        public TileSet(Texture2D texture, Vector2 tileSize)
        {
            this.mTexture = texture;
            this.mTileSize = tileSize;
        }

        /// <summary>
        /// Center cells sit in row 0, one per tile type. Every other piece comes from a 4×4 block
        /// of cells that starts one cell down and is picked by neighbourType across and tileType
        /// down.
        /// </summary>
        public Rectangle GetRectangle(int tileType, int neighbourType, TileSection borderPos)
        {
            int width = (int) (this.mTileSize.X * 2f);
            int height = (int) (this.mTileSize.Y * 2f);
            Rectangle rectangle = new Rectangle(0, height, width, height);
            // The neighbour type shifts the block right and the tile type shifts it down.
            // Each block is four cells wide and four cells tall.
            rectangle.Offset(neighbourType * width * 4, tileType * height * 4);
            switch (borderPos)
            {
                case TileSection.Center:
                    // Center ignores the block and neighbourType; tileType 3 with 16×16 tiles
                    // gives (96, 0, 32, 32).
                    return new Rectangle(tileType * width, 0, width, height);

                case TileSection.AboveLeftEdge:
                    rectangle.Offset(width, 0);
                    return rectangle;

                // With a 16×16 tile, tileType 1 and neighbourType 2, the base is (256,160). This
                // case adds 64, giving source (320,160,32,32).
                case TileSection.AboveRightEdge:
                    rectangle.Offset(width * 2, 0);
                    return rectangle;

                // Within the block, each section adds a whole number of cells: 0 to 3 widths
                // across and 0 to 3 heights down.
                case TileSection.AboveRightCorner:
                    rectangle.Offset(width * 3, 0);
                    return rectangle;

                case TileSection.LeftAboveEdge:
                    rectangle.Offset(0, height);
                    return rectangle;

                case TileSection.AboveLeftInside:
                    rectangle.Offset(width, height);
                    return rectangle;

                case TileSection.AboveRightInside:
                    rectangle.Offset(width * 2, height);
                    return rectangle;

                case TileSection.RightAboveEdge:
                    rectangle.Offset(width * 3, height);
                    return rectangle;

                case TileSection.LeftBelowEdge:
                    rectangle.Offset(0, height * 2);
                    return rectangle;

                case TileSection.BelowLeftInside:
                    rectangle.Offset(width, height * 2);
                    return rectangle;

                case TileSection.BelowRightInside:
                    rectangle.Offset(width * 2, height * 2);
                    return rectangle;

                case TileSection.RightBelowEdge:
                    rectangle.Offset(width * 3, height * 2);
                    return rectangle;

                // The bottom row of the block holds the lower corners and the lower horizontal
                // edges.
                case TileSection.BelowLeftCorner:
                    rectangle.Offset(0, height * 3);
                    return rectangle;

                case TileSection.BelowLeftEdge:
                    rectangle.Offset(width, height * 3);
                    return rectangle;

                case TileSection.BelowRightEdge:
                    rectangle.Offset(width * 2, height * 3);
                    return rectangle;

                case TileSection.BelowRightCorner:
                    rectangle.Offset(width * 3, height * 3);
                    return rectangle;
            }
            // AboveLeftCorner has no case and lands here with any unlisted value, returning the
            // block's top-left cell unchanged.
            return rectangle;
        }

        /// <summary>
        /// Each offset is half a tile toward the piece's side or corner. With 16×16 tiles,
        /// BelowRightInside returns (8, 8) and LeftAboveEdge returns (-8, 0).
        /// </summary>
        public Vector2 OffSet(TileSection borderPos)
        {
            float halfWidth = this.mTileSize.X / 2f;
            float halfHeight = this.mTileSize.Y / 2f;
            switch (borderPos)
            {
                case TileSection.AboveLeftCorner:
                case TileSection.AboveLeftInside:
                    return new Vector2(-halfWidth, -halfHeight);

                case TileSection.AboveLeftEdge:
                case TileSection.AboveRightEdge:
                    return new Vector2(0f, -halfHeight);

                case TileSection.AboveRightCorner:
                case TileSection.AboveRightInside:
                    return new Vector2(halfWidth, -halfHeight);

                case TileSection.LeftAboveEdge:
                case TileSection.LeftBelowEdge:
                    return new Vector2(-halfWidth, 0f);

                case TileSection.RightAboveEdge:
                case TileSection.RightBelowEdge:
                    return new Vector2(halfWidth, 0f);

                case TileSection.BelowLeftCorner:
                case TileSection.BelowLeftInside:
                    return new Vector2(-halfWidth, halfHeight);

                case TileSection.BelowLeftEdge:
                case TileSection.BelowRightEdge:
                    return new Vector2(0f, halfHeight);

                case TileSection.BelowRightCorner:
                case TileSection.BelowRightInside:
                    return new Vector2(halfWidth, halfHeight);
            }
            // Center and any unlisted section are drawn without offset.
            return new Vector2(0f, 0f);
        }

        /// <summary>
        /// The origin is measured in source-cell pixels and defaults to the cell's bottom-right
        /// corner, (2w, 2h). Horizontal edge pieces pull x in to three quarters, and vertical edge
        /// pieces pull y in to three quarters. With 16×16 tiles, AboveLeftEdge gives (24, 32) and
        /// RightBelowEdge gives (32, 24).
        /// </summary>
        public Vector2 Origin(TileSection borderPos)
        {
            float doubleWidth = this.mTileSize.X * 2f;
            float doubleHeight = this.mTileSize.Y * 2f;
            switch (borderPos)
            {
                case TileSection.AboveLeftEdge:
                case TileSection.AboveRightEdge:
                case TileSection.BelowLeftEdge:
                case TileSection.BelowRightEdge:
                    return new Vector2(doubleWidth * 0.75f, doubleHeight);

                case TileSection.LeftAboveEdge:
                case TileSection.LeftBelowEdge:
                case TileSection.RightAboveEdge:
                case TileSection.RightBelowEdge:
                    return new Vector2(doubleWidth, doubleHeight * 0.75f);
            }
            // Corners, inside pieces and Center all fall through to the full bottom-right origin.
            return new Vector2(doubleWidth, doubleHeight);
        }

        /// <summary>
        /// Center is the only member GetRectangle reads from row 0 of the sheet; every other member
        /// is placed inside the neighbour and tile block.
        /// </summary>
        public enum TileSection
        {
            AboveLeftCorner,
            AboveLeftEdge,
            AboveRightEdge,
            AboveRightCorner,
            LeftAboveEdge,
            LeftBelowEdge,
            Center,
            RightAboveEdge,
            RightBelowEdge,
            BelowLeftCorner,
            BelowLeftEdge,
            BelowRightEdge,
            BelowRightCorner,
            AboveLeftInside,
            AboveRightInside,
            BelowLeftInside,
            BelowRightInside
        }
    }
}
