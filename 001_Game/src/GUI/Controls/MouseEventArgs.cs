/*
 * Carries a mouse message's state, button, wheel delta and GUI-space position; the Manager passes
 * None and zero except for presses and wheel turns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI.Controls
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseEventArgs : EventArgs
    {
        public MouseState State { get; private set; }
        public MouseButton Button { get; private set; }
        /// <summary>
        /// The wheel change; the Manager sets it only for MouseWheel messages.
        /// </summary>
        public int Delta { get; private set; }

        /// <summary>
        /// Gets the mouse position in the GUI's space.
        /// </summary>
        public Point Position { get; private set; }

        public MouseEventArgs(MouseState state, MouseButton button, int delta, Point position)
        {
            State = state;
            Button = button;
            Delta = delta;
            Position = position;
        }
    }
}
