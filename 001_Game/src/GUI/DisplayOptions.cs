/*
 * Builds a display settings panel: a window-mode picker, a resolution list taken from the graphics
 * adapter, optional custom width and height boxes, a VSync checkbox and Ok and Cancel buttons.
 * Every control is a local variable captured by the anonymous handlers, which switch their Enabled
 * states and read their values. Ok writes checked values into the shared game settings, applies
 * them and updates the camera. Cancel pops the window off the menu stack without touching the
 * settings. The window-mode index is assigned only after its change handler is attached, so any
 * change event raised by that assignment reaches the handler.
 */
#region Imports

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

using Game.GUI.Controls;
using Game;
using EventHandler = Game.GUI.Controls.EventHandler;
using EventArgs = Game.GUI.Controls.EventArgs;
#endregion

namespace Game.GUI
{
    /// <summary>
    /// All controls are created and wired inside SetupPanel. The class keeps no fields beyond its
    /// two size constants.
    /// </summary>
    public sealed class DisplayOptions : TabbedWindowPanel
    {
        #region Constructor

        /// <summary>
        /// These minimums filter the adapter's modes and also bound custom entries when Ok is
        /// pressed, so the two paths accept the same lower limits.
        /// </summary>
        public const int MinimumScreenWidth = 800;
        public const int MinimumScreenHeight = 600;

        public DisplayOptions(Manager manager)
            : base(manager)
        {
        }

        #endregion

        public override void SetupPanel()
        {
            var settings = GnomanEmpire.Instance.Settings;

            // Kept in the same order as the resolution combo's items, so the Ok handler can map
            // the combo's ItemIndex straight back to a width and height pair.
            var resolutions = new List<Tuple<int, int>>();
            foreach (var mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                // limit the decision for the player to the minimum screen size and above
                if (mode.Width < MinimumScreenWidth) continue;
                if (mode.Height < MinimumScreenHeight) continue;

                // The upper bounds come from the settings, not the adapter, so a mode the adapter
                // supports can still be left out of the list.
                if (mode.Width > settings.MaximumScreenWidth) continue;
                if (mode.Height > settings.MaximumScreenHeight) continue;

                var resolution = new Tuple<int, int>(mode.Width, mode.Height);
                // The adapter can report the same size several times, once per refresh rate or
                // format. Tuple equality compares by value, so two 1920x1080 modes become one
                // entry.
                if (!resolutions.Contains(resolution))
                    resolutions.Add(resolution);
            }

            // Vertical gap between groups. Each control is placed below the previous one by adding
            // that control's Top and Height.
            const int ROW_HEIGHT = 25;

            Label lblWindowMode = new Label(Manager);
            lblWindowMode.Init();
            lblWindowMode.Top = lblWindowMode.Margins.Top;
            lblWindowMode.Left = lblWindowMode.Margins.Left;
            lblWindowMode.Width = 100;
            lblWindowMode.Text = "Window Mode";
            this.Add(lblWindowMode);

            ComboBox cmbWindowMode = new ComboBox(Manager);
            cmbWindowMode.Init();
            cmbWindowMode.ReadOnly = true;
            cmbWindowMode.Width = 175;
            cmbWindowMode.Left = cmbWindowMode.Margins.Left;
            cmbWindowMode.Top = lblWindowMode.Top + lblWindowMode.Height;
            cmbWindowMode.Items.Add("Full Screen");
            cmbWindowMode.Items.Add("Windowed Borderless");
            cmbWindowMode.Items.Add("Windowed");
            this.Add(cmbWindowMode);

            Label lblResolution = new Label(Manager);
            lblResolution.Init();
            lblResolution.Width = 100;
            lblResolution.Left = lblResolution.Margins.Left;
            lblResolution.Text = "Resolution";
            lblResolution.Top = cmbWindowMode.Top + cmbWindowMode.Height + ROW_HEIGHT;
            this.Add(lblResolution);

            ComboBox cmbResolution = new ComboBox(Manager);
            cmbResolution.Init();
            cmbResolution.ReadOnly = true;
            cmbResolution.Width = 175;
            cmbResolution.Left = cmbResolution.Margins.Left;
            cmbResolution.Top = lblResolution.Top + lblResolution.Height;

            foreach (var res in resolutions)
            {
                cmbResolution.Items.Add(string.Format("{0}x{1}", res.Item1, res.Item2));
                // Preselects the entry that matches the current setting. If no listed size
                // matches, ItemIndex is never assigned in this loop.
                if (res.Item1 == settings.ScreenWidth && res.Item2 == settings.ScreenHeight)
                {
                    cmbResolution.ItemIndex = cmbResolution.Items.Count - 1;
                }
            }

            // For example, a saved size of 1000x700 that is not in the list leaves no selection.
            // The panel then opens in custom mode with the combo disabled and the text boxes
            // filled with 1000 and 700.
            bool useCustomResolution = cmbResolution.ItemIndex == ListBox.InvalidIndex;
            cmbResolution.Enabled = !useCustomResolution;
            this.Add(cmbResolution);

            CheckBox chkCustomResolution = new CheckBox(Manager);
            chkCustomResolution.Init();
            chkCustomResolution.Width = 175;
            chkCustomResolution.Left = chkCustomResolution.Margins.Left;
            chkCustomResolution.Checked = useCustomResolution;
            chkCustomResolution.Text = "Use Custom Resolution";
            chkCustomResolution.Top = cmbResolution.Top + cmbResolution.Height + ROW_HEIGHT;
            this.Add(chkCustomResolution);

            TextBox txtWidth = new TextBox(Manager);
            txtWidth.Init();
            txtWidth.Width = 50;
            txtWidth.Left = chkCustomResolution.Left + chkCustomResolution.Width;
            // Sits two pixels above the checkbox, to the right of it, and the height box lines up
            // with it.
            txtWidth.Top = chkCustomResolution.Top - 2;

            // The boxes are filled only in custom mode. Otherwise they stay empty and disabled
            // until the checkbox is ticked.
            if (chkCustomResolution.Checked)
            {
                txtWidth.Text = settings.ScreenWidth.ToString();
            }
            else
            {
                txtWidth.Enabled = false;
            }

            this.Add(txtWidth);

            Label lblWidth = new Label(Manager);
            lblWidth.Init();
            lblWidth.Width = 20;
            lblWidth.Text = "x";
            lblWidth.Left = txtWidth.Left + txtWidth.Width;
            lblWidth.Top = chkCustomResolution.Top;
            this.Add(lblWidth);

            TextBox txtHeight = new TextBox(Manager);
            txtHeight.Init();
            txtHeight.Width = 50;
            txtHeight.Left = lblWidth.Left + lblWidth.Width;
            txtHeight.Top = txtWidth.Top;

            if (chkCustomResolution.Checked)
            {
                txtHeight.Text = settings.ScreenHeight.ToString();
            }
            else
            {
                txtHeight.Enabled = false;
            }

            this.Add(txtHeight);

            // Keeps the list and the custom boxes mutually exclusive: only one way of choosing a
            // size is enabled at a time.
            chkCustomResolution.CheckedChanged +=
                delegate(object s, EventArgs e)
                {
                    cmbResolution.Enabled = !chkCustomResolution.Checked;
                    txtWidth.Enabled = chkCustomResolution.Checked;
                    txtHeight.Enabled = chkCustomResolution.Checked;
                };

            // In modes 0 and 1 the custom checkbox is locked in its current state, but its state
            // still decides between the list and the boxes. Mode 2 unlocks the checkbox and
            // enables the list and both boxes together, whatever the checkbox says.
            cmbWindowMode.ItemIndexChanged +=
                delegate(object s, EventArgs e)
                {
                    switch (cmbWindowMode.ItemIndex)
                    {
                        case 0:
                            chkCustomResolution.Enabled = false;
                            cmbResolution.Enabled = !chkCustomResolution.Checked;
                            txtHeight.Enabled = chkCustomResolution.Checked;
                            txtWidth.Enabled = chkCustomResolution.Checked;
                            break;

                        case 1:
                            chkCustomResolution.Enabled = false;
                            cmbResolution.Enabled = !chkCustomResolution.Checked;
                            txtHeight.Enabled = chkCustomResolution.Checked;
                            txtWidth.Enabled = chkCustomResolution.Checked;
                            break;

                        case 2:
                            chkCustomResolution.Enabled = true;
                            cmbResolution.Enabled = true;
                            txtHeight.Enabled = true;
                            txtWidth.Enabled = true;
                            break;

                        default:
                            break;
                    }
                };
            // Convert.ToInt32 takes the enum's numeric value, so the combo's item order must match
            // the FullScreenMode values. The Ok handler relies on the same match when it casts the
            // index back.
            cmbWindowMode.ItemIndex = Convert.ToInt32(settings.FullScreen);

            CheckBox chkVSync = new CheckBox(Manager);
            chkVSync.Init();
            chkVSync.Width = 175;
            chkVSync.Checked = settings.VSync;
            chkVSync.Text = "Enable VSync";
            chkVSync.Top = chkCustomResolution.Top + chkCustomResolution.Height + ROW_HEIGHT;
            chkVSync.Left = chkVSync.Margins.Left;
            this.Add(chkVSync);

            Button ok = new Button(Manager);
            ok.Init();
            ok.Margins = new Margins(5, 5, 0, 5);
            ok.Text = "Ok";
            ok.Left = ok.Margins.Left;
            ok.Top = chkVSync.Top + chkVSync.Height + ROW_HEIGHT;
            this.Add(ok);

            Button cancel = new Button(Manager);
            cancel.Init();
            cancel.Margins = new Margins(0, 10, 0, 0);
            cancel.Text = "Cancel";
            cancel.Top = ok.Top;
            // Placed to the right of Ok, separated by Ok's right margin plus Cancel's left margin.
            cancel.Left = ok.Left + ok.Width + ok.Margins.Right + cancel.Margins.Left;
            // Cancel closes the window and leaves the settings as they were.
            cancel.Click += new EventHandler(delegate(object sender, EventArgs e)
            {
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            });
            // Ok writes the chosen values into the settings and applies them.
            ok.Click += new EventHandler(delegate(object sender, EventArgs e)
            {
                // Each dimension is checked on its own. Text that cannot be parsed, or that falls
                // outside the range, is ignored and the old value is kept. For example, entering
                // 640 by 900 keeps the old width but applies a height of 900, if 900 is within the
                // maximum.
                if (chkCustomResolution.Checked)
                {
                    int width;
                    if (int.TryParse(txtWidth.Text, out width))
                    {
                        if (width >= MinimumScreenWidth
                            && width <= settings.MaximumScreenWidth)
                        {
                            settings.ScreenWidth = width;
                        }
                    }

                    int height;
                    if (int.TryParse(txtHeight.Text, out height))
                    {
                        if (height >= MinimumScreenHeight
                            && height <= settings.MaximumScreenHeight)
                        {
                            settings.ScreenHeight = height;
                        }
                    }
                }
                else
                {
                    // Guards against an empty selection and any index past the list before it
                    // reads the tuple.
                    if (cmbResolution.ItemIndex >= 0)
                    {
                        if (cmbResolution.ItemIndex < resolutions.Count)
                        {
                            var res = resolutions[cmbResolution.ItemIndex];
                            settings.ScreenWidth = res.Item1;
                            settings.ScreenHeight = res.Item2;
                        }
                    }
                }

                // The window mode and VSync are applied whether or not a size was accepted.
                settings.FullScreen = (GameSettings.FullScreenMode)cmbWindowMode.ItemIndex;
                settings.VSync = chkVSync.Checked;
                // The camera is updated with zero elapsed time only after the new display settings
                // have been applied.
                settings.ApplyDisplayChanges();

                GnomanEmpire.Instance.Camera.Update(0.0f);
            });
            this.Add(cancel);
        }
    }
}
