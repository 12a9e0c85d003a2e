using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A push button showing its text and, optionally, a glyph.
    /// </summary>
    public class Button : Control
    {
        public Button(Manager manager) : base(manager)
        {
            Width = 72;
            Height = 24;
        }

        public Glyph Glyph { get; set; }

        /// <summary>
        /// Gets the glyph drawn in the present state.
        /// </summary>
        protected virtual Glyph CurrentGlyph { get { return Glyph; } }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            SkinLayer layer = MainLayer;
            Glyph glyph = CurrentGlyph;
            if (glyph != null)
            {
                Margins m = layer.ContentMargins;
                glyph.Draw(renderer, new Rectangle(rect.X + m.Left, rect.Y + m.Top, rect.Width - m.Horizontal, rect.Height - m.Vertical));
            }
            renderer.DrawString(this, layer, Text, rect, true, Alignment.MiddleCenter);
        }
    }
}
