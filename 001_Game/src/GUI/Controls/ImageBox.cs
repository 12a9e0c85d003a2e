/*
 * Draws a texture placed by Glyph.Place under its size mode, untinted; it is passive and
 * unfocusable, so clicks reach controls beneath.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Shows an image fitted by its <see cref="SizeMode"/>.
    /// </summary>
    public class ImageBox : Control
    {
        public ImageBox(Manager manager) : base(manager)
        {
            Passive = true;
            CanFocus = false;
        }

        public Texture2D Image { get; set; }
        public SizeMode SizeMode { get; set; }

        /// <summary>
        /// Replaces the skin layer and BackColor drawing; DrawTree still calls it only once a skin
        /// is found.
        /// </summary>
        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            if (Image != null)
                renderer.Draw(Image, Glyph.Place(Image.Width, Image.Height, rect, SizeMode), Color.White);
        }
    }
}
