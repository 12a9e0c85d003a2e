/*
 * Shows one faction's details in a tabbed panel and offers the diplomatic actions that fit its
 * stance toward the player. SetupPanel stacks name, subtype, relation and distance labels
 * vertically, each placed below the one before it. Below them, a non-hostile faction gets an
 * ambassador button, and a trade button only once an ambassador exists. A hostile faction instead
 * gets insult and tribute buttons, placed by passing a shared running top through two helper
 * methods. The button fields keep those controls so OnActivate can refresh their text or enabled
 * state, or rebuild them, each time the panel is shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class FactionOverviewUI : TabbedWindowPanel
	{
		private Faction _faction;

		private Button _ambassadorButton;

		private Button _tradeButton;

		private Button _insultButton;

		private Button _tributeButton;

		public FactionOverviewUI(Manager manager, Faction faction) : base(manager)
		{
			this._faction = faction;
		}

		public override void SetupPanel()
		{
			// The font is read once here so later labels can size their width from the measured
			// width of their own text.
			SpriteFont font = this.Skin.Layers[85468].Text.Font.Resource;
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			Map map = GnomanEmpire.Instance.Map;
			Label nameLabel = new Label(this.Manager);
			nameLabel.Init();
			nameLabel.Margins = new Margins(85472, 85476, 85480, 85484);
			nameLabel.Text = this._faction.Name;
			nameLabel.Width = 85488;
			nameLabel.Height = 85492;
			nameLabel.Left = nameLabel.Margins.Left;
			nameLabel.Top = nameLabel.Margins.Top;
			this.Add(nameLabel);
			Label categoryLabel = new Label(this.Manager);
			categoryLabel.Init();
			categoryLabel.Margins = new Margins(85496, 85500, 85504, 85508);
			categoryLabel.Text = this._faction.SubType();
			categoryLabel.ToolTip.Text = this._faction.FactionDef.Description;
			categoryLabel.Height = 85512;
			// Width is the pixel width of the subtype text plus a fixed constant, so the label
			// grows with the text and the tooltip covers all of it.
			categoryLabel.Width = (int)font.MeasureString(categoryLabel.Text).X + 85516;
			categoryLabel.Left = categoryLabel.Margins.Left;
			categoryLabel.Top = nameLabel.Top + nameLabel.Height + nameLabel.Margins.Bottom + categoryLabel.Margins.Top;
			this.Add(categoryLabel);
			Label relationLabel = new Label(this.Manager);
			relationLabel.Init();
			relationLabel.Margins = new Margins(85520, 85524, 85528, 85532);
			relationLabel.Text = string.Format("Relation: {0}", this._faction.FactionRelationString(Faction.PlayerFactionID));
			relationLabel.Height = 85536;
			relationLabel.Width = (int)font.MeasureString(relationLabel.Text).X + 85540;
			relationLabel.Left = relationLabel.Margins.Left;
			// Same stacking rule as the other labels, but with an extra fixed constant added to
			// the gap above the relation line.
			relationLabel.Top = categoryLabel.Top + categoryLabel.Height + categoryLabel.Margins.Bottom + relationLabel.Margins.Top + 85544;
			this.Add(relationLabel);
			Label distanceLabel = new Label(this.Manager);
			distanceLabel.Init();
			distanceLabel.Margins = new Margins(85548, 85552, 85556, 85560);
			// This is the fractional part of the distance times a constant, truncated. For a
			// distance of 3.25, the integer part is 3 and the fraction is 0.25 times that
			// constant. Casting truncates toward zero, so the text never rounds up.
			float fraction = (this._faction.Distance - (int)this._faction.Distance) * 85564f;
			distanceLabel.Text = string.Format("Dist: {0}.{1}", (int)this._faction.Distance, (int)fraction);
			distanceLabel.Height = 85568;
			distanceLabel.Width = (int)font.MeasureString(distanceLabel.Text).X + 85572;
			distanceLabel.Left = distanceLabel.Margins.Left;
			distanceLabel.Top = relationLabel.Top + relationLabel.Height + relationLabel.Margins.Bottom + distanceLabel.Margins.Top;
			this.Add(distanceLabel);
			if (!this._faction.IsHostile(Faction.PlayerFactionID))
			{
				this._ambassadorButton = new Button(this.Manager);
				this._ambassadorButton.Init();
				if (this._faction.Ambassador == null)
				{
					if (this._faction.IsAmbassadorEnRoute())
					{
						this._ambassadorButton.Text = "Ambassador en route...";
					}
					else
					{
						this._ambassadorButton.Text = "Invite Embassador";
						this._ambassadorButton.ToolTip.Text = "Send an ambassador to maintain a permanent embassy to foster closer relations.\nRequires a liason center.";
					}
				}
				else
				{
					this._ambassadorButton.Text = "View Ambassador Statistics";
				}
				this._ambassadorButton.Width = 85576;
				this._ambassadorButton.Left = this._ambassadorButton.Margins.Left;
				this._ambassadorButton.Top = distanceLabel.Top + distanceLabel.Height + distanceLabel.Margins.Bottom;
				// The handler checks Ambassador when the button is clicked, not when it is built,
				// so the same button either requests an ambassador or opens its details.
				this._ambassadorButton.Click += delegate(object sender, EventArgs args)
				{
					if (this._faction.Ambassador == null)
					{
						// After the request, the button is disabled and its tooltip cleared, so it
						// cannot be clicked again while the ambassador travels.
						this._faction.HostAmbassador();
						this._ambassadorButton.Enabled = false;
						this._ambassadorButton.Text = "Ambassador en route...";
						this._ambassadorButton.ToolTip = null;
					}
					else
					{
						this._faction.Ambassador.ShowDetailsUI();
					}
				};
				this.Add(this._ambassadorButton);
				// The trade button needs a present ambassador, plus either met requirements or a
				// player envoy already out.
				if (this._faction.Ambassador != null && (this._faction.Ambassador.AreRequirementsMet || this._faction.PlayerEnvoy != null))
				{
					this._tradeButton = new Button(this.Manager);
					this._tradeButton.Init();
					// The text depends only on whether the envoy is off the map. OnActivate
					// repeats the same choice to keep the label current.
					if (this._faction.PlayerEnvoy != null)
					{
						if (this._faction.PlayerEnvoy.IsOffMap)
						{
							this._tradeButton.Text = "Call back Merchant (I)";
						}
						else
						{
							this._tradeButton.Text = "Call back Merchant (H)";
						}
					}
					else
					{
						this._tradeButton.Text = "Send Merchant";
					}
					this._tradeButton.Width = 85580;
					this._tradeButton.Left = this._tradeButton.Margins.Left;
					this._tradeButton.Top = this._ambassadorButton.Top + this._ambassadorButton.Height + this._ambassadorButton.Margins.Bottom;
					this._tradeButton.Click += delegate(object sender, EventArgs args)
					{
						GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new SendMerchantUI(GnomanEmpire.Instance.GuiManager.Manager, this._faction), true);
					};
					this.Add(this._tradeButton);
					return;
				}
			}
			else
			{
				// For hostile factions the buttons start just below the distance label. Each
				// helper advances top past the button it adds.
				int top = distanceLabel.Top + distanceLabel.Height + distanceLabel.Margins.Bottom;
				this.UpdateInsultActions(ref top);
				this.UpdateTributeActions(ref top);
			}
		}

		/// <summary>
		/// Rebuilds the button held in _insultButton, removing the old one first so repeated calls
		/// from OnActivate do not stack duplicates.
		/// </summary>
		private void UpdateInsultActions(ref int top)
		{
			if (this._insultButton != null)
			{
				this.Remove(this._insultButton);
			}
			string text;
			// While an envoy is out on a job other than an insult, no insult button is made and
			// top is not advanced. That lets the tribute button take this slot.
			if (this._faction.PlayerEnvoy != null)
			{
				Job job = this._faction.PlayerEnvoy.Job;
				if (!(job is SendInsultJob))
				{
					return;
				}
				if (this._faction.PlayerEnvoy.IsOffMap)
				{
					text = "Call back Insult carrier (I)";
				}
				else
				{
					text = "Call back Insult carrier (H)";
				}
			}
			else
			{
				text = "Send Insult Delegation";
			}
			this._insultButton = new Button(this.Manager);
			this._insultButton.Init();
			this._insultButton.Text = text;
			this._insultButton.Width = 85584;
			this._insultButton.Left = this._insultButton.Margins.Left;
			this._insultButton.Top = top;
			this._insultButton.Click += delegate(object sender, EventArgs args)
			{
				GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new SendThreatUI(GnomanEmpire.Instance.GuiManager.Manager, this._faction), true);
			};
			this.Add(this._insultButton);
			// Advances the shared position so the next button, tribute in this flow, sits directly
			// below this one.
			top += this._insultButton.Height + this._insultButton.Margins.Bottom;
		}

		/// <summary>
		/// Same rebuild pattern as UpdateInsultActions, but for the button held in _tributeButton.
		/// </summary>
		private void UpdateTributeActions(ref int top)
		{
			if (this._tributeButton != null)
			{
				this.Remove(this._tributeButton);
			}
			string text;
			// Only an envoy whose job is a tribute job yields a call-back label. With no envoy at
			// all, the button offers to send a delegation.
			if (this._faction.PlayerEnvoy != null)
			{
				Job job = this._faction.PlayerEnvoy.Job;
				if (!(job is SendTributeJob))
				{
					// As above, an envoy on the other job leaves no button here and top unchanged.
					return;
				}
				if (this._faction.PlayerEnvoy.IsOffMap)
				{
					text = "Call back Tribute carrier (I)";
				}
				else
				{
					text = "Call back Tribute carrier (U)";
				}
			}
			else
			{
				text = "Send Tribute Delegation";
			}
			this._tributeButton = new Button(this.Manager);
			this._tributeButton.Init();
			this._tributeButton.Text = text;
			this._tributeButton.Width = 85588;
			this._tributeButton.Left = this._tributeButton.Margins.Left;
			this._tributeButton.Top = top;
			this._tributeButton.Click += delegate(object sender, EventArgs args)
			{
				GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new SendTributeUI(GnomanEmpire.Instance.GuiManager.Manager, this._faction), true);
			};
			this.Add(this._tributeButton);
			// After both helpers run, top points just below the last button added.
			top += this._tributeButton.Height + this._tributeButton.Margins.Bottom;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// This field is set only when the faction was not hostile at setup, so this check
			// skips hostile layouts.
			if (this._ambassadorButton != null)
			{
				this._ambassadorButton.Enabled = (this._faction.IsAmbassadorEnRoute() ? 1 : 0) == 85592;
			}
			// The merchant label is recomputed on each activation, so it reflects the envoy's
			// current map state rather than the state at setup.
			if (this._tradeButton != null)
			{
				if (this._faction.PlayerEnvoy != null)
				{
					if (this._faction.PlayerEnvoy.IsOffMap)
					{
						this._tradeButton.Text = "Call back Merchant (I)";
					}
					else
					{
						this._tradeButton.Text = "Call back Merchant (H)";
					}
				}
				else
				{
					this._tradeButton.Text = "Send Merchant";
				}
			}
			else if (this._faction.IsHostile(Faction.PlayerFactionID))
			{
				int top = 85596;
				// Rebuilt buttons reuse the top of the first existing button, insult first and
				// then tribute, so the stack keeps its place. A fixed constant is the fallback
				// when neither exists.
				if (this._insultButton != null)
				{
					top = this._insultButton.Top;
				}
				else if (this._tributeButton != null)
				{
					top = this._tributeButton.Top;
				}
				this.UpdateInsultActions(ref top);
				this.UpdateTributeActions(ref top);
			}
		}
	}
}
