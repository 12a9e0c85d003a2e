/*
 * Builds the advanced new-world setup screen: a full-screen transparent panel that centres one
 * raised panel of controls for naming the kingdom, sizing, seeding and offsetting the world,
 * picking a mod folder, tuning terrain noise and setting difficulty and enemy races. Every control
 * starts from the passed CreateWorldOptions and writes each edit straight back through an
 * anonymous handler, so the options object always reflects the screen and the buttons can hand it
 * on without a separate collect step. Changing the game mode reapplies a preset and then pushes
 * the new DifficultySettings values back into the dependent controls. Mod folders come from the
 * subscribed items reported by SteamManager plus the local ModFolders directory, and their display
 * names are read from each folder's optional itemInfo.txt. The window adds itself to the GUI
 * manager, recentres on DeviceReset and removes that subscription on Dispose.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;
using GameLibrary;
using System.IO;
using EventArgs = Game.GUI.Controls.EventArgs;
using EventHandler = Game.GUI.Controls.EventHandler;

#endregion

namespace Game.GUI
{
    /// <summary>
    /// Full-screen host panel whose only direct child is topPanel; all setup controls live inside
    /// topPanel and are positioned relative to one another in the constructor.
    /// </summary>
    public sealed class AdvancedSetupWindow : Panel
    {
        // Private Client Variables

        #region Private Client Variables

        Panel topPanel;

        /// <summary>
        /// The options being edited; the control handlers mutate it in place, and Start World,
        /// Preview World and Make Default all work on this same object.
        /// </summary>
        CreateWorldOptions options;
        /// <summary>
        /// One checkbox per enemy race group, in the same order as
        /// NewGameSettings.EnemyRaceOptions, so index i of this list matches group i when the mode
        /// handler refreshes them.
        /// </summary>
        List<CheckBox> raceChecks;

        #endregion

        #region Public Constructors

		/// <summary>
		/// Builds every control in one pass; later controls take their Top or Left from controls
		/// already placed, and several handlers capture controls declared earlier, so the order of
		/// the blocks matters.
		/// </summary>
		public AdvancedSetupWindow( Manager manager, CreateWorldOptions worldOptions )
			: base( manager )
		{
            Init();

            // The host covers the whole screen so topPanel can be centred in it by OnWindowResize.
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            Color = Color.Transparent;

            // Fixed 500 by 600 panel; the world offset width and the button row both assume these
            // sizes.
            topPanel = new RaisedPanel(Manager);
            topPanel.Width = 500;
            topPanel.Height = 600;
            Add(topPanel);

            options = worldOptions;

            Label kingdomLabel = new Label(Manager);
            kingdomLabel.Init();

            kingdomLabel.Margins = new Margins(5, 5, 5, 5);
            kingdomLabel.Top = kingdomLabel.Margins.Top;
            kingdomLabel.Left = kingdomLabel.Margins.Left;
            kingdomLabel.Text = Strings.KingdomName + ": ";
            kingdomLabel.Width = 50;
            topPanel.Add(kingdomLabel);

            TextBox kingdomBox = new TextBox(Manager);
            kingdomBox.Init();
            // Places the box just right of the label: label left plus its width plus both margins,
            // for example 5 + 50 + 5 plus the box's own left margin.
            kingdomBox.Left = kingdomLabel.Left + kingdomLabel.Width + kingdomLabel.Margins.Right + kingdomBox.Margins.Left;
            kingdomBox.Top = kingdomLabel.Top;
            kingdomBox.Width = 100;
            kingdomBox.Text = options.KingdomName;
            // Writes the box's text back so options holds exactly what is shown, even before the
            // user types anything.
            options.KingdomName = kingdomBox.Text;
            kingdomBox.TextChanged += delegate(object sender, EventArgs e)
            {
                options.KingdomName = kingdomBox.Text;
            };
            topPanel.Add(kingdomBox);

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            List<FactionDef> playerFactions = gameDefs.GetPlayerFactions();
            // Random kingdom names always use the language of the first player faction, so
            // GetPlayerFactions must return at least one faction.
            string factionLangID = playerFactions[0].LanguageID;

            Button factionRandomBtn = new Button(Manager);
            factionRandomBtn.Init();
            factionRandomBtn.Width = 60;
            // Centres the button horizontally under the kingdom box: a 100-wide box and 60-wide
            // button give an inset of 20.
            factionRandomBtn.Left = kingdomBox.Left + (kingdomBox.Width - factionRandomBtn.Width) / 2;
            factionRandomBtn.Top = kingdomLabel.Top + kingdomLabel.Height + 10;
            factionRandomBtn.Text = Strings.Random;
            // Fills the box with a generated name and stores it; options.KingdomName is set
            // directly here as well as through the TextChanged handler.
            factionRandomBtn.Click += delegate(object sender, EventArgs e)
            {
                kingdomBox.Text = gameDefs.LanguageSettings.RandomFactionName(factionLangID);
                options.KingdomName = kingdomBox.Text;
            };
            topPanel.Add(factionRandomBtn);

            Label worldSizeLabel = new Label(Manager);
            worldSizeLabel.Init();
            worldSizeLabel.Width = 50;
            worldSizeLabel.Margins = new Margins(5, 5, 5, 5);
            // Starts the next row below the random button, leaving its height, the label's top
            // margin and 10 extra pixels of gap.
            worldSizeLabel.Top = factionRandomBtn.Top + factionRandomBtn.Height + worldSizeLabel.Margins.Top + 10;
            worldSizeLabel.Left = worldSizeLabel.Margins.Left;
            worldSizeLabel.Text = Strings.World_size + ": ";
            topPanel.Add(worldSizeLabel);

            #region World Sizes
            ComboBox worldSize = new Game.GUI.Controls.ComboBox(Manager);
            worldSize.Init();
            worldSize.Left = worldSizeLabel.Left + worldSizeLabel.Width + worldSizeLabel.Margins.Right + worldSize.Margins.Left;
            worldSize.Width = 110;
            worldSize.Top = worldSizeLabel.Top;
            worldSize.MaxItems = 5;
            worldSize.Items.AddRange(new string[] { Strings.Tiny, Strings.Small, Strings.Moderate, Strings.Large, Strings.Huge });
            // Maps the chosen size entry to square world dimensions, for example Moderate at index
            // 2 gives 192 by 192; SizeX and SizeY are always set equal.
            worldSize.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                switch (worldSize.ItemIndex)
                {
                    case 0:
                        options.SizeX = 64;
                        options.SizeY = 64;
                        break;
                    case 1:
                        options.SizeX = 128;
                        options.SizeY = 128;
                        break;
                    case 2:
                        options.SizeX = 192;
                        options.SizeY = 192;
                        break;
                    case 3:
                        options.SizeX = 256;
                        options.SizeY = 256;
                        break;
                    case 4:
                        options.SizeX = 384;
                        options.SizeY = 384;
                        break;
                    case 5:
                        options.SizeX = 512;
                        options.SizeY = 512;
                        break;
                }
            };
            // Preselects the entry from SizeX alone; this handler is attached first, so the
            // assignment also writes the matching size back through it. A SizeX not in the table
            // leaves nothing selected and options unchanged.
            switch (options.SizeX)
            {
                case 64:
                    worldSize.ItemIndex = 0;
                    break;
                case 128:
                    worldSize.ItemIndex = 1;
                    break;
                case 192:
                    worldSize.ItemIndex = 2;
                    break;
                case 256:
                    worldSize.ItemIndex = 3;
                    break;
                case 384:
                    worldSize.ItemIndex = 4;
                    break;
                case 512:
                    worldSize.ItemIndex = 5;
                    break;
            }
            topPanel.Add(worldSize);
            #endregion

            Label worldSeedLabel = new Label(Manager);
            worldSeedLabel.Init();
            worldSeedLabel.Width = 50;
            worldSeedLabel.Margins = new Margins(5, 5, 5, 5);
            worldSeedLabel.Top = worldSizeLabel.Top + worldSizeLabel.Height + worldSizeLabel.Margins.Bottom;
            worldSeedLabel.Left = worldSeedLabel.Margins.Left;
            worldSeedLabel.Text = Strings.World_seed + ": ";
            topPanel.Add(worldSeedLabel);

            TextBox worldSeedBox = new TextBox(Manager);
            worldSeedBox.Init();
            worldSeedBox.Left = worldSeedLabel.Left + worldSeedLabel.Width + worldSeedLabel.Margins.Right + worldSeedBox.Margins.Left;
            worldSeedBox.Width = 137;
            worldSeedBox.Top = worldSeedLabel.Top;
            worldSeedBox.Text = options.Seed.ToString();
            // Keeps options.Seed in step with the box: a valid unsigned number is stored, an empty
            // box means seed 0, and anything else is replaced by the last stored seed.
            worldSeedBox.TextChanged += delegate(object sender, EventArgs e)
            {
                uint seed;
                if (uint.TryParse(worldSeedBox.Text, out seed))
                {
                    options.Seed = seed;
                }
                else if (worldSeedBox.Text == "")
                {
                    options.Seed = 0;
                }
                else
                {
                    // Typing "12a" after "12" fails to parse, so the text reverts to "12"; the
                    // revert raises TextChanged again with parseable text and ends there.
                    worldSeedBox.Text = options.Seed.ToString();
                }
            };
            topPanel.Add(worldSeedBox);

            Label worldOffsetLabel = new Label(Manager);
            worldOffsetLabel.Init();
            worldOffsetLabel.Width = 50;
            worldOffsetLabel.Margins = new Margins(5, 5, 5, 5);
            worldOffsetLabel.Top = worldSeedLabel.Top + worldSeedLabel.Height + worldSeedLabel.Margins.Bottom;
            worldOffsetLabel.Left = worldOffsetLabel.Margins.Left;
            worldOffsetLabel.Text = Strings.World_offset + ": ";
            topPanel.Add(worldOffsetLabel);

            TextBox worldOffset = new TextBox(Manager);
            worldOffset.Init();
            worldOffset.Left = worldOffsetLabel.Left + worldOffsetLabel.Width + worldOffsetLabel.Margins.Right + worldOffset.Margins.Left;
            // Splits the fixed 500-pixel panel width between the X and Y offset boxes, minus the
            // box margins, so the two fit side by side on one row.
            worldOffset.Width = (500 - worldOffset.Margins.Horizontal) / 2;
            worldOffset.Top = worldOffsetLabel.Top;
            worldOffset.Text = options.OffsetX.ToString();
            // Same parse, empty-means-zero and revert scheme as the seed box, but with a signed
            // int so negative offsets can be stored.
            worldOffset.TextChanged += delegate(object sender, EventArgs e)
            {
                int offset;
                if (int.TryParse(worldOffset.Text, out offset))
                {
                    options.OffsetX = offset;
                }
                else if (worldOffset.Text == "")
                {
                    options.OffsetX = 0;
                }
                else
                {
                    worldOffset.Text = options.OffsetX.ToString();
                }
            };
            topPanel.Add(worldOffset);

            TextBox worldOffsetY = new TextBox(Manager);
            worldOffsetY.Init();
            // The Y box sits directly right of the X box with the same width and row.
            worldOffsetY.Left = worldOffset.Left + worldOffset.Width + worldOffset.Margins.Right + worldOffsetY.Margins.Left;
            worldOffsetY.Width = worldOffset.Width;
            worldOffsetY.Top = worldOffsetLabel.Top;
            worldOffsetY.Text = options.OffsetY.ToString();
            worldOffsetY.TextChanged += delegate(object sender, EventArgs e)
            {
                int offset;
                if (int.TryParse(worldOffsetY.Text, out offset))
                {
                    options.OffsetY = offset;
                }
                else if (worldOffsetY.Text == "")
                {
                    options.OffsetY = 0;
                }
                else
                {
                    worldOffsetY.Text = options.OffsetY.ToString();
                }
            };
            topPanel.Add(worldOffsetY);


            /*
             * Setup World Mods
             */
            Label modPackLabel = new Label(Manager);
            modPackLabel.Init();
            modPackLabel.Width = 50;
            modPackLabel.Margins = new Margins(5, 5, 5, 5);
            modPackLabel.Top = worldOffsetLabel.Top + worldOffsetLabel.Height + worldOffsetLabel.Margins.Bottom;
            modPackLabel.Left = modPackLabel.Margins.Left;
            modPackLabel.Text = Strings.World_mods + ": ";
            topPanel.Add(modPackLabel);
            ComboBox modPackBox = new ComboBox(Manager);
            modPackBox.Init();
            modPackBox.Left = modPackLabel.Left + modPackLabel.Width + modPackLabel.Margins.Right + modPackBox.Margins.Left;
            modPackBox.Width = 200;
            modPackBox.Top = modPackLabel.Top;

            // Item i of the combo box corresponds to modFolders[i], because exactly one item is
            // added per folder in list order; the selection handler relies on that.
            List<ModFolderItem> modFolders = appendAllItemFiles();
            foreach (ModFolderItem folder in modFolders)
            {
                // Display text falls back in turn: the name from itemInfo.txt, then the numeric
                // item ID, then the raw path.
                if (folder.Name != "")
                    modPackBox.Items.Add(new Game.GUI.Controls.ListItem(folder.Name, folder.Description));
                else if (folder.ID != 0)
                    modPackBox.Items.Add(new Game.GUI.Controls.ListItem(folder.ID.ToString(), folder.Description));
                else
                    modPackBox.Items.Add(new Game.GUI.Controls.ListItem( folder.Path, folder.Description ));
            }

            // Preselects the folder whose path matches the stored ModFolder; with no match nothing
            // is selected and options keep their current folder. The default entry has an empty
            // path.
            for (int i = 0; i < modFolders.Count; ++i)
            {
                if (options.ModFolder == modFolders[i].Path)
                {
                    modPackBox.ItemIndex = i;
                    break;
                }
            }
            // Attached only after the initial ItemIndex is set, so that assignment cannot reach
            // this handler.
            modPackBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                // The bounds check ignores a cleared selection such as -1; the path and item ID
                // are then copied together so they always describe the same folder.
                if (modPackBox.ItemIndex >= 0 && modPackBox.ItemIndex < modFolders.Count)
                {
                    options.ModFolder = modFolders[modPackBox.ItemIndex].Path;
                    options.WorkshopItemID = modFolders[modPackBox.ItemIndex].ID;
                }
            };
            topPanel.Add(modPackBox);
            /*
             * /EO
             * Setup World Mods
             */
            

            Label terrainLabel = new Game.GUI.Controls.Label(Manager);
            terrainLabel.Init();
            
            terrainLabel.Width = 50;
            terrainLabel.Margins = new Margins(5, 5, 5, 5);
            // Terrain rows are stacked: a title label, a sub-label indented 15 pixels on the same
            // line, then a trackbar below them.
            terrainLabel.Top = modPackLabel.Top + modPackLabel.Height + modPackLabel.Margins.Bottom;
            terrainLabel.Left = terrainLabel.Margins.Left;
            terrainLabel.Text = Strings.Terrain;
            terrainLabel.Alignment = global::Game.GUI.Controls.Alignment.MiddleLeft;
            terrainLabel.Height = 20;
            topPanel.Add(terrainLabel);

            Label terrainHeightLabel = new Label(Manager);
            terrainHeightLabel.Init();
            terrainHeightLabel.Width = 50;
            terrainHeightLabel.Margins = new Margins(0, 5, 5, 5);
            terrainHeightLabel.Top = terrainLabel.Top;
            terrainHeightLabel.Left = terrainLabel.Left + 15;
            terrainHeightLabel.Text = Strings.Height;
            terrainHeightLabel.Alignment = global::Game.GUI.Controls.Alignment.MiddleLeft;
            terrainHeightLabel.Height = 20;
            topPanel.Add(terrainHeightLabel);

            TrackBar terrainHeightValue = new TrackBar(Manager);
            terrainHeightValue.Init();
            terrainHeightValue.Left = terrainHeightValue.Margins.Left;
            terrainHeightValue.Width = 200;
            terrainHeightValue.Top = terrainLabel.Top + terrainLabel.Height;
            terrainHeightValue.Range = 100;
            // Height is stored as a fraction and shown as a percentage step: a GroundHeight of
            // 0.45 becomes trackbar value 45.
            terrainHeightValue.Value = (int)(options.GroundHeight * 100);
            terrainHeightValue.StepSize = 1;
            terrainHeightValue.ValueChanged += delegate(object sender, EventArgs e)
            {
                // Converts back to a fraction; value 45 gives 0.45, so each trackbar step is 0.01.
                options.GroundHeight = (float)terrainHeightValue.Value / 100;
            };
            topPanel.Add(terrainHeightValue);

            Label terrainFrequencyTitle = new Label(Manager);
            terrainFrequencyTitle.Init();
            terrainFrequencyTitle.Width = 50;
            terrainFrequencyTitle.Margins = new Margins(5, 5, 5, 5);
            terrainFrequencyTitle.Top = terrainHeightValue.Top + terrainHeightValue.Height + terrainHeightValue.Margins.Bottom;
            terrainFrequencyTitle.Left = terrainFrequencyTitle.Margins.Left;
            terrainFrequencyTitle.Text = Strings.Frequency;
            terrainFrequencyTitle.Alignment = global::Game.GUI.Controls.Alignment.MiddleLeft;
            terrainFrequencyTitle.Height = 20;
            topPanel.Add(terrainFrequencyTitle);

            Label terrainFrequencyLabel = new Label(Manager);
            terrainFrequencyLabel.Init();
            terrainFrequencyLabel.Width = 50;
            terrainFrequencyLabel.Margins = new Margins(0, 5, 5, 5);
            terrainFrequencyLabel.Top = terrainFrequencyTitle.Top;
            terrainFrequencyLabel.Left = terrainFrequencyTitle.Left + 15;
            terrainFrequencyLabel.Text = Strings.Coarseness;
            terrainFrequencyLabel.Alignment = global::Game.GUI.Controls.Alignment.MiddleLeft;
            terrainFrequencyLabel.Height = 20;
            topPanel.Add(terrainFrequencyLabel);

            TrackBar terrainFrequencyValue = new TrackBar(Manager);
            terrainFrequencyValue.Init();
            terrainFrequencyValue.Left = terrainFrequencyValue.Margins.Left;
            terrainFrequencyValue.Width = 200;
            terrainFrequencyValue.Top = terrainFrequencyTitle.Top + terrainFrequencyTitle.Height;
            terrainFrequencyValue.Range = 100;
            // Frequency is offset by 0.5 and scaled by 200: a GroundFrequency of 0.75 becomes
            // (0.75 - 0.5) * 200 = 50; the int cast truncates any remainder.
            terrainFrequencyValue.Value = (int)((options.GroundFrequency - 0.5f) * 200);
            terrainFrequencyValue.StepSize = 1;
            terrainFrequencyValue.ValueChanged += delegate(object sender, EventArgs e)
            {
                // Inverse of the mapping above: value 50 gives 50 / 200 + 0.5 = 0.75, and value 0
                // gives 0.5, so each step is 0.005.
                options.GroundFrequency = (float)terrainFrequencyValue.Value / 200 + 0.5f;
            };
            topPanel.Add(terrainFrequencyValue);

            Label terrainEdgesTitle = new Label(Manager);
            terrainEdgesTitle.Init();
            terrainEdgesTitle.Width = 50;
            terrainEdgesTitle.Margins = new Margins(5, 5, 5, 5);
            terrainEdgesTitle.Top = terrainFrequencyValue.Top + terrainFrequencyValue.Height + terrainFrequencyValue.Margins.Bottom;
            terrainEdgesTitle.Left = terrainEdgesTitle.Margins.Left;
            terrainEdgesTitle.Text = Strings.Octaves;
            terrainEdgesTitle.Alignment = global::Game.GUI.Controls.Alignment.MiddleLeft;
            terrainEdgesTitle.Height = 20;
            topPanel.Add(terrainEdgesTitle);

            Label terrainEdgesLabel = new Label(Manager);
            terrainEdgesLabel.Init();
            terrainEdgesLabel.Width = 50;
            terrainEdgesLabel.Margins = new Margins(0, 5, 5, 5);
            terrainEdgesLabel.Top = terrainEdgesTitle.Top;
            terrainEdgesLabel.Left = terrainEdgesTitle.Left + 15;
            terrainEdgesLabel.Text = Strings.Edges;
            terrainEdgesLabel.Alignment = global::Game.GUI.Controls.Alignment.MiddleLeft;
            terrainEdgesLabel.Height = 20;
            topPanel.Add(terrainEdgesLabel);

            TrackBar terrainEdgesValue = new TrackBar(Manager);
            terrainEdgesValue.Init();
            terrainEdgesValue.Left = terrainEdgesValue.Margins.Left;
            terrainEdgesValue.Width = 200;
            terrainEdgesValue.Top = terrainEdgesTitle.Top + terrainEdgesTitle.Height;
            terrainEdgesValue.Range = 100;
            // Octaves are whole numbers and map one to one onto the trackbar value with no
            // scaling.
            terrainEdgesValue.Value = options.GroundOctave;
            terrainEdgesValue.StepSize = 1;
            terrainEdgesValue.ValueChanged += delegate(object sender, EventArgs e)
            {
                options.GroundOctave = terrainEdgesValue.Value;
            };
            topPanel.Add(terrainEdgesValue);

            Label difficultyLabel = new Label(Manager);
            difficultyLabel.Init();
            difficultyLabel.Width = 50;
            difficultyLabel.Margins = new Margins(5, 5, 5, 5);
            difficultyLabel.Top = difficultyLabel.Margins.Top;
            // The difficulty column starts right of the kingdom box, at its right edge plus
            // margins, and the rest of that column aligns to this label's Left.
            difficultyLabel.Left = kingdomBox.Left + kingdomBox.Width + kingdomBox.Margins.Left + difficultyLabel.Margins.Left;
            difficultyLabel.Text = Strings.Mode_setting;
            topPanel.Add(difficultyLabel);

            ComboBox modesBox = new ComboBox(Manager);
            modesBox.Init();
            modesBox.Left = difficultyLabel.Left + difficultyLabel.Width + difficultyLabel.Margins.Right + modesBox.Margins.Left;
            modesBox.Width = 137;
            modesBox.Top = difficultyLabel.Top;
            modesBox.Items.Add(Strings.Peaceful);
            modesBox.Items.Add(Strings.Easy);
            modesBox.Items.Add(Strings.Normal);
            modesBox.Items.Add(Strings.Hard);
            modesBox.Items.Add(Strings.Sudden_death);
            // Shows the stored mode; Custom has no list entry, so only the box text is set to the
            // Custom string and no item is selected.
            switch (options.DifficultySettings.Difficulty)
            {
                case GameMode.Peaceful:
                    modesBox.ItemIndex = 0;
                    break;
                case GameMode.Easy:
                    modesBox.ItemIndex = 1;
                    break;
                case GameMode.Normal:
                    modesBox.ItemIndex = 2;
                    break;
                case GameMode.Hard:
                    modesBox.ItemIndex = 3;
                    break;
                case GameMode.SuddenDeath:
                    modesBox.ItemIndex = 4;
                    break;
                // The ItemIndexChanged handler is attached later, so these initial selections do
                // not call SetDifficulty and cannot overwrite custom values loaded in options.
                case GameMode.Custom:
                    modesBox.Text = Strings.Custom;
                    break;
            }
            topPanel.Add(modesBox);

            Label metalLabel = new Game.GUI.Controls.Label(Manager);
            metalLabel.Init();
            metalLabel.Width = 50;
            metalLabel.Margins = new Margins(5, 5, 5, 5);
            metalLabel.Top = difficultyLabel.Top + difficultyLabel.Height + difficultyLabel.Margins.Bottom;
            metalLabel.Left = difficultyLabel.Left;
            metalLabel.Text = Strings.Metal;
            metalLabel.ToolTip.Text = Strings.Ground;
            topPanel.Add(metalLabel);

            ComboBox metalWhereBox = new Game.GUI.Controls.ComboBox(Manager);
            metalWhereBox.Init();
            metalWhereBox.Left = metalLabel.Left + metalLabel.Width + metalLabel.Margins.Right + metalWhereBox.Margins.Left;
            metalWhereBox.Width = 137;
            metalWhereBox.Top = metalLabel.Top;
            metalWhereBox.MaxItems = 4;
            metalWhereBox.Items.AddRange(new string[] { Strings.Sky, Strings.Moderate, Strings.Ground });
            // The stored depth is used directly as the list index, in the order Sky, Moderate,
            // Ground.
            metalWhereBox.ItemIndex = options.DifficultySettings.MetalDepth;
            metalWhereBox.ToolTip.Text = Strings.Ground;
            metalWhereBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                // Index 3 leaves MetalDepth unchanged and skips the Custom label refresh.
                if (metalWhereBox.ItemIndex == 3)
                {
                    return;
                }
                options.DifficultySettings.MetalDepth = metalWhereBox.ItemIndex;
                // While the mode is already Custom, the mode box keeps showing the Custom text
                // after the edit; the same check follows every difficulty edit below.
                if (options.DifficultySettings.Difficulty == GameMode.Custom)
                {
                    modesBox.Text = Strings.Custom;
                }
            };
            topPanel.Add(metalWhereBox);

            Label metalAmountLabel = new Game.GUI.Controls.Label( Manager );
            metalAmountLabel.Init();
            metalAmountLabel.Width = 50;
            metalAmountLabel.Margins = new Margins(5, 5, 5, 5);
            metalAmountLabel.Top = metalLabel.Top + metalLabel.Height + metalLabel.Margins.Bottom;
            metalAmountLabel.Left = difficultyLabel.Left;
            metalAmountLabel.Text = Strings.Amount;
            metalAmountLabel.ToolTip.Text = Strings.Ground;
            topPanel.Add(metalAmountLabel);

            ComboBox metalAccessibleBox = new Game.GUI.Controls.ComboBox(Manager);
            metalAccessibleBox.Init();
            metalAccessibleBox.Left = metalAmountLabel.Left + metalAmountLabel.Width + metalAmountLabel.Margins.Right + metalAccessibleBox.Margins.Left;
            metalAccessibleBox.Width = 137;
            metalAccessibleBox.Top = metalAmountLabel.Top;
            metalAccessibleBox.MaxItems = 4;
            metalAccessibleBox.Items.AddRange(new string[] { Strings.Sparse, Strings.Moderate, Strings.Plenty });
            // Amount is also stored as the list index, in the order Sparse, Moderate, Plenty, and
            // index 3 is skipped the same way.
            metalAccessibleBox.ItemIndex = options.DifficultySettings.MetalAmount;
            metalAccessibleBox.ToolTip.Text = Strings.Ground;
            metalAccessibleBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                if (metalAccessibleBox.ItemIndex == 3)
                {
                    return;
                }
                options.DifficultySettings.MetalAmount = metalAccessibleBox.ItemIndex;
                if (options.DifficultySettings.Difficulty == GameMode.Custom)
                {
                    modesBox.Text = Strings.Custom;
                }
            };
            topPanel.Add(metalAccessibleBox);

            Label enemyStrengthLabel = new Game.GUI.Controls.Label(Manager);
            enemyStrengthLabel.Init();
            enemyStrengthLabel.Width = 50;
            enemyStrengthLabel.Margins = new Margins(5, 5, 5, 5);
            enemyStrengthLabel.Top = metalAmountLabel.Top + metalAmountLabel.Height + metalAmountLabel.Margins.Bottom;
            enemyStrengthLabel.Left = difficultyLabel.Left;
            enemyStrengthLabel.Text = Strings.Enemy_strength + ": ";
            enemyStrengthLabel.ToolTip.Text = Strings.Ground;
            topPanel.Add(enemyStrengthLabel);

            TrackBar enemyStrength = new Game.GUI.Controls.TrackBar(Manager);
            enemyStrength.Init();
            enemyStrength.Left = enemyStrengthLabel.Left + enemyStrengthLabel.Width + enemyStrengthLabel.Margins.Right + enemyStrength.Margins.Left;
            enemyStrength.Width = 125;
            enemyStrength.Top = enemyStrengthLabel.Top;
            enemyStrength.ToolTip.Text = Strings.Ground;
            // Attached before Range and Value are set, so the initial Value assignment below can
            // run this handler and put the current number into the label text.
            enemyStrength.ValueChanged += delegate(object sender, EventArgs e)
            {
                // Maps the integer position to a multiplier: value 16 gives (16 + 9) / 25 = 1.0
                // and value 0 gives 0.36, so each step adds 0.04.
                float value = (float)(enemyStrength.Value + 9) / 25;
                options.DifficultySettings.EnemyStrength = value;
                if (options.DifficultySettings.Difficulty == GameMode.Custom)
                {
                    modesBox.Text = Strings.Custom;
                }
                enemyStrengthLabel.Text = Strings.Enemy_strength + ": " + value.ToString();
            };

            enemyStrength.Range = 10;
            // Inverse mapping with truncation: strength 1.0 gives 25 - 9 = 16, but 0.5 gives 3.5,
            // cut to 3, which reads back as 0.48.
            enemyStrength.Value = (int)(options.DifficultySettings.EnemyStrength * 25 - 9);
            enemyStrength.StepSize = 1;
            topPanel.Add(enemyStrength);

            Label enemyAttackRateLabel = new Game.GUI.Controls.Label(Manager);
            enemyAttackRateLabel.Init();
            enemyAttackRateLabel.Width = 50;
            enemyAttackRateLabel.Margins = new Margins(5, 5, 5, 5);
            enemyAttackRateLabel.Top = enemyStrengthLabel.Top + enemyStrengthLabel.Height + enemyStrengthLabel.Margins.Bottom;
            enemyAttackRateLabel.Left = difficultyLabel.Left;
            enemyAttackRateLabel.Text = Strings.Attack_rate + ": ";
            enemyAttackRateLabel.ToolTip.Text = Strings.Ground;
            topPanel.Add(enemyAttackRateLabel);

            TrackBar enemyAttackRate = new Game.GUI.Controls.TrackBar(Manager);
            enemyAttackRate.Init();
            enemyAttackRate.Left = enemyAttackRateLabel.Left + enemyAttackRateLabel.Width + enemyAttackRateLabel.Margins.Right + enemyAttackRate.Margins.Left;
            enemyAttackRate.Width = 125;
            enemyAttackRate.Top = enemyAttackRateLabel.Top;
            enemyAttackRate.ToolTip.Text = Strings.Ground;
            // Same (value + 9) / 25 mapping and label update as enemy strength, stored as the
            // attack rate.
            enemyAttackRate.ValueChanged += delegate(object sender, EventArgs e)
            {
                float value = (float)(enemyAttackRate.Value + 9) / 25;
                options.DifficultySettings.AttackRate = value;
                if (options.DifficultySettings.Difficulty == GameMode.Custom)
                {
                    modesBox.Text = Strings.Custom;
                }
                enemyAttackRateLabel.Text = Strings.Attack_rate + ": " + value.ToString();
            };
            enemyAttackRate.Range = 10;
            enemyAttackRate.Value = (int)(options.DifficultySettings.AttackRate * 25 - 9);
            enemyAttackRate.StepSize = 1;
            topPanel.Add(enemyAttackRate);

            Label attackSizeLabel = new Game.GUI.Controls.Label(Manager);
            attackSizeLabel.Init();
            attackSizeLabel.Width = 50;
            attackSizeLabel.Margins = new Margins(5, 5, 5, 5);
            attackSizeLabel.Top = enemyAttackRateLabel.Top + enemyAttackRateLabel.Height + enemyAttackRateLabel.Margins.Bottom;
            attackSizeLabel.Left = difficultyLabel.Left;
            attackSizeLabel.Text = Strings.Attack_size + ": ";
            attackSizeLabel.ToolTip.Text = Strings.Ground;
            topPanel.Add(attackSizeLabel);

            TrackBar enemyAttackSize = new Game.GUI.Controls.TrackBar(Manager);
            enemyAttackSize.Init();
            enemyAttackSize.Left = attackSizeLabel.Left + attackSizeLabel.Width + attackSizeLabel.Margins.Right + enemyAttackSize.Margins.Left;
            enemyAttackSize.Width = 125;
            enemyAttackSize.Top = attackSizeLabel.Top;
            enemyAttackSize.ToolTip.Text = Strings.Ground;
            // Same mapping again, stored as the attack size, with the label showing the resulting
            // multiplier.
            enemyAttackSize.ValueChanged += delegate(object sender, EventArgs e)
            {
                float value = (float)(enemyAttackSize.Value + 9) / 25;
                options.DifficultySettings.AttackSize = value;
                if (options.DifficultySettings.Difficulty == GameMode.Custom)
                {
                    modesBox.Text = Strings.Custom;
                }
                attackSizeLabel.Text = Strings.Attack_size + ": " + value.ToString();
            };
            enemyAttackSize.Range = 10;
            enemyAttackSize.Value = (int)(options.DifficultySettings.AttackSize * 25 - 9);
            enemyAttackSize.StepSize = 1;
            topPanel.Add(enemyAttackSize);

            CheckBox increaseOverTime = new Game.GUI.Controls.CheckBox(Manager);
            increaseOverTime.Init();
            increaseOverTime.Width = 300;
            increaseOverTime.Left = attackSizeLabel.Left;
            increaseOverTime.Top = attackSizeLabel.Top + attackSizeLabel.Height + attackSizeLabel.Margins.Bottom;
            increaseOverTime.Text = Strings.Increase + " " + Strings.Enemy_strength + ", " + Strings.Attack_rate + ", " + Strings.Attack_size + ", " + Strings.Over_time;
            increaseOverTime.ToolTip.Text = Strings.Make_those_items + ", " + Strings.Enemy_attacks + ", " + Strings.More_frequent + ". " + Strings.Make_enemy_attacks + ", " + Strings.Larger_and + " " + Strings.Enemy_have + " " + Strings.Item_stackable + "The " + Strings.Delay_over + " " + Strings.They_grow + "." + " " + Strings.This_applies + ".";
            // Initial states come from DifficultySettings; the handlers below write each toggle
            // straight back.
            increaseOverTime.Checked = options.DifficultySettings.IncreaseOverTime;
            increaseOverTime.CheckedChanged += delegate(object sender, EventArgs e)
            {
                options.DifficultySettings.IncreaseOverTime = increaseOverTime.Checked;
                if (options.DifficultySettings.Difficulty == GameMode.Custom)
                {
                    modesBox.Text = Strings.Custom;
                }
            };
            topPanel.Add(increaseOverTime);

            CheckBox disallowGoblinTunless = new Game.GUI.Controls.CheckBox(Manager);
            disallowGoblinTunless.Init();
            disallowGoblinTunless.Width = 300;
            disallowGoblinTunless.Left = increaseOverTime.Left;
            disallowGoblinTunless.Top = increaseOverTime.Top + increaseOverTime.Height + increaseOverTime.Margins.Bottom;
            disallowGoblinTunless.Text = Strings.Disallow + " " + Strings.Tunnelers + ".";
            disallowGoblinTunless.ToolTip.Text = Strings.If_checked+", "+Strings.Tunnelers+" " + Strings.Will_not_be + " " + Strings.Part_of_enemy+" " + Strings.Assault_parties + ".";
            disallowGoblinTunless.Checked = options.DifficultySettings.DisallowGoblinTunneler;
            disallowGoblinTunless.CheckedChanged += delegate(object sender, EventArgs e)
            {
                options.DifficultySettings.DisallowGoblinTunneler = disallowGoblinTunless.Checked;
                if (options.DifficultySettings.Difficulty == GameMode.Custom)
                {
                    modesBox.Text = Strings.Custom;
                }
            };
            topPanel.Add(disallowGoblinTunless);

            // Scrollable list of enemy race groups filling the space between the last checkbox and
            // the button row; its height is set once the buttons exist.
            LoweredPanel raceSelection = new LoweredPanel(Manager);
            raceSelection.Init();
            raceSelection.Anchor = Anchors.Left|Anchors.Top|Anchors.Right;
            raceSelection.Left = disallowGoblinTunless.Left;
            raceSelection.Top = disallowGoblinTunless.Top + disallowGoblinTunless.Height + disallowGoblinTunless.Margins.Bottom + raceSelection.Margins.Top;
            // Stretches from its left edge to the panel's client width minus its right margin, and
            // the anchor keeps the right edge following the panel.
            raceSelection.Width = topPanel.ClientWidth - raceSelection.Left - raceSelection.Margins.Right;
            raceSelection.AutoScroll = true;
            raceSelection.HorizontalScrollBarEnabled = false;
            topPanel.Add(raceSelection);

            // Running Top for the next checkbox inside the scroll panel, advanced by each box's
            // height and bottom margin.
            int offsetY = 0;
            raceChecks = new List<CheckBox>();
            NewGameSettings settings = GnomanEmpire.Instance.GameDefs.NewGameSettings;
            // One checkbox per race group, not per race: a group can hold several race IDs that
            // are toggled together.
            foreach (NewGameSettings.EnemyRaceGroup group in settings.EnemyRaceOptions)
            {
                CheckBox raceSettingCheckBox = new global::Game.GUI.Controls.CheckBox(Manager);
                raceSettingCheckBox.Init();
                raceSettingCheckBox.Width = 300;
                raceSettingCheckBox.Left = raceSettingCheckBox.Margins.Left;
                raceSettingCheckBox.Top = offsetY;
                raceSettingCheckBox.Text = group.Name;
                // The group's checked state is taken from its first race ID only, so every group
                // needs at least one ID.
                raceSettingCheckBox.Checked = options.DifficultySettings.IsRaceAllowed(group.RaceIDs[0]);
                // The ID list is kept in Tag and read back when the box is toggled.
                raceSettingCheckBox.Tag = group.RaceIDs;
                raceSettingCheckBox.CheckedChanged += delegate(object sender, EventArgs e)
                {
                    List<string> raceIDs = (List<string>)raceSettingCheckBox.Tag;
                    foreach (string raceID in raceIDs)
                    {
                        // Applies the new state to every race in the group, so all IDs in a group
                        // end up with the same permission.
                        options.DifficultySettings.AllowRace(raceID, raceSettingCheckBox.Checked);
                    }
                    if (options.DifficultySettings.Difficulty == GameMode.Custom)
                    {
                        modesBox.Text = Strings.Custom;
                    }
                };
                raceSelection.Add(raceSettingCheckBox);
                raceChecks.Add(raceSettingCheckBox);
                offsetY = raceSettingCheckBox.Top + raceSettingCheckBox.Height + raceSettingCheckBox.Margins.Bottom;
            }

            // Attached last because it refreshes controls created above; choosing a preset calls
            // SetDifficulty and then copies the resulting values back into every dependent
            // control.
            modesBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                switch (modesBox.ItemIndex)
                {
                    case 0:
                        options.DifficultySettings.SetDifficulty(GameMode.Peaceful);
                        break;
                    case 1:
                        options.DifficultySettings.SetDifficulty(GameMode.Easy);
                        break;
                    case 2:
                        options.DifficultySettings.SetDifficulty(GameMode.Normal);
                        break;
                    case 3:
                        options.DifficultySettings.SetDifficulty(GameMode.Hard);
                        break;
                    case 4:
                        options.DifficultySettings.SetDifficulty(GameMode.SuddenDeath);
                        break;
                }
                // Setting these controls may run their own handlers, which write the same values
                // back into DifficultySettings.
                metalWhereBox.ItemIndex = options.DifficultySettings.MetalDepth;
                metalAccessibleBox.ItemIndex = options.DifficultySettings.MetalAmount;
                // Uses the same value * 25 - 9 conversion as the initial setup, so presets land on
                // the matching trackbar step.
                enemyStrength.Value = (int)(options.DifficultySettings.EnemyStrength * 25 - 9);
                enemyAttackRate.Value = (int)(options.DifficultySettings.AttackRate * 25 - 9);
                enemyAttackSize.Value = (int)(options.DifficultySettings.AttackSize * 25 - 9);
                increaseOverTime.Checked = options.DifficultySettings.IncreaseOverTime;
                // The bool is turned into 1 or 0 and compared with 1, which yields the same value
                // as the bool itself.
                disallowGoblinTunless.Checked = (options.DifficultySettings.DisallowGoblinTunneler ? 1:0) == 1;
                // Relies on raceChecks and EnemyRaceOptions having the same count and order, both
                // built by the loop above.
                for (int i = 0; i < settings.EnemyRaceOptions.Count; ++i)
                {
                    raceChecks[i].Checked = options.DifficultySettings.IsRaceAllowed( settings.EnemyRaceOptions[i].RaceIDs[0] );
                }
            };

            Button buttonCancel = new Game.GUI.Controls.Button(Manager);
            buttonCancel.Init();
            buttonCancel.Margins = new Margins(10, 5, 10, 5);
            // Bottom row: the buttons sit one margin above the panel's client bottom, all sharing
            // this Top.
            buttonCancel.Top = topPanel.ClientHeight - buttonCancel.Height - buttonCancel.Margins.Bottom;
            buttonCancel.Text = Strings.Cancel;
            buttonCancel.Width = 68;
            buttonCancel.Left = buttonCancel.Margins.Left;
            buttonCancel.Click += delegate(object sender, EventArgs e)
            {
                // Closes this window by popping it from the menu stack, without starting anything;
                // edits already made stay in options.
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            topPanel.Add(buttonCancel);

            Button buttonSetDefault = new Game.GUI.Controls.Button( Manager );
            buttonSetDefault.Init();
            buttonSetDefault.Margins = new Margins(10, 5, 10, 5);
            buttonSetDefault.Top = buttonCancel.Top;
            buttonSetDefault.Text = Strings.Make_Default;
            buttonSetDefault.Width = 68;
            buttonSetDefault.Left = buttonCancel.Left + buttonCancel.Width + buttonCancel.Margins.Right + buttonSetDefault.Margins.Left;
            buttonSetDefault.Click += delegate(object sender, EventArgs e)
            {
                // Only the terrain values are reset; world size, seed, mods and difficulty keep
                // their current settings.
                options.ResetTerrainDefaults();
                // Moves the three terrain trackbars to the reset values using the same conversions
                // as during setup, so the display matches options.
                terrainHeightValue.Value = (int)(options.GroundHeight * 100);
                terrainFrequencyValue.Value = (int)((options.GroundFrequency - 0.5f) * 200);
                terrainEdgesValue.Value = options.GroundOctave;
            };
            topPanel.Add(buttonSetDefault);

            Button buttonStartWorld = new Game.GUI.Controls.Button(Manager);
            buttonStartWorld.Init();
            buttonStartWorld.Margins = new Margins(10, 5, 10, 5);
            buttonStartWorld.Top = buttonCancel.Top;
            buttonStartWorld.Width = 100;
            buttonStartWorld.Left = topPanel.ClientWidth - buttonStartWorld.Width - buttonStartWorld.Margins.Right;
            buttonStartWorld.Text = Strings.Start_World;
            buttonStartWorld.Click += delegate(object sender, EventArgs e)
            {
                // Clears the whole menu stack before starting, so no setup menu remains open
                // behind the new game.
                GnomanEmpire.Instance.GuiManager.MenuStack.Clear();
                GnomanEmpire.Instance.StartNewGame(options);
            };
            topPanel.Add(buttonStartWorld);

            Button buttonPreview = new Game.GUI.Controls.Button(Manager);
            buttonPreview.Init();
            buttonPreview.Margins = new Margins(10, 5, 10, 5);
            buttonPreview.Top = buttonCancel.Top;
            buttonPreview.Width = 100;
            // Places Preview to the left of Start World, separated by both buttons' margins.
            buttonPreview.Left = buttonStartWorld.Left - buttonStartWorld.Margins.Left - buttonPreview.Width - buttonPreview.Margins.Right;
            buttonPreview.Text = Strings.Preview_World;
            buttonPreview.ToolTip.Text = Strings.Only_supported_for_freebuilding;
            buttonPreview.Click += new EventHandler(buttonPreview_Click);
            topPanel.Add(buttonPreview);

            // Height now follows from the button row: the race list ends one margin above the
            // Preview button's margin.
            raceSelection.Height = buttonPreview.Top - buttonPreview.Margins.Top - raceSelection.Top - raceSelection.Margins.Bottom;

            // The window registers itself with the GUI manager, so a caller only needs to
            // construct it.
            GnomanEmpire.Instance.GuiManager.Add(this);
            OnWindowResize();
            // Recentres after a graphics device reset; Dispose removes this subscription.
            GnomanEmpire.Instance.Graphics.DeviceReset += new EventHandler<System.EventArgs>(onWindowResize);
        }

        #endregion


        #region Private Client Methods

        /// <summary>
        /// One selectable mod folder: path, numeric item ID, display name and description, with
        /// empty strings and 0 as defaults.
        /// </summary>
        private class ModFolderItem
        {
            public ulong ID = 0;
            public string Path = "";
            public string Name = "";
            public string Description = "";

            public ModFolderItem(string path="", string name="", string description="", ulong id=0)
            {
                Path = path;
                ID = id;
                Name = name;
                Description = description;
            }
        };

        /// <summary>
        /// Builds the mod list in a fixed order: the default entry first, then subscribed item
        /// folders, then local folders under ModFolders.
        /// </summary>
        List<ModFolderItem> appendAllItemFiles()
        {
            List<ModFolderItem> all = new List<ModFolderItem>();
            // Index 0 is always the default choice, with an empty path and ID 0.
            all.Add(new ModFolderItem("", Strings.@default, ""));

            // Refreshes the subscribed items before ModFolders is read in the loop below.
            GnomanEmpire.Instance.SteamManager.GetSubscribedItems();
            foreach (string mdf in GnomanEmpire.Instance.SteamManager.ModFolders)
            {
                // Each folder may hold an itemInfo.txt; without it name and description stay
                // empty, and the display falls back to the ID or path.
                string scriptFullPath = mdf + @"/" + @"itemInfo.txt";

                string name = "";
                string description = "";
                if (File.Exists(scriptFullPath))
                {
                    readItemInfo( scriptFullPath, out name, out description);
                }
                // The item ID comes from the folder's last path segment; a segment that is not a
                // number gives ID 0.
                all.Add(new ModFolderItem(mdf, name, description, extractItemID(mdf)));
            }

            // A relative path, resolved against the process's current directory; if it is missing,
            // only the default and subscribed folders are listed.
            if ( Directory.Exists( @"ModFolders") )
            {
                string[] dirs = Directory.GetDirectories(@"ModFolders");
                foreach (string folder in dirs)
                {
                    string scriptFullPath = folder + @"/" + @"itemInfo.txt";
                    string name = "";
                    string description = "";
                    if (File.Exists(scriptFullPath))
                    {
                        readItemInfo(scriptFullPath, out name, out description);
                    }
                    // Local folders get ID 0, as GameDefs and the load list take a local mod, and
                    // keep the ModFolders prefix, so the stored path is the folder GameDefs reads.
                    all.Add(new ModFolderItem(folder, name, description, 0));
                }
            }
            return all;
        }

        /// <summary>
        /// Returns the number after the last '/' in the path, or 0. For "mods/123456" it returns
        /// 123456; a path with no '/' is parsed whole, since LastIndexOf returns -1 and the
        /// substring starts at 0.
        /// </summary>
        ulong extractItemID(string modFolder)
        {
            string theEnd = modFolder.Substring(modFolder.LastIndexOf('/') + 1);
            ulong result;
            // TryParse keeps a non-numeric or overflowing segment from throwing and turns it into
            // 0.
            return ulong.TryParse(theEnd, out result) ? result : 0;
        }


        /// <summary>
        /// Reads "KEY = [value]" lines and keeps the last NAME and DESCRIPTION values found; both
        /// outputs start empty so missing keys give empty strings.
        /// </summary>
        void readItemInfo(string itemInfoFile, out string name, out string description)
        {
            name = "";
            description = "";

            // The using block closes the file even if reading throws; File.Exists is checked by
            // the caller beforehand.
            using (StreamReader r = new StreamReader(itemInfoFile))
            {
                while (r.Peek() != -1)
                {
                    string line = r.ReadLine();
                    // Splits on '=' and drops empty pieces, so a blank line gives no pieces and is
                    // skipped. Text after a second '=' is not part of data[1].
                    string[] data = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (data.Length == 0)
                        continue;
                    // Keys are matched case-sensitively after trimming, and any other key is
                    // ignored.
                    switch (data[0].Trim())
                    {
                        case "NAME":
                            if (data.Length > 1)
                            {
                                // The value is the text between the first '[' and the next
                                // bracket: " [My Pack]" splits into " ", "My Pack", "" and gives
                                // "My Pack". A value without brackets leaves the name unchanged.
                                string[] names = data[1].Split(new char[] { '[', ']' });
                                if (names.Length > 1)
                                {
                                    name = names[1].Trim();
                                }
                            }
                            break;
                        case "DESCRIPTION":
                            if (data.Length > 1)
                            {
                                // Same bracket extraction as NAME, applied to the description.
                                string[] descriptions = data[1].Split(new char[] { '[', ']' });
                                if (descriptions.Length > 1)
                                {
                                    description = descriptions[1].Trim();
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Besides the base cleanup, removes the DeviceReset handler so the graphics device no
        /// longer calls into a disposed window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // A new delegate for the same instance and method compares equal in .NET, so this
                // removes the handler added in the constructor.
                GnomanEmpire.Instance.Graphics.DeviceReset -= new EventHandler<System.EventArgs>(onWindowResize);
            }
        }

        /// <summary>
        /// Centres topPanel in the host: on a 1280 by 720 screen the 500 by 600 panel gets Left 390
        /// and Top 60.
        /// </summary>
        private void OnWindowResize()
        {
            topPanel.Left = (Width - topPanel.Width) / 2;
            topPanel.Top = (Height - topPanel.Height) / 2;
        }

        private void onWindowResize(object sender, System.EventArgs a)
        {
			// Matches the host to the current screen size before recentring, since the screen size
			// can change across a device reset.
			Width = Manager.ScreenWidth;
			Height = Manager.ScreenHeight;
            OnWindowResize();
        }

        /// <summary>
        /// Generates a preview from the current options and pushes a preview window on top of this
        /// one, leaving this window on the stack underneath.
        /// </summary>
        private void buttonPreview_Click(object sender, EventArgs e)
        {
            GnomanEmpire.Instance.PreviewMap( options, false, 1 );
            GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new Game.GUI.PreviewGameWindow(GnomanEmpire.Instance.GuiManager.Manager, options));
        }

        #endregion
    }
}
