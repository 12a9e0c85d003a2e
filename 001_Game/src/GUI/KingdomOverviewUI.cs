using Game.GUI.Controls;
using System.Collections.Generic;

namespace Game.GUI
{
    /// <summary>
    /// Overview tab of the player's kingdom. Labels are laid out by hand: each row's Top is the
    /// previous row's Top, Height and bottom margin plus its own top margin, so changing one row's
    /// height or margins shifts every row below it.
    /// </summary>
    public sealed class KingdomOverviewUI : TabbedWindowPanel
	{
        private Label txtDifficulty;
        private Button btnChangeDifficulty;

		public KingdomOverviewUI(Manager manager) : base(manager)
		{
		}

        /// <summary>
        /// Builds every control once. Counts and wealth figures are read here and not refreshed
        /// later. Only the difficulty text and its button are rebuilt in OnActivate.
        /// </summary>
        public override void SetupPanel()
		{
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            Map m = GnomanEmpire.Instance.Map;

            Label txtCivilization = new Label(this.Manager);
            txtCivilization.Init();
            // Every size and margin comes from ConstantTable by integer key. Each control uses its
            // own keys, so tuning one control leaves the others unchanged.
            txtCivilization.Margins = new Margins(ConstantTable.GetInt(90432), ConstantTable.GetInt(90436), ConstantTable.GetInt(90440), ConstantTable.GetInt(90444));
            txtCivilization.Text = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name;
            txtCivilization.Width = ConstantTable.GetInt(90448);
            txtCivilization.Left = txtCivilization.Margins.Left;
            txtCivilization.Top = txtCivilization.Margins.Top;
            this.Add(txtCivilization);

            Label txtSeed = new Label(this.Manager);
            txtSeed.Init();
            txtSeed.Margins = new Margins(ConstantTable.GetInt(90452), ConstantTable.GetInt(90456), ConstantTable.GetInt(90460), ConstantTable.GetInt(90464));
            txtSeed.Text = string.Format(StringTable.GetString("summary.world_seed"), GnomanEmpire.Instance.Map.WorldSeed);
            txtSeed.Width = ConstantTable.GetInt(90468);
            txtSeed.Left = txtSeed.Margins.Left;
            // Vertical stacking. With Top 4, Height 20, bottom margin 2 above and top margin 3
            // here, this label's Top is 4 + 20 + 2 + 3 = 29.
            txtSeed.Top = txtCivilization.Top + txtCivilization.Height + txtCivilization.Margins.Bottom + txtSeed.Margins.Top;
            this.Add(txtSeed);

            this.txtDifficulty = new Label(this.Manager);
            this.txtDifficulty.Init();
            this.txtDifficulty.Margins = new Margins(ConstantTable.GetInt(90472), ConstantTable.GetInt(90476), ConstantTable.GetInt(90480), ConstantTable.GetInt(90484));
            this.txtDifficulty.Text = string.Format(StringTable.GetString("summary.difficulty2"), GnomanEmpire.Instance.World.DifficultySettings.DifficultyString());            
            this.txtDifficulty.Width = ConstantTable.GetInt(90488);
            // When DayChanged is set, the label gets a different width and the enum value is
            // appended in parentheses, for example "...(X)" where X is the enum's ToString.
            if (GnomanEmpire.Instance.World.DifficultySettings.DayChanged != DifficultyChangedType.NotChanged)
            {
                this.txtDifficulty.Width = ConstantTable.GetInt(90496);
                this.txtDifficulty.Text = string.Format("{0}({1})", this.txtDifficulty.Text, GnomanEmpire.Instance.World.DifficultySettings.DayChanged);
            }
            this.txtDifficulty.Left = this.txtDifficulty.Margins.Left;
            this.txtDifficulty.Top = txtSeed.Top + txtSeed.Height + txtSeed.Margins.Bottom + this.txtDifficulty.Margins.Top;
            this.Add(this.txtDifficulty);

            // Starts with no button, so OnActivate's null check only removes a button this panel
            // actually added.
            btnChangeDifficulty = null;
            // The change button exists only for Custom difficulty. For any other level the field
            // stays null.
            if (GnomanEmpire.Instance.World.DifficultySettings.Difficulty == DifficultyLevel.Custom)
            {
                this.btnChangeDifficulty = new Button(this.Manager);
                this.btnChangeDifficulty.Init();
                this.btnChangeDifficulty.Top = this.txtDifficulty.Top;
                this.btnChangeDifficulty.Width = ConstantTable.GetInt(90504);
                // Right-aligned against the client area and sharing the difficulty label's Top, so
                // it sits on the same row at the far edge.
                this.btnChangeDifficulty.Left = this.ClientWidth - this.btnChangeDifficulty.Width - btnChangeDifficulty.Margins.Right;
                this.btnChangeDifficulty.Text = StringTable.GetString("summary.change_difficulty");
                this.btnChangeDifficulty.Click += delegate(object sender, EventArgs e)
                {
                    // Opens the difficulty editor through the HUD, passing true to ShowWindow. The
                    // new window is built with the GUI manager's Manager, not this panel's.
                    GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ChangeDifficultyWindow(GnomanEmpire.Instance.GuiManager.Manager), true);
                };
                this.Add(this.btnChangeDifficulty);
            }

			LoweredPanel panelSummary = new LoweredPanel(this.Manager);
			panelSummary.Init();
			// The summary panel starts under the difficulty row. If the difficulty label's height
			// or margins change, this panel moves with it.
			panelSummary.Top = this.txtDifficulty.Top + this.txtDifficulty.Height + this.txtDifficulty.Margins.Bottom + panelSummary.Margins.Top;
			panelSummary.Left = panelSummary.Margins.Left;
			panelSummary.Width = ConstantTable.GetInt(90508);
			// Stretches to the bottom of the client area less its bottom margin. If ClientHeight
			// is smaller than Top plus that margin, the height goes negative.
			panelSummary.Height = this.ClientHeight - panelSummary.Top - panelSummary.Margins.Bottom;
            // Integer constants are read as flags: any nonzero value means true.
            panelSummary.Passive = ConstantTable.GetInt(90512) != 0;
            panelSummary.CanFocus = ConstantTable.GetInt(90516) != 0;
            // The integer constant is cast straight to the Anchors flags enum, so its bits must
            // match that enum's values.
            panelSummary.Anchor = (Anchors)ConstantTable.GetInt(90520);
			this.Add(panelSummary);

            Label lblPopulation = new Label(this.Manager);
            lblPopulation.Init();
            lblPopulation.Margins = new Margins(ConstantTable.GetInt(90524), ConstantTable.GetInt(90528), ConstantTable.GetInt(90532), ConstantTable.GetInt(90536));
            // This caption formats the member count into the localized string. The next label also
            // shows the count on its own.
            lblPopulation.Text = string.Format(StringTable.GetString("summary.poplation"), GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.Count);
            lblPopulation.Width = ConstantTable.GetInt(90540);
            lblPopulation.Left = lblPopulation.Margins.Left;
            lblPopulation.Top = lblPopulation.Margins.Top;
            panelSummary.Add(lblPopulation);

            Label txtPopulation = new Label(this.Manager);
            txtPopulation.Init();
            txtPopulation.Margins = new Margins(ConstantTable.GetInt(90544), ConstantTable.GetInt(90548), ConstantTable.GetInt(90552), ConstantTable.GetInt(90556));
            txtPopulation.Text = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.Count.ToString();
            txtPopulation.Width = ConstantTable.GetInt(90560);
            // Value labels are placed to the right of their caption: caption Left + Width + right
            // margin + this label's left margin. For example, 5 + 100 + 2 + 4 = 111.
            txtPopulation.Left = lblPopulation.Left + lblPopulation.Width + lblPopulation.Margins.Right + txtPopulation.Margins.Left;
            txtPopulation.Top = lblPopulation.Top;
            panelSummary.Add(txtPopulation);
            // Only Count is read from these lists. The numbers are a snapshot taken when the panel
            // is set up.
            List<Workshop> workShopList = fortress.Workshops;

            Label lblWorkshops = new Label(this.Manager);
            lblWorkshops.Init();
            lblWorkshops.Margins = new Margins(ConstantTable.GetInt(90564), ConstantTable.GetInt(90568), ConstantTable.GetInt(90572), ConstantTable.GetInt(90576));
            lblWorkshops.Text = StringTable.GetString("summary.workshops");
            lblWorkshops.Width = ConstantTable.GetInt(90580);
            lblWorkshops.Left = lblWorkshops.Margins.Left;
            lblWorkshops.Top = lblPopulation.Top + lblPopulation.Height + lblPopulation.Margins.Bottom + lblWorkshops.Margins.Top;
            panelSummary.Add(lblWorkshops);

            Label txtWorkshops = new Label(this.Manager);
            txtWorkshops.Init();
            txtWorkshops.Margins = new Margins(ConstantTable.GetInt(90584), ConstantTable.GetInt(90588), ConstantTable.GetInt(90592), ConstantTable.GetInt(90596));
            txtWorkshops.Text = workShopList.Count.ToString();
            txtWorkshops.Width = ConstantTable.GetInt(90600);
            txtWorkshops.Left = lblWorkshops.Left + lblWorkshops.Width + lblWorkshops.Margins.Right + txtWorkshops.Margins.Left;
            txtWorkshops.Top = lblWorkshops.Top;
            panelSummary.Add(txtWorkshops);
            List<Farm> farms = fortress.FarmManager.Farms;

            Label lblFarms = new Label(this.Manager);
            lblFarms.Init();
            lblFarms.Margins = new Margins(ConstantTable.GetInt(90604), ConstantTable.GetInt(90608), ConstantTable.GetInt(90612), ConstantTable.GetInt(90616));
            lblFarms.Text = StringTable.GetString("summary.farms");
            lblFarms.Width = ConstantTable.GetInt(90620);
            lblFarms.Left = lblFarms.Margins.Left;
            lblFarms.Top = lblWorkshops.Top + lblWorkshops.Height + lblWorkshops.Margins.Bottom + lblFarms.Margins.Top;
            panelSummary.Add(lblFarms);

            Label txtFarms = new Label(this.Manager);
            txtFarms.Init();
            txtFarms.Margins = new Margins(ConstantTable.GetInt(90624), ConstantTable.GetInt(90628), ConstantTable.GetInt(90632), ConstantTable.GetInt(90636));
            txtFarms.Text = farms.Count.ToString();
            txtFarms.Width = ConstantTable.GetInt(90640);
            txtFarms.Left = lblFarms.Left + lblFarms.Width + lblFarms.Margins.Right + txtFarms.Margins.Left;
            txtFarms.Top = lblFarms.Top;
            panelSummary.Add(txtFarms);
            List<Pasture> pastures = fortress.PastureManager.Pastures;

            Label lblPastures = new Label(this.Manager);
            lblPastures.Init();
            lblPastures.Margins = new Margins(ConstantTable.GetInt(90644), ConstantTable.GetInt(90648), ConstantTable.GetInt(90652), ConstantTable.GetInt(90656));
            lblPastures.Text = StringTable.GetString("summary.pastures");
            lblPastures.Width = ConstantTable.GetInt(90660);
            lblPastures.Left = lblPastures.Margins.Left;
            lblPastures.Top = lblFarms.Top + lblFarms.Height + lblFarms.Margins.Bottom + lblPastures.Margins.Top;
            panelSummary.Add(lblPastures);

            Label txtPastures = new Label(this.Manager);
            txtPastures.Init();
            txtPastures.Margins = new Margins(ConstantTable.GetInt(90664), ConstantTable.GetInt(90668), ConstantTable.GetInt(90672), ConstantTable.GetInt(90676));
            txtPastures.Text = pastures.Count.ToString();
            txtPastures.Width = ConstantTable.GetInt(90680);
            txtPastures.Left = lblPastures.Left + lblPastures.Width + lblPastures.Margins.Right + txtPastures.Margins.Left;
            txtPastures.Top = lblPastures.Top;
            panelSummary.Add(txtPastures);

            LoweredPanel otherInformationPanel = new LoweredPanel(this.Manager);
            otherInformationPanel.Init();
            otherInformationPanel.Anchor = (Anchors)ConstantTable.GetInt(90684);
            // Shares the summary panel's Top, so both panels start on the same line under the
            // difficulty row.
            otherInformationPanel.Top = txtDifficulty.Top + txtDifficulty.Height + txtDifficulty.Margins.Bottom + otherInformationPanel.Margins.Top;
            // Placed right after the summary panel, so the summary panel's Left, Width and Margins
            // decide where this panel begins.
            otherInformationPanel.Left = panelSummary.Left + panelSummary.Width + panelSummary.Margins.Right + otherInformationPanel.Margins.Left;
            // Takes the remaining client width, less its right margin, so this panel absorbs any
            // change in window width.
            otherInformationPanel.Width = this.ClientWidth - otherInformationPanel.Left - otherInformationPanel.Margins.Right;
            otherInformationPanel.Height = this.ClientHeight - otherInformationPanel.Top - otherInformationPanel.Margins.Bottom;
            otherInformationPanel.Passive = ConstantTable.GetInt(90688) != 0;
            otherInformationPanel.CanFocus = ConstantTable.GetInt(90692) != 0;
            this.Add(otherInformationPanel);

            Label lblStock = new Label(this.Manager);
            lblStock.Init();
            lblStock.Margins = new Margins(ConstantTable.GetInt(90696), ConstantTable.GetInt(90700), ConstantTable.GetInt(90704), ConstantTable.GetInt(90708));
            lblStock.Text = StringTable.GetString("summary.stock_wealth");
            lblStock.Width = ConstantTable.GetInt(90712);
            lblStock.Left = lblStock.Margins.Left;
            lblStock.Top = lblStock.Margins.Top;
            otherInformationPanel.Add(lblStock);

            Label txtStock = new Label(this.Manager);
            txtStock.Init();
            txtStock.Margins = new Margins(ConstantTable.GetInt(90716), ConstantTable.GetInt(90720), ConstantTable.GetInt(90724), ConstantTable.GetInt(90728));
            // Wealth values are shown with their default ToString and no number formatting.
            txtStock.Text = fortress.StockWealth.ToString();
            txtStock.Width = ConstantTable.GetInt(90732);
            txtStock.Left = lblStock.Left + lblStock.Width + lblStock.Margins.Right + txtStock.Margins.Left;
            txtStock.Top = lblStock.Top;
            otherInformationPanel.Add(txtStock);

            Label lblConstruction = new Label(this.Manager);
            lblConstruction.Init();
            lblConstruction.Margins = new Margins(ConstantTable.GetInt(90736), ConstantTable.GetInt(90740), ConstantTable.GetInt(90744), ConstantTable.GetInt(90748));
            lblConstruction.Text = StringTable.GetString("summary.construction_wealth");
            lblConstruction.Width = ConstantTable.GetInt(90752);
            lblConstruction.Left = lblConstruction.Margins.Left;
            lblConstruction.Top = lblStock.Top + lblStock.Height + lblStock.Margins.Bottom + lblConstruction.Margins.Top;
            otherInformationPanel.Add(lblConstruction);

            Label txtConstruction = new Label(this.Manager);
            txtConstruction.Init();
            txtConstruction.Margins = new Margins(ConstantTable.GetInt(90756), ConstantTable.GetInt(90760), ConstantTable.GetInt(90764), ConstantTable.GetInt(90768));
            txtConstruction.Text = fortress.ConstructionWealth.ToString();
            txtConstruction.Width = ConstantTable.GetInt(90772);
            txtConstruction.Left = lblConstruction.Left + lblConstruction.Width + lblConstruction.Margins.Right + txtConstruction.Margins.Left;
            txtConstruction.Top = lblConstruction.Top;
            otherInformationPanel.Add(txtConstruction);

            Label lblTotal = new Label(this.Manager);
            lblTotal.Init();
            lblTotal.Margins = new Margins(ConstantTable.GetInt(90776), ConstantTable.GetInt(90780), ConstantTable.GetInt(90784), ConstantTable.GetInt(90788));
            lblTotal.Text = StringTable.GetString("summary.total_wealth");
            lblTotal.Width = ConstantTable.GetInt(90792);
            lblTotal.Left = lblTotal.Margins.Left;
            lblTotal.Top = lblConstruction.Top + lblConstruction.Height + lblConstruction.Margins.Bottom + lblTotal.Margins.Top;
            otherInformationPanel.Add(lblTotal);
            Label txtTotal = new Label(this.Manager);
            txtTotal.Init();
            txtTotal.Margins = new Margins(ConstantTable.GetInt(90796), ConstantTable.GetInt(90800), ConstantTable.GetInt(90804), ConstantTable.GetInt(90808));
            txtTotal.Text = fortress.TotalWealth.ToString();
            txtTotal.Width = ConstantTable.GetInt(90812);
            txtTotal.Left = lblTotal.Left + lblTotal.Width + lblTotal.Margins.Right + txtTotal.Margins.Left;
            txtTotal.Top = lblTotal.Top;
            otherInformationPanel.Add(txtTotal);
        }

        /// <summary>
        /// Runs each time the tab is activated, so the difficulty text and button follow the
        /// current settings, including changes made in ChangeDifficultyWindow. Top positions are
        /// reused from SetupPanel, so SetupPanel must run before the first activation.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            // A button exists only if the last build saw Custom difficulty.
            if (this.btnChangeDifficulty != null)
            {
                // Removing the old button first keeps repeated activations from stacking buttons,
                // each with its own click handler, on the same spot.
                this.Remove(this.btnChangeDifficulty);
            }
            this.btnChangeDifficulty = null;

            // Only Text and Width change here. Top and Left keep the values set in SetupPanel.
            this.txtDifficulty.Text = string.Format(StringTable.GetString("summary.difficulty2"), GnomanEmpire.Instance.World.DifficultySettings.DifficultyString());
            // Uses different width keys from SetupPanel, so the two widths can differ after the
            // first activation.
            this.txtDifficulty.Width = ConstantTable.GetInt(90816);
            if(GnomanEmpire.Instance.World.DifficultySettings.DayChanged != DifficultyChangedType.NotChanged)
            {
                this.txtDifficulty.Width = ConstantTable.GetInt(90824);
                this.txtDifficulty.Text = string.Format("{0}({1})", this.txtDifficulty.Text, GnomanEmpire.Instance.World.DifficultySettings.DayChanged);
            }
            this.btnChangeDifficulty = null;
            // Same rule as in SetupPanel: a fresh button is created only while the difficulty is
            // Custom.
            if (GnomanEmpire.Instance.World.DifficultySettings.Difficulty == DifficultyLevel.Custom)
            {
                this.btnChangeDifficulty = new Button(this.Manager);
                this.btnChangeDifficulty.Init();
                this.btnChangeDifficulty.Top = this.txtDifficulty.Top;
                this.btnChangeDifficulty.Width = ConstantTable.GetInt(90832);
                this.btnChangeDifficulty.Left = this.ClientWidth - this.btnChangeDifficulty.Width - btnChangeDifficulty.Margins.Right;
                this.btnChangeDifficulty.Text = StringTable.GetString("summary.change_difficulty");
                this.btnChangeDifficulty.Click += delegate(object sender, EventArgs e)
                {
                    GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ChangeDifficultyWindow(GnomanEmpire.Instance.GuiManager.Manager), true);
                };
                this.Add(this.btnChangeDifficulty);
            }
        }
    }
}
