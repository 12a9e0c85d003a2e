/*
 * A transparent, passive, non-focusable control that holds child controls, draws through the base
 * control and passes mouse wheel events up to its parent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    public sealed class ClipBox : Control
    {
        #region Constructors

        public ClipBox(Manager manager) : base(manager)
        {
            Color = Color.Transparent;
            BackColor = Color.Transparent;
            CanFocus = false;
            Passive = true;
        }

        #endregion

        /// <summary>
        /// Gets the controls this box holds.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Control> Controls { get { return children; } }

        #region Methods

        protected override void DrawControl(Renderer renderer, Microsoft.Xna.Framework.Rectangle rect, Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handler for mouse wheel event.
        /// </summary>
        /// <param name="e">Mouse event arguments.</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The box handles the wheel itself first, then forwards the same event to its parent,
            // if it has one, so an enclosing control can react to it too.
            base.OnMouseWheel(e);
            if (Parent != null)
                Parent.SendMessage(Message.MouseWheel, e);
        }
        #endregion
    }
}
