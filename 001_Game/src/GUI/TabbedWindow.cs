/*
 * Supplies a window base in which a tab control fills the client area above a bottom close button,
 * with one panel per tab. Panels are kept in a list in the same order as the tabs, so a tab's
 * SelectedIndex finds its panel, and both OnActivate and a page change forward to that panel's
 * OnActivate. The base constructor builds the tab control and registers the window with the GUI
 * manager before a subclass constructor runs. That order lets subclasses call AddPage from their
 * own constructors.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Game.GUI
{
    /// <summary>
    /// Base for a window with a list of panels. One panel for each tab.
    /// </summary>
    public class TabbedWindow : Controls.Window
    {
        #region Variables

        /// <summary>
        /// Protected, so subclasses can add tab pages directly; those pages have no entry in
        /// mPanelList.
        /// </summary>
        protected Controls.TabControl mTabControl = null;

        /// <summary>
        /// Index i holds the panel of tab i; only AddPage appends to it.
        /// </summary>
        private List<TabbedWindowPanel> mPanelList = null;

        #endregion
        #region Creation

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">Manager.</param>
        public TabbedWindow( Controls.Manager manager )
            : base( manager )
        {
            Init();
            // Caps the window at the manager's target size.
            MaximumHeight = manager.TargetHeight;
            MaximumWidth = manager.TargetWidth;
            Shadow = int.Parse( GnomanEmpire.Instance.GetResource( "WINDOW_SHADOW" ) ) != 0;
            Icon = null;
            
            Controls.Button CloseButton = new Controls.Button( Manager );
            CloseButton.Init();
            CloseButton.Anchor = (Controls.Anchors)int.Parse( GnomanEmpire.Instance.GetResource( "WINDOW_CLOSEXPOS" ) );
            CloseButton.Left = CloseButton.Margins.Left;
            // Placement uses ClientHeight at construction time, before a subclass changes the
            // window size; the anchor from the resource decides how the button follows later
            // resizes.
            CloseButton.Top = ClientHeight - CloseButton.Height - CloseButton.Margins.Bottom;
            CloseButton.Click += delegate(object sender, Controls.EventArgs e)
            {
                // The click pops the HUD's active window instead of calling Close on this window.
                GnomanEmpire.Instance.GuiManager.HUD.PopActiveWindow();
            };
            CloseButton.Text = GnomanEmpire.Instance.GetResource( "TABBEDWINDOW_CLOSEBUTTON" );
            Add( CloseButton );


            mTabControl = new Controls.TabControl( Manager );
            mTabControl.Init();
            mTabControl.Anchor = (Controls.Anchors)int.Parse( GnomanEmpire.Instance.GetResource( "WINDOW_POSALL" ) );
            mTabControl.Left = mTabControl.Margins.Left;
            mTabControl.Top = mTabControl.Margins.Top;
            mTabControl.Width = ClientWidth - mTabControl.Margins.Horizontal;
            // The tab control height leaves room for the close button and its top margin; with
            // ClientHeight 500, vertical margins 8, a button height of 24 and a top margin of 4,
            // the height is 464.
            mTabControl.Height = ClientHeight - mTabControl.Margins.Vertical - CloseButton.Height - CloseButton.Margins.Top;
            mTabControl.PageChanged += new Controls.EventHandler( tabControl_PageChanged );
            Add( mTabControl );

            mPanelList = new List<TabbedWindowPanel>();

            // The window registers itself with the GUI manager, so callers do not add it again.
            GnomanEmpire.Instance.GuiManager.Add( this );
        }

        public void OnActivate()
        {
            // Skips tabs whose index is past the list, such as pages added straight to
            // mTabControl.
            if ( mTabControl.SelectedIndex < mPanelList.Count )
            {
                mPanelList[ mTabControl.SelectedIndex ].OnActivate();
            }
        }

        private void tabControl_PageChanged( object sender, Controls.EventArgs e )
        {
            if ( mTabControl.SelectedIndex < mPanelList.Count )
            {
                mPanelList[ mTabControl.SelectedIndex ].OnActivate();
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Adds a tab page to the window.
        /// </summary>
        /// <param name="name">Name of the tab page, also used as the text on the tab.</param>
        /// <param name="panel">Panel to add to the tab.</param>
        protected void AddPage( string name, TabbedWindowPanel panel )
        {
            // The tab and the list entry are appended together, which keeps their indexes matched.
            Controls.TabPage NewTab = mTabControl.AddPage( name );
            SetupTabPanel( ref panel );
            
            //setup before we add the panel to the tab.
            panel.SetupPanel();

            NewTab.Add( panel );

            mPanelList.Add( panel );
        }

        /// <summary>
        /// Creates a tab panel.
        /// </summary>
        /// <returns></returns>
        protected TabbedWindowPanel CreateTabPanel()
        {
            // The panel is sized but is not attached to any tab and is not put in mPanelList.
            TabbedWindowPanel tabPanel = new TabbedWindowPanel( Manager );
            SetupTabPanel( ref tabPanel );
            return tabPanel;
        }

        /// <summary>
        /// Sets up a tab panel.
        /// </summary>
        protected void SetupTabPanel( ref TabbedWindowPanel panel )
        {
            panel.Init();
            panel.AutoScroll = int.Parse( GnomanEmpire.Instance.GetResource( "TABBEDWINDOW_TABPANEL_AUTOSCROLL" ) ) != 0;
            panel.Passive = int.Parse( GnomanEmpire.Instance.GetResource( "TABBEDWINDOW_TABPANEL_PASSIVE" ) ) != 0;
            panel.CanFocus = int.Parse( GnomanEmpire.Instance.GetResource( "TABBEDWINDOW_TABPANEL_CANFOCUS" ) ) != 0;
            panel.Top = panel.Margins.Top;
            panel.Left = panel.Margins.Left;
            // Sized from the tab control's client area when this is called, with the anchor from
            // the resource handling later resizes.
            panel.Width = mTabControl.ClientWidth - panel.Margins.Horizontal;
            panel.Height = mTabControl.ClientHeight - panel.Margins.Vertical;
            panel.Anchor = (Controls.Anchors)int.Parse( GnomanEmpire.Instance.GetResource( "TABBEDWINDOW_TABPANEL_POSALL" ) );
            panel.Color = Color.Transparent;
        }

        #endregion
    }
}
