/*
 * Shows a pop-up list of entries, one row each, sized to their text and kept on the target. Menus
 * opened for entries with sub-items form a chain through parentMenu and subMenu; each menu reuses
 * one submenu, refilled and shown beside the row that was clicked or rested on for
 * Manager.MenuDelay. A click on a plain entry hides the whole chain before the entry's click runs,
 * and focus moving outside the chain hides it too.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A pop-up list of <see cref="MenuItem"/>s. It closes when an entry is clicked or the focus
    /// goes elsewhere; an entry with items opens a submenu beside it.
    /// </summary>
    public class ContextMenu : Control
    {
        private ContextMenu parentMenu;
        private ContextMenu subMenu;
        /// <summary>
        /// -1 means the pointer is on no entry; hoverTime counts milliseconds since hoveredIndex
        /// last changed.
        /// </summary>
        private int hoveredIndex = -1;
        private double hoverTime;

        public ContextMenu(Manager manager) : base(manager)
        {
            Items = new List<MenuItem>();
            Visible = false;
            StayOnTop = true;
            FocusLost += delegate
            {
                // Show focuses the submenu it opens, so the parent loses focus; checking the chain
                // keeps the parent open in that case.
                if (!InChain(Manager.FocusedControl))
                    CloseChain();
            };
        }

        public List<MenuItem> Items { get; private set; }

        private int LineHeight
        {
            get
            {
                SkinLayer layer = MainLayer;
                return layer != null && layer.Text != null && layer.Text.Font != null ? layer.Text.Font.Resource.LineSpacing + 4 : 20;
            }
        }

        /// <summary>
        /// Gets whether <paramref name="control"/> is this menu, one it opened or one that
        /// opened it.
        /// </summary>
        private bool InChain(Control control)
        {
            for (ContextMenu menu = this; menu != null; menu = menu.parentMenu)
                if (menu == control)
                    return true;
            for (ContextMenu menu = subMenu; menu != null; menu = menu.subMenu)
                if (menu == control)
                    return true;
            return false;
        }

        /// <summary>
        /// Opens the menu with its top left at (left, top), sized to its entries.
        /// </summary>
        public void Show(Control sender, int left, int top)
        {
            SkinLayer layer = MainLayer;
            int width = 64;
            if (layer != null && layer.Text != null && layer.Text.Font != null)
                foreach (MenuItem item in Items)
                    width = System.Math.Max(width, (int)layer.Text.Font.Resource.MeasureString(item.Text).X + 24);
            Width = width + (layer != null ? layer.ContentMargins.Horizontal : 0);
            Height = Items.Count * LineHeight + (layer != null ? layer.ContentMargins.Vertical : 0);
            // The menu is pulled back inside the target: a 120-wide menu asked for at left 750 on
            // an 800-wide target sits at 680, and one wider than the target sits at 0.
            Left = System.Math.Max(0, System.Math.Min(left, Manager.TargetWidth - Width));
            Top = System.Math.Max(0, System.Math.Min(top, Manager.TargetHeight - Height));
            Manager.Add(this);
            Visible = true;
            BringToFront();
            Focused = true;
        }

        private void CloseChain()
        {
            ContextMenu root = this;
            while (root.parentMenu != null)
                root = root.parentMenu;
            for (ContextMenu menu = root; menu != null; menu = menu.subMenu)
            {
                menu.Visible = false;
                menu.hoveredIndex = -1;
            }
        }

        private int IndexAt(Point position)
        {
            Rectangle rect = AbsoluteRect;
            int top = MainLayer != null ? MainLayer.ContentMargins.Top : 0;
            // The Y check rejects points above the first row, which integer division would round
            // to row 0. With rows 20 high and a top margin of 4, a point 47 below the top is in
            // row (47 - 4) / 20 = 2.
            int index = (position.Y - rect.Y - top) / LineHeight;
            return position.Y >= rect.Y + top && index < Items.Count ? index : -1;
        }

        private void OpenSubMenu(int index)
        {
            // The submenu is created and initialised once, then refilled with the entry's items
            // each time it opens.
            if (subMenu == null)
            {
                subMenu = new ContextMenu(Manager);
                subMenu.parentMenu = this;
                subMenu.Init();
            }
            subMenu.Items.Clear();
            subMenu.Items.AddRange(Items[index].Items);
            int top = MainLayer != null ? MainLayer.ContentMargins.Top : 0;
            // It opens at this menu's right edge, level with the row: entry 2 with a top margin of
            // 4 and rows 20 high opens 44 below Top.
            subMenu.Show(this, Left + Width, Top + top + index * LineHeight);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int index = e != null ? IndexAt(e.Position) : -1;
            if (index != hoveredIndex)
            {
                hoveredIndex = index;
                hoverTime = 0;
                // Moving onto another row restarts the hover timer and shows that entry's tooltip
                // text, or clears it.
                ToolTip.Text = index >= 0 && Items[index].ToolTip != null ? Items[index].ToolTip.Text : "";
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Clicks on no row or on a disabled entry do nothing, and entries with items open
            // their submenu instead of running.
            if (hoveredIndex < 0 || hoveredIndex >= Items.Count || !Items[hoveredIndex].Enabled)
                return;
            MenuItem item = Items[hoveredIndex];
            if (item.Items.Count > 0)
            {
                OpenSubMenu(hoveredIndex);
                return;
            }
            CloseChain();
            item.OnClick(e);
        }

        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Resting on an entry with items for the menu delay opens its submenu.
            if (!Visible || !Hovered || hoveredIndex < 0 || hoveredIndex >= Items.Count)
                return;
            double before = hoverTime;
            hoverTime += gameTime.ElapsedGameTime.TotalMilliseconds;
            // The submenu opens once, on the frame where the time first crosses MenuDelay: with a
            // delay of 500 and 16 ms frames, the 32nd frame takes it from 496 to 512.
            if (before < Manager.MenuDelay && hoverTime >= Manager.MenuDelay && Items[hoveredIndex].Items.Count > 0 && Items[hoveredIndex].Enabled)
                OpenSubMenu(hoveredIndex);
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            SkinLayer layer = MainLayer;
            Margins m = layer.ContentMargins;
            int line = LineHeight;
            for (int i = 0; i < Items.Count; i++)
            {
                var row = new Rectangle(rect.X + m.Left, rect.Y + m.Top + i * line, rect.Width - m.Horizontal, line);
                // The hovered row gets the skin's Selection layer behind its text, and entries
                // with items get a ">" at the right.
                if (i == hoveredIndex && Hovered)
                    renderer.DrawLayer(this, Skin.Layers["Selection"], row);
                Color color = Items[i].Enabled ? layer.Text.Color : layer.Text.DisabledColor;
                renderer.DrawString(layer.Text.Font.Resource, Items[i].Text, new Rectangle(row.X + 4, row.Y, row.Width - 8, row.Height), color, Alignment.MiddleLeft);
                if (Items[i].Items.Count > 0)
                    renderer.DrawString(layer.Text.Font.Resource, ">", new Rectangle(row.X, row.Y, row.Width - 4, row.Height), color, Alignment.MiddleRight);
            }
        }
    }
}
