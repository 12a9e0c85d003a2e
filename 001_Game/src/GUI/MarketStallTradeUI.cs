/*
 * Builds a barter window for a market stall. The merchant's wares and offer sit in the upper row,
 * and the player's unclaimed stock and offer sit in the lower row. A quantity box with two move
 * buttons joins each pair of panels. Each move first changes the model list on the merchant, the
 * stall or the local stock list, then patches the matching panel row in place, so every panel's
 * row order must stay aligned by index with the list it was built from. The Trade button runs the
 * stall's trade and then rebuilds the offers and the player's stock. Resizing splits the client
 * area evenly between the four panels and moves the other controls to follow them.
 */
using System;
using System.Collections.Generic;
using Game.GUI.Controls;
using GameLibrary;
using Microsoft.Xna.Framework;
namespace Game.GUI
{
    /// <summary>
    /// Reuses the workshop window base class. The stall passed to the constructor is read back from
    /// mWorkshop and cast to MarketStall in SetupPanel.
    /// </summary>
    public sealed class MarketStallTradeUI : WorkshopCraftUI
    {
        /// <summary>
        /// The player's stock minus what the stall already has on offer, filled by BuildTradeGoods.
        /// Entry i is shown as row i of traderGoods, so every add or removal here is mirrored there
        /// at the same index.
        /// </summary>
        private List<AvailableGood> availableGoods;
        /// <summary>
        /// Rows match merchant.AvailableGoods by index. The handlers use this panel's SelectedIndex
        /// directly as an index into that list.
        /// </summary>
        private TradePanelUI merchantGoods;
        /// <summary>
        /// Rows match merchant.OfferedGoods by index.
        /// </summary>
        private TradePanelUI merchantOffer;
        /// <summary>
        /// Rows match availableGoods by index.
        /// </summary>
        private TradePanelUI traderGoods;
        /// <summary>
        /// Rows match the stall's OfferedItems by index.
        /// </summary>
        private TradePanelUI traderOffer;
        public MarketStallTradeUI(Manager manager, MarketStall shop)
            : base(manager, shop)
        {
        }
        /// <summary>
        /// Without a merchant, only a notice label is added. The method then returns before the
        /// Resize handler is hooked and before the list and panels are created, so Resized never
        /// runs against null panels.
        /// </summary>
        public override void SetupPanel()
        {
            MarketStall tShop = this.mWorkshop as MarketStall;
            if (!tShop.HasMerchant)
            {
                Label noMerhcantLabel = new Label(this.Manager);
                noMerhcantLabel.Init();
                noMerhcantLabel.Top = noMerhcantLabel.Margins.Top;
                noMerhcantLabel.Left = noMerhcantLabel.Margins.Left;
                noMerhcantLabel.Width = 128;
                noMerhcantLabel.Text = "This market stall doesn't have a merchant.";
                this.Add(noMerhcantLabel);
                return;
            }
            this.Resize += this.Resized;
            this.availableGoods = new List<AvailableGood>();
            // Every handler below closes over this merchant and over tShop instead of reading them
            // again from the stall.
            Merchant merchant = tShop.Merchant;
            Label label1 = new Label(this.Manager);
            label1.Init();
            label1.Top = label1.Margins.Top;
            label1.Left = label1.Margins.Left;
            label1.Width = 128;
            label1.Text = string.Format("{0}'s Wares", merchant.Name());
            this.Add(label1);
            this.merchantGoods = new TradePanelUI(this.Manager);
            this.merchantGoods.Top = label1.Top + label1.Height + label1.Margins.Bottom;
            this.merchantGoods.Left = label1.Left;
            this.merchantGoods.BuildItems(merchant.AvailableGoods, merchant.TradeGoods, false);
            this.Add(this.merchantGoods);
            Label label2 = new Label(this.Manager);
            label2.Init();
            // The offer total label goes below the bottom of merchantGoods, in the offer column:
            // right of merchantGoods plus 24 more pixels. The base Resize handler later pins its
            // Left to the right client edge.
            label2.Top = this.merchantGoods.Top + this.merchantGoods.Height + this.merchantGoods.Margins.Bottom + label2.Margins.Top;
            label2.Left = this.merchantGoods.Left + this.merchantGoods.Width + this.merchantGoods.Margins.Right + label2.Margins.Left + 24;
            label2.Width = 300;
            label2.Alignment = Alignment.MiddleLeft;
            label2.Text = string.Format("{0}'s Offer: {1}", merchant.Name(), merchant.OfferAmount);
            this.Add(label2);
            this.merchantOffer = new TradePanelUI(this.Manager);
            // Shares merchantGoods' top so the two panels form one row.
            this.merchantOffer.Top = this.merchantGoods.Top;
            this.merchantOffer.Left = label2.Left;
            this.merchantOffer.BuildItems(merchant.OfferedGoods, merchant.TradeGoods, false);
            this.Add(this.merchantOffer);
            // One quantity box serves both merchant-side move buttons. Its text is the amount each
            // move takes, and it is clamped to the selected stack.
            TextBox merchantRequest = new TextBox(this.Manager);
            merchantRequest.Init();
            merchantRequest.Width = 100;
            merchantRequest.Left = this.merchantGoods.Left + this.merchantGoods.Width + this.merchantGoods.Margins.Right;
            // Puts the box at half of the panel height less the box height and 70. Example: panel
            // Top 30, Height 300, box Height 20 gives (300 - 20 - 70) / 2 + 30 = 135.
            merchantRequest.Top = (this.merchantGoods.Height - merchantRequest.Height - 70) / 2 +
                                  this.merchantGoods.Top;
            // Keeps the box text within 1 to the selected stack's quantity, taking the stack from
            // whichever merchant panel has a selection.
            merchantRequest.TextChanged += delegate
                {
                    AvailableGood request = null;
                    if (this.merchantGoods.SelectedIndex != ListBox.InvalidIndex)
                    {
                        request = merchant.AvailableGoods[this.merchantGoods.SelectedIndex];
                    }
                    else if (this.merchantOffer.SelectedIndex != ListBox.InvalidIndex)
                    {
                        request = merchant.OfferedGoods[this.merchantOffer.SelectedIndex];
                    }
                    else
                    {
                        // With no selection in either merchant panel there is no stack to measure
                        // against, so any text is cleared.
                        if (merchantRequest.Text != "")
                        {
                            merchantRequest.Text = "";
                        }
                        return;
                    }
                    int amount;
                    // Example with a stack of 5: "9" becomes "5" and "0" or "-2" becomes "1".
                    if (int.TryParse(merchantRequest.Text, out amount))
                    {
                        if (amount < 1)
                        {
                            merchantRequest.Text = "1";
                        }
                        else if (amount > request.mQuantity)
                        {
                            merchantRequest.Text = request.mQuantity.ToString();
                        }
                    }
                    else if (merchantRequest.Text != "")
                    {
                        merchantRequest.Text = request.mQuantity.ToString();
                    }
                };
            this.Add(merchantRequest);
            // Selecting a ware clears the offer panel's selection, so the box always refers to one
            // panel. The box is also filled with the whole stack, so by default a move takes all
            // of it.
            this.merchantGoods.OnSelectionChange += delegate
                {
                    // Skips a cleared selection, whether the user or the handler below cleared it,
                    // so InvalidIndex is never used to index the list.
                    if (this.merchantGoods.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }
                    this.merchantOffer.SelectedIndex = ListBox.InvalidIndex;
                    merchantRequest.Text = merchant.AvailableGoods[this.merchantGoods.SelectedIndex].mQuantity.ToString();
                };
            // Same as above, with the roles of the two merchant panels swapped.
            this.merchantOffer.OnSelectionChange += delegate
                {
                    if (this.merchantOffer.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }
                    this.merchantGoods.SelectedIndex = ListBox.InvalidIndex;
                    merchantRequest.Text = merchant.OfferedGoods[this.merchantOffer.SelectedIndex].mQuantity.ToString();
                };
            // Arrow button. Its Click handler further down moves the selected merchant offer row
            // back into the merchant's wares.
            Button merchantRequestButton = new Button(this.Manager);
            merchantRequestButton.Init();
            merchantRequestButton.Glyph = new Glyph(this.Manager.Skin.Images["shortArrow"].Resource);
            merchantRequestButton.Glyph.SizeMode = SizeMode.Centered;
            merchantRequestButton.Height = 78;
            merchantRequestButton.Width = 78;
            merchantRequestButton.Left = this.merchantGoods.Left + this.merchantGoods.Width +
                                         this.merchantGoods.Margins.Right;
            merchantRequestButton.Top = merchantRequest.Top + merchantRequest.Height + merchantRequest.Margins.Bottom;
            this.Add(merchantRequestButton);
            // Cross button. Its Click handler further down moves the selected merchant ware into
            // the merchant's offer.
            Button merchantRequestDeleteButton = new Button(this.Manager);
            merchantRequestDeleteButton.Init();
            merchantRequestDeleteButton.Glyph = new Glyph(this.Manager.Skin.Images["deleteCross"].Resource);
            merchantRequestDeleteButton.Glyph.SizeMode = SizeMode.Centered;
            merchantRequestDeleteButton.Height = 78;
            merchantRequestDeleteButton.Width = 78;
            merchantRequestDeleteButton.Left = merchantRequest.Left + merchantRequest.Width - merchantRequestDeleteButton.Width;
            merchantRequestDeleteButton.Top = merchantRequestButton.Top;
            this.Add(merchantRequestDeleteButton);
            Label traderGoodsLabel = new Label(this.Manager);
            traderGoodsLabel.Init();
            // The player's section starts under the merchant offer panel, at the left margin.
            traderGoodsLabel.Top = this.merchantOffer.Top + this.merchantOffer.Height + this.merchantOffer.Margins.Bottom +
                                   traderGoodsLabel.Margins.Top;
            traderGoodsLabel.Left = traderGoodsLabel.Margins.Left;
            traderGoodsLabel.Width = 512;
            traderGoodsLabel.Text = "Your Wares";
            this.Add(traderGoodsLabel);
            // The player's wares must be built before the trader panel, because that panel is
            // filled from availableGoods. The offer is checked first, so the wares only account
            // for offered items that are still valid.
            tShop.CheckOfferedItems();
            this.BuildTradeGoods(tShop);
            this.traderGoods = new TradePanelUI(this.Manager);
            this.traderGoods.Top = traderGoodsLabel.Top + traderGoodsLabel.Height + traderGoodsLabel.Margins.Bottom;
            this.traderGoods.Left = traderGoodsLabel.Left;
            // Built from availableGoods, so row i and list entry i describe the same stack.
            this.traderGoods.BuildItems(this.availableGoods, merchant.TradeGoods, false);
            this.Add(this.traderGoods);
            Label traderOfferLabel = new Label(this.Manager);
            traderOfferLabel.Init();
            traderOfferLabel.Top = this.traderGoods.Top + this.traderGoods.Height + this.traderGoods.Margins.Bottom +
                                   traderOfferLabel.Margins.Top;
            traderOfferLabel.Left = this.traderGoods.Left + this.traderGoods.Width + this.traderGoods.Margins.Right +
                                   traderOfferLabel.Margins.Left + 24;
            traderOfferLabel.Width = 300;
            traderOfferLabel.Alignment = Alignment.MiddleLeft;
            traderOfferLabel.Text = string.Format("Your Offer: {0}", tShop.YourOfferAmount);
            this.Add(traderOfferLabel);
            this.traderOffer = new TradePanelUI(this.Manager);
            this.traderOffer.Top = this.traderGoods.Top;
            this.traderOffer.Left = traderOfferLabel.Left;
            // Built from the stall's OfferedItems, so rows match that list by index.
            this.traderOffer.BuildItems(tShop.OfferedItems, merchant.TradeGoods, false);
            this.Add(this.traderOffer);
            TextBox traderRequest = new TextBox(this.Manager);
            traderRequest.Init();
            traderRequest.Width = 100;
            traderRequest.Left = this.traderGoods.Left + this.traderGoods.Width + this.traderGoods.Margins.Right;
            traderRequest.Top = (this.traderGoods.Height - traderRequest.Height - 70) / 2 +
                                  this.traderGoods.Top;
            // Same clamp as the merchant box. Here an unoffered stack comes from the local
            // availableGoods list and an offered stack from the stall's OfferedItems.
            traderRequest.TextChanged += delegate
                {
                    AvailableGood request = null;
                    if (this.traderGoods.SelectedIndex != ListBox.InvalidIndex)
                    {
                        request = this.availableGoods[this.traderGoods.SelectedIndex];
                    }
                    else if (this.traderOffer.SelectedIndex != ListBox.InvalidIndex)
                    {
                        request = tShop.OfferedItems[this.traderOffer.SelectedIndex];
                    }
                    else
                    {
                        if (traderRequest.Text != "")
                        {
                            traderRequest.Text = "";
                        }
                        return;
                    }
                    int amount;
                    if (int.TryParse(traderRequest.Text, out amount))
                    {
                        if (amount < 1)
                        {
                            traderRequest.Text = "1";
                        }
                        else if (amount > request.mQuantity)
                        {
                            traderRequest.Text = request.mQuantity.ToString();
                        }
                    }
                    else if (traderRequest.Text != "")
                    {
                        traderRequest.Text = request.mQuantity.ToString();
                    }
                };
            this.Add(traderRequest);
            this.traderGoods.OnSelectionChange += delegate
                {
                    if (this.traderGoods.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }
                    this.traderOffer.SelectedIndex = ListBox.InvalidIndex;
                    traderRequest.Text = this.availableGoods[this.traderGoods.SelectedIndex].mQuantity.ToString();
                };
            this.traderOffer.OnSelectionChange += delegate
                {
                    if (this.traderOffer.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }
                    this.traderGoods.SelectedIndex = ListBox.InvalidIndex;
                    traderRequest.Text = tShop.OfferedItems[this.traderOffer.SelectedIndex].mQuantity.ToString();
                };
            Button traderRequestButton = new Button(this.Manager);
            traderRequestButton.Init();
            traderRequestButton.Glyph = new Glyph(this.Manager.Skin.Images["shortArrow"].Resource);
            traderRequestButton.Glyph.SizeMode = SizeMode.Centered;
            traderRequestButton.Height = 78;
            traderRequestButton.Width = 78;
            traderRequestButton.Left = this.traderGoods.Left + this.traderGoods.Width +
                                         this.traderGoods.Margins.Right;
            traderRequestButton.Top = traderRequest.Top + traderRequest.Height + traderRequest.Margins.Bottom;
            this.Add(traderRequestButton);
            Button traderRequestDeleteButton = new Button(this.Manager);
            traderRequestDeleteButton.Init();
            traderRequestDeleteButton.Glyph = new Glyph(this.Manager.Skin.Images["deleteCross"].Resource);
            traderRequestDeleteButton.Glyph.SizeMode = SizeMode.Centered;
            traderRequestDeleteButton.Height = 78;
            traderRequestDeleteButton.Width = 78;
            traderRequestDeleteButton.Left = traderRequest.Left + traderRequest.Width - traderRequestDeleteButton.Width;
            traderRequestDeleteButton.Top = traderRequestButton.Top;
            this.Add(traderRequestDeleteButton);
            // First right-aligned under traderOffer. Once the window width is known it is centred
            // horizontally.
            Button tradeButton = new Button(this.Manager);
            tradeButton.Init();
            tradeButton.Width = 100;
            tradeButton.Top = this.traderOffer.Top + this.traderOffer.Height + this.traderOffer.Margins.Bottom +
                              tradeButton.Margins.Top;
            tradeButton.Left = this.traderOffer.Left + this.traderOffer.Width - tradeButton.Width;
            // While a trade is in progress the button stays disabled. Otherwise it is enabled only
            // if the stall reports that the current offers can be traded.
            if (tShop.Trading)
            {
                tradeButton.Text = "Trading...";
                tradeButton.Enabled = false;
            }
            else
            {
                tradeButton.Text = "Trade";
                tradeButton.Enabled = tShop.CanTrade();
            }
            // CanTrade is sampled before Trade() so that the refresh below runs only when this
            // click was allowed to trade. Trade() is called either way.
            tradeButton.Click += delegate
                {
                    bool canTrade = tShop.CanTrade();
                    tShop.Trade();
                    if (canTrade)
                    {
                        // After a trade both offer panels are emptied and the player's stock is
                        // recomputed from the fortress stock. merchantGoods is left unchanged.
                        this.merchantOffer.RemoveAllGoods();
                        this.traderOffer.RemoveAllGoods();
                        this.traderGoods.RemoveAllGoods();
                        this.BuildTradeGoods(tShop);
                        this.traderGoods.BuildItems(this.availableGoods, merchant.TradeGoods, false);
                        label2.Text = string.Format("{0}'s Offer: {1}", merchant.Name(), merchant.OfferAmount);
                        traderOfferLabel.Text = string.Format("Your Offer: {0}", tShop.YourOfferAmount);
                    }
                };
            this.Add(tradeButton);
            merchantRequestButton.Click += delegate
                {
                    // Does nothing while trading, with no merchant offer row selected, or when the
                    // selected index is past the end of OfferedGoods.
                    if (tShop.Trading || this.merchantOffer.SelectedIndex == ListBox.InvalidIndex ||
                        this.merchantOffer.SelectedIndex >= merchant.OfferedGoods.Count)
                    {
                        return;
                    }
                    // The reference is taken before RetractGood so that its mQuantity, read after
                    // the call, is what remains in the offer.
                    AvailableGood requestedGood = merchant.OfferedGoods[this.merchantOffer.SelectedIndex];
                    int requestAmount;
                    // An empty or unparsable box moves a single unit.
                    if (!int.TryParse(merchantRequest.Text, out requestAmount))
                    {
                        requestAmount = 1;
                    }
                    // A non-negative result is the index in AvailableGoods whose row gets the new
                    // quantity. A negative result adds a new merchantGoods row for the amount
                    // moved.
                    int tIndex = merchant.RetractGood(this.merchantOffer.SelectedIndex, requestAmount);
                    tradeButton.Enabled = tShop.CanTrade();
                    // Example: an offered stack of 5 with a request of 3 leaves 2, so the row
                    // shows 2 and the box drops to 2. A request of 5 leaves 0 and the row is
                    // removed.
                    if (requestedGood.mQuantity > 0)
                    {
                        this.merchantOffer.SelectedItem().Quantity(requestedGood.mQuantity);
                        if (requestedGood.mQuantity < requestAmount)
                        {
                            merchantRequest.Text = requestedGood.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        this.merchantOffer.RemoveAt(this.merchantOffer.SelectedIndex);
                    }
                    if (tIndex >= 0)
                    {
                        AvailableGood availableGood = merchant.AvailableGoods[tIndex];
                        this.merchantGoods.Items[tIndex].Quantity(availableGood.mQuantity);
                    }
                    else
                    {
                        this.merchantGoods.AddGood(new AvailableGood(requestedGood, requestAmount), merchant.TradeGoods, false);
                    }
                    label2.Text = string.Format("{0}'s Offer: {1}", merchant.Name(), merchant.OfferAmount);
                };
            merchantRequestDeleteButton.Click += delegate
                {
                    // Does nothing while trading, with no ware selected, or when the selected
                    // index is past the end of AvailableGoods.
                    if (tShop.Trading || this.merchantGoods.SelectedIndex == ListBox.InvalidIndex ||
                        this.merchantGoods.SelectedIndex >= merchant.AvailableGoods.Count)
                    {
                        return;
                    }
                    AvailableGood offeredGood = merchant.AvailableGoods[this.merchantGoods.SelectedIndex];
                    int offerAmount;
                    if (!int.TryParse(merchantRequest.Text, out offerAmount))
                    {
                        offerAmount = 1;
                    }
                    // Mirror of the arrow handler. OfferGood moves the amount from the wares into
                    // the offer and returns the index of an existing offer row to update, or a
                    // negative value for a new row.
                    int tIndex = merchant.OfferGood(this.merchantGoods.SelectedIndex, offerAmount);
                    tradeButton.Enabled = tShop.CanTrade();
                    // The ware row shrinks, or is removed at zero, and the box is lowered to what
                    // is left if that is below the request.
                    if (offeredGood.mQuantity > 0)
                    {
                        this.merchantGoods.SelectedItem().Quantity(offeredGood.mQuantity);
                        if (offeredGood.mQuantity < offerAmount)
                        {
                            merchantRequest.Text = offeredGood.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        this.merchantGoods.RemoveAt(this.merchantGoods.SelectedIndex);
                    }
                    if (tIndex >= 0)
                    {
                        AvailableGood offerGood = merchant.OfferedGoods[tIndex];
                        this.merchantOffer.Items[tIndex].Quantity(offerGood.mQuantity);
                    }
                    else
                    {
                        this.merchantOffer.AddGood(new AvailableGood(offeredGood, offerAmount), merchant.TradeGoods, false);
                    }
                    label2.Text = string.Format("{0}'s Offer: {1}", merchant.Name(), merchant.OfferAmount);
                };
            traderRequestButton.Click += delegate
                {
                    // Does nothing while trading, with no player offer row selected, or when the
                    // selected index is past the end of the stall's OfferedItems.
                    if (tShop.Trading || this.traderOffer.SelectedIndex == ListBox.InvalidIndex ||
                        this.traderOffer.SelectedIndex >= tShop.OfferedItems.Count)
                    {
                        return;
                    }
                    int requestAmount;
                    if (!int.TryParse(traderRequest.Text, out requestAmount))
                    {
                        requestAmount = 1;
                    }
                    // Read before RemoveItem so that, after the call, mQuantity shows what is
                    // still offered. The returned index is not used here.
                    AvailableGood removedGood = tShop.OfferedItems[this.traderOffer.SelectedIndex];
                    int tIndex = tShop.RemoveItem(this.traderOffer.SelectedIndex, requestAmount);
                    tradeButton.Enabled = tShop.CanTrade();
                    // The offer total is refreshed right away because RemoveItem changes the
                    // stall's offer amount.
                    traderOfferLabel.Text = string.Format("Your Offer: {0}", tShop.YourOfferAmount);
                    if (removedGood.mQuantity > 0)
                    {
                        this.traderOffer.SelectedItem().Quantity(removedGood.mQuantity);
                        if (removedGood.mQuantity < requestAmount)
                        {
                            traderRequest.Text = removedGood.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        this.traderOffer.RemoveAt(this.traderOffer.SelectedIndex);
                    }
                    // Returns the amount to the first local stack that Equals the removed good,
                    // and updates the row at the same index. Example: offered 4, local 2, request
                    // 3 makes the local stack 5. The return skips the append below.
                    for (int i = 0; i < this.availableGoods.Count; i++)
                    {
                        if (this.availableGoods[i].Equals(removedGood))
                        {
                            AvailableGood good = this.availableGoods[i];
                            good.mQuantity += requestAmount;
                            this.traderGoods.Items[i].Quantity(good.mQuantity);
                            return;
                        }
                    }
                    // With no matching stack, the new stack is appended to the list and to the
                    // panel together, which keeps their indices aligned.
                    AvailableGood newGoodStack = new AvailableGood(removedGood, requestAmount);
                    this.availableGoods.Add(newGoodStack);
                    this.traderGoods.AddGood(newGoodStack, merchant.TradeGoods, false);
                };
            traderRequestDeleteButton.Click += delegate
                {
                    // Does nothing while trading, with no stock row selected, or when the selected
                    // index is past the end of availableGoods.
                    if (tShop.Trading || this.traderGoods.SelectedIndex == ListBox.InvalidIndex ||
                        this.traderGoods.SelectedIndex >= this.availableGoods.Count)
                    {
                        return;
                    }
                    int requestAmount;
                    if (!int.TryParse(traderRequest.Text, out requestAmount))
                    {
                        requestAmount = 1;
                    }
                    AvailableGood good = this.availableGoods[this.traderGoods.SelectedIndex];
                    // The local stack is reduced first. Example: a stack of 6 with a request of 4
                    // leaves 2, so the row shows 2 and the box drops to 2.
                    good.mQuantity -= requestAmount;
                    if (good.mQuantity > 0)
                    {
                        this.traderGoods.SelectedItem().Quantity(good.mQuantity);
                        if (good.mQuantity < requestAmount)
                        {
                            traderRequest.Text = good.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        // The list entry is removed before the panel row. Both use the panel's
                        // SelectedIndex, which still points at the row until the row itself is
                        // removed.
                        this.availableGoods.RemoveAt(this.traderGoods.SelectedIndex);
                        this.traderGoods.RemoveAt(this.traderGoods.SelectedIndex);
                    }
                    // The removed or reduced stack is still passed on, so the stall can add
                    // requestAmount of it to OfferedItems. A result of -1 means a new offer row,
                    // and any other result is the index of an existing row.
                    int tIndex = tShop.OfferNewItem(good, requestAmount);
                    tradeButton.Enabled = tShop.CanTrade();
                    if (tIndex == -1)
                    {
                        this.traderOffer.AddGood(new AvailableGood(good, requestAmount), merchant.TradeGoods, false);
                    }
                    else
                    {
                        this.traderOffer.Items[tIndex].Quantity(tShop.OfferedItems[tIndex].mQuantity);
                    }
                    traderOfferLabel.Text = string.Format("Your Offer: {0}", tShop.YourOfferAmount);
                };
            // Resized changes merchantGoods' size, which fires this handler. The merchant box,
            // both buttons, the player's section label and the merchant offer label then follow
            // the panel's new bounds.
            this.merchantGoods.Resize += delegate
                {
                    merchantRequest.Left = this.merchantGoods.Left + this.merchantGoods.Width +
                                          this.merchantGoods.Margins.Right;
                    merchantRequest.Top = (this.merchantGoods.Height - merchantRequest.Height - 70) / 2 +
                                          this.merchantGoods.Top;
                    merchantRequestButton.Left = this.merchantGoods.Left + this.merchantGoods.Width + this.merchantGoods.Margins.Right;
                    merchantRequestButton.Top = merchantRequest.Top + merchantRequest.Height + merchantRequest.Margins.Bottom;

                    merchantRequestDeleteButton.Left = merchantRequest.Left + merchantRequest.Width -
                                                      merchantRequestDeleteButton.Width;
                    merchantRequestDeleteButton.Top = merchantRequestButton.Top;

                    traderGoodsLabel.Top = this.merchantGoods.Top + this.merchantGoods.Height +
                                          this.merchantGoods.Margins.Bottom + traderGoodsLabel.Margins.Top;


                    label2.Top = this.merchantGoods.Top + this.merchantGoods.Height +
                                          this.merchantGoods.Margins.Bottom + label2.Margins.Top;

                };
            // Same reflow for the player's side. The Trade button's Top follows the bottom of
            // traderGoods.
            this.traderGoods.Resize += delegate
                {
                    traderRequest.Left = this.traderGoods.Left + this.traderGoods.Width + this.traderGoods.Margins.Right;
                    traderRequest.Top = (this.traderGoods.Height - traderRequest.Height - 70) / 2 +
                                        this.traderGoods.Top;
                    traderRequestButton.Left = this.traderGoods.Left + this.traderGoods.Width + this.traderGoods.Margins.Right;
                    traderRequestButton.Top = traderRequest.Top + traderRequest.Height + traderRequest.Margins.Bottom;

                    traderRequestDeleteButton.Left = traderRequest.Left + traderRequest.Width -
                                                      traderRequestDeleteButton.Width;
                    traderRequestDeleteButton.Top = traderRequestButton.Top;

                    traderOfferLabel.Top = this.traderGoods.Top + this.traderGoods.Height +
                                          this.traderGoods.Margins.Bottom + traderOfferLabel.Margins.Top;

                    tradeButton.Top = this.traderGoods.Top + this.traderGoods.Height +
                                          this.traderGoods.Margins.Bottom + tradeButton.Margins.Top;
                };
            // Sizes the window so the right edge of traderOffer plus its margin fits inside the
            // client margins.
            this.Width = this.traderOffer.Left + this.traderOffer.Width + this.traderOffer.Margins.Right +
                         this.ClientMargins.Horizontal;
            // Centres the Trade button. Example: Width 800, button 100, horizontal margins 20
            // gives Left (800 - 100 - 20) / 2 = 340.
            tradeButton.Left = (this.Width - tradeButton.Width - this.ClientMargins.Horizontal) / 2;
            // On each resize, re-centres the Trade button and pins both offer labels to the right
            // edge of the client area.
            base.Resize += delegate
                {
                    tradeButton.Left = (this.Width - tradeButton.Width - this.ClientMargins.Horizontal) / 2;
                    label2.Left = this.ClientWidth - label2.Margins.Right - label2.Width;
                    traderOfferLabel.Left = this.ClientWidth - traderOfferLabel.Margins.Right - traderOfferLabel.Width;
                };
        }
        /// <summary>
        /// Recomputes the player's tradable stock from the fortress stock manager into
        /// availableGoods. It clears the list first, so it can be called again after a trade. Any
        /// panel showing the list must be rebuilt afterwards.
        /// </summary>
        private void BuildTradeGoods(MarketStall market)
        {
            this.availableGoods.Clear();
            StockManager sm = GnomanEmpire.Instance.Fortress.StockManager;
            GameDefs gm = GnomanEmpire.Instance.GameDefs;
            ItemSettings isettings = gm.ItemSettings;
            foreach (var tItemDef in gm.ItemDefs)
            {
                string tItemID = tItemDef.Key;
                // Piles, corpses and limbs are never listed.
                if (isettings.IsPile(tItemID) || tItemID == isettings.CorpseItemID ||
                    tItemID == isettings.LimbItemID)
                {
                    continue;
                }
                ItemsByQuality tItemsByQuality = sm.ItemsByQuality(tItemID);
                // No stock of this item type at all.
                if (tItemsByQuality == null)
                {
                    continue;
                }
                // Stock is grouped by quality, then by material, then as a collection of items. A
                // row is made per item type, quality, material and item value.
                foreach (var byQualityPair in tItemsByQuality.Items)
                {
                    foreach (var byMaterial in byQualityPair.Value.Items)
                    {
                        // Counts unclaimed items by their value within one item, quality and
                        // material group, so items that differ only in value get separate rows.
                        Dictionary<uint, int> itemCounts = new Dictionary<uint, int>();
                        foreach (Item item in byMaterial.Value)
                        {
                            // Claimed items are not offered as tradable stock.
                            if (item.Claimed)
                            {
                                continue;
                            }
                            uint itemVal = item.Value();
                            int itemCount;
                            if (itemCounts.TryGetValue(itemVal, out itemCount))
                            {
                                itemCounts[itemVal] = itemCount + 1;
                            }
                            else
                            {
                                itemCounts[itemVal] = 1;
                            }
                        }
                        foreach (var pair in itemCounts)
                        {
                            int quantity = pair.Value;
                            // Subtracts the first matching stall offer entry, matched on item,
                            // material, quality and fixed value. Example: 5 unclaimed items of
                            // value 12 with 3 already offered lists 2. With 5 offered, nothing is
                            // listed.
                            foreach (AvailableGood good in market.OfferedItems)
                            {
                                if (good.ItemID == tItemID && good.MaterialID == byMaterial.Key &&
                                    good.Quality == byQualityPair.Key && good.mFixedValue == pair.Key)
                                {
                                    quantity = pair.Value - good.mQuantity;
                                    break;
                                }
                            }
                            // Stacks that are fully offered, or more than fully offered, are
                            // skipped.
                            if (quantity <= 0)
                            {
                                continue;
                            }
                            this.availableGoods.Add(new AvailableGood(tItemID, byMaterial.Key, byQualityPair.Key, quantity,
                                                                pair.Key));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Splits the client area into two equal columns and two equal rows. The horizontal gap
        /// between the columns and the vertical gap between the rows are kept as they were.
        /// </summary>
        private void Resized(object sender, ResizeEventArgs e)
        {
            // Example: ClientWidth 800, right margin 4 gives right 796. With merchantGoods at Left
            // 4 and Width 200 and merchantOffer at Left 328, halfWidth is 396 and gapX is 124. The
            // goods panels become 334 wide and the offer panels start at 462 with Width 334.
            int right = this.ClientWidth - this.merchantOffer.Margins.Right;
            int halfWidth = (right - this.merchantGoods.Left) / 2;
            int gapX = this.merchantOffer.Left - (this.merchantGoods.Left + this.merchantGoods.Width);
            this.merchantGoods.Width = halfWidth - gapX / 2;
            this.traderGoods.Width = this.merchantGoods.Width;
            this.merchantOffer.Left = this.merchantGoods.Left + this.merchantGoods.Width + gapX;
            this.merchantOffer.Width = right - this.merchantOffer.Left;
            this.traderOffer.Left = this.merchantOffer.Left;
            this.traderOffer.Width = this.merchantOffer.Width;
            // The space below traderGoods from before the resize is kept for the controls under
            // it. Example: OldHeight 600, vertical margins 40 and traderGoods bottom 500 give
            // bottomSpace 60. A new ClientHeight of 700 then gives bottom 640.
            int bottomSpace = e.OldHeight - this.ClientMargins.Vertical - (this.traderGoods.Top + this.traderGoods.Height);
            int bottom = this.ClientHeight - bottomSpace;
            // Continuing the example: merchantGoods Top 30 gives halfHeight 305. A gapY of 50
            // makes each row 280 tall, with traderGoods at Top 360 ending at 640.
            int halfHeight = (bottom - this.merchantGoods.Top) / 2;
            int gapY = this.traderGoods.Top - (this.merchantGoods.Top + this.merchantGoods.Height);
            this.merchantGoods.Height = halfHeight - gapY / 2;
            this.merchantOffer.Height = this.merchantGoods.Height;
            this.traderGoods.Top = this.merchantGoods.Top + this.merchantGoods.Height + gapY;
            this.traderGoods.Height = bottom - this.traderGoods.Top;
            this.traderOffer.Top = this.traderGoods.Top;
            this.traderOffer.Height = this.traderGoods.Height;
        }
    }
}
