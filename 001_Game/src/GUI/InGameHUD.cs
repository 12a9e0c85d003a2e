/*
 * Manages the in-game screen layers on top of a menu stack: the HUD sits at the bottom, and pause
 * and saving menus are pushed above it together with a translucent full-screen shadow panel. A
 * separate list tracks modal windows opened through ShowWindow. Each Update polls input: Escape
 * closes the top window or toggles the pause menu, and a save request opens the saving menu and
 * starts an asynchronous save whose task is then polled until it completes. Showing a window can
 * pause the world, closing restores the pause state recorded when the first window opened, and
 * unpausing the world closes the active window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Game.Common;
using Game.GUI.Controls;
using EventArgs = System.EventArgs;

namespace Game.GUI
{
    public sealed class InGameHUD : MenuStack
    {
        public InGameHUD()
        {
            // The HUD is pushed first so it stays at the bottom of the stack; IsHUDActive compares
            // the stack top against it.
            this.mHud = new HUD(GnomanEmpire.Instance.GuiManager.Manager);

            this.mPauseMenu = null;
            this.mSavingMenu = null;

            this.PushWindow(mHud);

            this.mWindows = new List<Window>();
            this.mSaveTask = null;
            this.mSaveFallenKingdom = false;

            // Both handlers stay subscribed until Clear removes them.
            GnomanEmpire.Instance.World.Paused.Changed += this.OnPauseChanged;
            GnomanEmpire.Instance.Graphics.DeviceReset += this.OnDeviceReset;
        }

        public HUD HUD
        {
            get { return this.mHud; }
        }

        public Window ActiveWindow
        {
            get
            {
                // The last entry of mWindows is the window on top; null when no window is open.
                if (mWindows.Count > 0)
                {
                    return mWindows[mWindows.Count - 1];
                }

                return null;
            }
        }

        public bool IsHUDActive
        {
            get
            {
                return PeekTop() == mHud;
            }
        }

        public override void Clear()
        {
            GnomanEmpire.Instance.World.Paused.Changed -= this.OnPauseChanged;
            GnomanEmpire.Instance.Graphics.DeviceReset -= this.OnDeviceReset;
            base.Clear();
        }

        private void OnDeviceReset(Object sender, EventArgs e)
        {
            // The shadow panel exists only while the pause or saving menu is up, so a reset at
            // other times has nothing to resize.
            if (mShadowPanel != null)
            {
                mShadowPanel.Width = mShadowPanel.Manager.ScreenWidth;
                mShadowPanel.Height = mShadowPanel.Manager.ScreenHeight;
            }
        }

        public override void Update(float dt)
        {
            InputManager input = GnomanEmpire.Instance.InputManager;
            // While the saving menu is shown, Escape and the save action are ignored, and the
            // frame instead checks whether the save task has finished.
            if (mSavingMenu == null)
            {
                if (input.IsPressed(Keys.Escape))
                {
                    if (ActiveWindow != null)
                        CloseWindow();
                    else
                        TogglePauseMenu();
                }
                else if (mSaveFallenKingdom || input.IsActionFired(KeyboardActions.SAVE))
                {
                    // The flag set by SaveWhenReady is consumed here, so the deferred save runs
                    // through SaveGame on the next update that is not already saving.
                    mSaveFallenKingdom = false;
                    SaveGame();
                }
            }
            else if (mSaveTask.IsCompleted)
            {
                // This second call finds mSavingMenu set, so it pops the saving menu that SaveGame
                // pushed.
                ToggleSaveMenu();
                mSaveTask = null;
                if (GnomanEmpire.Instance.IsGameOver())
                {
                    this.ShowWindow(new GameOverWindow(
                        GnomanEmpire.Instance.GuiManager.Manager), pause: false);
                }
            }
            mHud.Update(dt);
            base.Update(dt);
        }

        public void TogglePauseMenu()
        {
            
            // The first call pushes the pause menu over the shadow panel; a later call pops it,
            // unless the pause menu reports it is saving.
            if (mPauseMenu == null)
            {
                createShadowPanel();
                mPauseMenu = new PauseMenu(GnomanEmpire.Instance.GuiManager.Manager);
                PushWindow(mPauseMenu);
            }
            else if (!mPauseMenu.IsSaving)
            {
                // The shadow panel and the reference are dropped only when the pause menu is on
                // top, but PopWindow runs either way and removes whatever is on top.
                if (mPauseMenu == PeekTop())
                {
                    removeShadowPanel();
                    mPauseMenu = null;
                }

                PopWindow();

                // The action panel's hotkey text and visibility are reread from settings after the
                // pop.
                mHud.ActionPanel.UpdateHotKeyText();
                mHud.ActionPanel.Visible = GnomanEmpire.Instance.Settings.ShowActionBar;
            }
        }

        public void ToggleSaveMenu()
        {
            if (mSavingMenu == null)
            {
                createShadowPanel();
                mSavingMenu = new SavingMenu(GnomanEmpire.Instance.GuiManager.Manager);
                PushWindow(mSavingMenu);
            }
            else
            {
                if (mSavingMenu == PeekTop())
                {
                    removeShadowPanel();
                    mSavingMenu = null;
                }

                PopWindow();
            }
        }

        // Display translucent black background for paused state.
        private void createShadowPanel()
        {
            mShadowPanel = new Panel(GnomanEmpire.Instance.GuiManager.Manager);
            this.mShadowPanel.Init();
            this.mShadowPanel.Width = this.mShadowPanel.Manager.ScreenWidth;
            this.mShadowPanel.Height = this.mShadowPanel.Manager.ScreenHeight;
            this.mShadowPanel.Anchor = Anchors.Bottom | Anchors.Left | Anchors.Right | Anchors.Top;
            // Black at 0.75 alpha over the whole screen, anchored on all sides so it follows
            // resizes.
            this.mShadowPanel.Color = new Color(0.0f, 0.0f, 0.0f, 0.75f);

            GnomanEmpire.Instance.GuiManager.Add(this.mShadowPanel);
        }

        private void removeShadowPanel()
        {
            GnomanEmpire.Instance.GuiManager.Remove(this.mShadowPanel);
            this.mShadowPanel = null;
        }

        public void AddNotification(Notification notification)
        {
            this.mHud.Notification.AddNotification(notification);
        }

        public void ShowWindow(Window window, bool pause = true)
        {
            // Only the topmost window stays shown and hooked to Closing; the previous one is
            // hidden and unhooked, so a single handler is live at a time.
            Window previousWindow = ActiveWindow;
            if (previousWindow != null)
            {
                previousWindow.Closing -= this.OnWindowClosing;
                previousWindow.Hide();
            }

            mWindows.Add(window);
            if (window != null)
            {
                window.Show();
                window.Closing += this.OnWindowClosing;
            }

            // The pause state is recorded only when the first window opens, so closing nested
            // windows restores the state from before any of them.
            if (mWindows.Count == 1)
            {
                mPreviousPause = (bool)GnomanEmpire.Instance.World.Paused;
            }

            if (pause)
            {
                GnomanEmpire.Instance.World.Paused.Value = true;
            }
        }

        public void CloseWindow()
        {
            Window window = ActiveWindow;
            if (window != null)
            {
                window.Close();
            }
        }

        public void PopActiveWindow()
        {
            Window window = ActiveWindow;

            if (window != null)
            {
                // Fix to prevent popped windows calling ShowWindow
                // in the OnWindowClosing method after we've already
                // rebound the window's event handlers.
                if (mWindows.Count > 1)
                {
                    window.Closing -= this.OnWindowClosing;
                }

                window.Close();
                window.Dispose();

                // Added safety in case a window is opened in
                // handler for OnWindowClosing.
                if (mWindows.Count == 0)
                {
                    return;
                }
                mWindows.RemoveAt(mWindows.Count - 1);

                // The window beneath becomes active again: it regains the Closing handler, is
                // shown and focused, and a TabbedWindow also gets OnActivate.
                Window topWindow = ActiveWindow;
                if (topWindow != null)
                {
                    topWindow.Closing += this.OnWindowClosing;
                    topWindow.Show();
                    topWindow.Focused = true;

                    if (topWindow is TabbedWindow)
                    {
                        (topWindow as TabbedWindow).OnActivate();
                    }
                }
            }
        }

        public void OnPauseChanged(Object e, GamePropertyEventArgs<bool> args)
        {
            // Unpausing the world closes the active window, which runs OnWindowClosing and tears
            // down the whole window list.
            if (!(bool)GnomanEmpire.Instance.World.Paused)
            {
                CloseWindow();
            }
        }

        public void SaveFallenKingdom()
        {
            // The HUD is marked game over and the saving menu is shown before the save starts with
            // its flag set to true; Update then polls mSaveTask.
            GameOver();
            ToggleSaveMenu();
            this.mSaveTask = GnomanEmpire.Instance.SaveGame(true);
        }

        public void SaveWhenReady()
        {
            this.mSaveFallenKingdom = true;
        }

        public void SaveGame()
        {
            ToggleSaveMenu();
            this.mSaveTask = GnomanEmpire.Instance.SaveGame();
        }

        public void GameOver()
        {
            mHud.GameOver();
        }

        private void OnWindowClosing(Object sender, WindowClosingEventArgs e)
        {
            // Closing any tracked window closes them all: the recorded pause state is restored,
            // then every window is unhooked, closed and disposed, and the list is cleared.
            if (ActiveWindow != null)
            {
                GnomanEmpire.Instance.World.Paused.Value = mPreviousPause;
            }

            WindowClosingEventHandler f = this.OnWindowClosing;
            foreach (Window window in this.mWindows)
            {
                // Unhooking before Close keeps each window's Closing event from re-entering this
                // handler.
                window.Closing -= f;
                window.Close();
                window.Dispose();
            }

            this.mWindows.Clear();
        }

        private HUD mHud;
        private PauseMenu mPauseMenu;
        private SavingMenu mSavingMenu;
        private Panel mShadowPanel;

        /// <summary>
        /// Set when a save starts and cleared once Update sees it complete.
        /// </summary>
        private Task mSaveTask;

        private bool mSaveFallenKingdom;
        private List<Window> mWindows;
        private bool mPreviousPause;
    }
}
