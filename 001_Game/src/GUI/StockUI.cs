/*
 * Shows a resizable Stocks window with four pages: overview, stockpiles, stored items and tracked
 * items. Its size and position are kept in static fields shared by every instance, so a newly
 * opened window reuses the last bounds. The constructor raises the stored size to the minimums
 * and, if the stored bounds fall off screen, falls back to the centered default. It then applies
 * the bounds and hooks Resize and Move to keep the statics current.
 */
using Game.GUI.Controls;

using Microsoft.Xna.Framework;

namespace Game.GUI
{
    /// <summary>
    /// UI with information on stored items, stockpiles, and tracking items.
    /// </summary>
    public sealed class StockUI : TabbedWindow
    {
        #region StockUI State - StaticFrom(Last)Opened
        /// <summary>
        /// These values outlive any single window and can also be changed through the Default
        /// properties.
        /// </summary>
        static int sWidth = 600;
        public static int DefaultWidth { get { return sWidth; } set { sWidth = value; } }
        static int sHeight = 400;
        public static int DefaultHeight { get { return sHeight; } set { sHeight = value; } }
        static Vector2 sPosition = new Vector2(150);
        public static Vector2 DefaultPosition { get { return sPosition; } set { sPosition = value; } }
        #endregion

        public StockUI(Manager manager)
            : base(manager)
        {
            Text = "Stocks";

            Height = 400;
            Width = 600;
            MinimumHeight = 400;
            MinimumWidth = 600;
            Resizable = true;

            // Centering the 600 by 400 window gives the fallback position used below.
            Center();

            if (sWidth < MinimumWidth) sWidth = MinimumWidth;
            if (sHeight < MinimumHeight) sHeight = MinimumHeight;
            // With a 1280 by 720 screen and a 600 by 400 size at (150, 150), the right edge is 750
            // and the bottom is 550, so the bounds stay. A width of 1200 would reach 1350 and
            // trigger the reset. Up to 50 pixels past the left or top edge is allowed.
            bool offScreen = (sPosition.X < -50 || sPosition.Y < -50 || sPosition.X + sWidth >= Manager.ScreenWidth || sPosition.Y + sHeight >= Manager.ScreenHeight);
            if (offScreen) // reset size and position
            {
                sWidth = this.Width; sHeight = this.Height;
                sPosition.X = this.Left; sPosition.Y = this.Top;
            }


            AddPage("Overview", new StockOverviewUI(Manager));

            AddPage("Stockpiles", new StockStockpilesUI(Manager));

            AddPage("Stored Items", new StockedItemsUI(Manager));

            AddPage("Tracked Items", new TrackedItemsUI(Manager));

            Width = sWidth;
            Height = sHeight;
            Left = (int)sPosition.X;
            Top = (int)sPosition.Y;

            // Both handlers write the current bounds into the statics, so the next window opens
            // where this one was left.
            Resize += delegate(object sender, ResizeEventArgs e)
            {
                sWidth = Width;
                sHeight = Height;
                sPosition.X = Left;
                sPosition.Y = Top;
            };
            Move += delegate(object sender, MoveEventArgs e)
            {
                sPosition.X = Left;
                sPosition.Y = Top;
            };
        }
        public override void Close()
        {
            base.Close();
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
    }//StockUI
}//Namespace
