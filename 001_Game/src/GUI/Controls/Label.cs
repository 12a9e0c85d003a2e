/*
 * Draws one aligned string over its skin layer; it is passive and unfocusable, so the mouse
 * reaches controls beneath it.
 */
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A line of text that lets the mouse through.
    /// </summary>
    public class Label : Control
    {
        public Label(Manager manager) : base(manager)
        {
            Width = 64;
            Height = 16;
            Passive = true;
            CanFocus = false;
            Alignment = Alignment.MiddleLeft;
        }

        public Alignment Alignment { get; set; }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            // Base draws BackColor and the main layer first, so the text lands on top.
            base.DrawControl(renderer, rect, gameTime);
            renderer.DrawString(this, MainLayer, Text, rect, true, Alignment);
        }
    }
}
