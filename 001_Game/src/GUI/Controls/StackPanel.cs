using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A <see cref="Container"/> that arranges its <see cref="Control"/> at 
    /// fixed spacings either horizontally or vertically.
    /// </summary>
    public sealed class StackPanel : Container
    {
        private Orientation mOrientation;
        private int mWidth;
        private int mHeight;

        public StackPanel(Manager manager, Orientation orientation)
            : base(manager)
        {
            mOrientation = orientation;
            Color = Color.Transparent;
        }

        /// <summary>
        /// Gets the total width of all child controls.
        /// </summary>
        public int ChildrenWidth { get { return mWidth; } }

        /// <summary>
        /// Gets the total height of all child controls.
        /// </summary>
        public int ChildrenHeight { get { return mHeight; } }

        /// <summary>
        /// Gets the size of children areas.
        /// </summary>
        private void GetChildrenSize()
        {
            int width = 0;
            int height = 0;

            // With no children, both totals stay 0.
            foreach (Control control in ClientArea.Controls)
            {
                Margins m = control.Margins;

                if (mOrientation == Orientation.Vertical)
                {
                    // Example: two 20-high children with margins Top 2, Bottom 3 get Top 2 and 27,
                    // and the total height is 50.
                    height += m.Top;
                    control.Top = height;
                    height += control.Height;
                    height += m.Bottom;
                    // The left margin widens the panel but never shifts the child from the left
                    // edge.
                    control.Left = 0;

                    if (width < control.Width + m.Horizontal)
                        width = control.Width + m.Horizontal;
                }
                if (mOrientation == Orientation.Horizontal)
                {
                    width += m.Left;
                    control.Left = width;
                    width += control.Width;
                    width += m.Right;
                    control.Top = 0;

                    if (height < control.Height + m.Vertical)
                        height = control.Height + m.Vertical;
                }
            }

            mHeight = height;
            mWidth = width;
        }

        /// <summary>
        /// Resizes this <see cref="StackPanel"/> to fit its children width and height.
        /// </summary>
        public void ResizeToChildren()
        {
            ClientWidth = MinimumWidth > mWidth ? MinimumWidth : mWidth;
            ClientHeight = MinimumHeight > mHeight ? MinimumHeight : mHeight;
        }

        #region Protected Methods

        protected override void DrawControl(Renderer renderer, Rectangle rect,
            GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
        }

        protected override void OnResize(ResizeEventArgs e)
        {
            // Children are laid out again before the base resize handling runs.
            GetChildrenSize();
            base.OnResize(e);
        }

        #endregion
    }
}
