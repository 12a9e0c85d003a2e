/*
 * Describes one image region with a tint and size mode, and places it in a target rectangle. Place
 * maps a source size to a destination; Draw passes the region's size to Place and hands the result
 * to the renderer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    /// <summary>
    /// An image (or part of one) drawn on a button.
    /// </summary>
    public class Glyph
    {
        public Glyph(Texture2D image)
        {
            Image = image;
            SourceRect = image != null ? image.Bounds : Rectangle.Empty;
            SizeMode = SizeMode.Stretched;
            Color = Color.White;
        }

        /// <summary>
        /// Runs the first constructor for its defaults, then replaces the whole-image source with
        /// the given region.
        /// </summary>
        public Glyph(Texture2D image, Rectangle source) : this(image)
        {
            SourceRect = source;
        }

        public Texture2D Image { get; set; }
        public Rectangle SourceRect { get; set; }
        public SizeMode SizeMode { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// Gets where an image of size (w, h) lands in <paramref name="rect"/> under
        /// <paramref name="mode"/>.
        /// </summary>
        internal static Rectangle Place(int w, int h, Rectangle rect, SizeMode mode)
        {
            switch (mode)
            {
                case SizeMode.Stretched:
                    return rect;
                case SizeMode.Centered:
                    // Natural size, centred: a 20x20 image in (0, 0, 100, 40) lands at (40, 10,
                    // 20, 20).
                    return new Rectangle(rect.X + (rect.Width - w) / 2, rect.Y + (rect.Height - h) / 2, w, h);
                case SizeMode.Fit:
                    if (w <= 0 || h <= 0)
                        return rect;
                    // The tighter ratio keeps the aspect: 50x50 in 100x40 scales by 0.8 to 40x40
                    // at (30, 0).
                    float scale = System.Math.Min((float)rect.Width / w, (float)rect.Height / h);
                    int fw = (int)(w * scale), fh = (int)(h * scale);
                    return new Rectangle(rect.X + (rect.Width - fw) / 2, rect.Y + (rect.Height - fh) / 2, fw, fh);
                default:
                    // Other modes keep the natural size at the top-left corner.
                    return new Rectangle(rect.X, rect.Y, w, h);
            }
        }

        internal void Draw(Renderer renderer, Rectangle rect)
        {
            if (Image == null)
                return;
            renderer.Draw(Image, Place(SourceRect.Width, SourceRect.Height, rect, SizeMode), SourceRect, Color);
        }
    }
}
