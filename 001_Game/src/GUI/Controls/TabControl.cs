/*
 * Keeps its pages in a list beside the container's children and makes at most one of them visible
 * at a time. Tabs are laid out from the control's absolute rectangle by TabRect, which both
 * hit-testing and drawing use, and their height is the top client margin. PageChanged for the
 * first page is held back until the next Update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Pages that share one client area, with a row of tabs along the top that picks the one
    /// shown.
    /// </summary>
    public class TabControl : Container
    {
        private List<TabPage> tabPages = new List<TabPage>();
        /// <summary>
        /// -1 means no page has been added yet; AddPage sets it to 0 for the first page.
        /// </summary>
        private int selectedIndex = -1;
        private bool firstPageChangePending;

        public TabControl(Manager manager) : base(manager)
        {
            Width = 256;
            Height = 256;
            CanFocus = false;
        }

        /// <summary>
        /// The control's own list is returned, so pages added through it skip the setup AddPage
        /// does.
        /// </summary>
        public IList<TabPage> TabPages { get { return tabPages; } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Reselection and out-of-range indexes are ignored, so PageChanged fires only on a
                // real change.
                if (value == selectedIndex || value < 0 || value >= tabPages.Count)
                    return;
                selectedIndex = value;
                // A selection made before the first update replaces the held-back event, so
                // PageChanged is raised once, for the new page.
                firstPageChangePending = false;
                for (int i = 0; i < tabPages.Count; i++)
                    tabPages[i].Visible = i == value;
                if (PageChanged != null)
                    PageChanged(this, new EventArgs());
            }
        }

        public event EventHandler PageChanged;

        /// <summary>
        /// Adds a page filling the client area; the first page added is shown, and its
        /// <see cref="PageChanged"/> is raised at the next update, once the caller has filled it.
        /// </summary>
        public TabPage AddPage(string text)
        {
            var page = new TabPage(Manager);
            page.Init();
            page.Text = text;
            page.Margins = new Margins(0);
            page.Left = 0;
            page.Top = 0;
            page.Width = ClientWidth;
            page.Height = ClientHeight;
            page.Anchor = Anchors.All;
            page.Visible = false;
            Add(page);
            tabPages.Add(page);
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
                page.Visible = true;
                firstPageChangePending = true;
            }
            return page;
        }

        protected internal override void Update(GameTime gameTime)
        {
            if (firstPageChangePending)
            {
                firstPageChangePending = false;
                if (PageChanged != null)
                    PageChanged(this, new EventArgs());
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Gets the tab of page <paramref name="index"/> in the GUI's space.
        /// </summary>
        private Rectangle TabRect(int index)
        {
            Rectangle rect = AbsoluteRect;
            // Each tab gets an even share of the width, capped at 120: three pages on 256 pixels
            // give 85 each, while one page gives 120.
            int width = tabPages.Count > 0 ? System.Math.Min(120, rect.Width / tabPages.Count) : 0;
            return new Rectangle(rect.X + index * width, rect.Y, width, ClientMargins.Top);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Every tab is tested, and because the tabs sit side by side, at most one contains the
            // point.
            for (int i = 0; e != null && i < tabPages.Count; i++)
                if (TabRect(i).Contains(e.Position))
                    SelectedIndex = i;
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            SkinLayer header = Skin.Layers["Header"] ?? MainLayer;
            for (int i = 0; i < tabPages.Count; i++)
            {
                Rectangle tab = TabRect(i);
                // The active tab uses the ActiveHeader layer when the skin has one; every caption
                // is drawn with the header layer's text settings.
                renderer.DrawLayer(this, i == selectedIndex ? Skin.Layers["ActiveHeader"] ?? header : header, tab);
                renderer.DrawString(this, header, tabPages[i].Text, tab, true, Alignment.MiddleCenter);
            }
        }
    }
}
