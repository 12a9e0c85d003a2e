/*
 * Lets a button show only its text, placed by an alignment that starts at middle left.
 */
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A button drawn as its text alone.
    /// </summary>
    public class TextButton : Button
    {
        public TextButton(Manager manager) : base(manager)
        {
            Alignment = Alignment.MiddleLeft;
        }

        public Alignment Alignment { get; set; }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            // Base drawing is skipped, so no layer background is drawn.
            renderer.DrawString(this, MainLayer, Text, rect, true, Alignment);
        }
    }
}
