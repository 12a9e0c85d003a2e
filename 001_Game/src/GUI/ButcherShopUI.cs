/*
 * Builds the butcher workshop window with an overview tab and a crafting tab, and remembers its
 * size and position across windows in static fields. The constructor first sets a centered default
 * geometry. It then raises the remembered size to the minimums, and falls back to the centered
 * geometry if the remembered rectangle leaves the screen. Finally it applies the result and keeps
 * the statics updated through resize and move handlers.
 */
#pragma warning disable 108 // new keyword hiding

using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class ButcherShopUI : TabbedWindow 
    {
        /// <summary>
        /// Static, so every butcher shop window shares and reuses the last recorded geometry; the
        /// public properties let other code read or overwrite it.
        /// </summary>
        private static int sWindowWidth = 500;
        private static int sWindowHeight = 300;
        private static Vector2 sWindowPosition = new Vector2(50, 50);
        
        public static int DefaultWidth
        {
            get { return sWindowWidth; }
            set { sWindowWidth = value; }
        }
        
        public static int DefaultHeight
        {
            get { return sWindowHeight; }
            set { sWindowHeight = value; }
        }
        
        public static Vector2 DefaultPosition
        {
            get { return sWindowPosition; }
            set { sWindowPosition = value; }
        }

        public ButcherShopUI(Manager manager, ButcherShop workshop) : base(manager)
        {
            var def = GnomanEmpire.Instance.GameDefs.WorkshopDef(workshop.WorkshopID);

            Text = def.Name;
            MinimumWidth = 400;
            MinimumHeight = 300;
            Width = 500;
            Height = 300;
            Resizable = true;
            
            AddPage("Overview", new ButcherShopOverviewUI(Manager, workshop));
            AddPage("Butcher", new ButcherShopCraftUI(Manager, workshop));

            // Index 1 is the second page added, the "Butcher" crafting page, so the window opens
            // on it.
            mTabControl.SelectedIndex = 1;
            // Centering here, before the remembered values are applied, makes Left and Top hold
            // the centered fallback used below.
            Center();

            if (sWindowWidth < MinimumWidth)
                sWindowWidth = MinimumWidth;
            if (sWindowHeight < MinimumHeight)
                sWindowHeight = MinimumHeight;

            // The check uses the width after clamping: with sWindowWidth 500 at X 1500 on a
            // 1920-wide screen, 2000 >= 1920, so the window reverts to its centered 500x300
            // placement.
            if (sWindowPosition.X < 0 || sWindowPosition.Y < 0 ||
                    sWindowPosition.X + sWindowWidth >= Manager.ScreenWidth ||
                    sWindowPosition.Y + sWindowHeight >= Manager.ScreenHeight)
            {
                sWindowWidth = Width;
                sWindowHeight = Height;
                sWindowPosition.X = Left;
                sWindowPosition.Y = Top;
            }

            Width = sWindowWidth;
            Height = sWindowHeight;
            Left = (int)sWindowPosition.X;
            Top = (int)sWindowPosition.Y;

            // Resizing can also shift Left/Top, so both size and position are recorded.
            Resize += (ob, e) => 
                          {
                                    sWindowWidth = Width;
                                    sWindowHeight = Height;
                                    sWindowPosition.X = Left;
                                    sWindowPosition.Y = Top;
                          };
            Move += (ob, e) => 
                          {
                              sWindowPosition.X = Left;
                              sWindowPosition.Y = Top;
                          };
            if (def.AudioEventClick != "")
                GnomanEmpire.Instance.AudioManager.FireSFXEvent2D(def.AudioEventClick);
        }
        
        public override void Close() {
            base.Close();
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
    }
}
