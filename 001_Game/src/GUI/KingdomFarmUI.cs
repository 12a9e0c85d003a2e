/*
 * Shows the fortress's farms in a tabbed window panel, with a drop-down that filters by seed
 * material, labels that sum plot counts and a scrolling list with one button per farm. SetupPanel
 * groups the farms by seed material ID into a shared context object and fills the drop-down so
 * each entry's index matches seedIds. It then lays out the labels and the list panel, and only
 * after that attaches the context's filter handler and sets the selection. OnFilterChanged removes
 * the previous buttons, totals the plots of the selected farms and builds new stacked buttons,
 * each of which opens its farm's own UI. OnActivate sets the selection again each time the panel
 * is activated.
 */
using Game.GUI.Controls;
using System.Collections.Generic;

namespace Game.GUI
{
	public sealed class KingdomFarmUI : TabbedWindowPanel
	{
		/// <summary>
		/// Holds the state that SetupPanel and the filter handler share: the farm groupings, the
		/// running plot totals and the controls the handler must update.
		/// </summary>
		private sealed class FarmListContext
		{
			/// <summary>
			/// Pairs each generated button with its click handler; the handler finds its farm
			/// through the button's Tag, which OnFilterChanged sets to the Farm.
			/// </summary>
			private sealed class FarmButtonContext
			{
				public FarmListContext parent;

				public Button button;

				public void OnButtonClick(object sender, EventArgs e)
				{
					(button.Tag as Farm).ShowUI();
				}
			}

			public int totalPlots;

			public int plantedPlots;

			public int growingPlots;

			public int harvestablePlots;

			/// <summary>
			/// Every farm from the fortress's FarmManager, used when the "all" entry is selected
			/// and for the count shown on that entry.
			/// </summary>
			public List<Farm> allFarms;

			/// <summary>
			/// Maps each seed material ID to its farms, in the order they appear in allFarms; only
			/// IDs of existing farms are keys.
			/// </summary>
			public SortedDictionary<string, List<Farm>> farmsBySeed;

			public string allFilterKey;

			public Label plotsLabel;

			public Label growingLabel;

			public Label harvestableLabel;

			public LoweredPanel farmListPanel;

			public KingdomFarmUI owner;

			public FarmListContext()
			{
			}

			/// <summary>
			/// Rebuilds the farm list for the current drop-down selection; the selected index is
			/// used directly as an index into owner.seedIds, so the two lists must stay aligned.
			/// </summary>
			public void OnFilterChanged(object sender, EventArgs e)
			{
				// Leaves the list untouched when the index equals this pooled constant; any other
				// index must be within seedIds.
				if (owner.seedFilter.ItemIndex == A.ConstantPool.GetInt32(96800))
				{
					return;
				}
				int total;
				int planted;
				int growing;
				int harvestable;
				string seedId = owner.seedIds[owner.seedFilter.ItemIndex];
				// Old buttons are disposed and detached before new ones are added, so repeated
				// filter changes don't stack duplicates in the panel.
				foreach (Button oldButton in owner.farmButtons)
				{
					oldButton.Dispose();
					farmListPanel.Remove(oldButton);
				}
				owner.farmButtons.Clear();
				List<Farm> farms = allFarms;
				// Any key other than the "all" key came from farmsBySeed during SetupPanel, so the
				// dictionary lookup below finds it.
				if (seedId != allFilterKey)
				{
					farms = farmsBySeed[seedId];
				}
				// Totals restart from the pooled starting values on every rebuild, so they
				// describe only the farms currently listed.
				totalPlots = A.ConstantPool.GetInt32(96804);
				plantedPlots = A.ConstantPool.GetInt32(96808);
				growingPlots = A.ConstantPool.GetInt32(96812);
				harvestablePlots = A.ConstantPool.GetInt32(96816);
				// Running y position for stacking buttons; each button adds its top margin, its
				// height and its bottom margin.
				int top = A.ConstantPool.GetInt32(96820);
				foreach (Farm farm in farms)
				{
					FarmButtonContext buttonContext = new FarmButtonContext();
					buttonContext.parent = this;
					// Adds each farm's plot counts to the totals shown in the three labels after
					// the loop.
					farm.CountPlots(out total, out planted, out growing, out harvestable);
					totalPlots += total;
					plantedPlots += planted;
					growingPlots += growing;
					harvestablePlots += harvestable;
					buttonContext.button = new Button(owner.Manager);
					buttonContext.button.Init();
					buttonContext.button.Margins = new Margins(A.ConstantPool.GetInt32(96824), A.ConstantPool.GetInt32(96828), A.ConstantPool.GetInt32(96832), A.ConstantPool.GetInt32(96836));
					buttonContext.button.Anchor = (Anchors)A.ConstantPool.GetInt32(96840);
					buttonContext.button.Text = farm.Name;
					// Fills the list panel's client width less this button's own left and right
					// margins.
					buttonContext.button.Width = farmListPanel.ClientWidth - buttonContext.button.Margins.Horizontal;
					buttonContext.button.Height = A.ConstantPool.GetInt32(96844);
					buttonContext.button.Left = buttonContext.button.Margins.Left;
					buttonContext.button.Tag = farm;
					buttonContext.button.Click += new EventHandler(buttonContext.OnButtonClick);
					// For example, with a top margin of 2, height 20 and bottom margin 2, the
					// first button sits 2 below the start and the next one sits 26 below the
					// start.
					top += buttonContext.button.Margins.Top;
					buttonContext.button.Top = top;
					top += buttonContext.button.Height + buttonContext.button.Margins.Bottom;
					farmListPanel.Add(buttonContext.button);
					owner.farmButtons.Add(buttonContext.button);
				}
				// Uses the same formats as SetupPanel, so after a filter change the labels read
				// the same way with the new totals.
				plotsLabel.Text = string.Format(A.StringPool.GetString(21041), plantedPlots, totalPlots);
				growingLabel.Text = A.StringPool.GetString(21084) + growingPlots;
				harvestableLabel.Text = A.StringPool.GetString(21115) + harvestablePlots;
			}
		}

		/// <summary>
		/// Seed IDs in drop-down order: the "all" key first, then each seed material ID in the
		/// order it first appears among the farms.
		/// </summary>
		private List<string> seedIds;

		/// <summary>
		/// Buttons currently placed in the farm list panel; OnFilterChanged disposes and replaces
		/// them.
		/// </summary>
		private List<Button> farmButtons;

		private ComboBox seedFilter;

		public KingdomFarmUI(Manager manager) : base(manager)
		{
		}

		public override void SetupPanel()
		{
			FarmListContext context = new FarmListContext();
			context.owner = this;
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			// Stays null until the controls are built; the list is created just before the filter
			// handler is attached.
			this.farmButtons = null;
			context.totalPlots = A.ConstantPool.GetInt32(85036);
			context.plantedPlots = A.ConstantPool.GetInt32(85040);
			context.growingPlots = A.ConstantPool.GetInt32(85044);
			context.harvestablePlots = A.ConstantPool.GetInt32(85048);
			context.allFarms = fortress.FarmManager.Farms;
			context.farmsBySeed = new SortedDictionary<string, List<Farm>>();
			this.seedIds = new List<string>();
			context.allFilterKey = A.StringPool.GetString(51015);
			this.seedIds.Add(context.allFilterKey);
			foreach (Farm farm in context.allFarms)
			{
				List<Farm> seedFarms;
				// A new seed ID goes into both the dictionary and seedIds, so seedIds gets each
				// seed once, in the order first seen.
				if (context.farmsBySeed.TryGetValue(farm.SeedMaterialID, out seedFarms))
				{
					seedFarms.Add(farm);
				}
				else
				{
					seedFarms = new List<Farm>();
					seedFarms.Add(farm);
					context.farmsBySeed[farm.SeedMaterialID] = seedFarms;
					this.seedIds.Add(farm.SeedMaterialID);
				}
			}
			this.seedFilter = new ComboBox(base.Manager);
			this.seedFilter.Init();
			this.seedFilter.Margins = new Margins(A.ConstantPool.GetInt32(85052), A.ConstantPool.GetInt32(85056), A.ConstantPool.GetInt32(85060), A.ConstantPool.GetInt32(85064));
			this.seedFilter.Top = this.seedFilter.Margins.Top;
			this.seedFilter.Left = this.seedFilter.Margins.Left;
			this.seedFilter.Width = A.ConstantPool.GetInt32(85068);
			base.Add(this.seedFilter);
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			foreach (string seedId in this.seedIds)
			{
				// Adds one drop-down item for each seedIds entry, in the same order, which keeps
				// ItemIndex usable as a seedIds index.
				if (seedId == context.allFilterKey)
				{
					this.seedFilter.Items.Add(string.Format(A.StringPool.GetString(14606), context.allFarms.Count));
				}
				else
				{
					// This one seed ID gets its own format, without a material name; other IDs
					// look up their display name through GameDefs.
					if (seedId == A.StringPool.GetString(2103))
					{
						this.seedFilter.Items.Add(string.Format(A.StringPool.GetString(17008), context.farmsBySeed[seedId].Count));
					}
					else
					{
						this.seedFilter.Items.Add(string.Format(A.StringPool.GetString(17029), gameDefs.MaterialDef(seedId).Name, context.farmsBySeed[seedId].Count));
					}
				}
			}
			LoweredPanel loweredPanel = new LoweredPanel(base.Manager);
			loweredPanel.Init();
			loweredPanel.Anchor = (Anchors)A.ConstantPool.GetInt32(85072);
			// Places the summary panel below the drop-down and stretches it to the bottom of the
			// client area.
			loweredPanel.Top = this.seedFilter.Top + this.seedFilter.Height + this.seedFilter.Margins.Bottom + loweredPanel.Margins.Top;
			loweredPanel.Left = loweredPanel.Margins.Left;
			loweredPanel.Width = A.ConstantPool.GetInt32(85076);
			loweredPanel.Height = base.ClientHeight - loweredPanel.Top - loweredPanel.Margins.Bottom;
			loweredPanel.Passive = (A.ConstantPool.GetInt32(85080) != 0);
			loweredPanel.CanFocus = (A.ConstantPool.GetInt32(85084) != 0);
			base.Add(loweredPanel);
			context.plotsLabel = new Label(base.Manager);
			context.plotsLabel.Init();
			context.plotsLabel.Margins = new Margins(A.ConstantPool.GetInt32(85088), A.ConstantPool.GetInt32(85092), A.ConstantPool.GetInt32(85096), A.ConstantPool.GetInt32(85100));
			context.plotsLabel.Text = string.Format(A.StringPool.GetString(21041), context.plantedPlots, context.totalPlots);
			context.plotsLabel.Left = context.plotsLabel.Margins.Left;
			context.plotsLabel.Top = context.plotsLabel.Margins.Top;
			context.plotsLabel.Width = loweredPanel.ClientWidth - context.plotsLabel.Margins.Horizontal;
			loweredPanel.Add(context.plotsLabel);
			context.growingLabel = new Label(base.Manager);
			context.growingLabel.Init();
			context.growingLabel.Margins = new Margins(A.ConstantPool.GetInt32(85104), A.ConstantPool.GetInt32(85108), A.ConstantPool.GetInt32(85112), A.ConstantPool.GetInt32(85116));
			context.growingLabel.Text = A.StringPool.GetString(21084) + context.growingPlots;
			context.growingLabel.Left = context.plotsLabel.Margins.Left;
			// Labels stack downward, each starting below the previous label's bottom margin.
			context.growingLabel.Top = context.plotsLabel.Top + context.plotsLabel.Height + context.plotsLabel.Margins.Bottom + context.growingLabel.Margins.Top;
			context.growingLabel.Width = loweredPanel.ClientWidth - context.growingLabel.Margins.Horizontal;
			loweredPanel.Add(context.growingLabel);
			context.harvestableLabel = new Label(base.Manager);
			context.harvestableLabel.Init();
			context.harvestableLabel.Margins = new Margins(A.ConstantPool.GetInt32(85120), A.ConstantPool.GetInt32(85124), A.ConstantPool.GetInt32(85128), A.ConstantPool.GetInt32(85132));
			context.harvestableLabel.Text = A.StringPool.GetString(21115) + context.harvestablePlots;
			context.harvestableLabel.Left = context.plotsLabel.Margins.Left;
			context.harvestableLabel.Top = context.growingLabel.Top + context.growingLabel.Height + context.growingLabel.Margins.Bottom + context.harvestableLabel.Margins.Top;
			context.harvestableLabel.Width = loweredPanel.ClientWidth - context.harvestableLabel.Margins.Horizontal;
			loweredPanel.Add(context.harvestableLabel);
			context.farmListPanel = new LoweredPanel(base.Manager);
			context.farmListPanel.Init();
			context.farmListPanel.Anchor = (Anchors)A.ConstantPool.GetInt32(85136);
			context.farmListPanel.Top = this.seedFilter.Top;
			// Places the farm list to the right of the drop-down, at the same top, and extends it
			// to the right edge of the client area.
			context.farmListPanel.Left = this.seedFilter.Left + this.seedFilter.Width + this.seedFilter.Margins.Right + context.farmListPanel.Margins.Left;
			context.farmListPanel.Width = base.ClientWidth - context.farmListPanel.Left - context.farmListPanel.Margins.Right;
			context.farmListPanel.Height = this.Height - context.farmListPanel.Top - context.farmListPanel.Margins.Bottom;
			context.farmListPanel.AutoScroll = (A.ConstantPool.GetInt32(85140) != 0);
			context.farmListPanel.HorizontalScrollBarEnabled = (A.ConstantPool.GetInt32(85144) != 0);
			context.farmListPanel.VerticalScrollBarShow = (A.ConstantPool.GetInt32(85148) != 0);
			context.farmListPanel.Passive = (A.ConstantPool.GetInt32(85152) != 0);
			context.farmListPanel.CanFocus = (A.ConstantPool.GetInt32(85156) != 0);
			context.farmListPanel.ScrollTo(A.ConstantPool.GetInt32(85160), A.ConstantPool.GetInt32(85164));
			base.Add(context.farmListPanel);
			// The list and the handler must exist before ItemIndex is set, because a change event
			// from that assignment runs OnFilterChanged, which uses farmButtons and farmListPanel.
			this.farmButtons = new List<Button>();
			this.seedFilter.ItemIndexChanged += new EventHandler(context.OnFilterChanged);
			this.seedFilter.ItemIndex = A.ConstantPool.GetInt32(85168);
		}

		/// <summary>
		/// On each activation the selection is set to a pooled index, and the handler rebuilds the
		/// list if that raises a change event.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			this.seedFilter.ItemIndex = A.ConstantPool.GetInt32(85172);
		}
	}
}
