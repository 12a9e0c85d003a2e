/*
 * Builds a two-column trade window in which the player assembles a set of insulting fort goods and
 * sends a chosen member of their own faction to deliver them to another faction. Setup first
 * prunes the faction's offered list to insulting items, then fills the left column from fortress
 * stock not already offered, and the right column from the offered list. The add and remove
 * buttons move quantities between the local list mMyGoods and the faction's PlayerGoods,
 * refreshing the offer value and rating labels after each move. OnActivate rebuilds the ambassador
 * combo box each time the tab is shown. The offer button either dispatches the chosen character
 * with claimed items or, while an envoy is still on the map, cancels that job and rebuilds both
 * columns.
 */
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game.GUI
{
    public sealed class FactionThreatenUI : TabbedWindowPanel
    {
        public FactionThreatenUI(Game.GUI.Controls.Manager manager, Faction faction) : base(manager)
        {
            // The sentinel -Vector3.One marks "no region exit position computed yet";
            // ValidateOfferAmount fills it in lazily once an ambassador is chosen.
            mFaction = faction;
            mCachedRegionPosition = -Vector3.One;
        }

        public override void SetupPanel()
        {
            // WindowResized is hooked before any child control exists, and UI_Resized is hooked
            // last, so on each resize the panels are resized first and the labels are
            // right-aligned afterwards.
            this.Resize += new ResizeEventHandler(this.WindowResized);

            mMyGoods = new List<AvailableGood>();

            Label topLabel = new Label(Manager);
            topLabel.Init();
            topLabel.Top = topLabel.Margins.Top;
            topLabel.Left = topLabel.Margins.Left;
            topLabel.Width = 150;
            topLabel.Text = "Fort Goods Available";
            Add(topLabel);

            // Pruning must run before CheckOfferedItems and GetFortGoods so that both columns and
            // the offer value only count insulting items.
            RemoveNonInsultGoods();

            // Offered items are checked against the on-map envoy's position, or else the
            // ambassador's; with neither present the offered list is left as it was pruned.
            if (mFaction.PlayerEnvoy != null && !mFaction.PlayerEnvoy.IsOffMap)
            {
                List<Item> claimed = null;
                // Items already claimed by a running SendInsultJob are passed on so the check can
                // treat them as part of the offer.
                if (mFaction.PlayerEnvoy.Job is SendInsultJob)
                {
                    claimed = mFaction.PlayerEnvoy.Job.ClaimedComponents;
                }

                mFaction.PlayerGoods.CheckOfferedItems(mFaction.PlayerEnvoy.Position, mFaction.FactionGoods, claimed);
            }
            else if (mFaction.Ambassador != null)
            {
                mFaction.PlayerGoods.CheckOfferedItems(mFaction.Ambassador.Position, mFaction.FactionGoods, null);
            }

            // Must run after the offered list is settled, because GetFortGoods subtracts what is
            // already offered from what the fort holds.
            GetFortGoods(mFaction.PlayerGoods);

            mYourGoodsPanel = new TradePanelUI(Manager);
            mYourGoodsPanel.Top = topLabel.Top + topLabel.Height + topLabel.Margins.Bottom;
            mYourGoodsPanel.Left = topLabel.Left;
            mYourGoodsPanel.Height = 155;
            mYourGoodsPanel.BuildItems(mMyGoods, mFaction.FactionGoods, true);
            Add(mYourGoodsPanel);

            mBottomLabel = new Label(Manager);
            mBottomLabel.Init();
            mBottomLabel.Margins = new Margins(0, 0, 0, 0);
            mBottomLabel.Top = mYourGoodsPanel.Top + mYourGoodsPanel.Height + mYourGoodsPanel.Margins.Bottom + mBottomLabel.Margins.Top;
            mBottomLabel.Width = 150;
            // The extra 26 pixels leave a gap for the quantity box and the arrow buttons between
            // the two panels; the right panel later reuses this label's Left as its own.
            mBottomLabel.Left = mYourGoodsPanel.Left + mYourGoodsPanel.Width + mYourGoodsPanel.Margins.Right + mBottomLabel.Margins.Left + 26;
            mBottomLabel.Alignment = Game.GUI.Controls.Alignment.MiddleLeft;
            mBottomLabel.Text = string.Format("Your Offer Value: {0}", mFaction.PlayerGoods.YourOfferAmount);
            Add(mBottomLabel);

            mBottomRightLabel = new Label(Manager);
            mBottomRightLabel.Init();
            mBottomRightLabel.Height = 18;
            mBottomRightLabel.Margins = new Margins(0, 0, 0, 0);
            mBottomRightLabel.Top = mBottomLabel.Top + mBottomLabel.Height + mBottomLabel.Margins.Bottom + mBottomRightLabel.Margins.Top;
            mBottomRightLabel.Left = mBottomLabel.Left;
            mBottomRightLabel.Width = 150;
            mBottomRightLabel.Alignment = Game.GUI.Controls.Alignment.MiddleLeft;
            mBottomRightLabel.Text = GetInsultRating(mFaction.PlayerGoods.YourOfferAmount);
            Add(mBottomRightLabel);

            mTheirGoodsPanel = new TradePanelUI(Manager);
            mTheirGoodsPanel.Top = mYourGoodsPanel.Top;
            mTheirGoodsPanel.Left = mBottomLabel.Left;
            mTheirGoodsPanel.Height = mYourGoodsPanel.Height;
            mTheirGoodsPanel.BuildItems(mFaction.PlayerGoods.OfferedItems, mFaction.FactionGoods, false);
            Add(mTheirGoodsPanel);

            mQuantityTextBox = new TextBox(Manager);
            mQuantityTextBox.Init();
            mQuantityTextBox.Width = 25;
            mQuantityTextBox.Left = mYourGoodsPanel.Left + mYourGoodsPanel.Width + mYourGoodsPanel.Margins.Right;
            // Centres the quantity box and the 22-pixel-high arrow-button row as a pair within the
            // height of the left panel.
            mQuantityTextBox.Top = mYourGoodsPanel.Top + ((mYourGoodsPanel.Height - mQuantityTextBox.Height - 22) / 2);
            mQuantityTextBox.TextChanged += new EventHandler(QuantityTextBox_TextChange);
            Add(mQuantityTextBox);

            mYourGoodsPanel.OnSelectionChange += new EventHandler(YourGoodsPanel_OnSelectionChange);
            mTheirGoodsPanel.OnSelectionChange += new EventHandler(OfferedGoodsPanel_OnSelectionChange);

            mAddGoodButton = new Button(Manager);
            mAddGoodButton.Init();
            mAddGoodButton.Glyph = new Glyph(Manager.Skin.Images["arrow_right"].Resource);
            mAddGoodButton.Glyph.SizeMode = SizeMode.Stretched;
            mAddGoodButton.Height = 22;
            mAddGoodButton.Width = 22;
            mAddGoodButton.Left = mYourGoodsPanel.Left + mYourGoodsPanel.Width + mYourGoodsPanel.Margins.Right;
            mAddGoodButton.Top = mQuantityTextBox.Top + mQuantityTextBox.Height + mQuantityTextBox.Margins.Bottom;
            Add(mAddGoodButton);

            mRemoveGoodButton = new Button(Manager);
            mRemoveGoodButton.Init();
            mRemoveGoodButton.Glyph = new Glyph(Manager.Skin.Images["arrow_left"].Resource);
            mRemoveGoodButton.Glyph.SizeMode = SizeMode.Stretched;
            mRemoveGoodButton.Height = 22;
            mRemoveGoodButton.Width = 22;
            // Right-aligns the left-arrow button under the quantity box while the right-arrow
            // button sits at the box's left edge, giving two side-by-side buttons.
            mRemoveGoodButton.Left = mQuantityTextBox.Left + mQuantityTextBox.Width - mRemoveGoodButton.Width;
            mRemoveGoodButton.Top = mAddGoodButton.Top;
            Add(mRemoveGoodButton);

            mOfferButton = new Button(Manager);
            mOfferButton.Init();
            mOfferButton.Width = 150;
            mOfferButton.Top = mYourGoodsPanel.Top + mYourGoodsPanel.Height + mYourGoodsPanel.Margins.Bottom + mOfferButton.Margins.Top;
            mOfferButton.Left = mYourGoodsPanel.Left;
            mOfferButton.Click += new EventHandler(OfferButton_Click);
            Add(mOfferButton);

            // Filled by GetAvailableAmbassadors in OnActivate; here it is still empty, so the
            // "Confirm" and "Parlay" states below start with the button disabled.
            mAvailableAmbassadors = new Dictionary<int, Character>();
            mAmbassadorComboBox = new ComboBox(Manager);
            mAmbassadorComboBox.Init();
            mAmbassadorComboBox.Width = 150;
            mAmbassadorComboBox.ListBox.Width = 200;
            mAmbassadorComboBox.MaxItems = 10;
            mAmbassadorComboBox.Top = mOfferButton.Top;
            mAmbassadorComboBox.Left = mOfferButton.Left + mOfferButton.Width + mOfferButton.Margins.Right + mAmbassadorComboBox.Margins.Left;
            Add(mAmbassadorComboBox);
            mAmbassadorComboBox.ItemIndexChanged += new EventHandler(AmbassadorComboBox_IndexChanged);

            // Three states: an envoy already off the map ("Confirm"), no envoy yet ("Offer"), and
            // an envoy still on the map ("Parlay"), where clicking cancels the envoy's job.
            if (IsEnvoyOffMap())
            {
                mOfferButton.Text = "Confirm";
                mOfferButton.Enabled = this.mAvailableAmbassadors.Count != 0;
            }
            else if (mFaction.PlayerEnvoy == null)
            {
                mOfferButton.Text = "Offer";
                mOfferButton.Enabled = ValidateOfferAmount();
            }
            else
            {
                mOfferButton.Text = "Parlay";
                mOfferButton.Enabled = this.mAvailableAmbassadors.Count != 0;
            }

            mRemoveGoodButton.Click += new EventHandler(RemoveGoodButton_Click);
            mAddGoodButton.Click += new EventHandler(AddGoodButton_Click);

            mYourGoodsPanel.Resize += new ResizeEventHandler(YourGoodsPanel_Resize);
            this.Resize += new ResizeEventHandler(this.UI_Resized);

            // The window width is derived from the right panel's right edge, so every control must
            // be placed before this line.
            this.Width = this.mTheirGoodsPanel.Left + this.mTheirGoodsPanel.Width + this.mTheirGoodsPanel.Margins.Right + base.ClientMargins.Horizontal;
        }

        #region private methods

        /// <summary>
        /// Combo index 0 is the "Choose an Ambassador." placeholder, so a real character sits at
        /// index i+1 and is looked up with key i. Once an exit position has been found it is reused
        /// until the selection changes, which resets the cache. If no exit is found, the sentinel
        /// stays in place and the lookup is repeated on the next call.
        /// </summary>
        private bool ValidateOfferAmount()
        {
            if (mAmbassadorComboBox.ItemIndex == 0 || mAmbassadorComboBox.ItemIndex == ListBox.InvalidIndex)
            {
                return false;
            }

            if (mCachedRegionPosition != -Vector3.One)
            {
                return true;
            }

            Character envoy = mAvailableAmbassadors[mAmbassadorComboBox.ItemIndex - 1];
            mCachedRegionPosition = mFaction.FindRegionExitPosition(envoy);

            if (mCachedRegionPosition == -Vector3.One)
            {
                return false;
            }

            return true;
        }

        private bool IsEnvoyOffMap()
        {
            if (this.mFaction.PlayerEnvoy != null)
            {
                return mFaction.PlayerEnvoy.IsOffMap;
            }

            return false;
        }

        /// <summary>
        /// Walks the offered list and drops every good that is not an insulting item. The index
        /// only advances when an entry is kept. The loop therefore relies on RemoveItem, given the
        /// good's full quantity, taking the entry out of OfferedItems.
        /// </summary>
        private void RemoveNonInsultGoods()
        {
            List<AvailableGood> offeredItems = mFaction.PlayerGoods.OfferedItems;
            for (int i = 0; i < offeredItems.Count; )
            {
                AvailableGood good = offeredItems[i];
                if (!GoblinFaction.IsInsultingItem(good.ItemID))
                {
                    mFaction.PlayerGoods.RemoveItem(i, mFaction.FactionGoods, good.mQuantity);
                    continue;
                }

                i++;
            }
        }

        /// <summary>
        /// Rebuilds mMyGoods from fortress stock: for each item id listed in the insult amounts, it
        /// walks quality, then goblin materials, then unclaimed items. Body parts count only if
        /// they come from this faction. Each group's count, less any matching good already offered,
        /// becomes one AvailableGood.
        /// </summary>
        private void GetFortGoods(MarketStallGoods myGoods)
        {
            mMyGoods.Clear();

            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            GoblinSettings goblinSettings = GnomanEmpire.Instance.GameDefs.GoblinSettings;
            
            foreach (KeyValuePair<string, uint> itemInfo in goblinSettings.InsultAmounts)
            {
                string itemID = itemInfo.Key;
                
                ItemsByQuality qualities = stockManager.ItemsByQuality(itemID);
                // Item ids with no stock entry at all are skipped.
                if (qualities == null)
                {
                    continue;
                }

                foreach (KeyValuePair<ItemQuality, ItemsByMaterial> qualityItems in qualities.Items)
                {
                    foreach (KeyValuePair<string, List<Item>> materials in qualityItems.Value.Items)
                    {
                        if (!GoblinFaction.IsGoblinMaterial(materials.Key))
                        {
                            continue;
                        }

                        // we need break the items up into specific fixed value groups
                        Dictionary<uint, int> fixedValues = new Dictionary<uint, int>();
                        foreach (Item item in materials.Value)
                        {
                            if (item.Claimed)
                            {
                                continue;
                            }

                            if (item is BodyPartItem)
                            {
                                BodyPartItem bpi = item as BodyPartItem;
                                if (mFaction.ID != bpi.CharacterHistory.FactionID)
                                {
                                    continue;
                                }
                            }

                            // The grouping key is the insult amount of the outer item id, so every
                            // item in one material group gets the same key and the dictionary
                            // holds at most one entry. For example, five unclaimed items with an
                            // amount of 40 give {40: 5}.
                            uint fixedValue = itemInfo.Value;
                            int quantity;
                            if (fixedValues.TryGetValue(fixedValue, out quantity))
                            {
                                fixedValues[fixedValue] = quantity + 1;
                            }
                            else
                            {
                                fixedValues[fixedValue] = 1;
                            }
                        }

                        // The remaining count subtracts a matching offered good (same id,
                        // material, quality and fixed value). For example, {40: 5} with 2 already
                        // offered lists 3. If all 5 are offered, the result is 0 or less and no
                        // row is added.
                        foreach (KeyValuePair<uint, int> fixedValue in fixedValues)
                        {
                            int quantity = fixedValue.Value;

                            foreach (AvailableGood goods in myGoods.OfferedItems)
                            {
                                if (goods.ItemID == itemID)
                                {
                                    if (goods.MaterialID == materials.Key)
                                    {
                                        if (goods.Quality == qualityItems.Key)
                                        {
                                            if (goods.mFixedValue == fixedValue.Key)
                                            {
                                                quantity = fixedValue.Value - goods.mQuantity;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (quantity > 0)
                            {
                                mMyGoods.Add(new AvailableGood(itemID, materials.Key, qualityItems.Key, quantity, fixedValue.Key));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The placeholder is added first, so each combo index is one more than its key in
        /// mAvailableAmbassadors. Members are sorted by their numeric key, which keeps the order
        /// stable between activations.
        /// </summary>
        private void GetAvailableAmbassadors()
        {
            mAvailableAmbassadors.Clear();
            mAmbassadorComboBox.Items.Clear();

            mAmbassadorComboBox.Items.Add("Choose an Ambassador.");

            int index = 0;

            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
            foreach (KeyValuePair<uint, Character> member in playerFaction.Members.OrderBy(kvp => kvp.Key))
            {
                mAvailableAmbassadors[index++] = member.Value;
                mAmbassadorComboBox.Items.Add(new ListItem(member.Value.NameAndTitle(), ""));
            }
        }

        /// <summary>
        /// Maps the offer value to a message. Zero or less means no insult, below 300 means
        /// neutralized, and 300 or more means wounded. For example, 150 gives "neutralized" and
        /// exactly 300 gives "wounded".
        /// </summary>
        private string GetInsultRating(float value)
        {
            if (value <= 0)
            {
                return "You don't insult them.";
            }
            else if (value < 300)
            {
                return "Your insult is neutralized.";
            }

            return "Your insult has wounded them.";
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Splits the client width between the two panels while keeping the fixed gap between them.
        /// For example, with ClientWidth 800, a right margin of 4, a left panel at Left 4 and a gap
        /// of 30: maxRight is 796 and fixedWidth is 792/4 = 198. The left width is then 198 - 15 =
        /// 183, the right panel starts at 4 + 183 + 30 = 217 and is 796 - 217 = 579 wide.
        /// </summary>
        private void WindowResized(object sender, ResizeEventArgs e)
        {
            int maxRight = ClientWidth - this.mTheirGoodsPanel.Margins.Right;
            
            int fixedWidth = (maxRight - mYourGoodsPanel.Left) / 4;
            int dynamicWidth = mTheirGoodsPanel.Left - (mYourGoodsPanel.Left + mYourGoodsPanel.Width);
            mYourGoodsPanel.Width = fixedWidth - dynamicWidth/2;
            mTheirGoodsPanel.Left = mYourGoodsPanel.Left + mYourGoodsPanel.Width + dynamicWidth;
            mTheirGoodsPanel.Width = maxRight - mTheirGoodsPanel.Left;

            // The space below the panels before the resize is measured from the old height, and
            // the panels are then stretched so that the same space remains below them at the new
            // height.
            int excessVertical = e.OldHeight - ClientMargins.Vertical - (mYourGoodsPanel.Top + mYourGoodsPanel.Height);
            int newBottom = ClientHeight - excessVertical;
            int newHeight = newBottom - mYourGoodsPanel.Top;
            mYourGoodsPanel.Height = newHeight;
            mTheirGoodsPanel.Height = mYourGoodsPanel.Height;
        }

        /// <summary>
        /// Keeps the controls in the middle column centred on the left panel, and keeps the labels,
        /// offer button and combo box just below it, whenever the left panel's size changes.
        /// </summary>
        private void YourGoodsPanel_Resize(object sender, ResizeEventArgs e)
        {
            mQuantityTextBox.Left = mYourGoodsPanel.Left + mYourGoodsPanel.Width + mYourGoodsPanel.Margins.Right;
            mQuantityTextBox.Top = mYourGoodsPanel.Top + ((mYourGoodsPanel.Height - mQuantityTextBox.Height - 22) / 2);
            mAddGoodButton.Left = mYourGoodsPanel.Left + mYourGoodsPanel.Width + mYourGoodsPanel.Margins.Right;
            mAddGoodButton.Top = mQuantityTextBox.Top + mQuantityTextBox.Height + mQuantityTextBox.Margins.Bottom;
            mRemoveGoodButton.Left = mQuantityTextBox.Left + mQuantityTextBox.Width - mRemoveGoodButton.Width;
            mRemoveGoodButton.Top = mAddGoodButton.Top;

            mBottomLabel.Top = mYourGoodsPanel.Top + mYourGoodsPanel.Height + mYourGoodsPanel.Margins.Bottom + mBottomLabel.Margins.Top;
            mBottomRightLabel.Top = mBottomLabel.Top + mBottomLabel.Height + mBottomLabel.Margins.Bottom + mBottomRightLabel.Margins.Top;
            mOfferButton.Top = mYourGoodsPanel.Top + mYourGoodsPanel.Height + mYourGoodsPanel.Margins.Bottom + mOfferButton.Margins.Top;
            mAmbassadorComboBox.Top = mYourGoodsPanel.Top + mYourGoodsPanel.Height + mYourGoodsPanel.Margins.Bottom + mOfferButton.Margins.Top;
        }

        /// <summary>
        /// Pins both labels to the right edge of the client area, overriding the Left values set in
        /// SetupPanel.
        /// </summary>
        private void UI_Resized(object sender, ResizeEventArgs e)
        {
            mBottomLabel.Left = ClientWidth - mBottomLabel.Margins.Right - mBottomLabel.Width;
            mBottomRightLabel.Left = mBottomLabel.Left;
        }

        #region button events

        /// <summary>
        /// Two paths. With an envoy still on the map, the click cancels its job and rebuilds both
        /// columns from the current offered list. Otherwise the selected ambassador claims one
        /// stock item for each unit offered and takes a new SendInsultJob toward the cached exit
        /// position.
        /// </summary>
        private void OfferButton_Click(object sender, EventArgs e)
        {
            if (!ValidateOfferAmount())
                return;

            if (mFaction.PlayerEnvoy != null && !mFaction.PlayerEnvoy.IsOffMap)
            {
                // envoy is still on the map, cancel the job and reset the goods
                mFaction.PlayerEnvoy.CancelJob(null);
                mTheirGoodsPanel.RemoveAllGoods();
                mYourGoodsPanel.RemoveAllGoods();

                // Both panels are cleared first so that BuildItems does not add rows on top of the
                // old ones.
                GetFortGoods(mFaction.PlayerGoods);
                mYourGoodsPanel.BuildItems(mMyGoods, mFaction.FactionGoods, true);
                mTheirGoodsPanel.BuildItems(mFaction.PlayerGoods.OfferedItems, mFaction.FactionGoods, false);

                mBottomLabel.Text = string.Format("Your Offer Value: {0}", mFaction.PlayerGoods.YourOfferAmount);
                mBottomRightLabel.Text = GetInsultRating(mFaction.PlayerGoods.YourOfferAmount);

                mOfferButton.Text = "Offer";
                mOfferButton.Enabled = false;
                mRemoveGoodButton.Enabled = false;
                mAddGoodButton.Enabled = false;
                return;
            }

            // ValidateOfferAmount has already confirmed a non-placeholder selection and filled
            // mCachedRegionPosition, so the lookup key index-1 exists and the job target is set.
            Character envoy = this.mAvailableAmbassadors[mAmbassadorComboBox.ItemIndex - 1];

            SendInsultJob job = new SendInsultJob(mCachedRegionPosition, new SendInsultJobData(mFaction.ID));
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            foreach (AvailableGood good in mFaction.PlayerGoods.OfferedItems)
            {
                ItemsByQuality qualities = stockManager.ItemsByQuality(good.ItemID);
                Dictionary<string, List<Item>> materials = qualities.ItemsOfQuality(good.Quality).Items;

                // startIndex only moves forward, skipping claimed items. For example, with stock
                // [claimed, free, free] and a quantity of 2: the first unit skips to index 1 and
                // claims it; the second starts at 1, finds it now claimed and moves to 2.
                int startIndex = 0;
                for (int i = 0; i < good.mQuantity; ++i)
                {
                    Item item = materials[good.MaterialID][startIndex];
                    while (item.Claimed)
                    {
                        item = materials[good.MaterialID][++startIndex];
                    }

                    // A container's contents are dropped before it is claimed, so only the
                    // container itself goes with the envoy.
                    if (item is StorageContainer)
                    {
                        (item as StorageContainer).DropAllItems();
                    }

                    item.Claim(envoy);
                    job.ClaimedComponents.Add(item);
                }
            }

            envoy.TakeJob(job);

            // Recording the envoy here is what lets the next click take the cancel path, and what
            // later makes IsEnvoyOffMap report the journey.
            mFaction.PlayerEnvoy = envoy;
            mOfferButton.Text = "Parlay";
            mRemoveGoodButton.Enabled = false;
            mAddGoodButton.Enabled = false;
        }

        private void AmbassadorComboBox_IndexChanged(object sender, EventArgs e)
        {
            // A real selection clears the cached exit position so it is recomputed for the new
            // character. Moving goods stays allowed only while no envoy is assigned.
            if(mAmbassadorComboBox.ItemIndex != 0)
            {
                mCachedRegionPosition = -Vector3.One;

                mOfferButton.Enabled = ValidateOfferAmount() && !IsEnvoyOffMap();
                mRemoveGoodButton.Enabled = mFaction.PlayerEnvoy == null;
                mAddGoodButton.Enabled = mFaction.PlayerEnvoy == null;
            }
            else
            {
                mOfferButton.Enabled = false;
            }
        }

        /// <summary>
        /// Selecting a row in one column clears the other column's selection, so the quantity box
        /// and the arrow buttons always act on a single list. The box is filled with the row's full
        /// quantity.
        /// </summary>
        private void YourGoodsPanel_OnSelectionChange(object sender, EventArgs e)
        {
            if (mYourGoodsPanel.SelectedIndex == ListBox.InvalidIndex)
            {
                return;
            }

            mTheirGoodsPanel.SelectedIndex = ListBox.InvalidIndex;
            mQuantityTextBox.Text = this.mMyGoods[mYourGoodsPanel.SelectedIndex].mQuantity.ToString();
        }

        private void OfferedGoodsPanel_OnSelectionChange(object sender, EventArgs e)
        {
            if (mTheirGoodsPanel.SelectedIndex == ListBox.InvalidIndex)
            {
                return;
            }

            mYourGoodsPanel.SelectedIndex = ListBox.InvalidIndex;
            mQuantityTextBox.Text = mFaction.PlayerGoods.OfferedItems[mTheirGoodsPanel.SelectedIndex].mQuantity.ToString();
        }

        /// <summary>
        /// Clamps the quantity box to the range 1 up to the selected good's quantity. For example,
        /// with 4 available, "0" becomes "1" and "9" becomes "4". Non-numeric text is reset to the
        /// full quantity, and an empty box is left alone. With nothing selected, the box is
        /// cleared.
        /// </summary>
        private void QuantityTextBox_TextChange(object sender, EventArgs e)
        {
            AvailableGood good = null;
            if (mYourGoodsPanel.SelectedIndex != ListBox.InvalidIndex)
            {
                good = mMyGoods[mYourGoodsPanel.SelectedIndex];
            }
            else if (mTheirGoodsPanel.SelectedIndex != ListBox.InvalidIndex)
            {
                good = mFaction.PlayerGoods.OfferedItems[mTheirGoodsPanel.SelectedIndex];
            }
            else
            {
                if (mQuantityTextBox.Text != "")
                {
                    mQuantityTextBox.Text = "";
                }

                return;
            }

            int quantity;
            if (int.TryParse(mQuantityTextBox.Text, out quantity))
            {
                if (quantity < 1)
                {
                    mQuantityTextBox.Text = "1";
                }
                else if (quantity > good.mQuantity)
                {
                    mQuantityTextBox.Text = good.mQuantity.ToString();
                }
            }
            else if (mQuantityTextBox.Text != "")
            {
                mQuantityTextBox.Text = good.mQuantity.ToString();
            }
        }

        /// <summary>
        /// Moves units from the offered column (right) back to the fort column (left), despite the
        /// button's right-arrow glyph. The offer is revalidated and the labels are refreshed before
        /// the rows are updated.
        /// </summary>
        private void AddGoodButton_Click(object sender, EventArgs e)
        {
            if (IsEnvoyOffMap())
            {
                return;
            }

            if (mTheirGoodsPanel.SelectedIndex == ListBox.InvalidIndex)
            {
                return;
            }

            if (mTheirGoodsPanel.SelectedIndex >= mFaction.PlayerGoods.OfferedItems.Count)
            {
                return;
            }

            int quantity;
            // An empty or unparsable quantity falls back to one unit.
            if (!int.TryParse(mQuantityTextBox.Text, out quantity))
            {
                quantity = 1;
            }

            AvailableGood good = mFaction.PlayerGoods.OfferedItems[mTheirGoodsPanel.SelectedIndex];
            int result = mFaction.PlayerGoods.RemoveItem(mTheirGoodsPanel.SelectedIndex, mFaction.FactionGoods, quantity);

            mOfferButton.Enabled = ValidateOfferAmount();
            mBottomLabel.Text = string.Format("Your Offer Value: {0}", mFaction.PlayerGoods.YourOfferAmount);
            mBottomRightLabel.Text = GetInsultRating(mFaction.PlayerGoods.YourOfferAmount);

            // A positive result is taken to mean units of the good remain offered, so the row only
            // has its count updated. Otherwise the row is removed from the right panel.
            if (result > 0)
            {
                mTheirGoodsPanel.SelectedItem().Quantity(good.mQuantity);
                if (good.mQuantity < quantity)
                {
                    mQuantityTextBox.Text = good.mQuantity.ToString();
                }
            } 
            else
            {
                mTheirGoodsPanel.RemoveAt(mTheirGoodsPanel.SelectedIndex);
            }

            // If an equal good is already in the left list, its quantity is increased in place.
            // Otherwise a new good is created and added to both mMyGoods and the panel, keeping
            // list indices and row indices aligned.
            for (int i = 0; i < mMyGoods.Count; ++i)
            {
                if (mMyGoods[i].Equals(good))
                {
                    AvailableGood yourGood = mMyGoods[i];
                    yourGood.mQuantity += quantity;

                    mYourGoodsPanel.Items[i].Quantity(yourGood.mQuantity);
                    return;
                }
            }


            AvailableGood newGood = new AvailableGood(good, quantity);
            mMyGoods.Add(newGood);
            mYourGoodsPanel.AddGood(newGood, mFaction.FactionGoods, true);
        }

        /// <summary>
        /// Moves units from the fort column into the offer. The local good loses the quantity
        /// first, and its row is removed when it reaches zero. OfferNewItem then returns the index
        /// of an existing offered row to update, or InvalidIndex when a new row is needed.
        /// </summary>
        private void RemoveGoodButton_Click(object sender, EventArgs e)
        {
            if (IsEnvoyOffMap())
            {
                return;
            }

            if (mYourGoodsPanel.SelectedIndex == ListBox.InvalidIndex)
            {
                return;
            }

            if (mYourGoodsPanel.SelectedIndex >= mMyGoods.Count)
            {
                return;
            }

            int quantity;
            if (!int.TryParse(mQuantityTextBox.Text, out quantity))
            {
                quantity = 1;
            }

            AvailableGood good = mMyGoods[mYourGoodsPanel.SelectedIndex];
            good.mQuantity -= quantity;

            if (good.mQuantity > 0)
            {
                mYourGoodsPanel.SelectedItem().Quantity(good.mQuantity);
                if (good.mQuantity < quantity)
                {
                    mQuantityTextBox.Text = good.mQuantity.ToString();
                }
            }
            else
            {
                // mMyGoods and the panel rows are removed at the same index so they stay aligned
                // for later selections.
                mMyGoods.RemoveAt(mYourGoodsPanel.SelectedIndex);
                mYourGoodsPanel.RemoveAt(mYourGoodsPanel.SelectedIndex);
            }

            int idx = mFaction.PlayerGoods.OfferNewItem(good, mFaction.FactionGoods, quantity);
            mOfferButton.Enabled = ValidateOfferAmount();
            if (idx == ListBox.InvalidIndex)
            {
                mTheirGoodsPanel.AddGood(new AvailableGood(good, quantity), mFaction.FactionGoods, false);
            }
            else
            {
                mTheirGoodsPanel.Items[idx].Quantity(mFaction.PlayerGoods.OfferedItems[idx].mQuantity);
            }

            mBottomLabel.Text = string.Format("Your Offer Value: {0}", mFaction.PlayerGoods.YourOfferAmount);
            mBottomRightLabel.Text = GetInsultRating(mFaction.PlayerGoods.YourOfferAmount);
        }

        #endregion

        #endregion

        #region base TabbedWindowPanel overrides

        /// <summary>
        /// The ambassador list is rebuilt on every activation. If an envoy is assigned, it is
        /// reselected at its combo index (key + 1), and the combo box is locked once the envoy has
        /// left the map. Otherwise the placeholder is selected.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            GetAvailableAmbassadors();

            if (mFaction.PlayerEnvoy != null)
            {
                for (int i = 0; i < mAvailableAmbassadors.Count; ++i)
                {
                    if (mAvailableAmbassadors[i] == mFaction.PlayerEnvoy)
                    {
                        mAmbassadorComboBox.ItemIndex = i + 1;
                        mAmbassadorComboBox.Enabled = this.IsEnvoyOffMap() == false;
                        break;
                    }
                }
            }
            else
            {
                mAmbassadorComboBox.ItemIndex = 0;
            }
        }

        #endregion

        #region private variables

        /// <summary>
        /// Fort goods shown in the left panel, index-aligned with that panel's rows.
        /// </summary>
        private List<AvailableGood> mMyGoods;
        /// <summary>
        /// Keys run from 0 in combo order. Combo index k (k ≥ 1) is key k-1, because index 0 is the
        /// placeholder.
        /// </summary>
        private Dictionary<int, Character> mAvailableAmbassadors;
        private TradePanelUI mYourGoodsPanel;
        private TradePanelUI mTheirGoodsPanel;
        private ComboBox mAmbassadorComboBox;
        private Label mBottomLabel;
        private Label mBottomRightLabel;
        private TextBox mQuantityTextBox;
        private Button mAddGoodButton;
        private Button mRemoveGoodButton;
        private Button mOfferButton;
        Faction mFaction;
        /// <summary>
        /// Exit position for the selected ambassador. -Vector3.One means not yet computed or not
        /// found.
        /// </summary>
        Vector3 mCachedRegionPosition;

        #endregion
    }
}
