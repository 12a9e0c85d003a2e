/*
 * Builds a two-list window where the player moves unclaimed stock into a tribute offer for a
 * faction, picks a faction member to carry it, and sends or recalls that envoy. SetupPanel creates
 * every control and wires their handlers. The handlers share m_items (goods still available), the
 * faction's PlayerGoods.OfferedItems (goods already offered) and the cached m_exitLocation. Each
 * TradePanelUI list is indexed in step with one of those two lists, so every handler edits a list
 * entry and its panel row together. OnActivate fills the character box and selects the current
 * envoy, so SetupPanel must run before it.
 */
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
	/// <summary>
	/// One panel serves the single faction passed to the constructor, and all its handlers read and
	/// write that faction's PlayerGoods and PlayerEnvoy.
	/// </summary>
	public sealed class FactionTributeUI : TabbedWindowPanel
	{
		/// <summary>
		/// Available goods, one entry per item ID, material, quality and value group; indexes match
		/// the rows of m_factionTradePanel, which is built from this list.
		/// </summary>
		private List<AvailableGood> m_items;

		/// <summary>
		/// Maps a combo box position minus one to a player faction member, since position 0 of
		/// m_characterBox holds the selection prompt.
		/// </summary>
		private Dictionary<int, Character> m_listToCharacterMap;

		private TradePanelUI m_factionTradePanel;

		/// <summary>
		/// Shows PlayerGoods.OfferedItems; its row indexes must stay aligned with that list.
		/// </summary>
		private TradePanelUI m_playerTradePanel;

		private ComboBox m_characterBox;

		private Faction m_faction;

		/// <summary>
		/// Exit point cached for the chosen character; -Vector3.One marks it as not yet found, and
		/// CheckTributeOffer searches again only while it holds that marker.
		/// </summary>
		private Vector3 m_exitLocation;

		public FactionTributeUI(Manager manager, Faction faction) : base(manager)
		{
			this.m_faction = faction;
			// Starting at the marker makes the first CheckTributeOffer call run the exit search.
			this.m_exitLocation = -Vector3.One;
		}

		public override void SetupPanel()
		{
			Label label;
			List<Item> claimedComponents;
			// Reads both trade panel fields, which are only assigned further down in this method.
			this.Resize += delegate(object sender, ResizeEventArgs e)
			{
				// Splits the width between the two trade panels while keeping the existing gap
				// between them. Example: ClientWidth 800, right margin 4, faction panel at left 4,
				// gap 100: right 796, halfWidth 396, faction width 346, player panel at 450 with width
				// 346.
				int right = this.ClientWidth - this.m_playerTradePanel.Margins.Right;
				int halfWidth = (right - this.m_factionTradePanel.Left) / 2;
				int gap = this.m_playerTradePanel.Left - (this.m_factionTradePanel.Left + this.m_factionTradePanel.Width);
				this.m_factionTradePanel.Width = halfWidth - gap / 2;
				this.m_playerTradePanel.Left = this.m_factionTradePanel.Left + this.m_factionTradePanel.Width + gap;
				this.m_playerTradePanel.Width = right - this.m_playerTradePanel.Left;
				// bottomMargin is the space that was below the panels before the resize; keeping it
				// constant lets the panels absorb the whole height change.
				int bottomMargin = e.OldHeight - (this.Height - this.ClientHeight) - (this.m_factionTradePanel.Top + this.m_factionTradePanel.Height);
				int bottom = this.ClientHeight - bottomMargin;
				int height = bottom - this.m_factionTradePanel.Top;
				this.m_factionTradePanel.Height = height;
				this.m_playerTradePanel.Height = this.m_factionTradePanel.Height;
			};
			this.m_items = new List<AvailableGood>();
			label = new Label(base.Manager);
			label.Init();
			label.Top = label.Margins.Top;
			label.Left = label.Margins.Left;
			label.Width = 200;
			label.Text = Strings.GoblinTrade;
			this.Add(label);
			// Drops offered goods that GoblinFaction.IsItemValuable rejects before anything is
			// shown or recounted.
			this.BuildPlayerItems();
			// With an envoy on the map, the offer is checked from the envoy's position, passing
			// the items its SendTributeJob has claimed. Otherwise the ambassador's position is
			// used with no claimed list, and with neither present no check runs.
			if (this.m_faction.PlayerEnvoy != null && !this.m_faction.PlayerEnvoy.IsOffMap)
			{
				claimedComponents = null;
				if (this.m_faction.PlayerEnvoy.Job is SendTributeJob)
				{
					claimedComponents = this.m_faction.PlayerEnvoy.Job.ClaimedComponents;
				}
				this.m_faction.PlayerGoods.CheckOfferedItems(this.m_faction.PlayerEnvoy.Position, this.m_faction.FactionGoods, claimedComponents);
			}
			else if (this.m_faction.Ambassador != null)
			{
				this.m_faction.PlayerGoods.CheckOfferedItems(this.m_faction.Ambassador.Position, this.m_faction.FactionGoods, null);
			}
			// Runs after the check, so the available counts are reduced by the offer as it now
			// stands.
			this.BuildFactionItems(this.m_faction.PlayerGoods);
			this.m_factionTradePanel = new TradePanelUI(base.Manager);
			this.m_factionTradePanel.Top = label.Top + label.Height + label.Margins.Bottom;
			this.m_factionTradePanel.Left = label.Left;
			this.m_factionTradePanel.Height = 420;
			this.m_factionTradePanel.BuildItems(this.m_items, this.m_faction.FactionGoods, false);
			this.Add(this.m_factionTradePanel);
			Label offerAmountYou = new Label(base.Manager);
			offerAmountYou.Init();
			offerAmountYou.Margins = new Margins(0, 4, 0, 4);
			// Starts below the faction panel and 8 pixels past its right edge; the second Resize
			// handler later pins it to the right of the client area.
			offerAmountYou.Top = this.m_factionTradePanel.Top + this.m_factionTradePanel.Height + this.m_factionTradePanel.Margins.Bottom + offerAmountYou.Margins.Top;
			offerAmountYou.Width = 130;
			offerAmountYou.Left = this.m_factionTradePanel.Left + this.m_factionTradePanel.Width + this.m_factionTradePanel.Margins.Right + offerAmountYou.Margins.Left + 8;
			offerAmountYou.Alignment = Alignment.Left;
			offerAmountYou.Text = string.Format(Strings.YouOfferAmount, this.m_faction.PlayerGoods.YourOfferAmount);
			this.Add(offerAmountYou);
			Label offerAmount2Dwarf = new Label(base.Manager);
			offerAmount2Dwarf.Init();
			offerAmount2Dwarf.Height = 90;
			offerAmount2Dwarf.Margins = new Margins(10, 10, 10, 10);
			offerAmount2Dwarf.Top = offerAmountYou.Top + offerAmountYou.Height + offerAmountYou.Margins.Bottom + offerAmount2Dwarf.Margins.Top;
			offerAmount2Dwarf.Left = offerAmountYou.Left;
			offerAmount2Dwarf.Width = 200;
			offerAmount2Dwarf.Alignment = Alignment.BottomLeft;
			offerAmount2Dwarf.Text = this.DescribeOffer(this.m_faction.PlayerGoods.YourOfferAmount);
			this.Add(offerAmount2Dwarf);
			this.m_playerTradePanel = new TradePanelUI(base.Manager);
			this.m_playerTradePanel.Top = this.m_factionTradePanel.Top;
			// Starts at the label's left; the first Resize handler then splits the width between
			// the two panels.
			this.m_playerTradePanel.Left = offerAmountYou.Left;
			this.m_playerTradePanel.Height = this.m_factionTradePanel.Height;
			this.m_playerTradePanel.BuildItems(this.m_faction.PlayerGoods.OfferedItems, this.m_faction.FactionGoods, false);
			this.Add(this.m_playerTradePanel);
			TextBox quantityBox = new TextBox(base.Manager);
			quantityBox.Init();
			quantityBox.Width = 150;
			quantityBox.Left = this.m_factionTradePanel.Left + this.m_factionTradePanel.Width + this.m_factionTradePanel.Margins.Right;
			// Centres the box beside the panel, less 22 pixels. Example: panel height 420 and box
			// height 20 give an offset of (420 - 20 - 22) / 2 = 189.
			quantityBox.Top = this.m_factionTradePanel.Top + (this.m_factionTradePanel.Height - quantityBox.Height - 22) / 2;
			// Holds the typed quantity between 1 and the selected good's count. With nothing
			// selected, the box is cleared. Non-numeric text reverts to the full count, a value
			// below 1 becomes Strings.One, and a value above the count is clamped. Example: with a
			// count of 5, "9" becomes "5"; an empty box stays empty.
			quantityBox.TextChanged += delegate(object sender, EventArgs e)
			{
				AvailableGood availableGood = null;
				// The faction panel is checked first; the selection handlers below clear the other
				// panel, so usually only one has a selection.
				if (this.m_factionTradePanel.SelectedIndex != ListBox.InvalidIndex)
				{
					availableGood = this.m_items[this.m_factionTradePanel.SelectedIndex];
				}
				else if (this.m_playerTradePanel.SelectedIndex != ListBox.InvalidIndex)
				{
					availableGood = this.m_faction.PlayerGoods.OfferedItems[this.m_playerTradePanel.SelectedIndex];
				}
				else
				{
					if (quantityBox.Text != "")
					{
						quantityBox.Text = "";
					}
					return;
				}
				int quantity;
				if (!int.TryParse(quantityBox.Text, out quantity))
				{
					if (quantityBox.Text != "")
					{
						quantityBox.Text = availableGood.mQuantity.ToString();
					}
					return;
				}
				if (quantity < 1)
				{
					quantityBox.Text = Strings.One;
				}
				else if (quantity > availableGood.mQuantity)
				{
					quantityBox.Text = availableGood.mQuantity.ToString();
				}
			};
			this.Add(quantityBox);
			// Selecting a row in one panel deselects the other and fills the quantity box with
			// that row's full count.
			this.m_factionTradePanel.OnSelectionChange += delegate(object sender, EventArgs e)
			{
				if (this.m_factionTradePanel.SelectedIndex == ListBox.InvalidIndex)
				{
					return;
				}
				this.m_playerTradePanel.SelectedIndex = ListBox.InvalidIndex;
				quantityBox.Text = this.m_items[this.m_factionTradePanel.SelectedIndex].mQuantity.ToString();
			};
			this.m_playerTradePanel.OnSelectionChange += delegate(object sender, EventArgs e)
			{
				if (this.m_playerTradePanel.SelectedIndex == ListBox.InvalidIndex)
				{
					return;
				}
				this.m_factionTradePanel.SelectedIndex = ListBox.InvalidIndex;
				quantityBox.Text = this.m_faction.PlayerGoods.OfferedItems[this.m_playerTradePanel.SelectedIndex].mQuantity.ToString();
			};
			Button removeButton = new Button(base.Manager);
			removeButton.Init();
			// The down arrow moves goods out of the offer and back to the available list.
			removeButton.Glyph = new Glyph(base.Manager.Skin.Images[Strings.ButtonArrowDownTex].Resource);
			removeButton.Glyph.SizeMode = SizeMode.Fit;
			removeButton.Height = 40;
			removeButton.Width = 60;
			removeButton.Left = this.m_factionTradePanel.Left + this.m_factionTradePanel.Width + this.m_factionTradePanel.Margins.Right;
			removeButton.Top = quantityBox.Top + quantityBox.Height + quantityBox.Margins.Bottom;
			this.Add(removeButton);
			Button addButton = new Button(base.Manager);
			addButton.Init();
			addButton.Glyph = new Glyph(base.Manager.Skin.Images[Strings.ButtonArrowUpTex].Resource);
			addButton.Glyph.SizeMode = SizeMode.Fit;
			addButton.Height = 40;
			addButton.Width = 60;
			// Right-aligned under the quantity box, while removeButton sits at the box's left
			// edge.
			addButton.Left = quantityBox.Left + quantityBox.Width - addButton.Width;
			addButton.Top = removeButton.Top;
			this.Add(addButton);
			Button sendCancelButton = new Button(base.Manager);
			sendCancelButton.Init();
			sendCancelButton.Width = 150;
			sendCancelButton.Top = this.m_factionTradePanel.Top + this.m_factionTradePanel.Height + this.m_factionTradePanel.Margins.Bottom + sendCancelButton.Margins.Top;
			sendCancelButton.Left = this.m_factionTradePanel.Left;
			// Acts only when CheckTributeOffer passes. With an envoy on the map this recalls it.
			// Otherwise, for each offered good, it claims mQuantity unclaimed stock items with
			// that good's ID, quality and material and adds them to a new SendTributeJob. The
			// selected member takes that job and becomes PlayerEnvoy.
			sendCancelButton.Click += delegate(object sender, EventArgs e)
			{
				if (!this.CheckTributeOffer())
				{
					return;
				}
				if (this.m_faction.PlayerEnvoy != null && !this.m_faction.PlayerEnvoy.IsOffMap)
				{
					// After the job is cancelled, both panels are emptied and rebuilt, so
					// BuildFactionItems recounts unclaimed stock.
					this.m_faction.PlayerEnvoy.CancelJob(null);
					this.m_playerTradePanel.RemoveAllGoods();
					this.m_factionTradePanel.RemoveAllGoods();
					this.BuildFactionItems(this.m_faction.PlayerGoods);
					this.m_factionTradePanel.BuildItems(this.m_items, this.m_faction.FactionGoods, false);
					this.m_playerTradePanel.BuildItems(this.m_faction.PlayerGoods.OfferedItems, this.m_faction.FactionGoods, false);
					offerAmountYou.Text = string.Format(Strings.YouOfferAmount, this.m_faction.PlayerGoods.YourOfferAmount);
					offerAmount2Dwarf.Text = this.DescribeOffer(this.m_faction.PlayerGoods.YourOfferAmount);
					sendCancelButton.Text = Strings.SendEnvoy;
					sendCancelButton.Enabled = true;
					addButton.Enabled = true;
					removeButton.Enabled = true;
					return;
				}
				// Minus one because entry 0 is the prompt; CheckTributeOffer has already rejected
				// 0 and the invalid index.
				Character character = this.m_listToCharacterMap[this.m_characterBox.ItemIndex - 1];
				// Uses the exit that CheckTributeOffer just found or reused.
				SendTributeJob sendTributeJob = new SendTributeJob(this.m_exitLocation, new SendTributeJobData(this.m_faction.ID));
				StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
				using (List<AvailableGood>.Enumerator enumerator = this.m_faction.PlayerGoods.OfferedItems.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						AvailableGood offeredGood = enumerator.Current;
						ItemsByQuality itemsByQuality = stockManager.ItemsByQuality(offeredGood.ItemID);
						Dictionary<string, List<Item>> itemsByMaterial = itemsByQuality.ItemsOfQuality(offeredGood.Quality, true).Items;
						// index is not reset between passes, so items claimed earlier are skipped.
						// Example: quantity 2 over [claimed, free, free] takes position 1, then
						// finds it claimed and takes position 2.
						int index = 0;
						for (int i = 0; i < offeredGood.mQuantity; i++)
						{
							Item item = itemsByMaterial[offeredGood.MaterialID][index];
							while (item.Claimed)
							{
								item = itemsByMaterial[offeredGood.MaterialID][++index];
							}
							StorageContainer storageContainer = item as StorageContainer;
							if (storageContainer != null)
							{
								storageContainer.DropAllItems();
							}
							item.Claim(character);
							sendTributeJob.ClaimedComponents.Add(item);
						}
					}
				}
				character.TakeJob(sendTributeJob);
				this.m_faction.PlayerEnvoy = character;
				sendCancelButton.Text = Strings.RecallEnvoy;
				// The offer is locked while the envoy is out; the recall path enables these
				// buttons again.
				addButton.Enabled = false;
				removeButton.Enabled = false;
			};
			this.Add(sendCancelButton);
			this.m_listToCharacterMap = new Dictionary<int, Character>();
			this.m_characterBox = new ComboBox(base.Manager);
			this.m_characterBox.Init();
			this.m_characterBox.Width = 120;
			this.m_characterBox.ListBox.Width = 120;
			this.m_characterBox.MaxItems = 15;
			this.m_characterBox.Top = sendCancelButton.Top;
			this.m_characterBox.Left = sendCancelButton.Left + sendCancelButton.Width + sendCancelButton.Margins.Right + this.m_characterBox.Margins.Left;
			this.Add(this.m_characterBox);
			// Initial state: disabled while the envoy is off the map. With no envoy, it is a send
			// button that CheckTributeOffer enables. Otherwise it is an enabled recall button.
			if (this.IsEnvoyOffMap())
			{
				sendCancelButton.Text = Strings.RetrieveCuriosity;
				sendCancelButton.Enabled = false;
			}
			else if (this.m_faction.PlayerEnvoy == null)
			{
				sendCancelButton.Text = Strings.SendEnvoy;
				sendCancelButton.Enabled = this.CheckTributeOffer();
			}
			else
			{
				sendCancelButton.Text = Strings.RecallEnvoy;
				sendCancelButton.Enabled = true;
			}
			// Choosing the prompt at index 0 disables sending. Choosing a member resets
			// m_exitLocation, so CheckTributeOffer searches for that member's exit. The add and
			// remove buttons stay active only while there is no envoy.
			this.m_characterBox.ItemIndexChanged += delegate(object sender, EventArgs e)
			{
				if (this.m_characterBox.ItemIndex == 0)
				{
					sendCancelButton.Enabled = false;
					return;
				}
				this.m_exitLocation = -Vector3.One;
				sendCancelButton.Enabled = (this.CheckTributeOffer() && !this.IsEnvoyOffMap());
				addButton.Enabled = (this.m_faction.PlayerEnvoy == null);
				removeButton.Enabled = (this.m_faction.PlayerEnvoy == null);
			};
			removeButton.Click += delegate(object sender, EventArgs e)
			{
				// Ignored while the envoy is off the map, or when the selection is not a valid row
				// of OfferedItems.
				if (this.IsEnvoyOffMap() || this.m_playerTradePanel.SelectedIndex == ListBox.InvalidIndex || this.m_playerTradePanel.SelectedIndex >= this.m_faction.PlayerGoods.OfferedItems.Count)
				{
					return;
				}
				int quantity;
				// Unparseable text moves a single unit.
				if (!int.TryParse(quantityBox.Text, out quantity))
				{
					quantity = 1;
				}
				AvailableGood availableGood = this.m_faction.PlayerGoods.OfferedItems[this.m_playerTradePanel.SelectedIndex];
				// remaining is the quantity left in the offer; zero or less means the entry is gone
				// from OfferedItems and its row is removed too.
				int remaining = this.m_faction.PlayerGoods.RemoveItem(this.m_playerTradePanel.SelectedIndex, this.m_faction.FactionGoods, quantity);
				sendCancelButton.Enabled = this.CheckTributeOffer();
				offerAmountYou.Text = string.Format(Strings.YouOfferAmount, this.m_faction.PlayerGoods.YourOfferAmount);
				offerAmount2Dwarf.Text = this.DescribeOffer(this.m_faction.PlayerGoods.YourOfferAmount);
				if (remaining > 0)
				{
					// availableGood is still the entry in OfferedItems, so its mQuantity already
					// shows the removal. Example: offer 5, move 3, leaves 2, and the box drops to
					// 2.
					this.m_playerTradePanel.SelectedItem().Quantity(availableGood.mQuantity);
					if (availableGood.mQuantity < quantity)
					{
						quantityBox.Text = availableGood.mQuantity.ToString();
					}
				}
				else
				{
					this.m_playerTradePanel.RemoveAt(this.m_playerTradePanel.SelectedIndex);
				}
				// The removed quantity goes back to the first available entry that Equals matches.
				// If none matches, a new entry is appended to m_items and to the faction panel
				// together, keeping their indexes aligned.
				for (int i = 0; i < this.m_items.Count; i++)
				{
					if (this.m_items[i].Equals(availableGood))
					{
						AvailableGood existingGood = this.m_items[i];
						existingGood.mQuantity += quantity;
						this.m_factionTradePanel.Items[i].Quantity(existingGood.mQuantity);
						return;
					}
				}
				AvailableGood newGood = new AvailableGood(availableGood, quantity);
				this.m_items.Add(newGood);
				this.m_factionTradePanel.AddGood(newGood, this.m_faction.FactionGoods, false);
			};
			addButton.Click += delegate(object sender, EventArgs e)
			{
				// Ignored while the envoy is off the map, or when the selection is not a valid row
				// of m_items.
				if (this.IsEnvoyOffMap() || this.m_factionTradePanel.SelectedIndex == ListBox.InvalidIndex || this.m_factionTradePanel.SelectedIndex >= this.m_items.Count)
				{
					return;
				}
				int quantity;
				if (!int.TryParse(quantityBox.Text, out quantity))
				{
					quantity = 1;
				}
				AvailableGood availableGood = this.m_items[this.m_factionTradePanel.SelectedIndex];
				// Reduces the available entry in place; at zero or below, the entry and its row
				// are removed together. Example: available 4, move 4, leaves 0 and the row
				// disappears.
				availableGood.mQuantity -= quantity;
				if (availableGood.mQuantity > 0)
				{
					this.m_factionTradePanel.SelectedItem().Quantity(availableGood.mQuantity);
					if (availableGood.mQuantity < quantity)
					{
						quantityBox.Text = availableGood.mQuantity.ToString();
					}
				}
				else
				{
					this.m_items.RemoveAt(this.m_factionTradePanel.SelectedIndex);
					this.m_factionTradePanel.RemoveAt(this.m_factionTradePanel.SelectedIndex);
				}
				// When the result is -1, a new row is added to the player panel. Otherwise the row
				// at that index is refreshed from OfferedItems.
				int row = this.m_faction.PlayerGoods.OfferNewItem(availableGood, this.m_faction.FactionGoods, quantity);
				sendCancelButton.Enabled = this.CheckTributeOffer();
				if (row == -1)
				{
					this.m_playerTradePanel.AddGood(new AvailableGood(availableGood, quantity), this.m_faction.FactionGoods, false);
				}
				else
				{
					this.m_playerTradePanel.Items[row].Quantity(this.m_faction.PlayerGoods.OfferedItems[row].mQuantity);
				}
				offerAmountYou.Text = string.Format(Strings.YouOfferAmount, this.m_faction.PlayerGoods.YourOfferAmount);
				offerAmount2Dwarf.Text = this.DescribeOffer(this.m_faction.PlayerGoods.YourOfferAmount);
			};
			// Moves every control placed relative to the faction panel, so the layout follows that
			// panel's size.
			this.m_factionTradePanel.Resize += delegate(object sender, ResizeEventArgs e)
			{
				quantityBox.Left = this.m_factionTradePanel.Left + this.m_factionTradePanel.Width + this.m_factionTradePanel.Margins.Right;
				quantityBox.Top = this.m_factionTradePanel.Top + (this.m_factionTradePanel.Height - quantityBox.Height - 22) / 2;
				removeButton.Left = this.m_factionTradePanel.Left + this.m_factionTradePanel.Width + this.m_factionTradePanel.Margins.Right;
				removeButton.Top = quantityBox.Top + quantityBox.Height + quantityBox.Margins.Bottom;
				addButton.Left = quantityBox.Left + quantityBox.Width - addButton.Width;
				addButton.Top = removeButton.Top;
				offerAmountYou.Top = this.m_factionTradePanel.Top + this.m_factionTradePanel.Height + this.m_factionTradePanel.Margins.Bottom + offerAmountYou.Margins.Top;
				offerAmount2Dwarf.Top = offerAmountYou.Top + offerAmountYou.Height + offerAmountYou.Margins.Bottom + offerAmount2Dwarf.Margins.Top;
				sendCancelButton.Top = this.m_factionTradePanel.Top + this.m_factionTradePanel.Height + this.m_factionTradePanel.Margins.Bottom + sendCancelButton.Margins.Top;
				this.m_characterBox.Top = this.m_factionTradePanel.Top + this.m_factionTradePanel.Height + this.m_factionTradePanel.Margins.Bottom + sendCancelButton.Margins.Top;
			};
			// Pins both offer labels to the right edge of the client area whenever the window
			// resizes.
			this.Resize += delegate(object sender, ResizeEventArgs e)
			{
				offerAmountYou.Left = this.ClientWidth - offerAmountYou.Margins.Right - offerAmountYou.Width;
				offerAmount2Dwarf.Left = offerAmountYou.Left;
			};
			// Sizes the window so it ends at the player panel's right margin plus the client
			// margins.
			this.Width = this.m_playerTradePanel.Left + this.m_playerTradePanel.Width + this.m_playerTradePanel.Margins.Right + this.ClientMargins.Horizontal;
		}

		/// <summary>
		/// Returns true only when all of these hold: the faction allows sending, a member (not the
		/// prompt or nothing) is selected, the offer reaches DesiredRaidValue, and that member has
		/// an exit. The search runs only while m_exitLocation holds the marker. A found exit is
		/// therefore reused until the character box handler resets it, and a failed search is
		/// retried on the next call.
		/// </summary>
		private bool CheckTributeOffer()
		{
			if (!this.m_faction.CanSendMerchant() || this.m_characterBox.ItemIndex == 0 || this.m_characterBox.ItemIndex == ListBox.InvalidIndex)
			{
				return false;
			}
			if (this.NotEnoughValueOffered(this.m_faction.PlayerGoods.YourOfferAmount))
			{
				return false;
			}
			if (this.m_exitLocation != -Vector3.One)
			{
				return true;
			}
			Character character = this.m_listToCharacterMap[this.m_characterBox.ItemIndex - 1];
			this.m_exitLocation = this.m_faction.FindRegionExitPosition(character);
			return this.m_exitLocation != -Vector3.One;
		}

		/// <summary>
		/// True only when an envoy exists and is off the map; with no envoy this is false.
		/// </summary>
		private bool IsEnvoyOffMap()
		{
			return this.m_faction.PlayerEnvoy != null && this.m_faction.PlayerEnvoy.IsOffMap;
		}

		/// <summary>
		/// Removes each offered good whose item ID is not valuable, taking out its whole quantity.
		/// i does not advance after a removal, so the entry that moves into that slot is checked
		/// next.
		/// </summary>
		private void BuildPlayerItems()
		{
			List<AvailableGood> offeredItems = this.m_faction.PlayerGoods.OfferedItems;
			int i = 0;
			while (i < offeredItems.Count)
			{
				AvailableGood availableGood = offeredItems[i];
				if (!GoblinFaction.IsItemValuable(availableGood.ItemID))
				{
					this.m_faction.PlayerGoods.RemoveItem(i, this.m_faction.FactionGoods, availableGood.mQuantity);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Rebuilds m_items from stock. For each desirable item ID, quality and material, unclaimed
		/// items are grouped by Value(), and each group becomes one entry. Its count is reduced by
		/// the first offered good matching ID, material, quality and fixed value, and groups left
		/// at zero or below are skipped. Example: 7 unclaimed items at one value, 3 of them
		/// offered, give an entry of 4.
		/// </summary>
		private void BuildFactionItems(MarketStallGoods playerGoods)
		{
			this.m_items.Clear();
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			GoblinSettings goblinSettings = GnomanEmpire.Instance.GameDefs.GoblinSettings;
			using (List<string>.Enumerator enumerator = goblinSettings.DesirableItemIDs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string itemID = enumerator.Current;
					ItemsByQuality itemsByQuality = stockManager.ItemsByQuality(itemID);
					// A null result means no stock grouping for this ID, so the ID adds nothing.
					if (itemsByQuality != null)
					{
						using (Dictionary<ItemQuality, ItemsByMaterial>.Enumerator enumerator2 = itemsByQuality.Items.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								KeyValuePair<ItemQuality, ItemsByMaterial> qualityItems = enumerator2.Current;
								using (Dictionary<string, List<Item>>.Enumerator enumerator3 = qualityItems.Value.Items.GetEnumerator())
								{
									while (enumerator3.MoveNext())
									{
										KeyValuePair<string, List<Item>> materialItems = enumerator3.Current;
										// Created fresh per material, so values are counted within
										// one item ID, quality and material.
										Dictionary<uint, int> countByValue = new Dictionary<uint, int>();
										using (List<Item>.Enumerator enumerator4 = materialItems.Value.GetEnumerator())
										{
											while (enumerator4.MoveNext())
											{
												Item item = enumerator4.Current;
												if (!item.Claimed)
												{
													uint key = item.Value();
													int count;
													if (countByValue.TryGetValue(key, out count))
													{
														countByValue[key] = count + 1;
													}
													else
													{
														countByValue[key] = 1;
													}
												}
											}
										}
										using (Dictionary<uint, int>.Enumerator enumerator5 = countByValue.GetEnumerator())
										{
											while (enumerator5.MoveNext())
											{
												KeyValuePair<uint, int> valueCount = enumerator5.Current;
												int available = valueCount.Value;
												using (List<AvailableGood>.Enumerator enumerator6 = playerGoods.OfferedItems.GetEnumerator())
												{
													while (enumerator6.MoveNext())
													{
														AvailableGood offeredGood = enumerator6.Current;
														if (offeredGood.ItemID == itemID && offeredGood.MaterialID == materialItems.Key && offeredGood.Quality == qualityItems.Key && offeredGood.mFixedValue == valueCount.Key)
														{
															available = valueCount.Value - offeredGood.mQuantity;
															break;
														}
													}
												}
												if (available > 0)
												{
													this.m_items.Add(new AvailableGood(itemID, materialItems.Key, qualityItems.Key, available, valueCount.Key));
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Refills the box with the prompt first, then every player faction member sorted by key.
		/// Each member is stored in m_listToCharacterMap under its box position minus one.
		/// </summary>
		private void BuildCharacterMap()
		{
			this.m_listToCharacterMap.Clear();
			this.m_characterBox.Items.Clear();
			this.m_characterBox.Items.Add(Strings.SelectEnvoy);
			int index = 0;
			Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
			using (IEnumerator<KeyValuePair<uint, Character>> enumerator = playerFaction.Members.OrderBy((KeyValuePair<uint, Character> x) => x.Key).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<uint, Character> member = enumerator.Current;
					this.m_listToCharacterMap[index] = member.Value;
					this.m_characterBox.Items.Add(new ListItem(member.Value.NameAndTitle(), ""));
					index++;
				}
			}
		}

		/// <summary>
		/// Returns early on an empty box. Otherwise it overwrites box entries from position 2
		/// onward with members that have no Squad, in key order.
		/// </summary>
		private void AddNonEnvoysToBox()
		{
			if (this.m_characterBox.Items.Count == 0)
			{
				return;
			}
			int row = 2;
			Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
			using (IEnumerator<KeyValuePair<uint, Character>> enumerator = playerFaction.Members.OrderBy((KeyValuePair<uint, Character> x) => x.Key).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<uint, Character> member = enumerator.Current;
					if (member.Value.Squad == null)
					{
						this.m_characterBox.Items[row] = new ListItem(member.Value.NameAndTitle(), "");
						row++;
					}
				}
			}
		}

		/// <summary>
		/// True when the offer is below DesiredRaidValue; through CheckTributeOffer this keeps
		/// sending disabled until the offer reaches that value.
		/// </summary>
		private bool NotEnoughValueOffered(float offerValue)
		{
			return offerValue < GoblinFaction.DesiredRaidValue();
		}

		/// <summary>
		/// Picks one of three texts by comparing the offer with DesiredRaidValue: below it, below
		/// twice it, or at least twice it. Example: desired 100 and offer 150 give the middle text.
		/// </summary>
		private string DescribeOffer(float offerValue)
		{
			uint desiredValue = GoblinFaction.DesiredRaidValue();
			if (offerValue < desiredValue)
			{
				return Strings.DefunctGoblinLife;
			}
			if (offerValue < desiredValue * 2f)
			{
				return Strings.MarginallyAnnoyingGoblinLife;
			}
			return Strings.ExpensiveGoblinLife;
		}

		/// <summary>
		/// Rebuilds the character list on each activation. When there is an envoy, the loop selects
		/// its entry (map index plus one) and disables the box while the envoy is off the map. If
		/// the envoy is not a member, this method selects nothing. With no envoy, the prompt is
		/// selected.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			this.BuildCharacterMap();
			if (this.m_faction.PlayerEnvoy != null)
			{
				for (int i = 0; i < this.m_listToCharacterMap.Count; i++)
				{
					if (this.m_listToCharacterMap[i] == this.m_faction.PlayerEnvoy)
					{
						this.m_characterBox.ItemIndex = i + 1;
						this.m_characterBox.Enabled = !this.IsEnvoyOffMap();
						break;
					}
				}
				return;
			}
			this.m_characterBox.ItemIndex = 0;
		}
	}
}
