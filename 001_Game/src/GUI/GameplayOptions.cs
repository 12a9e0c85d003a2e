/*
 * Builds the gameplay tab of the options window: a scrolling panel of check boxes, spin boxes, a
 * track bar and labels, plus a Back button below it. Every control starts from the shared
 * GameSettings object. Every handler writes its change straight back to that object and calls
 * ApplyGameplayChanges. SetupPanel does all the work, and the constructor only hands the manager
 * to the base panel. Rows are stacked by hand, each Top derived from the control above it, so the
 * order of construction matters. The panel's height is fitted only once the Back button's size is
 * known, and that button pops this window off the GUI manager's menu stack.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Tab panel for gameplay options. It declares no fields, so all its state lives in the
    /// controls built by SetupPanel and in the settings object their handlers capture.
    /// </summary>
    public sealed class GameplayOptions : TabbedWindowPanel
    {
        #region Constructors

        /// <summary>
        /// Only forwards the GUI manager to the base panel; no controls exist until SetupPanel
        /// runs.
        /// </summary>
        public GameplayOptions(Manager manager) :
            base(manager)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds every control in one pass. Each control is created, then Init is called, then
        /// margins, position, starting value and handler are set, and finally it is added to its
        /// parent. Positions depend on controls built earlier, so moving or removing a block means
        /// repointing the Top of the block below it.
        /// </summary>
        public override void SetupPanel()
        {
            // Fetched once and captured by every handler below, so each change is written to this
            // same object the moment it happens. This panel has no separate apply or cancel step.
            GameSettings settings = GnomanEmpire.Instance.Settings;

            //Setup Gameplay Panel
            Panel gameplayPanel = new Panel(Manager);
            // The scrolling container for every option except the Back button. AutoScroll lets the
            // stacked rows run past the visible height, and Anchors.All makes the panel follow the
            // window's size.
            gameplayPanel.Init();
            gameplayPanel.AutoScroll = true;
            gameplayPanel.Passive = false;
            gameplayPanel.CanFocus = true;
            gameplayPanel.Anchor = Anchors.All;
            gameplayPanel.Margins = new Margins(2, 2, 2, 2);
            gameplayPanel.Left = gameplayPanel.Margins.Left;
            gameplayPanel.Top = gameplayPanel.Margins.Top;
            // Fills the client width less both side margins (2 + 2). The track bar further down
            // reads this panel's ClientWidth, so this must be set before that line runs. Height
            // waits until the Back button exists.
            gameplayPanel.Width = ClientWidth - gameplayPanel.Margins.Horizontal;
            gameplayPanel.Color = Color.Transparent;

            //Setup Auto Save Day
            CheckBox autoSaveCheck = new CheckBox(Manager);
            autoSaveCheck.Init();
            autoSaveCheck.Margins = new Margins(2, 2, 2, 2);
            autoSaveCheck.Top = autoSaveCheck.Margins.Top;
            autoSaveCheck.Left = autoSaveCheck.Margins.Left;
            autoSaveCheck.Text = "Auto Save on Day:";
            // Checked is given the stored value before any CheckedChanged handler is attached, so
            // loading it does not write back to settings. Every control below keeps the same
            // order.
            autoSaveCheck.Checked = settings.AutoSave;
            autoSaveCheck.Width = 100;
            gameplayPanel.Add(autoSaveCheck);

            //Setup Auto Save Day Value
            SpinBox autoSaveDay = new SpinBox(Manager, SpinBoxMode.Integer);
            // Integer spin box holding the auto save day. It is enabled only while the check box
            // beside it is on.
            autoSaveDay.Init();
            // Centres the spin box on the check box row using integer division. For example, a
            // check box at Top 2 with height 20 and a spin box 24 tall give 2 - (24 - 20) / 2 = 0.
            // A spin box shorter than the check box is pushed down instead.
            autoSaveDay.Top = (autoSaveCheck.Top - ((autoSaveDay.Height - autoSaveCheck.Height) / 2));
            // Starts right of the 100-wide check box, after the check box's right margin and the
            // spin box's own left margin, so changing the check box Width moves this box and the
            // label after it.
            autoSaveDay.Left = autoSaveCheck.Left + autoSaveCheck.Width +
                autoSaveCheck.Margins.Right + autoSaveDay.Margins.Left;
            autoSaveDay.Width = 40;
            // Days range from 1 to 60 in whole steps. Rounding 0 keeps the value whole, so the
            // uint casts in the handlers lose no fraction.
            autoSaveDay.Minimum = 1;
            autoSaveDay.Maximum = 60;
            autoSaveDay.Step = 1;
            autoSaveDay.Rounding = 0;
            // With auto save off the box shows 1, its minimum, instead of the stored day. With it
            // on, the box shows AutoSaveOnDay. Enabled follows the same flag, so a disabled box
            // cannot be edited.
            autoSaveDay.Value = (!settings.AutoSave) ? 1 : settings.AutoSaveOnDay;
            autoSaveDay.Enabled = settings.AutoSave;
            // Stores each edited day and applies it at once. User edits reach here only while the
            // box is enabled, which the check box handler ties to its Checked state.
            autoSaveDay.ValueChanged += (object sender, EventArgs e) =>
                {
                    settings.AutoSaveOnDay = (uint)autoSaveDay.Value;
                    settings.ApplyGameplayChanges();
                };
            // The check box handler is attached only after this point because its lambda uses
            // autoSaveDay, which must be declared and assigned before it can be captured.
            gameplayPanel.Add(autoSaveDay);

            //Hook up Auto Save toggle now that the day value box exists
            autoSaveCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    // Checking re-enables the day box and stores whatever day it shows (1 if auto
                    // save started off). Unchecking disables the box and stores 0 as the day. This
                    // handler writes only AutoSaveOnDay, never the AutoSave flag used above to set
                    // the starting state.
                    if (autoSaveCheck.Checked)
                    {
                        autoSaveDay.Enabled = true;
                        settings.AutoSaveOnDay = (uint)autoSaveDay.Value;
                        settings.ApplyGameplayChanges();
                    }
                    else
                    {
                        autoSaveDay.Enabled = false;
                        settings.AutoSaveOnDay = 0;
                        settings.ApplyGameplayChanges();
                    }
                };

            //Setup Auto Save Day Label
            Label autoSaveLabel = new Label(Manager);
            autoSaveLabel.Init();
            // Takes the check box's Height and Top so its text sits on the same row. It starts
            // past the spin box's right edge and margins.
            autoSaveLabel.Height = autoSaveCheck.Height;
            autoSaveLabel.Top = autoSaveCheck.Top;
            autoSaveLabel.Left = autoSaveDay.Left + autoSaveDay.Width +
                autoSaveDay.Margins.Right + autoSaveLabel.Margins.Left;
            autoSaveLabel.Text = "Auto Save on Day n";
            gameplayPanel.Add(autoSaveLabel);

            //Setup Pause on Enemy Spotted
            CheckBox pausedOnEnemySpottedCheck = new CheckBox(Manager);
            pausedOnEnemySpottedCheck.Init();
            pausedOnEnemySpottedCheck.Margins = new Margins(2, 2, 2, 2);
            // Rows stack downward: Top is the row above's Top plus its Height plus its bottom
            // margin plus this control's top margin. With the auto save box at Top 2 and height 20
            // this gives 2 + 20 + 2 + 2 = 26. Every later row repeats this pattern from the
            // control directly above it.
            pausedOnEnemySpottedCheck.Top = autoSaveCheck.Top + autoSaveCheck.Height +
                autoSaveCheck.Margins.Bottom + pausedOnEnemySpottedCheck.Margins.Top;
            pausedOnEnemySpottedCheck.Left = pausedOnEnemySpottedCheck.Margins.Left;
            pausedOnEnemySpottedCheck.Text = "Pause on Enemy Spotted";
            pausedOnEnemySpottedCheck.Checked = settings.PauseOnEnemySpotted;
            pausedOnEnemySpottedCheck.Width = 160;
            // Each plain toggle has the same shape: copy Checked into one settings flag, then call
            // ApplyGameplayChanges so the change takes effect immediately.
            pausedOnEnemySpottedCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.PauseOnEnemySpotted = pausedOnEnemySpottedCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(pausedOnEnemySpottedCheck);

            //Setup Pause on Gnomads
            CheckBox pausedOnGnomadsCheck = new CheckBox(Manager);
            pausedOnGnomadsCheck.Init();
            pausedOnGnomadsCheck.Margins = new Margins(2, 2, 2, 2);
            pausedOnGnomadsCheck.Top = pausedOnEnemySpottedCheck.Top + pausedOnEnemySpottedCheck.Height +
                pausedOnEnemySpottedCheck.Margins.Bottom + pausedOnGnomadsCheck.Margins.Top;
            pausedOnGnomadsCheck.Left = pausedOnGnomadsCheck.Margins.Left;
            pausedOnGnomadsCheck.Text = "Pause on Gnomad Arrival";
            pausedOnGnomadsCheck.Checked = settings.PauseOnGnomads;
            pausedOnGnomadsCheck.Width = 160;
            pausedOnGnomadsCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.PauseOnGnomads = pausedOnGnomadsCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(pausedOnGnomadsCheck);

            //Setup Pause on Merchants
            CheckBox pausedOnMerchantsCheck = new CheckBox(Manager);
            pausedOnMerchantsCheck.Init();
            pausedOnMerchantsCheck.Margins = new Margins(2, 2, 2, 2);
            pausedOnMerchantsCheck.Top = pausedOnGnomadsCheck.Top + pausedOnGnomadsCheck.Height +
                pausedOnGnomadsCheck.Margins.Bottom + pausedOnMerchantsCheck.Margins.Top;
            pausedOnMerchantsCheck.Left = pausedOnMerchantsCheck.Margins.Left;
            pausedOnMerchantsCheck.Text = "Pause on Merchant Arrival";
            pausedOnMerchantsCheck.Checked = settings.PauseOnMerchants;
            pausedOnMerchantsCheck.Width = 160;
            pausedOnMerchantsCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.PauseOnMerchants = pausedOnMerchantsCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(pausedOnMerchantsCheck);

            //Setup Auto Generate Jobs
            CheckBox autoGenerateJobsCheck = new CheckBox(Manager);
            autoGenerateJobsCheck.Init();
            autoGenerateJobsCheck.Margins = new Margins(2, 2, 2, 2);
            // Chains from the merchant row. A row inserted above this one must become the control
            // this Top is computed from.
            autoGenerateJobsCheck.Top = pausedOnMerchantsCheck.Top + pausedOnMerchantsCheck.Height +
                pausedOnMerchantsCheck.Margins.Bottom + autoGenerateJobsCheck.Margins.Top;
            autoGenerateJobsCheck.Left = autoGenerateJobsCheck.Margins.Left;
            autoGenerateJobsCheck.Text = "Automatically Generate Jobs";
            autoGenerateJobsCheck.ToolTip.Text = "If enabled, this option will cause gnomes to idle" +
                                                 "\nwhen no jobs are available.";
            autoGenerateJobsCheck.Checked = settings.AutoGenerateJobs;
            autoGenerateJobsCheck.Width = 300;
            autoGenerateJobsCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.AutoGenerateJobs = autoGenerateJobsCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(autoGenerateJobsCheck);

            //Setup Depth Distace Bias
            SpinBox depthDistanceBiasSpin = new SpinBox(Manager, SpinBoxMode.Integer);
            // Integer spin box for the path cost weighting between depth and distance, with the
            // value held in settings.DepthDistanceBias.
            depthDistanceBiasSpin.Init();
            depthDistanceBiasSpin.Margins = new Margins(2, 2, 2, 2);
            depthDistanceBiasSpin.Top = autoGenerateJobsCheck.Top + autoGenerateJobsCheck.Height +
                autoGenerateJobsCheck.Margins.Bottom + depthDistanceBiasSpin.Margins.Top;
            depthDistanceBiasSpin.Left = depthDistanceBiasSpin.Margins.Left;
            depthDistanceBiasSpin.Width = 50;
            // Range 0 to 30 in whole steps, so the value the handler casts to uint is never
            // negative or fractional.
            depthDistanceBiasSpin.Minimum = 0;
            depthDistanceBiasSpin.Maximum = 30;
            depthDistanceBiasSpin.Step = 1;
            depthDistanceBiasSpin.Rounding = 0;
            depthDistanceBiasSpin.Value = settings.DepthDistanceBias;
            depthDistanceBiasSpin.ToolTip.Text = "Set the cost for depth verses distance in creating paths";
            depthDistanceBiasSpin.ValueChanged += (object sender, EventArgs e) =>
                {
                    settings.DepthDistanceBias = (uint)depthDistanceBiasSpin.Value;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(depthDistanceBiasSpin);

            //Setup Depth Distance Bias Label
            Label depthDistanceBiasLabel = new Label(Manager);
            depthDistanceBiasLabel.Init();
            // Matches only the spin box's Top. Unlike the auto save spin box on its check box,
            // this pair is not centred on each other, so different heights leave the two
            // misaligned by that difference.
            depthDistanceBiasLabel.Top = depthDistanceBiasSpin.Top;
            depthDistanceBiasLabel.Left = depthDistanceBiasSpin.Left + depthDistanceBiasSpin.Width +
                depthDistanceBiasSpin.Margins.Right + depthDistanceBiasLabel.Margins.Left;
            depthDistanceBiasLabel.Text = "Depth Distance Bias";
            depthDistanceBiasLabel.Width = 200;
            gameplayPanel.Add(depthDistanceBiasLabel);

            //Setup Nutrition Weight Label
            Label nutritionWeightLabel = new Label(Manager);
            nutritionWeightLabel.Init();
            nutritionWeightLabel.Margins = new Margins(2, 2, 2, 2);
            nutritionWeightLabel.Top = depthDistanceBiasSpin.Top + depthDistanceBiasSpin.Height +
                depthDistanceBiasSpin.Margins.Bottom + nutritionWeightLabel.Margins.Top;
            nutritionWeightLabel.Left = nutritionWeightLabel.Margins.Left;
            // Shows the stored weight when the panel opens. The track bar handler rewrites this
            // same text on every move, so both format strings must stay the same.
            nutritionWeightLabel.Text = string.Format("Nutrition Preference: {0}", settings.NutritionWeight);
            nutritionWeightLabel.Width = 200;
            nutritionWeightLabel.ToolTip.Text = "Determines how much more plump helmets are preferred to gruel.";
            gameplayPanel.Add(nutritionWeightLabel);

            //Setup Nutrition TrackBar
            TrackBar nutritionTrackBarControl = new TrackBar(Manager);
            // No Minimum or Maximum is set here, so the TrackBar's own range bounds the weight.
            // NutritionWeight is cast to int for Value and copied back from Value on change.
            nutritionTrackBarControl.Init();
            nutritionTrackBarControl.Margins = new Margins(2, 2, 2, 2);
            nutritionTrackBarControl.Top = nutritionWeightLabel.Top + nutritionWeightLabel.Height +
                nutritionWeightLabel.Margins.Bottom + nutritionTrackBarControl.Margins.Top;
            nutritionTrackBarControl.Left = nutritionTrackBarControl.Margins.Left;
            // Spans the panel's client width less its own side margins. This is why the panel's
            // Width is set at the top of the method.
            nutritionTrackBarControl.Width = gameplayPanel.ClientWidth - nutritionTrackBarControl.Margins.Horizontal;
            nutritionTrackBarControl.Height = 35;
            nutritionTrackBarControl.Value = (int)settings.NutritionWeight;
            nutritionTrackBarControl.ToolTip.Text = "Determines how much more plump helmets are preferred to gruel.";
            // On every move, updates the caption above to the new value, stores the weight and
            // applies it, so the label and setting never disagree.
            nutritionTrackBarControl.ValueChanged += (object sender, EventArgs e) =>
                {
                    nutritionWeightLabel.Text = string.Format("Nutrition Preference: {0}", nutritionTrackBarControl.Value);
                    settings.NutritionWeight = nutritionTrackBarControl.Value;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(nutritionTrackBarControl);

            //Setup More/Nutritious Label
            Label moreNutritiousLabel = new Label(Manager);
            // Left-end caption under the bar. Its fixed Height of 13 also sets the gap before the
            // Show Action Bar row.
            moreNutritiousLabel.Init();
            moreNutritiousLabel.Margins = new Margins(2, 2, 2, 2);
            moreNutritiousLabel.Top = nutritionTrackBarControl.Top + nutritionTrackBarControl.Height +
                nutritionTrackBarControl.Margins.Bottom + moreNutritiousLabel.Margins.Top;
            moreNutritiousLabel.Left = moreNutritiousLabel.Margins.Left;
            moreNutritiousLabel.Text = "More/Nutritious";
            moreNutritiousLabel.Width = 130;
            moreNutritiousLabel.Height = 13;
            moreNutritiousLabel.ToolTip.Text = "Determines how much more plump helmets are preferred to gruel.";
            gameplayPanel.Add(moreNutritiousLabel);

            //Setup More/Sustaining Label
            Label moreSustainingLabel = new Label(Manager);
            moreSustainingLabel.Init();
            moreSustainingLabel.Margins = new Margins(2, 2, 2, 2);
            // Uses the left caption's top margin, not its own. Both are 2, so the two captions
            // share one row.
            moreSustainingLabel.Top = nutritionTrackBarControl.Top + nutritionTrackBarControl.Height +
                nutritionTrackBarControl.Margins.Bottom + moreNutritiousLabel.Margins.Top;
            moreSustainingLabel.Width = 130;
            // Right-aligned under the bar: Left is the bar's right edge minus this label's 130
            // width, so a bar spanning 2 to 300 puts the label at 170. Width must be set first.
            // TopRight alignment pushes the text against that edge.
            moreSustainingLabel.Left = nutritionTrackBarControl.Left + nutritionTrackBarControl.Width - moreSustainingLabel.Width;
            moreSustainingLabel.Height = 13;
            moreSustainingLabel.Text = "More/Sustaining";
            moreSustainingLabel.Alignment = Alignment.TopRight;
            moreSustainingLabel.ToolTip.Text = "Determines how much more plump helmets are preferred to gruel.";
            gameplayPanel.Add(moreSustainingLabel);

            //Setup Action Bar
            CheckBox actionBarCheck = new CheckBox(Manager);
            actionBarCheck.Init();
            actionBarCheck.Margins = new Margins(2, 2, 2, 2);
            // Chains from the left caption only. The right caption is on the same row, so it does
            // not need to be considered.
            actionBarCheck.Top = moreNutritiousLabel.Top + moreNutritiousLabel.Height +
                moreNutritiousLabel.Margins.Bottom + actionBarCheck.Margins.Top;
            actionBarCheck.Left = actionBarCheck.Margins.Left;
            actionBarCheck.Text = "Show Action Bar";
            actionBarCheck.Checked = settings.ShowActionBar;
            actionBarCheck.Width = 130;
            actionBarCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowActionBar = actionBarCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(actionBarCheck);

            //Setup Stockpiles
            CheckBox stockpiles = new CheckBox(Manager);
            // This and the visibility toggles after it each drive one Show flag in settings. Each
            // is 130 wide and chained under the one before.
            stockpiles.Init();
            stockpiles.Margins = new Margins(2, 2, 2, 2);
            stockpiles.Top = actionBarCheck.Top + actionBarCheck.Height +
                actionBarCheck.Margins.Bottom + stockpiles.Margins.Top;
            stockpiles.Left = stockpiles.Margins.Left;
            stockpiles.Text = "Show Stockpiles";
            stockpiles.Checked = settings.ShowStockpiles;
            stockpiles.Width = 130;
            stockpiles.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowStockpiles = stockpiles.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(stockpiles);

            //Setup Show Farms
            CheckBox farms = new CheckBox(Manager);
            farms.Init();
            farms.Margins = new Margins(2, 2, 2, 2);
            farms.Top = stockpiles.Top + stockpiles.Height +
                stockpiles.Margins.Bottom + farms.Margins.Top;
            farms.Left = farms.Margins.Left;
            farms.Text = "Show Farms";
            farms.Checked = settings.ShowFarms;
            farms.Width = 130;
            farms.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowFarms = farms.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(farms);

            //Setup Show Pastures
            CheckBox pastures = new CheckBox(Manager);
            pastures.Init();
            pastures.Margins = new Margins(2, 2, 2, 2);
            pastures.Top = farms.Top + farms.Height +
                farms.Margins.Bottom + pastures.Margins.Top;
            pastures.Left = pastures.Margins.Left;
            pastures.Text = "Show Pastures";
            pastures.Checked = settings.ShowPastures;
            pastures.Width = 130;
            pastures.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowPastures = pastures.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(pastures);

            //Setup Show Personal Quarters
            CheckBox personalQuarterCheck = new CheckBox(Manager);
            personalQuarterCheck.Init();
            personalQuarterCheck.Margins = new Margins(2, 2, 2, 2);
            personalQuarterCheck.Top = pastures.Top + pastures.Height +
                pastures.Margins.Bottom + personalQuarterCheck.Margins.Top;
            personalQuarterCheck.Left = personalQuarterCheck.Margins.Left;
            personalQuarterCheck.Text = "Show Personal Quarters";
            personalQuarterCheck.Checked = settings.ShowPersonalQuarters;
            personalQuarterCheck.Width = 130;
            personalQuarterCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowPersonalQuarters = personalQuarterCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(personalQuarterCheck);

            //Setup Show Dormitory
            CheckBox showDormitoryCheck = new CheckBox(Manager);
            showDormitoryCheck.Init();
            showDormitoryCheck.Margins = new Margins(2, 2, 2, 2);
            showDormitoryCheck.Top = personalQuarterCheck.Top + personalQuarterCheck.Height +
                personalQuarterCheck.Margins.Bottom + showDormitoryCheck.Margins.Top;
            showDormitoryCheck.Left = showDormitoryCheck.Margins.Left;
            showDormitoryCheck.Text = "Show Dormitory";
            showDormitoryCheck.Checked = settings.ShowDormitory;
            showDormitoryCheck.Width = 130;
            showDormitoryCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowDormitory = showDormitoryCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(showDormitoryCheck);

            //Setup Show Dining Room
            CheckBox showDiningRoomCheck = new CheckBox(Manager);
            showDiningRoomCheck.Init();
            showDiningRoomCheck.Margins = new Margins(2, 2, 2, 2);
            showDiningRoomCheck.Top = showDormitoryCheck.Top + showDormitoryCheck.Height +
                showDormitoryCheck.Margins.Bottom + showDiningRoomCheck.Margins.Top;
            showDiningRoomCheck.Left = showDiningRoomCheck.Margins.Left;
            showDiningRoomCheck.Text = "Show Dining Room";
            showDiningRoomCheck.Checked = settings.ShowDiningRoom;
            showDiningRoomCheck.Width = 130;
            showDiningRoomCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowDiningRoom = showDiningRoomCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(showDiningRoomCheck);

            //Setup Show Guards
            CheckBox showGuardCheck = new CheckBox(Manager);
            showGuardCheck.Init();
            showGuardCheck.Margins = new Margins(2, 2, 2, 2);
            showGuardCheck.Top = showDiningRoomCheck.Top + showDiningRoomCheck.Height +
                showDiningRoomCheck.Margins.Bottom + showGuardCheck.Margins.Top;
            showGuardCheck.Left = showGuardCheck.Margins.Left;
            showGuardCheck.Text = "Show Guard Area";
            showGuardCheck.Checked = settings.ShowGuardArea;
            showGuardCheck.Width = 130;
            showGuardCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowGuardArea = showGuardCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(showGuardCheck);

            //Setup Show Patrol Route
            CheckBox showPatrolCheck = new CheckBox(Manager);
            showPatrolCheck.Init();
            showPatrolCheck.Margins = new Margins(2, 2, 2, 2);
            // Last row of the scrolling list; an option added after it must take its Top from this
            // control.
            showPatrolCheck.Top = showGuardCheck.Top + showGuardCheck.Height +
                showGuardCheck.Margins.Bottom + showPatrolCheck.Margins.Top;
            showPatrolCheck.Left = showPatrolCheck.Margins.Left;
            showPatrolCheck.Text = "Show Patrol Route";
            showPatrolCheck.Checked = settings.ShowPatrolRoute;
            showPatrolCheck.Width = 130;
            showPatrolCheck.CheckedChanged += (object sender, EventArgs e) =>
                {
                    settings.ShowPatrolRoute = showPatrolCheck.Checked;
                    settings.ApplyGameplayChanges();
                };
            gameplayPanel.Add(showPatrolCheck);

            //Setup Back Button
            Button backButton = new Button(Manager);
            // Added to the window itself, not to the scrolling panel, so it stays in place while
            // the options scroll.
            backButton.Init();
            backButton.Margins = new Margins(2, 2, 2, 2);
            backButton.Anchor = Anchors.Left | Anchors.Bottom;
            backButton.Text = "Back";
            backButton.Left = backButton.Margins.Left;
            // Sits at the bottom of the client area: window Height less the vertical client
            // margins, the button's height and its bottom margin. The Left | Bottom anchor keeps
            // it on that edge when the window resizes.
            backButton.Top = Height - ClientMargins.Vertical - backButton.Height - backButton.Margins.Bottom;
            backButton.Click += (object sender, EventArgs e) =>
            {
                // Leaves this screen by popping it from the GUI manager's menu stack. Settings
                // were already applied by the handlers, so nothing is stored on the way out.
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            // With the button sized, the panel height below fills the client area above it:
            // ClientHeight less the panel's 4 vertical margin pixels, the button's height and its
            // top margin. A ClientHeight of 400 and a 24-tall button give 400 - 4 - 24 - 2 = 370.
            Add(backButton);

            //Resize Control Panel now that other components have been loaded
            gameplayPanel.Height = ClientHeight - gameplayPanel.Margins.Vertical - backButton.Height - backButton.Margins.Top;

            //Add Panel Last as other controls need to be added first
            Add(gameplayPanel);
        }

        #endregion
    }
}
