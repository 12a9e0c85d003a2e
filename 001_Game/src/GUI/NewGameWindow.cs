/*
 * Builds a centred new-game dialog whose controls edit one shared CreateWorldOptions object:
 * kingdom name, world size and difficulty. The constructor uses _Panel.Height as a running layout
 * cursor. CreateLabel and CreateButton place each control at the current height and then grow it,
 * so the order of the calls sets the vertical layout. Start passes the options to StartNewGame,
 * and Advanced hands the same instance to AdvancedSetupWindow. When the window becomes visible
 * again, the controls are re-synced from the options. Each DeviceReset recentres the panel on the
 * new screen size.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;
using Game.GUI.Controls;
#endregion

namespace Game.GUI
{
    public sealed class NewGameWindow : Panel
    {
        #region Private Members
        /// <summary>
        /// Raised panel that holds every control; its Height doubles as the layout cursor while the
        /// constructor runs.
        /// </summary>
        private Panel _Panel;
        /// <summary>
        /// Single options instance that all handlers write to, and that is handed to StartNewGame
        /// and AdvancedSetupWindow.
        /// </summary>
        private CreateWorldOptions _WorldOptions;
        #endregion

        #region Constructors
        public NewGameWindow(Manager manager) : base(manager)
        {
            Init();

            // Covers the whole screen transparently so that Positionate can centre _Panel within
            // it.
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            Color = Color.Transparent;

            _Panel = new RaisedPanel(Manager);
            _Panel.Width = 480;
            // Starting height of 100, which places the title label near the top of the panel.
            _Panel.Height = 100;
            Add(_Panel);

            _WorldOptions = new CreateWorldOptions();

            Label title = CreateLabel(Strings.NewGameWindowStartNewKingdom);
            title.Width = 220;
            _Panel.Add(title);

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            List<FactionDef> playerFactions = gameDefs.GetPlayerFactions();
            // Random kingdom names use the language of the first player faction.
            string languageID = playerFactions[0].LanguageID;

            TextBox _KnameBox = new TextBox(Manager);
            _KnameBox.Init();
            // Sits right of the title, separated by both controls' margins, and fills the rest of
            // the panel's client width.
            _KnameBox.Left = title.Left + title.Width + title.Margins.Right + _KnameBox.Margins.Left;
            _KnameBox.Top = title.Top;
            _KnameBox.Width = _Panel.ClientWidth - _KnameBox.Left;
            _KnameBox.Text = gameDefs.LanguageSettings.RandomFactionName(languageID);
            // Seeds the options with the generated name, because TextChanged is only subscribed on
            // the next line.
            _WorldOptions.KingdomName = _KnameBox.Text;
            _KnameBox.TextChanged += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                _WorldOptions.KingdomName = _KnameBox.Text;
            });
            _Panel.Add(_KnameBox);

            _Panel.Height += 5;

            Button button = new Button(Manager);
            button.Init();
            button.Width = 240;
            // Centres the 240-wide button under the text box; for example, a 250-wide box puts it
            // 5 pixels right of the box's left edge.
            button.Left = _KnameBox.Left + (_KnameBox.Width - button.Width) / 2;
            button.Top = _Panel.Height;
            button.Text = Strings.NewGameWindowChangeKingdomName;

            button.Click += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                _KnameBox.Text = gameDefs.LanguageSettings.RandomFactionName(languageID);
                _WorldOptions.KingdomName = _KnameBox.Text;
            });

            _Panel.Add(button);

            // Reserves the button's height plus 25 pixels of gap before the next label, since this
            // button was not placed through CreateButton.
            _Panel.Height += button.Height + 25;

            Label label = CreateLabel(Strings.World_size);
            label.Width = 86;
            _Panel.Add(label);

            Controls.ComboBox comboBox = new Controls.ComboBox(Manager);
            comboBox.Init();
            comboBox.Left = label.Left + label.Width + label.Margins.Right + comboBox.Margins.Left;
            comboBox.Width = _Panel.ClientWidth - comboBox.Left - comboBox.Margins.Right;
            comboBox.Top = label.Top;
            comboBox.MaxItems = 8;
            comboBox.Items.AddRange(new string[] { "\"Tiny\" (1x2)", "\"Small\" (3x3)", "\"Medium\" (6x6)", "\"Large\" (9x9)", "\"Huge\" (12x12)" });

            comboBox.ItemIndexChanged += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                // Maps the selected index to world dimensions; for example, index 2 ("Medium")
                // sets 6x6.
                switch (comboBox.ItemIndex)
                {
                    case 0:
                        _WorldOptions.SizeX = 1;
                        _WorldOptions.SizeY = 2;
                        break;
                    case 1:
                        _WorldOptions.SizeX = 3;
                        _WorldOptions.SizeY = 3;
                        break;
                    case 2:
                        _WorldOptions.SizeX = 6;
                        _WorldOptions.SizeY = 6;
                        break;
                    case 3:
                        _WorldOptions.SizeX = 9;
                        _WorldOptions.SizeY = 9;
                        break;
                    case 4:
                        _WorldOptions.SizeX = 12;
                        _WorldOptions.SizeY = 12;
                        break;
                    case 5:
                        _WorldOptions.SizeX = 15;
                        _WorldOptions.SizeY = 15;
                        break;
                }
            });
            // Assigned only after the handler is attached, so a raised ItemIndexChanged writes the
            // default 6x6 size into _WorldOptions.
            comboBox.ItemIndex = 2;

            _Panel.Add(comboBox);

            label = CreateLabel(Strings.Mode_setting);
            label.Width = 86;
            _Panel.Add(label);

            Controls.ComboBox difficultyBox = new Controls.ComboBox(Manager);
            difficultyBox.Init();
            difficultyBox.Left = label.Left + label.Width + label.Margins.Right + difficultyBox.Margins.Left;
            difficultyBox.Width = _Panel.ClientWidth - difficultyBox.Left - difficultyBox.Margins.Right;
            difficultyBox.Top = label.Top;
            difficultyBox.Items.AddRange(new string[] { Strings.Peaceful, 
                Strings.Easy, Strings.Normal, 
                Strings.Hard, Strings.Sudden_death });

            difficultyBox.ItemIndexChanged += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                // Index order matches the item order added above, from Peaceful at 0 to Sudden
                // death at 4.
                switch (difficultyBox.ItemIndex)
                {
                    case 0:
                        _WorldOptions.DifficultySettings.SetDifficulty(GameMode.Peaceful);
                        break;
                    case 1:
                        _WorldOptions.DifficultySettings.SetDifficulty(GameMode.Easy);
                        break;
                    case 2:
                        _WorldOptions.DifficultySettings.SetDifficulty(GameMode.Normal);
                        break;
                    case 3:
                        _WorldOptions.DifficultySettings.SetDifficulty(GameMode.Hard);
                        break;
                    case 4:
                        _WorldOptions.DifficultySettings.SetDifficulty(GameMode.SuddenDeath);
                        break;
                }
            });
            difficultyBox.ItemIndex = 2;
            _Panel.Add(difficultyBox);

            _Panel.Height += 10;

            // CreateButton sets the full panel width and advances the cursor by the button height
            // plus 10. The width is then narrowed so that Back sits at the left edge.
            button = CreateButton(Strings.Back);
            button.Width = 110;
            button.Left = button.Margins.Left;
            _Panel.Add(button);

            button.Click += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                // Returns to the previous menu without starting a game; _WorldOptions is left as
                // edited.
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            });

            Button startButton = new Button(Manager);
            startButton.Init();
            startButton.Margins = new Controls.Margins(2, 0, 2, 5);
            // Shares the Back button's row and is right-aligned within the client area.
            startButton.Top = button.Top;
            startButton.Width = 110;
            startButton.Left = _Panel.ClientWidth - startButton.Width - startButton.Margins.Right;
            startButton.Text = Strings.ButtonStart;

            startButton.Click += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                // The menu stack is cleared before StartNewGame, so no menu windows stay stacked
                // over the new game.
                GnomanEmpire.Instance.GuiManager.MenuStack.Clear();
                GnomanEmpire.Instance.StartNewGame(_WorldOptions);
            });

            _Panel.Add(startButton);

            Button button2 = new Button(Manager);
            button2.Init();
            button2.Width = 110;
            // Placed left of Start: start Left minus Start's left margin (2), minus its own width
            // of 110, minus its own right margin.
            button2.Left = startButton.Left - startButton.Margins.Left - button2.Width;
            button2.Left = button2.Left - button2.Margins.Right;
            button2.Top = button.Top;
            button2.Text = Strings.ButtonAdvanced;

            button2.Click += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new AdvancedSetupWindow(GnomanEmpire.Instance.GuiManager.Manager, _WorldOptions));
            });

            _Panel.Add(button2);

            // Final height adds the client bottom margin and the Back button's bottom margin of 5
            // below the last row.
            _Panel.Height = _Panel.Height + _Panel.ClientMargins.Bottom + button.Margins.Bottom;
           
            // Registered with the GUI manager before being centred, after the panel height is
            // final, because Positionate relies on that height.
            GnomanEmpire.Instance.GuiManager.Add(this);

            this.Positionate();
            GnomanEmpire.Instance.Graphics.DeviceReset += new System.EventHandler<System.EventArgs>(OnDeviceReset);

            // events
            VisibleChanged += new Controls.EventHandler(delegate(object sender, Controls.EventArgs e)
            {
                // Only a show re-syncs the controls; hiding leaves them unchanged.
                if (Visible == false)
                    return;

                // Pulls values back from _WorldOptions, which AdvancedSetupWindow may have changed
                // through the shared reference.
                _KnameBox.Text = _WorldOptions.KingdomName;
                // A SizeX that no case covers leaves the combo selection as it was.
                switch (_WorldOptions.SizeX)
                {
                    case 1: comboBox.ItemIndex = 0; break;
                    case 3: comboBox.ItemIndex = 1; break;
                    case 6: comboBox.ItemIndex = 2; break;
                    case 9: comboBox.ItemIndex = 3; break;
                    case 12: comboBox.ItemIndex = 4; break;
                    case 15: comboBox.ItemIndex = 5; break;
                }
                switch (_WorldOptions.DifficultySettings.Difficulty)
                {
                    case GameMode.Peaceful: difficultyBox.ItemIndex = 0; break;
                    case GameMode.Easy: difficultyBox.ItemIndex = 1; break;
                    case GameMode.Normal: difficultyBox.ItemIndex = 2; break;
                    case GameMode.Hard: difficultyBox.ItemIndex = 3; break;
                    case GameMode.SuddenDeath: difficultyBox.ItemIndex = 4; break;
                    // Custom has no list entry, so its text is shown instead of selecting an
                    // index.
                    case GameMode.Custom: difficultyBox.Text = Strings.Custom; break;
                }
            });
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Disposes the instance of NewGameWindow class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Removing the DeviceReset handler stops the graphics device from keeping this window
            // alive. A new delegate to the same instance method compares equal, so the unsubscribe
            // matches the earlier subscribe.
            if (disposing)
            {
                // remove the event
                GnomanEmpire.Instance.Graphics.DeviceReset -= new System.EventHandler<System.EventArgs>(OnDeviceReset);

                _Panel = null;
            }
        }
        #endregion

        #region Private Methods
        private Button CreateButton(string text)
        {
            Button result = new Button(Manager);
            result.Init();
            // Positioned at the current cursor; the cursor then advances by the button height plus
            // 10.
            result.Top = _Panel.Height;
            result.Width = _Panel.Width;
            result.Margins = new Controls.Margins(2, 0, 2, 5);
            result.Text = text;
            _Panel.Height += result.Height + 10;
            return result;
        }

        private Label CreateLabel(string text)
        {
            Label result = new Label(Manager);
            result.Init();
            result.Margins = new Controls.Margins(5, 0, 3, 5);
            // Top is the cursor plus the 3-pixel top margin, and the cursor then advances by the
            // label height plus the 5-pixel bottom margin.
            result.Top = _Panel.Height + result.Margins.Top;
            result.Left = result.Margins.Left;
            result.Width = _Panel.Width;
            result.Text = text;
            _Panel.Height += result.Height + result.Margins.Bottom;
            return result;
        }

        private void Positionate()
        {
            // Centres the panel; for example, a 1280-wide screen and the 480-wide panel give Left
            // = 400.
            _Panel.Left = (Width - _Panel.Width) / 2;
            _Panel.Top = (Height - _Panel.Height) / 2;
        }

        private void OnDeviceReset(object sender, System.EventArgs e)
        {
            // Re-reads the screen size after a device reset, so that both the full-screen backdrop
            // and the centring follow a resolution change.
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            this.Positionate();
        }
        #endregion
    }
}
