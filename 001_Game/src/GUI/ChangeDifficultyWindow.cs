/*
 * Builds a window that edits a copy of the world's difficulty settings. Each control writes into
 * that copy, and only Reset World applies it, through ChangeDifficulty, once the confirmation
 * dialog reports Change.
 */
using System;
using System.Collections.Generic;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
    /// <summary>
    /// Window to change the game difficulty.
    /// </summary>
    public sealed class ChangeDifficultyWindow : Window
    {
        private DifficultySetting mSettings;

        // Custom controls.
        private List<CheckBox> mOptions;

        public ChangeDifficultyWindow ( Manager manager ) : base(manager)
        {
            Init();

            Text = A.StringPool.GetString(unchecked((int)0x74E3F2CA) /* Change Difficulty */ );
            Height = 400;
            Shadow = true;
            Icon = null;
            Resizable = false;

            // Make a copy so we can cancel changes, without that we can't easily restore.
            mSettings = new DifficultySetting(GnomanEmpire.Instance.World.DifficultySettings.Difficulty);


            // Must run after mSettings is set, since every control reads its starting value from
            // it.
            InitializeComponent();
        }

        /// <summary>
        /// Track bars store value v as (v+1)/100, so 99 means 1.0; picking a preset reloads all
        /// controls from mSettings.
        /// </summary>
        private void InitializeComponent()
        {
            RaisedPanel cInnerPnl = new RaisedPanel(Manager);
            cInnerPnl.Init();
            Width = 200 + ClientMargins.Horizontal + cInnerPnl.Margins.Horizontal;
            Center();


            // OK and Cancel
            Button cCancelBtn = new Button(Manager);
            cCancelBtn.Init();
            cCancelBtn.Anchor = Anchors.Left | Anchors.Bottom;
            cCancelBtn.Left = cCancelBtn.Margins.Left;
            cCancelBtn.Top = ClientHeight - cCancelBtn.Height - cCancelBtn.Margins.Bottom;
            cCancelBtn.Click += delegate
            {
                GnomanEmpire.Instance.GuiManager.HUD.PopActiveWindow();
            };
            cCancelBtn.Text = A.StringPool.GetString(unchecked((int)0x92F6C113) /* Cancel */ );
            Add(cCancelBtn);

            Button cResetWorldBtn = new Button(Manager);
            cResetWorldBtn.Init();
            cResetWorldBtn.Anchor = Anchors.Right | Anchors.Bottom;
            cResetWorldBtn.Left = ClientWidth - cResetWorldBtn.Width - cResetWorldBtn.Margins.Right;
            cResetWorldBtn.Top = cCancelBtn.Top;
            cResetWorldBtn.Click += delegate
            {
                ChangeDifficultyDialog cPrompt = new ChangeDifficultyDialog(Manager);

                cPrompt.ShowModal();
                cPrompt.Closing += delegate ( object cOkSender, WindowClosingEventArgs cOkArgs )
                {
                    if (cPrompt.Change)
                    {
                        GnomanEmpire.Instance.World.DifficultySettings.ChangeDifficulty(mSettings);
                        GnomanEmpire.Instance.GuiManager.HUD.PopActiveWindow();
                    }
                };
            };
            cResetWorldBtn.Text = A.StringPool.GetString(unchecked((int)0x4B1C5BE9) /* Reset World */ );
            Add(cResetWorldBtn);

            // Settings panel.
            cInnerPnl.Anchor = Anchors.All;
            cInnerPnl.Left = cInnerPnl.Margins.Left;
            cInnerPnl.Top = cInnerPnl.Margins.Top;
            cInnerPnl.Width = ClientWidth - cInnerPnl.Margins.Horizontal;
            cInnerPnl.Height = (ClientHeight - cInnerPnl.Margins.Vertical) - cCancelBtn.Height - cCancelBtn.Margins.Top;
            Add(cInnerPnl);

            // Difficulties
            Label cDifficultyLbl = new Label(Manager);
            cDifficultyLbl.Init();
            cDifficultyLbl.Width = 130;
            cDifficultyLbl.Margins = new Margins(2);
            cDifficultyLbl.Top = cDifficultyLbl.Margins.Top;
            cDifficultyLbl.Left = cDifficultyLbl.Margins.Left;
            cDifficultyLbl.Text = A.StringPool.GetString(unchecked((int)0x4D08BD8A) /* Difficulty: */ );
            cInnerPnl.Add(cDifficultyLbl);

            ComboBox cDifficulty = new ComboBox(Manager);
            cDifficulty.Init();
            cDifficulty.Left = cDifficultyLbl.Left + cDifficultyLbl.Width + cDifficultyLbl.Margins.Right + cDifficulty.Margins.Left;
            cDifficulty.Width = 200;
            cDifficulty.Top = cDifficultyLbl.Top;
            cDifficulty.Items.AddRange(new string[] {
                A.StringPool.GetString(unchecked((int)0x028F857D) /* Easy */ ),
                A.StringPool.GetString(unchecked((int)0xE02458F1) /* Normal */ ), 
                A.StringPool.GetString(unchecked((int)0xCD73E0C1) /* Hard */ ),
                A.StringPool.GetString(unchecked((int)0x4A0C6E17) /* Sudden Death */ )
            });

            switch (mSettings.Difficulty)
            {
                case GameMode.Easy:         cDifficulty.ItemIndex = 0; break;
                case GameMode.Normal:       cDifficulty.ItemIndex = 1; break;
                case GameMode.Hard:         cDifficulty.ItemIndex = 2; break;
                case GameMode.SuddenDeath:  cDifficulty.ItemIndex = 3; break;
                case GameMode.Custom:
                    cDifficulty.Text = A.StringPool.GetString(unchecked((int)0x9B75BF8B) /* Custom Settings */ );
                    break;
            }

            cInnerPnl.Add(cDifficulty);

            // Enemy Strength
            Label cEnemyStrengthLbl = new Label(Manager);
            cEnemyStrengthLbl.Init();
            cEnemyStrengthLbl.Width = 130;
            cEnemyStrengthLbl.Margins = new Margins(2);
            cEnemyStrengthLbl.Top = cDifficultyLbl.Top + cDifficultyLbl.Height + cDifficultyLbl.Margins.Bottom;
            cEnemyStrengthLbl.Left = cDifficultyLbl.Left;
            cEnemyStrengthLbl.Text = A.StringPool.GetString(unchecked((int)0x4FCC1F9B) /* Enemy Strength: */ );
            cEnemyStrengthLbl.ToolTip.Text = A.StringPool.GetString(unchecked((int)0x8662F3CC) /* Controls the size of enemy groups. */ );
            cInnerPnl.Add(cEnemyStrengthLbl);

            TrackBar cEnemyStrengthBar = new TrackBar(Manager);
            cEnemyStrengthBar.Init();
            cEnemyStrengthBar.Left = cEnemyStrengthLbl.Left + cEnemyStrengthLbl.Width + cEnemyStrengthLbl.Margins.Right + cEnemyStrengthBar.Margins.Left;
            cEnemyStrengthBar.Width = 200;
            cEnemyStrengthBar.Top = cEnemyStrengthLbl.Top;
            cEnemyStrengthBar.ToolTip.Text = A.StringPool.GetString(unchecked((int)0x8662F3CC) /* Controls the size of enemy groups. */ );
            cEnemyStrengthBar.ValueChanged += delegate
            {
                float cStrength = (cEnemyStrengthBar.Value + 1) / 100f;

                mSettings.EnemyStrength = cStrength;
                if ( mSettings.Difficulty == GameMode.Easy )
                    cDifficulty.Text = A.StringPool.GetString(unchecked((int)0x9B75BF8B) /* Custom Settings */ );
                
                cEnemyStrengthLbl.Text = A.StringPool.GetString(unchecked((int)0x4FCC1F9B) /* Enemy Strength: */ ) + cStrength.ToString();
            };
            cEnemyStrengthBar.Range = 200;
            cEnemyStrengthBar.Value = (int)(mSettings.EnemyStrength * 100f - 1);
            cEnemyStrengthBar.StepSize = 10;
            cInnerPnl.Add(cEnemyStrengthBar);

            // Attack Rate
            Label cAttackRateLbl = new Label(Manager);
            cAttackRateLbl.Init();
            cAttackRateLbl.Width = 130;
            cAttackRateLbl.Margins = new Margins(2);
            cAttackRateLbl.Top = cEnemyStrengthLbl.Top + cEnemyStrengthLbl.Height + cEnemyStrengthLbl.Margins.Bottom;
            cAttackRateLbl.Left = cDifficultyLbl.Left;
            cAttackRateLbl.Text = A.StringPool.GetString(unchecked((int)0x6930BAA7) /* Attack Rate: */ );
            cAttackRateLbl.ToolTip.Text = A.StringPool.GetString(unchecked((int)0x2F1DFA38) /* Controls the frequency of enemy raids. */ );
            cInnerPnl.Add(cAttackRateLbl);

            TrackBar cAttackRateBar = new TrackBar(Manager);
            cAttackRateBar.Init();
            cAttackRateBar.Left = cAttackRateLbl.Left + cAttackRateLbl.Width + cAttackRateLbl.Margins.Right + cAttackRateBar.Margins.Left;
            cAttackRateBar.Width = 200;
            cAttackRateBar.Top = cAttackRateLbl.Top;
            cAttackRateBar.ToolTip.Text = A.StringPool.GetString(unchecked((int)0x2F1DFA38) /* Controls the frequency of enemy raids. */ );
            cAttackRateBar.ValueChanged += delegate
            {
                float cRate = (cAttackRateBar.Value + 1) / 100f;

                mSettings.AttackRate =cRate;
                if ( mSettings.Difficulty == GameMode.Easy )
                    cDifficulty.Text = A.StringPool.GetString(unchecked((int)0x9B75BF8B) /* Custom Settings */ );

                cAttackRateLbl.Text = A.StringPool.GetString(unchecked((int)0x6930BAA7) /* Attack Rate: */ ) + cRate.ToString();
            };
            cAttackRateBar.Range = 200;
            cAttackRateBar.Value = (int)(mSettings.AttackRate * 100f - 1);
            cAttackRateBar.StepSize = 10;
            cInnerPnl.Add(cAttackRateBar);

            // Attack Size
            Label cAttackSizeLbl = new Label(Manager);
            cAttackSizeLbl.Init();
            cAttackSizeLbl.Width = 130;
            cAttackSizeLbl.Margins = new Margins(2);
            cAttackSizeLbl.Top = cAttackRateLbl.Top + cAttackRateLbl.Height + cAttackRateLbl.Margins.Bottom;
            cAttackSizeLbl.Left = cDifficultyLbl.Left;
            cAttackSizeLbl.Text = A.StringPool.GetString(unchecked((int)0x1F992A68) /* Attack Size: */ );
            cAttackSizeLbl.ToolTip.Text = A.StringPool.GetString(unchecked((int)0xFE1A8782) /* Controls the frequency of enemy raids. */ );
            cInnerPnl.Add(cAttackSizeLbl);

            TrackBar cAttackSizeBar = new TrackBar(Manager);
            cAttackSizeBar.Init();
            cAttackSizeBar.Left = cAttackSizeLbl.Left + cAttackSizeLbl.Width + cAttackSizeLbl.Margins.Right + cAttackSizeBar.Margins.Left;
            cAttackSizeBar.Width = 200;
            cAttackSizeBar.Top = cAttackSizeLbl.Top;
            cAttackSizeBar.ToolTip.Text = A.StringPool.GetString(unchecked((int)0xFE1A8782) /* Controls the frequency of enemy raids. */ );
            cAttackSizeBar.ValueChanged += delegate
            {
                float cSize = (cAttackSizeBar.Value + 1) / 100f;

                mSettings.AttackSize = cSize;
                if ( mSettings.Difficulty == GameMode.Easy )
                    cDifficulty.Text = A.StringPool.GetString(unchecked((int)0x9B75BF8B) /* Custom Settings */ );

                cAttackSizeLbl.Text = A.StringPool.GetString(unchecked((int)0x1F992A68) /* Attack Size: */ ) + cSize.ToString();
            };
            cAttackSizeBar.Range = 200;
            cAttackSizeBar.Value = (int)(mSettings.AttackSize * 100f - 1);
            cAttackSizeBar.StepSize = 10;
            cInnerPnl.Add(cAttackSizeBar);

            // Increase Over Time
            CheckBox cIncreaseOverTime = new CheckBox(Manager);
            cIncreaseOverTime.Init();
            cIncreaseOverTime.Width = 194;
            cIncreaseOverTime.Left = cAttackSizeLbl.Left;
            cIncreaseOverTime.Top = cAttackSizeLbl.Top + cAttackSizeLbl.Height + cAttackSizeLbl.Margins.Bottom;
            cIncreaseOverTime.Text = A.StringPool.GetString(unchecked((int)0x82389A29) /* Increase over time */ );
            cIncreaseOverTime.ToolTip.Text = A.StringPool.GetString(unchecked((int)0x7C6791E8) /* If checked, enemy strength, attack rate, and attack size are reduced, and increased  */
                                                                        /* at various points throughout the first year of gameplay until their current values are reached. */ );
            cIncreaseOverTime.Checked = mSettings.IncreaseOverTime;
            cIncreaseOverTime.CheckedChanged += delegate
            {
                mSettings.IncreaseOverTime = cIncreaseOverTime.Checked;
                if ( mSettings.Difficulty == GameMode.Easy )
                    cDifficulty.Text = A.StringPool.GetString(unchecked((int)0x9B75BF8B) /* Custom Settings */ );
            };
            cInnerPnl.Add(cIncreaseOverTime);

            // Allow Goblin Tunneler
            CheckBox cAllowGoblinTunneler = new CheckBox(Manager);
            cAllowGoblinTunneler.Init();
            cAllowGoblinTunneler.Width = 200;
            cAllowGoblinTunneler.Left = cIncreaseOverTime.Left;
            cAllowGoblinTunneler.Top = cIncreaseOverTime.Top + cIncreaseOverTime.Height + cIncreaseOverTime.Margins.Bottom;
            cAllowGoblinTunneler.Text = A.StringPool.GetString(unchecked((int)0x9F592E89) /* Goblin Tunnelers allowed */ );
            cAllowGoblinTunneler.ToolTip.Text = A.StringPool.GetString(unchecked((int)0x2BA15FB6) /* If checked, species with race code \"GT\" are allowed */
                                                                           /* as a candidate for the \"Goblin Tunneler\" enemy group type.  */
                                                                           /* If unchecked, they will not. */ );
            cAllowGoblinTunneler.Checked = ((mSettings.DisallowGoblinTunneler ? 1 : 0) == 0);
            cAllowGoblinTunneler.CheckedChanged += delegate
            {
                mSettings.DisallowGoblinTunneler = ((cAllowGoblinTunneler.Checked ? 1 : 0) == 0);
                if ( mSettings.Difficulty == GameMode.Easy )
                    cDifficulty.Text = A.StringPool.GetString(unchecked((int)0x9B75BF8B) /* Custom Settings */ );
            };
            cInnerPnl.Add(cAllowGoblinTunneler);

            // Panel for enemy race types
            LoweredPanel cListPanel = new LoweredPanel(Manager);
            cListPanel.Init();
            cListPanel.Anchor = Anchors.All;
            cListPanel.Left = cIncreaseOverTime.Left;
            cListPanel.Top = cAllowGoblinTunneler.Top + cAllowGoblinTunneler.Height + cAllowGoblinTunneler.Margins.Bottom + cListPanel.Margins.Top;
            cListPanel.Width = cInnerPnl.ClientWidth - cListPanel.Left - cListPanel.Margins.Right;
            cListPanel.Height = cInnerPnl.ClientHeight - cListPanel.Top - cListPanel.Margins.Bottom;
            cListPanel.AutoScroll = true;
            cListPanel.HorizontalScrollBarEnabled = false;
            cInnerPnl.Add(cListPanel);

            // Enemy Race types
            int cTop = 2;
            mOptions = new List<CheckBox>();

            NewGameSettings cGameConfig = GnomanEmpire.Instance.GameDefs.NewGameSettings;
            foreach (NewGameSettings.EnemyRaceGroup cEnemyType in cGameConfig.EnemyRaceOptions)
            {
                CheckBox cRaceGroup = new CheckBox(Manager);
                cRaceGroup.Init();
                cRaceGroup.Width = 200;
                cRaceGroup.Left = cRaceGroup.Margins.Left;
                cRaceGroup.Top = cTop;
                cRaceGroup.Text = cEnemyType.Name;
                cRaceGroup.Checked = mSettings.IsRaceAllowed(cEnemyType.RaceIDs[0]);
                cRaceGroup.Tag = cEnemyType.RaceIDs;
                cRaceGroup.CheckedChanged += delegate
                {
                    List<string> cRaceIDs = cRaceGroup.Tag as List<string>;

                    // Update all of the race IDs in this grouping.
                    foreach (string cRaceID in cRaceIDs)
                        mSettings.AllowRace(cRaceID, cRaceGroup.Checked);

                    if ( mSettings.Difficulty == GameMode.Easy )
                        cDifficulty.Text = A.StringPool.GetString(unchecked((int)0x9B75BF8B) /* Custom Settings */ );
                };

                cListPanel.Add(cRaceGroup);
                mOptions.Add(cRaceGroup);

                cTop = cRaceGroup.Top + cRaceGroup.Height + cRaceGroup.Margins.Bottom;
            }

            cDifficulty.ItemIndexChanged += delegate
            {
                switch (cDifficulty.ItemIndex)
                {
                    case 0: mSettings.SetDifficulty(GameMode.Easy); break;
                    case 1: mSettings.SetDifficulty(GameMode.Normal); break;
                    case 2: mSettings.SetDifficulty(GameMode.Hard); break;
                    case 3: mSettings.SetDifficulty(GameMode.SuddenDeath); break;
                }

                // Update controls.
                cEnemyStrengthBar.Value = (int)(mSettings.RawEnemyStrength * 100f - 1);
                cAttackRateBar.Value = (int)(mSettings.AttackRate * 100f - 1);
                cAttackSizeBar.Value = (int)(mSettings.AttackSize * 100f - 1);
                cIncreaseOverTime.Checked = mSettings.IncreaseOverTime;
                cAllowGoblinTunneler.Checked = ((mSettings.DisallowGoblinTunneler ? 1 : 0) == 0);
                for (int i = 0; i < cGameConfig.EnemyRaceOptions.Count; i++)
                    mOptions[i].Checked = mSettings.IsRaceAllowed(cGameConfig.EnemyRaceOptions[i].RaceIDs[0]);
            };

            GnomanEmpire.Instance.GuiManager.Add(this);
        }
    }
}
