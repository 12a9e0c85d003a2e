/*
 * Batches all GUI drawing into one SpriteBatch whose rasterizer state enables the scissor test.
 * Begin sets the clip rectangle, and SetClip restarts the batch when the clip changes. Colours
 * from layers or controls are treated as non-premultiplied: chosen by control state, faded by the
 * control's Alpha, then premultiplied for the AlphaBlend state. The Manager calls Begin, controls
 * draw through DrawLayer and DrawString, then End; DrawTarget runs a batch of its own outside that
 * pair.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Draws skin layers, images and text with one sprite batch, clipped by the scissor
    /// rectangle of the control being drawn.
    /// </summary>
    public class Renderer
    {
        private Manager manager;
        private SpriteBatch spriteBatch;
        private Texture2D pixel;
        /// <summary>
        /// The last clip given to Begin; SetClip compares against it to skip needless batch
        /// restarts.
        /// </summary>
        private Rectangle clip;
        /// <summary>
        /// ScissorRectangle takes effect only with ScissorTestEnable; with no culling, sprites draw
        /// whatever their winding.
        /// </summary>
        private RasterizerState rasterizer = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

        public Renderer(Manager manager)
        {
            this.manager = manager;
            spriteBatch = new SpriteBatch(manager.GraphicsDevice);
            pixel = new Texture2D(manager.GraphicsDevice, 1, 1);
            // A white pixel tinted by the draw colour gives a filled rectangle of any size and
            // colour.
            pixel.SetData(new[] { Color.White });
        }

        /// <summary>
        /// Gets a white 1x1 texture for plain rectangles.
        /// </summary>
        internal Texture2D Pixel { get { return pixel; } }

        internal void Begin(Rectangle clipRect)
        {
            clip = clipRect;
            // Deferred sprites reach the device only at End, so a new clip needs the old batch
            // ended first, as SetClip does.
            manager.GraphicsDevice.ScissorRectangle = clip;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, rasterizer);
        }

        internal void End()
        {
            spriteBatch.End();
        }

        /// <summary>
        /// Limits what follows to <paramref name="clipRect"/>.
        /// </summary>
        internal void SetClip(Rectangle clipRect)
        {
            // An unchanged clip keeps the current batch, which avoids an extra flush.
            if (clipRect == clip)
                return;
            spriteBatch.End();
            Begin(clipRect);
        }

        internal void DrawTarget(Texture2D target, Rectangle rect)
        {
            // Uses default states with no scissor, so it must run outside a Begin and End pair.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            spriteBatch.Draw(target, rect, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws <paramref name="color"/> (not premultiplied) over a texture.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle rect, Color color)
        {
            spriteBatch.Draw(texture, rect, Premultiply(color));
        }

        public void Draw(Texture2D texture, Rectangle rect, Rectangle source, Color color)
        {
            spriteBatch.Draw(texture, rect, source, Premultiply(color));
        }

        private static Color Premultiply(Color color)
        {
            // Scales colour by alpha: (255, 0, 0, 128) becomes about (128, 0, 0, 128).
            return Color.FromNonPremultiplied(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Gets the colour a layer has in the control's present state, with the control's own
        /// colour and opacity applied.
        /// </summary>
        private static Color LayerColor(Control control, SkinLayer layer)
        {
            Color color;
            // A colour set on the control overrides every state; otherwise disabled wins over
            // pressed, then hovered, then focused.
            if (control.Color != Control.UndefinedColor)
                color = control.Color;
            else if (!control.Enabled)
                color = layer.DisabledColor;
            else if (control.Pressed)
                color = layer.PressedColor;
            else if (control.Hovered)
                color = layer.HoverColor;
            else if (control.Focused)
                color = layer.FocusedColor;
            else
                color = layer.Color;
            // Example: layer alpha 200 and control Alpha 128 give 200 * 128 / 255 = 100.
            color.A = (byte)(color.A * control.Alpha / 255);
            return color;
        }

        public void DrawLayer(Control control, SkinLayer layer, Rectangle rect)
        {
            // A layer with no loaded image draws nothing.
            if (layer == null || layer.Image == null || layer.Image.Resource == null)
                return;
            Draw(layer.Image.Resource, rect, LayerColor(control, layer));
        }

        public void DrawString(Control control, SkinLayer layer, string text, Rectangle rect, bool margins)
        {
            // Uses the layer's own alignment; without text settings nothing is drawn.
            if (layer != null && layer.Text != null)
                DrawString(control, layer, text, rect, margins, layer.Text.Alignment);
        }

        /// <summary>
        /// Draws text in the layer's font, placed by <paramref name="alignment"/>; with
        /// <paramref name="margins"/> the layer's content margins are kept free.
        /// </summary>
        public void DrawString(Control control, SkinLayer layer, string text, Rectangle rect, bool margins, Alignment alignment)
        {
            if (string.IsNullOrEmpty(text) || layer == null || layer.Text == null || layer.Text.Font == null)
                return;
            if (margins)
            {
                Margins m = layer.ContentMargins;
                rect = new Rectangle(rect.X + m.Left, rect.Y + m.Top, rect.Width - m.Horizontal, rect.Height - m.Vertical);
            }
            // Text has no pressed or focused colour; only an own colour, disabled or hovered
            // change it.
            Color color = control.TextColor != Control.UndefinedColor ? control.TextColor
                : !control.Enabled ? layer.Text.DisabledColor
                : control.Hovered ? layer.Text.HoverColor : layer.Text.Color;
            color.A = (byte)(color.A * control.Alpha / 255);
            DrawString(layer.Text.Font.Resource, text, rect, color, alignment);
        }

        public void DrawString(SpriteFont font, string text, Rectangle rect, Color color, Alignment alignment)
        {
            // Example: a 100-wide rect and 40-wide text centred give x = rect.X + 30.
            Vector2 size = font.MeasureString(text);
            float x = rect.X, y = rect.Y;
            switch (alignment)
            {
                case Alignment.TopCenter: case Alignment.MiddleCenter: case Alignment.BottomCenter:
                    x = rect.X + (rect.Width - size.X) / 2; break;
                case Alignment.TopRight: case Alignment.MiddleRight: case Alignment.BottomRight:
                    x = rect.Right - size.X; break;
            }
            switch (alignment)
            {
                case Alignment.MiddleLeft: case Alignment.MiddleCenter: case Alignment.MiddleRight:
                    y = rect.Y + (rect.Height - size.Y) / 2; break;
                case Alignment.BottomLeft: case Alignment.BottomCenter: case Alignment.BottomRight:
                    y = rect.Bottom - size.Y; break;
            }
            // Flooring keeps glyphs on whole pixels under point sampling.
            spriteBatch.DrawString(font, text, new Vector2((float)Math.Floor(x), (float)Math.Floor(y)), Premultiply(color));
        }
    }
}
