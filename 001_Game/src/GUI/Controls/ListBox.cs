/*
 * Keeps a list of objects, one selected index and a scroll offset counted in lines. Mouse down
 * picks the item under the pointer, the wheel scrolls, and moving the mouse shows a ListItem's
 * tooltip text. Row height comes from the skin font, and drawing clamps the scroll again because
 * Items can change between frames.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A scrolling list of items (strings or <see cref="ListItem"/>s, shown by ToString) with
    /// one selected.
    /// </summary>
    public class ListBox : Control
    {
        public const int InvalidIndex = -1;

        private List<object> items = new List<object>();
        private int itemIndex = InvalidIndex;
        private int scroll;

        public ListBox(Manager manager) : base(manager)
        {
            Width = 64;
            Height = 64;
        }

        /// <summary>
        /// All three properties return the same list, so an edit through any one shows in every
        /// one.
        /// </summary>
        public List<object> Items { get { return items; } }
        public List<object> ListItemsArray { get { return items; } }
        public List<object> mItems { get { return items; } }

        public int ItemIndex
        {
            get { return itemIndex; }
            set
            {
                // Setting the current index again raises no ItemIndexChanged.
                if (itemIndex == value)
                    return;
                itemIndex = value;
                if (ItemIndexChanged != null)
                    ItemIndexChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets whether the selected item is drawn like the others.
        /// </summary>
        public bool HideSelection { get; set; }

        public event EventHandler ItemIndexChanged;

        private int LineHeight
        {
            get
            {
                SkinLayer layer = MainLayer;
                // Uses the font's line spacing, or 16 pixels when the skin has no text font.
                return layer != null && layer.Text != null && layer.Text.Font != null ? layer.Text.Font.Resource.LineSpacing : 16;
            }
        }

        private int VisibleLines { get { return System.Math.Max(1, (Height - MainLayer.ContentMargins.Vertical) / LineHeight); } }

        /// <summary>
        /// Gets the index of the item at the GUI point, or <see cref="InvalidIndex"/>.
        /// </summary>
        private int IndexAt(Point position)
        {
            // Counts lines below the content top, offset by scroll: with line height 16, top
            // margin 2, a point 40 pixels below the box and scroll 3, this gives 3 + 38 / 16 = 5.
            int index = scroll + (position.Y - AbsoluteRect.Y - MainLayer.ContentMargins.Top) / LineHeight;
            return index >= 0 && index < items.Count ? index : InvalidIndex;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e != null && e.Button == MouseButton.Left)
            {
                int index = IndexAt(e.Position);
                if (index != InvalidIndex)
                    ItemIndex = index;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int index = e != null ? IndexAt(e.Position) : InvalidIndex;
            ListItem item = index != InvalidIndex ? items[index] as ListItem : null;
            // Items that are not ListItems, or no item at all, clear the tooltip text, so the
            // manager shows none.
            ToolTip.Text = item != null ? item.ToolTipText : "";
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e != null)
                scroll = MathHelper.Clamp(scroll - e.Delta / 120, 0, System.Math.Max(0, items.Count - VisibleLines));
        }

        /// <summary>
        /// Scrolls so the selected item is in view.
        /// </summary>
        internal void ScrollToSelection()
        {
            // A selection above the view becomes the top line and one below it the bottom line:
            // with 4 visible, index 9 gives scroll 6; no selection (-1) scrolls to the top.
            if (itemIndex < scroll)
                scroll = System.Math.Max(0, itemIndex);
            else if (itemIndex >= scroll + VisibleLines)
                scroll = itemIndex - VisibleLines + 1;
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            SkinLayer layer = MainLayer;
            Margins m = layer.ContentMargins;
            int line = LineHeight;
            // Clamped here too, since items may have been removed after the last scroll.
            scroll = MathHelper.Clamp(scroll, 0, System.Math.Max(0, items.Count - VisibleLines));
            // Stops once a row would start past the content height; the clip that DrawTree set
            // trims a partly shown last row.
            for (int i = scroll; i < items.Count && (i - scroll) * line < rect.Height - m.Vertical; i++)
            {
                var row = new Rectangle(rect.X + m.Left, rect.Y + m.Top + (i - scroll) * line, rect.Width - m.Horizontal, line);
                if (i == itemIndex && !HideSelection)
                    renderer.DrawLayer(this, Skin.Layers["Selection"], row);
                renderer.DrawString(this, layer, items[i] != null ? items[i].ToString() : "", row, false, Alignment.MiddleLeft);
            }
        }
    }
}
