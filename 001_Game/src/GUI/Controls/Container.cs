/*
 * Gives a control an inner client area, inset by margins taken from its skin, that holds, clips
 * and scrolls its own list of children apart from the base control's children. Client children
 * keep positions in unscrolled client space; ChildOrigin adds the client offset and subtracts the
 * scroll offset, so their AbsoluteRect moves as the view scrolls. Scroll offsets are clamped
 * against the extent of the visible children and clamped again on resize and Refresh.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A control whose children live in a client area inside its skin's client margins, and
    /// scroll with the mouse wheel when <see cref="AutoScroll"/> is on.
    /// </summary>
    public class Container : Control
    {
        /// <summary>
        /// The ClipBox gets this container as its parent but is not in its children list; its own
        /// list is what ClientControls returns.
        /// </summary>
        private ClipBox clientArea;
        private Margins clientMargins;
        private int scrollLeft;
        private int scrollTop;

        public Container(Manager manager) : base(manager)
        {
            clientArea = new ClipBox(manager);
            clientArea.Parent = this;
        }

        #region Properties

        /// <summary>
        /// Gets the box that holds and clips the children.
        /// </summary>
        public ClipBox ClientArea { get { return clientArea; } }

        public virtual Margins ClientMargins
        {
            get { return clientMargins; }
            set
            {
                // The old client size is read before the margins change so the difference can be
                // passed on: growing the horizontal margins from 0 to 8 shrinks ClientWidth by 8,
                // and each child anchored right then moves or narrows by 8.
                int oldWidth = ClientWidth, oldHeight = ClientHeight;
                clientMargins = value;
                foreach (Control control in ClientControls.ToArray())
                    control.AdjustToParent(ClientWidth - oldWidth, ClientHeight - oldHeight);
            }
        }

        public int ClientWidth
        {
            get { return Width - ClientMargins.Horizontal; }
            set { Width = value + ClientMargins.Horizontal; }
        }

        public int ClientHeight
        {
            get { return Height - ClientMargins.Vertical; }
            set { Height = value + ClientMargins.Vertical; }
        }

        /// <summary>
        /// Gets the client area in the GUI's space.
        /// </summary>
        public Rectangle ClientRect
        {
            get
            {
                Rectangle rect = AbsoluteRect;
                return new Rectangle(rect.X + ClientMargins.Left, rect.Y + ClientMargins.Top, ClientWidth, ClientHeight);
            }
        }

        internal override Point ChildOrigin
        {
            get
            {
                Rectangle rect = ClientRect;
                return new Point(rect.X - scrollLeft, rect.Y - scrollTop);
            }
        }

        internal override List<Control> ClientControls { get { return clientArea.children; } }

        public bool AutoScroll { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarShow { get; set; }

        /// <summary>
        /// Gets the size of the area the children cover.
        /// </summary>
        private Point ContentSize
        {
            get
            {
                int w = 0, h = 0;
                foreach (Control control in ClientControls)
                {
                    if (!control.Visible)
                        continue;
                    // Each edge counts the child's right or bottom margin, hidden children are
                    // ignored, and with no visible child the size is (0, 0).
                    w = Math.Max(w, control.Left + control.Width + control.Margins.Right);
                    h = Math.Max(h, control.Top + control.Height + control.Margins.Bottom);
                }
                return new Point(w, h);
            }
        }

        #endregion

        #region Methods

        protected internal override void InitSkin()
        {
            base.InitSkin();
            // Going through the setter lets children anchored right or bottom follow the skin's
            // margins.
            if (Skin != null)
                ClientMargins = Skin.ClientMargins;
        }

        public void Add(Control control)
        {
            if (control.Parent != null)
                control.Parent.RemoveChild(control);
            else
                Manager.Remove(control);
            clientArea.children.Add(control);
            control.Parent = this;
        }

        public void Remove(Control control)
        {
            RemoveChild(control);
        }

        internal override void RemoveChild(Control control)
        {
            if (clientArea.children.Remove(control))
                control.Parent = null;
            else
                base.RemoveChild(control);
        }

        /// <summary>
        /// Scrolls so that the client point (x, y) lies at the top left, within the content.
        /// </summary>
        public void ScrollTo(int x, int y)
        {
            Point content = ContentSize;
            // With a client height of 100 and content 400 tall, y is clamped to 0..300, and
            // content no taller than the client pins it to 0; horizontal scrolling stays 0 unless
            // HorizontalScrollBarEnabled.
            scrollLeft = HorizontalScrollBarEnabled ? MathHelper.Clamp(x, 0, Math.Max(0, content.X - ClientWidth)) : 0;
            scrollTop = MathHelper.Clamp(y, 0, Math.Max(0, content.Y - ClientHeight));
        }

        /// <summary>
        /// Scrolls just far enough to show <paramref name="control"/>.
        /// </summary>
        public void ScrollTo(Control control)
        {
            // A control above the view is brought to the top edge and one below it to the bottom
            // edge; one already inside leaves the offset unchanged.
            int y = scrollTop;
            if (control.Top < y)
                y = control.Top;
            else if (control.Top + control.Height > y + ClientHeight)
                y = control.Top + control.Height - ClientHeight;
            int x = scrollLeft;
            if (control.Left < x)
                x = control.Left;
            else if (control.Left + control.Width > x + ClientWidth)
                x = control.Left + control.Width - ClientWidth;
            ScrollTo(x, y);
        }

        public override void Refresh()
        {
            base.Refresh();
            ScrollTo(scrollLeft, scrollTop);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (AutoScroll && e != null)
                ScrollTo(scrollLeft, scrollTop - e.Delta / 120 * 24);
        }

        internal override void DrawChildren(Renderer renderer, Rectangle clip, GameTime gameTime)
        {
            // The base children are drawn first and the client children over them, only within the
            // part of the client area that lies inside clip.
            base.DrawChildren(renderer, clip, gameTime);
            Rectangle client = Rectangle.Intersect(clip, ClientRect);
            if (client.Width <= 0 || client.Height <= 0)
                return;
            foreach (Control control in clientArea.children.ToArray())
                control.DrawTree(renderer, client, gameTime);

            // A thumb on the right edge shows where the view lies in content taller than it.
            int contentHeight = ContentSize.Y;
            if (AutoScroll && contentHeight > ClientHeight)
            {
                Rectangle area = ClientRect;
                renderer.SetClip(client);
                // With a client height of 100 and content 400 tall, the thumb is 25 high (never
                // under 8), and scrollTop 150 of 300 puts it 37 pixels down; contentHeight >
                // ClientHeight keeps the divisor above 0.
                int thumb = Math.Max(8, area.Height * area.Height / contentHeight);
                int y = area.Y + (area.Height - thumb) * scrollTop / (contentHeight - ClientHeight);
                renderer.Draw(renderer.Pixel, new Rectangle(area.Right - 4, y, 4, thumb), new Color(255, 255, 255, 96));
            }
        }

        internal override Control FindControlAt(Point point)
        {
            if (!Visible || !AbsoluteRect.Contains(point))
                return null;
            // Base children, lying outside the client area, are hit-tested before client children,
            // and client children only when the point is in the client rect; later children in
            // each list lie on top and win.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                Control found = children[i].FindControlAt(point);
                if (found != null)
                    return found;
            }
            if (ClientRect.Contains(point))
            {
                List<Control> list = clientArea.children;
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    Control found = list[i].FindControlAt(point);
                    if (found != null)
                        return found;
                }
            }
            return Passive ? null : this;
        }

        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            foreach (Control control in clientArea.children.ToArray())
                control.Update(gameTime);
        }

        protected override void OnResize(ResizeEventArgs e)
        {
            base.OnResize(e);
            // A new size changes the largest allowed offsets, so the current ones are clamped
            // again.
            ScrollTo(scrollLeft, scrollTop);
        }

        #endregion
    }
}
