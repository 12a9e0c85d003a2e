/*
 * Builds the window shown for a workshop: a title with the workshop's efficiency, Overview and
 * Crafting tabs, and a Cannibalize tab for the repair workshop once a matching blueprint is
 * unlocked. Size and position are kept in static fields shared by every instance, so each new
 * window opens where the last one was left. The constructor checks those values against the screen
 * before applying them, and the Resize and Move handlers update them afterwards.
 */
using System.Linq;
using System.Text;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class WorkshopUI : TabbedWindow
    {
        #region Statics
 
        private static int DefaultWindowWidth = 281;
        private static int DefaultWindowHeight = 160;
        private static Vector2 DefaultWindowPosition = new Vector2(150);

        public static int DefaultWidth
        {
            get { return DefaultWindowWidth; }
            set { DefaultWindowWidth = value; }
        }

        public static int DefaultHeight
        {
            get { return DefaultWindowHeight; }
            set { DefaultWindowHeight = value; }
        }

        /// <summary>
        /// Vector2 is a struct, so this getter returns a copy; the class therefore writes .X and .Y
        /// through the field, not through this property.
        /// </summary>
        public static Vector2 DefaultPosition
        {
            get { return DefaultWindowPosition; }
            set { DefaultWindowPosition = value; }
        }
        
        #endregion

        #region Startup
        
        public WorkshopUI(Manager manager, Workshop workshop)
            : base(manager)
        {
            MinimumWidth = 280;
            MinimumHeight = 155;
            Width = 281;
            Height = 160;
            Resizable = false;

            // Left title = Name + Efficiency
            var sb = new StringBuilder(workshop.Name());
            var efficiency = workshop.Efficiency();
            // Exactly 100 shows as Optimal, and below 100 shows as a rounded percentage, e.g. 87.6
            // gives " (88%)". Above 100, nothing is appended.
            if (efficiency == 100.0f)
            {
                sb.Append(" (Optimal)");
            }
            else if (efficiency < 100.0f)
            {
                sb.AppendFormat(" ({0:0}%)", efficiency);
            }
            Text = sb.ToString();

            // Pages
            AddPage("Overview", new WorkshopOverviewUI(Manager, workshop));
            AddPage("Crafting", new WorkshopCraftUI(Manager, workshop));

            var defs = GnomanEmpire.Instance.GameDefs;
            var settings = defs.AutomatonSettings;
            // The Cannibalize tab appears only for the repair workshop, and only if some
            // workshop's "Rebuild Automaton" craftable for the automaton item has an unlocked
            // blueprint.
            if (workshop.WorkshopID == settings.RepairWorkshopID)
            {
                var bm = GnomanEmpire.Instance.Fortress.BlueprintManager;
                var craftablesByWorkshop = GnomanEmpire.Instance.World.AIDirector.FindCraftableItems(settings.AutomatonItemID, "Rebuild Automaton");
                var automatonAdded = false;
                foreach (var workshopEntry in craftablesByWorkshop)
                {
                    foreach (var craftable in workshopEntry.Value)
                    {
                        if (bm.UnlockedBlueprint(craftable.BlueprintID))
                        {
                            AddPage("Cannibalize", new WorkshopRebuildAutomatonUI(Manager, workshop));
                            automatonAdded = true;
                            break;
                        }
                    }
                    // Breaks the outer loop as well, so the tab is added at most once.
                    if (automatonAdded)
                    {
                        break;
                    }
                }
            }

            mTabControl.SelectedIndex = 0;
            OnActivate();

            // Centering first gives a fallback geometry, which the check below adopts when the
            // remembered rectangle is unusable.
            Center();
            if (DefaultWindowWidth < MinimumWidth)
            {
                DefaultWindowWidth = MinimumWidth;
            }
            if (DefaultWindowHeight < MinimumHeight)
            {
                DefaultWindowHeight = MinimumHeight;
            }
            // Falls back when the remembered rectangle starts off screen or reaches the right or
            // bottom edge. At X 150 with width 281, a 400-pixel-wide screen gives 431 >= 400, so
            // the centered position and current size replace the defaults.
            if (DefaultPosition.X < 0.0f || DefaultPosition.Y < 0.0f || DefaultPosition.X + DefaultWindowWidth >= Manager.ScreenWidth || DefaultPosition.Y + DefaultWindowHeight >= Manager.ScreenHeight)
            {
                DefaultWindowWidth = Width;
                DefaultWindowHeight = Height;
                DefaultWindowPosition.X = Left;
                DefaultWindowPosition.Y = Top;
            }
            Width = DefaultWindowWidth;
            Height = DefaultWindowHeight;
            Left = (int)DefaultPosition.X;
            Top = (int)DefaultPosition.Y;

            // Attached after the window is placed, so setting Width, Height, Left and Top above
            // does not pass through these handlers.
            Resize += Workshop_Resize;
            Move += Workshop_Move;

            var def = GnomanEmpire.Instance.GameDefs.WorkshopDef(workshop.WorkshopID);
            // An empty click event name means no sound is played.
            if (def.AudioEventClick != "")
            {
                GnomanEmpire.Instance.AudioManager.FireSFXEvent2D(def.AudioEventClick);
            }
        }

        // remember size after resize
        void Workshop_Resize(object sender, ResizeEventArgs e)
        {
            // Stores both size and position as the defaults for the next workshop window.
            DefaultWindowWidth = Width;
            DefaultWindowHeight = Height;
            DefaultWindowPosition.X = Left;
            DefaultWindowPosition.Y = Top;
        }

        // remember position after move
        void Workshop_Move(object sender, MoveEventArgs e)
        {
            DefaultWindowPosition.X = Left;
            DefaultWindowPosition.Y = Top;
        }
        #endregion
        #region API

        public override void Close()
        {
            base.Close();
            // Settings are applied after the base close, once the geometry stored by Resize and
            // Move is final.
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }

        #endregion
    }
}
