/*
 * Builds a kingdom summary tab: a header column with the player faction name, world seed and
 * difficulty, then two sunken panels below it. The left panel shows counts of faction members,
 * workshops, farms and pastures, and the right panel shows stock, construction and total wealth.
 * SetupPanel reads every figure from the shared game Instance at the moment it runs, so these
 * numbers are a snapshot taken when the panel is built. Each control is placed relative to the
 * control above it or to its left, so the creation order is also the layout order. OnActivate
 * relies on SetupPanel having set txtDifficulty, and it refreshes only the difficulty line and the
 * change-difficulty button, which are the only controls kept in fields.
 */
using Game.GUI.Controls;
using System.Collections.Generic;

namespace Game.GUI
{
    public sealed class KingdomOverviewUI : TabbedWindowPanel
	{
        /// <summary>
        /// Kept as a field, unlike the other labels, because OnActivate rewrites its text and
        /// width. Its Top is set once in SetupPanel, and the button and both lowered panels take
        /// their vertical position from it.
        /// </summary>
        private Label txtDifficulty;
        /// <summary>
        /// Null whenever the difficulty is not Custom. OnActivate checks it before calling Remove,
        /// so a button from an earlier pass is taken off before a new one is added and the panel
        /// holds at most one.
        /// </summary>
        private Button btnChangeDifficulty;

		/// <summary>
		/// The constructor only hands the manager to the base panel. No controls exist until
		/// SetupPanel runs.
		/// </summary>
		public KingdomOverviewUI(Manager manager) : base(manager)
		{
		}

        public override void SetupPanel()
		{
            // fortress supplies the workshop, farm, pasture and wealth figures further down. They
            // are read once here, so later changes in the game show only when the panel is set up
            // again.
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            Map m = GnomanEmpire.Instance.Map;

            Label txtCivilization = new Label(this.Manager);
            txtCivilization.Init();
            // Every size and margin comes from A.ConstantPool by integer key. Each control uses its
            // own keys, so tuning one control leaves the others unchanged.
            txtCivilization.Margins = new Margins(A.ConstantPool.GetInt32(90432), A.ConstantPool.GetInt32(90436), A.ConstantPool.GetInt32(90440), A.ConstantPool.GetInt32(90444));
            txtCivilization.Text = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name;
            txtCivilization.Width = A.ConstantPool.GetInt32(90448);
            // The first control sits at its own left and top margin, measured from the panel's
            // client corner.
            txtCivilization.Left = txtCivilization.Margins.Left;
            txtCivilization.Top = txtCivilization.Margins.Top;
            this.Add(txtCivilization);

            Label txtSeed = new Label(this.Manager);
            txtSeed.Init();
            txtSeed.Margins = new Margins(A.ConstantPool.GetInt32(90452), A.ConstantPool.GetInt32(90456), A.ConstantPool.GetInt32(90460), A.ConstantPool.GetInt32(90464));
            txtSeed.Text = string.Format(Localization.Get("summary.world_seed"), GnomanEmpire.Instance.Map.WorldSeed);
            txtSeed.Width = A.ConstantPool.GetInt32(90468);
            txtSeed.Left = txtSeed.Margins.Left;
            // Stacking rule used by every row: the top of the previous control, plus its height,
            // plus its bottom margin, plus this control's top margin. For example, a previous Top
            // of 4, Height of 16 and bottom margin of 2, with a top margin of 3 here, gives 25.
            txtSeed.Top = txtCivilization.Top + txtCivilization.Height + txtCivilization.Margins.Bottom + txtSeed.Margins.Top;
            this.Add(txtSeed);

            this.txtDifficulty = new Label(this.Manager);
            this.txtDifficulty.Init();
            this.txtDifficulty.Margins = new Margins(A.ConstantPool.GetInt32(90472), A.ConstantPool.GetInt32(90476), A.ConstantPool.GetInt32(90480), A.ConstantPool.GetInt32(90484));
            // DifficultyString supplies the mode text, which is formatted into the localized
            // "summary.difficulty2" string.
            this.txtDifficulty.Text = string.Format(Localization.Get("summary.difficulty2"), GnomanEmpire.Instance.World.DifficultySettings.DifficultyString());            
            this.txtDifficulty.Width = A.ConstantPool.GetInt32(90488);
            // When DayChanged is set, the label gets a different width and the change day is
            // appended in parentheses, for example "...(X)" where X is that day.
            if (GnomanEmpire.Instance.World.DifficultySettings.DayChanged != 0)
            {
                this.txtDifficulty.Width = A.ConstantPool.GetInt32(90496);
                this.txtDifficulty.Text = string.Format("{0}({1})", this.txtDifficulty.Text, GnomanEmpire.Instance.World.DifficultySettings.DayChanged);
            }
            this.txtDifficulty.Left = this.txtDifficulty.Margins.Left;
            this.txtDifficulty.Top = txtSeed.Top + txtSeed.Height + txtSeed.Margins.Bottom + this.txtDifficulty.Margins.Top;
            this.Add(this.txtDifficulty);

            // Clearing the field first means that, when the mode is not Custom, the field stays
            // null and OnActivate has nothing to remove.
            btnChangeDifficulty = null;
            if (GnomanEmpire.Instance.World.DifficultySettings.Difficulty == GameMode.Custom)
            {
                this.btnChangeDifficulty = new Button(this.Manager);
                this.btnChangeDifficulty.Init();
                // The button shares the difficulty label's row by copying its Top.
                this.btnChangeDifficulty.Top = this.txtDifficulty.Top;
                this.btnChangeDifficulty.Width = A.ConstantPool.GetInt32(90504);
                // The button is right-aligned against the client area using its own default
                // margins, because no margins are assigned to it here. For example, a ClientWidth
                // of 600, a Width of 120 and a right margin of 4 give a Left of 476.
                this.btnChangeDifficulty.Left = this.ClientWidth - this.btnChangeDifficulty.Width - btnChangeDifficulty.Margins.Right;
                this.btnChangeDifficulty.Text = Localization.Get("summary.change_difficulty");
                // Each click builds a new ChangeDifficultyWindow on the GUI manager and passes it
                // to the HUD's ShowWindow.
                this.btnChangeDifficulty.Click += delegate(object sender, EventArgs e)
                {
                    GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ChangeDifficultyWindow(GnomanEmpire.Instance.GuiManager.Manager), true);
                };
                this.Add(this.btnChangeDifficulty);
            }

			LoweredPanel panelSummary = new LoweredPanel(this.Manager);
			panelSummary.Init();
			// The panel starts one row below the difficulty label, so txtDifficulty must already
			// be sized and placed before this line runs.
			panelSummary.Top = this.txtDifficulty.Top + this.txtDifficulty.Height + this.txtDifficulty.Margins.Bottom + panelSummary.Margins.Top;
			panelSummary.Left = panelSummary.Margins.Left;
			panelSummary.Width = A.ConstantPool.GetInt32(90508);
			// The height stretches the panel to the bottom of the client area, less its bottom
			// margin. For example, a ClientHeight of 400, a Top of 70 and a bottom margin of 4
			// give a Height of 326.
			panelSummary.Height = this.ClientHeight - panelSummary.Top - panelSummary.Margins.Bottom;
            // The integer read from the pool becomes true when it is nonzero and false when it is
            // zero. CanFocus below follows the same rule.
            panelSummary.Passive = A.ConstantPool.GetInt32(90512) != 0;
            panelSummary.CanFocus = A.ConstantPool.GetInt32(90516) != 0;
            // The integer is cast straight to Anchors, so its bits choose which edges the panel
            // follows when the parent resizes.
            panelSummary.Anchor = (Anchors)A.ConstantPool.GetInt32(90520);
			this.Add(panelSummary);

            Label lblPopulation = new Label(this.Manager);
            lblPopulation.Init();
            lblPopulation.Margins = new Margins(A.ConstantPool.GetInt32(90524), A.ConstantPool.GetInt32(90528), A.ConstantPool.GetInt32(90532), A.ConstantPool.GetInt32(90536));
            // The member count is formatted into the localized heading string. txtPopulation then
            // shows the same count again as plain digits.
            lblPopulation.Text = string.Format(Localization.Get("summary.poplation"), GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.Count);
            lblPopulation.Width = A.ConstantPool.GetInt32(90540);
            lblPopulation.Left = lblPopulation.Margins.Left;
            lblPopulation.Top = lblPopulation.Margins.Top;
            panelSummary.Add(lblPopulation);

            Label txtPopulation = new Label(this.Manager);
            txtPopulation.Init();
            txtPopulation.Margins = new Margins(A.ConstantPool.GetInt32(90544), A.ConstantPool.GetInt32(90548), A.ConstantPool.GetInt32(90552), A.ConstantPool.GetInt32(90556));
            txtPopulation.Text = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.Count.ToString();
            txtPopulation.Width = A.ConstantPool.GetInt32(90560);
            // Value labels sit to the right of their heading: heading Left, plus heading Width,
            // plus heading right margin, plus this label's left margin. For example, 5 + 100 + 2 +
            // 3 gives 110.
            txtPopulation.Left = lblPopulation.Left + lblPopulation.Width + lblPopulation.Margins.Right + txtPopulation.Margins.Left;
            txtPopulation.Top = lblPopulation.Top;
            panelSummary.Add(txtPopulation);
            // Only Count is read from these lists, and each shown number is the list size at setup
            // time.
            List<Workshop> workShopList = fortress.Workshops;

            Label lblWorkshops = new Label(this.Manager);
            lblWorkshops.Init();
            lblWorkshops.Margins = new Margins(A.ConstantPool.GetInt32(90564), A.ConstantPool.GetInt32(90568), A.ConstantPool.GetInt32(90572), A.ConstantPool.GetInt32(90576));
            lblWorkshops.Text = Localization.Get("summary.workshops");
            lblWorkshops.Width = A.ConstantPool.GetInt32(90580);
            lblWorkshops.Left = lblWorkshops.Margins.Left;
            // Children of panelSummary are positioned in the panel's own coordinates, so this row
            // stacks under the population row inside the panel.
            lblWorkshops.Top = lblPopulation.Top + lblPopulation.Height + lblPopulation.Margins.Bottom + lblWorkshops.Margins.Top;
            panelSummary.Add(lblWorkshops);

            Label txtWorkshops = new Label(this.Manager);
            txtWorkshops.Init();
            txtWorkshops.Margins = new Margins(A.ConstantPool.GetInt32(90584), A.ConstantPool.GetInt32(90588), A.ConstantPool.GetInt32(90592), A.ConstantPool.GetInt32(90596));
            txtWorkshops.Text = workShopList.Count.ToString();
            txtWorkshops.Width = A.ConstantPool.GetInt32(90600);
            txtWorkshops.Left = lblWorkshops.Left + lblWorkshops.Width + lblWorkshops.Margins.Right + txtWorkshops.Margins.Left;
            txtWorkshops.Top = lblWorkshops.Top;
            panelSummary.Add(txtWorkshops);
            List<Farm> farms = fortress.FarmManager.Farms;

            Label lblFarms = new Label(this.Manager);
            lblFarms.Init();
            lblFarms.Margins = new Margins(A.ConstantPool.GetInt32(90604), A.ConstantPool.GetInt32(90608), A.ConstantPool.GetInt32(90612), A.ConstantPool.GetInt32(90616));
            lblFarms.Text = Localization.Get("summary.farms");
            lblFarms.Width = A.ConstantPool.GetInt32(90620);
            lblFarms.Left = lblFarms.Margins.Left;
            // The farms row stacks under the workshops row by the same rule.
            lblFarms.Top = lblWorkshops.Top + lblWorkshops.Height + lblWorkshops.Margins.Bottom + lblFarms.Margins.Top;
            panelSummary.Add(lblFarms);

            Label txtFarms = new Label(this.Manager);
            txtFarms.Init();
            txtFarms.Margins = new Margins(A.ConstantPool.GetInt32(90624), A.ConstantPool.GetInt32(90628), A.ConstantPool.GetInt32(90632), A.ConstantPool.GetInt32(90636));
            txtFarms.Text = farms.Count.ToString();
            txtFarms.Width = A.ConstantPool.GetInt32(90640);
            txtFarms.Left = lblFarms.Left + lblFarms.Width + lblFarms.Margins.Right + txtFarms.Margins.Left;
            txtFarms.Top = lblFarms.Top;
            panelSummary.Add(txtFarms);
            List<Pasture> pastures = fortress.PastureManager.Pastures;

            Label lblPastures = new Label(this.Manager);
            lblPastures.Init();
            lblPastures.Margins = new Margins(A.ConstantPool.GetInt32(90644), A.ConstantPool.GetInt32(90648), A.ConstantPool.GetInt32(90652), A.ConstantPool.GetInt32(90656));
            lblPastures.Text = Localization.Get("summary.pastures");
            lblPastures.Width = A.ConstantPool.GetInt32(90660);
            lblPastures.Left = lblPastures.Margins.Left;
            // The pastures row stacks under the farms row by the same rule.
            lblPastures.Top = lblFarms.Top + lblFarms.Height + lblFarms.Margins.Bottom + lblPastures.Margins.Top;
            panelSummary.Add(lblPastures);

            Label txtPastures = new Label(this.Manager);
            txtPastures.Init();
            txtPastures.Margins = new Margins(A.ConstantPool.GetInt32(90664), A.ConstantPool.GetInt32(90668), A.ConstantPool.GetInt32(90672), A.ConstantPool.GetInt32(90676));
            txtPastures.Text = pastures.Count.ToString();
            txtPastures.Width = A.ConstantPool.GetInt32(90680);
            txtPastures.Left = lblPastures.Left + lblPastures.Width + lblPastures.Margins.Right + txtPastures.Margins.Left;
            txtPastures.Top = lblPastures.Top;
            panelSummary.Add(txtPastures);

            LoweredPanel otherInformationPanel = new LoweredPanel(this.Manager);
            otherInformationPanel.Init();
            otherInformationPanel.Anchor = (Anchors)A.ConstantPool.GetInt32(90684);
            // This uses the same Top formula as panelSummary, so the tops of the two panels line
            // up.
            otherInformationPanel.Top = txtDifficulty.Top + txtDifficulty.Height + txtDifficulty.Margins.Bottom + otherInformationPanel.Margins.Top;
            // The panel starts just past panelSummary's right edge, with both panels' margins
            // between them.
            otherInformationPanel.Left = panelSummary.Left + panelSummary.Width + panelSummary.Margins.Right + otherInformationPanel.Margins.Left;
            // The width fills whatever client width is left after Left and the right margin. For
            // example, a ClientWidth of 600, a Left of 260 and a right margin of 4 give 336.
            otherInformationPanel.Width = this.ClientWidth - otherInformationPanel.Left - otherInformationPanel.Margins.Right;
            otherInformationPanel.Height = this.ClientHeight - otherInformationPanel.Top - otherInformationPanel.Margins.Bottom;
            otherInformationPanel.Passive = A.ConstantPool.GetInt32(90688) != 0;
            otherInformationPanel.CanFocus = A.ConstantPool.GetInt32(90692) != 0;
            this.Add(otherInformationPanel);

            Label lblStock = new Label(this.Manager);
            lblStock.Init();
            lblStock.Margins = new Margins(A.ConstantPool.GetInt32(90696), A.ConstantPool.GetInt32(90700), A.ConstantPool.GetInt32(90704), A.ConstantPool.GetInt32(90708));
            lblStock.Text = Localization.Get("summary.stock_wealth");
            lblStock.Width = A.ConstantPool.GetInt32(90712);
            lblStock.Left = lblStock.Margins.Left;
            // lblStock is the first child of this panel, so its Top is only its own margin inside
            // the panel.
            lblStock.Top = lblStock.Margins.Top;
            otherInformationPanel.Add(lblStock);

            Label txtStock = new Label(this.Manager);
            txtStock.Init();
            txtStock.Margins = new Margins(A.ConstantPool.GetInt32(90716), A.ConstantPool.GetInt32(90720), A.ConstantPool.GetInt32(90724), A.ConstantPool.GetInt32(90728));
            // StockWealth is shown through its default ToString, with no localization or number
            // format applied.
            txtStock.Text = fortress.StockWealth.ToString();
            txtStock.Width = A.ConstantPool.GetInt32(90732);
            txtStock.Left = lblStock.Left + lblStock.Width + lblStock.Margins.Right + txtStock.Margins.Left;
            txtStock.Top = lblStock.Top;
            otherInformationPanel.Add(txtStock);

            Label lblConstruction = new Label(this.Manager);
            lblConstruction.Init();
            lblConstruction.Margins = new Margins(A.ConstantPool.GetInt32(90736), A.ConstantPool.GetInt32(90740), A.ConstantPool.GetInt32(90744), A.ConstantPool.GetInt32(90748));
            lblConstruction.Text = Localization.Get("summary.construction_wealth");
            lblConstruction.Width = A.ConstantPool.GetInt32(90752);
            lblConstruction.Left = lblConstruction.Margins.Left;
            lblConstruction.Top = lblStock.Top + lblStock.Height + lblStock.Margins.Bottom + lblConstruction.Margins.Top;
            otherInformationPanel.Add(lblConstruction);

            Label txtConstruction = new Label(this.Manager);
            txtConstruction.Init();
            txtConstruction.Margins = new Margins(A.ConstantPool.GetInt32(90756), A.ConstantPool.GetInt32(90760), A.ConstantPool.GetInt32(90764), A.ConstantPool.GetInt32(90768));
            txtConstruction.Text = fortress.ConstructionWealth.ToString();
            txtConstruction.Width = A.ConstantPool.GetInt32(90772);
            txtConstruction.Left = lblConstruction.Left + lblConstruction.Width + lblConstruction.Margins.Right + txtConstruction.Margins.Left;
            txtConstruction.Top = lblConstruction.Top;
            otherInformationPanel.Add(txtConstruction);

            Label lblTotal = new Label(this.Manager);
            lblTotal.Init();
            lblTotal.Margins = new Margins(A.ConstantPool.GetInt32(90776), A.ConstantPool.GetInt32(90780), A.ConstantPool.GetInt32(90784), A.ConstantPool.GetInt32(90788));
            lblTotal.Text = Localization.Get("summary.total_wealth");
            lblTotal.Width = A.ConstantPool.GetInt32(90792);
            lblTotal.Left = lblTotal.Margins.Left;
            lblTotal.Top = lblConstruction.Top + lblConstruction.Height + lblConstruction.Margins.Bottom + lblTotal.Margins.Top;
            otherInformationPanel.Add(lblTotal);
            Label txtTotal = new Label(this.Manager);
            txtTotal.Init();
            txtTotal.Margins = new Margins(A.ConstantPool.GetInt32(90796), A.ConstantPool.GetInt32(90800), A.ConstantPool.GetInt32(90804), A.ConstantPool.GetInt32(90808));
            // TotalWealth is read directly from fortress rather than added up from the two values
            // above, so this label shows whatever that property returns.
            txtTotal.Text = fortress.TotalWealth.ToString();
            txtTotal.Width = A.ConstantPool.GetInt32(90812);
            txtTotal.Left = lblTotal.Left + lblTotal.Width + lblTotal.Margins.Right + txtTotal.Margins.Left;
            txtTotal.Top = lblTotal.Top;
            otherInformationPanel.Add(txtTotal);
        }

        public override void OnActivate()
        {
            // The base activation runs first, and then the difficulty row is rebuilt from current
            // settings so that a difficulty changed elsewhere shows up here.
            base.OnActivate();
            if (this.btnChangeDifficulty != null)
            {
                // The old button is detached from the panel before the reference is dropped.
                // Without this, repeated activations would stack buttons on the same spot.
                this.Remove(this.btnChangeDifficulty);
            }
            this.btnChangeDifficulty = null;

            // This uses the same format as SetupPanel, but it changes only Text and Width. Top and
            // Left keep their setup values.
            this.txtDifficulty.Text = string.Format(Localization.Get("summary.difficulty2"), GnomanEmpire.Instance.World.DifficultySettings.DifficultyString());
            // These widths are read by keys separate from the ones SetupPanel uses, so the width
            // after activation can differ from the width at first setup.
            this.txtDifficulty.Width = A.ConstantPool.GetInt32(90816);
            if(GnomanEmpire.Instance.World.DifficultySettings.DayChanged != 0)
            {
                this.txtDifficulty.Width = A.ConstantPool.GetInt32(90824);
                this.txtDifficulty.Text = string.Format("{0}({1})", this.txtDifficulty.Text, GnomanEmpire.Instance.World.DifficultySettings.DayChanged);
            }
            this.btnChangeDifficulty = null;
            if (GnomanEmpire.Instance.World.DifficultySettings.Difficulty == GameMode.Custom)
            {
                this.btnChangeDifficulty = new Button(this.Manager);
                this.btnChangeDifficulty.Init();
                // Because OnActivate never moves txtDifficulty, the new button lands on the same
                // row as the one built in SetupPanel.
                this.btnChangeDifficulty.Top = this.txtDifficulty.Top;
                this.btnChangeDifficulty.Width = A.ConstantPool.GetInt32(90832);
                this.btnChangeDifficulty.Left = this.ClientWidth - this.btnChangeDifficulty.Width - btnChangeDifficulty.Margins.Right;
                this.btnChangeDifficulty.Text = Localization.Get("summary.change_difficulty");
                // The new button gets its own handler. The removed button's handler left with it.
                this.btnChangeDifficulty.Click += delegate(object sender, EventArgs e)
                {
                    GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ChangeDifficultyWindow(GnomanEmpire.Instance.GuiManager.Manager), true);
                };
                this.Add(this.btnChangeDifficulty);
            }
        }
    }
}
