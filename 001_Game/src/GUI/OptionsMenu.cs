/*
 * Builds a full-screen transparent panel with a 750 by 550 tab control centered in it, holding
 * Display, Audio, Gameplay and Controls pages. AddPage sizes each page's panel to the tab
 * control's client area with SetupTabPanel and records it in mTabPanels, in the same order as its
 * tab. When the page changes, the matching panel's OnActivate is called. A handler on the graphics
 * device reset resizes the panel to the new screen and re-centers the tab control; Dispose removes
 * that handler.
 */
using System;
using System.Collections.Generic;

using Game.GUI.Controls;

using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class OptionsMenu : Panel
    {
        protected TabControl mTabControl;
        List<TabbedWindowPanel> mTabPanels;

        public OptionsMenu(Manager manager)
            : base(manager)
        {
            Init();

            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;

            Color = Color.Transparent;

            mTabControl = new TabControl(Manager);
            mTabControl.Init();
            mTabControl.Width = 750;
            mTabControl.Height = 550;
            mTabControl.PageChanged += OnPageChanged;
            Add(mTabControl);

            mTabPanels = new List<TabbedWindowPanel>();

            GnomanEmpire.Instance.GuiManager.Add(this);
            // Width and Height must already hold the screen size here, because the centering math
            // reads them.
            UpdateMenuPosition();

            // Dispose removes this handler; otherwise the shared graphics object would keep this
            // menu referenced after disposal.
            GnomanEmpire.Instance.Graphics.DeviceReset += OnScreenSizeChanged;

            AddPage("Display", new DisplayOptions(Manager));
            AddPage("Audio", new AudioOptions(Manager));
            AddPage("Gameplay", new GameplayOptions(Manager));
            AddPage("Controls", new ControlOptions(Manager));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if(disposing)
            {
                GnomanEmpire.Instance.Graphics.DeviceReset -= OnScreenSizeChanged;

                mTabControl = null;
                mTabPanels.Clear();
            }
        }

        private void OnPageChanged(object sender, Game.GUI.Controls.EventArgs e)
        {
            // A tab added straight through mTabControl rather than AddPage has no entry in
            // mTabPanels, so indexes past the list are skipped.
            if(mTabControl.SelectedIndex < mTabPanels.Count)
            {
                mTabPanels[mTabControl.SelectedIndex].OnActivate();
            }
        }

        /// <summary>
        /// Adds a new tab page for the given tabbed window panel.
        /// </summary>
        /// <param name="name">The name of the page.</param>
        /// <param name="panel">The panel to add to the page.</param>
        protected void AddPage(string name, TabbedWindowPanel panel)
        {
            TabPage page = mTabControl.AddPage(name);
            // SetupTabPanel reads mTabControl's client size, so the tab control must be created
            // before any AddPage call.
            SetupTabPanel(ref panel);
            page.Add(panel);
            panel.SetupPanel();

            // The list position matches the tab index only while every page goes through AddPage.
            mTabPanels.Add(panel);
        }

        /// <summary>
        /// Creates a new tab page panel that can be assigned to an element on a tab page or directly within this options menu.
        /// </summary>
        protected TabbedWindowPanel CreateTabPanel()
        {
            TabbedWindowPanel panel = new TabbedWindowPanel(Manager);
            SetupTabPanel(ref panel);

            return panel;
        }

        protected void SetupTabPanel(ref TabbedWindowPanel panel)
        {
            panel.Init();
            panel.AutoScroll = true;
            panel.Passive = false;
            panel.CanFocus = false;
            panel.Top = panel.Margins.Top;
            panel.Left = panel.Margins.Left;
            // The panel fills the client area minus its margins; with a client width of 740 and
            // horizontal margins of 8, the width is 732.
            panel.Width = mTabControl.ClientWidth - panel.Margins.Horizontal;
            panel.Height = mTabControl.ClientHeight - panel.Margins.Vertical;
            panel.Anchor = Anchors.All;
            panel.Color = Color.Transparent;
        }

        private void UpdateMenuPosition()
        {
            // On a 1280 by 720 screen, Left is (1280 - 750) / 2 = 265 and Top is (720 - 550) / 2 =
            // 85. On screens smaller than the tab control, these values go negative.
            mTabControl.Left = (Width - mTabControl.Width) / 2;
            mTabControl.Top = (Height - mTabControl.Height) / 2;
        }

        private void OnScreenSizeChanged(object sender, System.EventArgs e)
        {
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            UpdateMenuPosition();
        }
    }
}
