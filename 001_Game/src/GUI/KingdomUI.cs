/*
 * Builds the kingdom window as a tabbed window with six pages and keeps its size and position in
 * static fields that every instance shares, so each new window opens with the rectangle the
 * previous one was left at. The statics start from resource strings. The constructor clamps them
 * to the window's minimums, and falls back to the centred default rectangle when the stored one
 * crosses the bounds or screen edges. The Resize and Move handlers keep the statics current while
 * the window is open, and Close then calls the settings' ApplyUIChanges.
 */
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    /// <summary>
    /// Kingdom UI window.
    /// </summary>
    public sealed class KingdomUI : TabbedWindow
    {
        #region Variables

        /// <summary>
        /// Key of the "every workshop" entry in the kingdom workshop list; no workshop ID equals it.
        /// </summary>
        public const string ALL = "ALL";

        /// <summary>
        /// Static initializers run once per type, so these resource values are read only on first
        /// use and are later overwritten by the constructor and handlers.
        /// </summary>
        static private int mDefaultWidth = int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_DEFAULT_WIDTH" ) );
        static private int mDefaultHeight = int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_DEFAULT_HEIGHT" ) );
        /// <summary>
        /// The single-value Vector2 constructor puts the same number in both X and Y.
        /// </summary>
        static private Vector2 mDefaultPosition = new Vector2( int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_DEFAULT_POSITION" ) ) );

        /// <summary>
        /// Setters write the same statics the constructor reads, so a value set before construction
        /// is still clamped and bounds-checked there.
        /// </summary>
        static public int DefaultWidth { get { return mDefaultWidth; } set { mDefaultWidth = value; } }
        static public int DefaultHeight { get { return mDefaultHeight; } set { mDefaultHeight = value; } }
        static public Vector2 DefaultPosition { get { return mDefaultPosition; } set { mDefaultPosition = value; } }

        #endregion
        #region Creation
        
        /// <summary>
        /// Constructor
        /// </summary>
        public KingdomUI( Manager manager )
            : base( manager )
        {
            Text = GnomanEmpire.Instance.GetResource( "KINGDOMUI_CAPTION" );
            // The window first takes the resource default size so that Center has a size to
            // centre; this centred rectangle is the fallback below.
            Height = int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_DEFAULT_HEIGHT" ) );
            Width = int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_DEFAULT_WIDTH" ) );
            MinimumHeight = int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_MIN_HEIGHT" ) );
            MinimumWidth = int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_MIN_WIDTH" ) );
            Resizable = int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_RESIZEABLE" ) ) != 0;
            Center();
            if ( mDefaultWidth < MinimumWidth ) { mDefaultWidth = MinimumWidth; }
            if ( mDefaultHeight < MinimumHeight ) { mDefaultHeight = MinimumHeight; }

            // With a screen width of 1280, a stored X of 900 and a width of 400, the right edge is
            // 1300, which is at least 1280, so the centred size and position replace the stored
            // ones.
            if ( ( mDefaultPosition.X < int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_LEFTBOUND" ) ) ) || 
                 ( mDefaultPosition.Y < int.Parse( GnomanEmpire.Instance.GetResource( "KINGDOMUI_TOPBOUND" ) ) ) ||
                 ( mDefaultPosition.X + mDefaultWidth >= Manager.ScreenWidth ) || 
                 ( mDefaultPosition.Y + mDefaultHeight >= Manager.ScreenHeight ) )
            {
                mDefaultWidth = Width;
                mDefaultHeight = Height;
                mDefaultPosition.X = Left;
                mDefaultPosition.Y = Top;
            }

            // Pages are added while the window still has its resource size, and each panel is
            // sized from the tab control at that moment.
            AddPage( GnomanEmpire.Instance.GetResource( "KINGDOMUI_PAGENAME1" ), new KingdomOverviewUI( Manager ) );
            AddPage( GnomanEmpire.Instance.GetResource( "KINGDOMUI_PAGENAME2" ), new KingdomDiplomacyUI( Manager ) );
            AddPage( GnomanEmpire.Instance.GetResource( "KINGDOMUI_PAGENAME3" ), new KingdomWorkshopUI( Manager ) );
            AddPage( GnomanEmpire.Instance.GetResource( "KINGDOMUI_PAGENAME4" ), new KingdomFarmUI( Manager ) );
            AddPage( GnomanEmpire.Instance.GetResource( "KINGDOMUI_PAGENAME5" ), new KingdomPastureUI( Manager ) );
            AddPage( GnomanEmpire.Instance.GetResource( "KINGDOMUI_PAGENAME6" ), new KingdomRoomUI( Manager ) );

            // The stored rectangle is applied only after the pages exist.
            Width = mDefaultWidth;
            Height = mDefaultHeight;
            Left = (int)mDefaultPosition.X;
            Top = (int)mDefaultPosition.Y;

            Resize += delegate( object sender, ResizeEventArgs e )
            {
                // Resizing can shift Left and Top as well, so the whole rectangle is recorded.
                mDefaultWidth = Width;
                mDefaultHeight = Height;
                mDefaultPosition.X = Left;
                mDefaultPosition.Y = Top;
            };

            Move += delegate( object sender, MoveEventArgs e )
            {
                mDefaultPosition.X = Left;
                mDefaultPosition.Y = Top;
            };
        }

        /// <summary>
        /// Closes the kingdom window.
        /// </summary>
        public override void Close()
        {
            // The base close runs first, so the settings call sees the final rectangle recorded by
            // the handlers.
            base.Close();

            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }

        #endregion
    }
}
