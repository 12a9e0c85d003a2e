/*
 * Shows a full-screen, transparent menu with a centred column of three buttons, each 192 pixels
 * wide. The first two push import/export dialogs onto the menu stack, and the third pops this
 * window. The constructor unpauses the world, adds the menu to the GUI manager and subscribes to
 * graphics device resets, so the column is centred again when the screen size changes. Dispose
 * removes that subscription. Update polls a pending save task, and once the task completes it pops
 * the HUD window, clears the saving state and, if requested, moves to the main menu.
 */
using System.Threading.Tasks;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using EventArgs = Game.GUI.Controls.EventArgs;
using Button = Game.GUI.Controls.Button;
using EventHandler = Game.GUI.Controls.EventHandler;

namespace Game.GUI
{
    public sealed class ImportExportMenu : Panel
    {
        public ImportExportMenu(Manager manager) : base(manager)
        {
            Init();
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            Anchor = Anchors.All;
            Color = Color.Transparent;
            mSavingMenu = null;
            mSavingTask = null;
            mReturnToMainMenuWhenComplete = false;
            GnomanEmpire.Instance.World.Paused.Value = false;

            mButtonPane = new Panel(Manager);
            mButtonPane.Init();
            mButtonPane.Anchor = Anchor;
            mButtonPane.Color = Color.Transparent;
            mButtonPane.Passive = false;
            mButtonPane.CanFocus = true;
            Add(mButtonPane);
            var button = new Button(Manager);
            button.Init();
            button.Width = 192;
            button.Text = GnomanEmpire.Instance.Localize("ImportExportMenu_ImportExport", "2614");
            button.Click += delegate
            {
                GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new ImportExportProfessionDialog(Manager));
            };
            mButtonPane.Add(button);
            var button2 = new Button(Manager);
            button2.Init();
            button2.Width = 192;
            // Each button's Top is the previous button's bottom plus both buttons' margins, which
            // stacks the buttons vertically inside the pane.
            button2.Top = button.Top + button.Height + button.Margins.Bottom + button2.Margins.Top;
            button2.Text = GnomanEmpire.Instance.Localize("ImportExportMenu_ImportExportMilitary", "2605");
            button2.Click += delegate
            {
                GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new ImportExportMilitaryDialog(Manager));
            };
            mButtonPane.Add(button2);
            var button3 = new Button(Manager);
            button3.Init();
            button3.Width = 192;
            button3.Top = button2.Top + button2.Height + button2.Margins.Bottom + button3.Margins.Top;
            button3.Text = GnomanEmpire.Instance.Localize("Global_Cancel", "767");
            button3.Click += delegate
            {
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            mButtonPane.Add(button3);
            // The pane is sized to enclose the buttons only after they are placed, because
            // OnDeviceReset centres it using this Width and Height.
            mButtonPane.Width = 192;
            mButtonPane.Height = button3.Top + button3.Height;
            // Positions the pane now, since after this it is only repositioned when the device is
            // reset.
            OnDeviceReset();
            GnomanEmpire.Instance.GuiManager.Add(this);
            // While this subscription exists, the graphics object holds a reference to the menu,
            // until Dispose removes it.
            GnomanEmpire.Instance.Graphics.DeviceReset += OnGraphicsDeviceReset;
        }

        public bool IsSaving
        {
            get
            {
                return mSavingMenu == null;
            }
        }

        /// <summary>
        /// The event handler is removed only on explicit disposal, but mSavingMenu is cleared on
        /// both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GnomanEmpire.Instance.Graphics.DeviceReset -= OnGraphicsDeviceReset;
            }
            mSavingMenu = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Centres the pane using integer division. For example, on a screen 1280 pixels wide, the
        /// 192-pixel pane gets Left = (1280 - 192) / 2 = 544.
        /// </summary>
        void OnDeviceReset()
        {
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            mButtonPane.Left = (Width - mButtonPane.Width) / 2;
            mButtonPane.Top = (Height - mButtonPane.Height) / 2;
        }

        void OnGraphicsDeviceReset(object sender, System.EventArgs e)
        {
            OnDeviceReset();
        }

        /// <summary>
        /// A completed task is handled only once, because both fields are set to null in the same
        /// pass, so later updates skip this block until a new task is assigned. The return flag is
        /// reset after it is used, so a later save does not also go to the main menu.
        /// </summary>
        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (mSavingTask != null)
            {
                if (mSavingTask.IsCompleted)
                {
                    GnomanEmpire.Instance.GuiManager.HUD.PopWindow();
                    mSavingMenu = null;
                    mSavingTask = null;
                    if (mReturnToMainMenuWhenComplete)
                    {
                        GnomanEmpire.Instance.MoveToMainMenu();
                    }
                    mReturnToMainMenuWhenComplete = false;
                }
            }
        }

        Panel mButtonPane;
        SavingMenu mSavingMenu;
        Task mSavingTask;
        bool mReturnToMainMenuWhenComplete;
    }
}
