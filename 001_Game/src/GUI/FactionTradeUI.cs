/*
 * Shows a trade window between the player and one faction. Two rows of TradePanelUI lists carry
 * the trade: the top row holds the faction's available goods and the goods it offers, and the
 * bottom row holds the player's unclaimed stock and the player's offered items. In each row, one
 * amount box and two arrow buttons move quantities between its two lists. Each move updates the
 * FactionGoods or PlayerGoods model first, then the panel rows and the total labels. The send
 * button either recalls an on-map envoy or claims stock items for the chosen character and gives
 * that character a ForeignTradeJob. SetupPanel must run before OnActivate, because it creates the
 * character dictionary and combo box that OnActivate fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;
using EventHandler = Game.GUI.Controls.EventHandler;
using EventArgs = Game.GUI.Controls.EventArgs;

namespace Game.GUI
{
    public sealed class FactionTradeUI : TabbedWindowPanel 
    {
        /// <summary>
        /// The player's unclaimed stock, one entry per item, material, quality and value, minus
        /// what is already offered. Entry N is shown as row N of mStockGoodsUI, so every add or
        /// remove must touch both lists at the same index.
        /// </summary>
        private List<AvailableGood> mAvailableGoods;

        /// <summary>
        /// Maps a character's position among the player faction's members, sorted by key and
        /// counted from 0, to that character. Combo box entry N+1 shows key N, because entry 0 is a
        /// placeholder.
        /// </summary>
        private Dictionary<int, Character> mAmbassadorDictionary;

        /// <summary>
        /// Shows FactionGoods.OfferedGoods, with rows indexed the same as that list.
        /// </summary>
        private TradePanelUI mOfferedGoodsUI;

        private TradePanelUI mStockGoodsUI;

        /// <summary>
        /// Shows FactionGoods.AvailableGoods, with rows indexed the same as that list.
        /// </summary>
        private TradePanelUI mAvailableGoodsUI;

        /// <summary>
        /// Shows PlayerGoods.OfferedItems, with rows indexed the same as that list.
        /// </summary>
        private TradePanelUI mPlayerGoodsUI;

        private ComboBox mCharacterComboBox;

        private Faction mFaction;

        /// <summary>
        /// -Vector3.One, that is (-1,-1,-1), means no exit position has been found yet. CanTrade
        /// fills this field through FindRegionExitPosition and reuses it afterwards. The combo
        /// handler resets it so that a newly picked character gets its own exit.
        /// </summary>
        private Vector3 mExitDestination = -Vector3.One;

        /// <summary>
        /// Only stores the faction; all controls are created later in SetupPanel.
        /// </summary>
        public FactionTradeUI(Manager manager, Faction faction)
            : base(manager)
        {
            mFaction = faction;
        }

        public override void SetupPanel()
        {
            // Registered before the label-pinning Resize handler added at the end of this method.
            Resize += ResizePanel;

            // Must exist before BuildStockGoods runs, since that method clears it and then appends
            // to it.
            mAvailableGoods = new List<AvailableGood>();

            Label lb_faction = new Label(this.Manager);
            lb_faction.Init();
            lb_faction.Top = lb_faction.Margins.Top;
            lb_faction.Left = lb_faction.Margins.Left;
            lb_faction.Width = 300;
            lb_faction.Text = String.Format("Trading with {0}", mFaction.Name);

            this.Add(lb_faction);

            this.mAvailableGoodsUI = new TradePanelUI(this.Manager) ;
            this.mAvailableGoodsUI.Top = lb_faction.Top + lb_faction.Height + lb_faction.Margins.Bottom;
            this.mAvailableGoodsUI.Left = lb_faction.Left;
            // Rows are built straight from the faction's AvailableGoods list, so a row index is
            // also an index into that list.
            this.mAvailableGoodsUI.BuildItems(this.mFaction.FactionGoods.AvailableGoods, mFaction.FactionGoods, true);

            this.Add(this.mAvailableGoodsUI);

            Label lbOffering = new Label(this.Manager);
            lbOffering.Init();
            lbOffering.Top = this.mAvailableGoodsUI.Top + mAvailableGoodsUI.Height + this.mAvailableGoodsUI.Margins.Bottom + lbOffering.Margins.Top;
            // Sits to the right of the top-left list, past its margins plus 20 pixels. The Resize
            // handler at the end of this method later pins it to the right edge.
            lbOffering.Left = this.mAvailableGoodsUI.Left + mAvailableGoodsUI.Width  + mAvailableGoodsUI.Margins.Right + lbOffering.Margins.Left + 20;
            lbOffering.Width = 130;
            lbOffering.Alignment = Alignment.MiddleCenter;
            lbOffering.Text = String.Format("Offering: {0}", this.mFaction.FactionGoods.OfferAmount);

            Add(lbOffering);

            this.mOfferedGoodsUI = new TradePanelUI(this.Manager);
            mOfferedGoodsUI.Top = mAvailableGoodsUI.Top;
            mOfferedGoodsUI.Left = lbOffering.Left;
            mOfferedGoodsUI.BuildItems(this.mFaction.FactionGoods.OfferedGoods, mFaction.FactionGoods, true);

            this.Add(this.mOfferedGoodsUI);

            TextBox txt_amountOffered = new TextBox(this.Manager);
            txt_amountOffered.Init();
            txt_amountOffered.Width = 50;
            txt_amountOffered.Left = mAvailableGoodsUI.Left + mAvailableGoodsUI.Width  + mAvailableGoodsUI.Margins.Right;
            // Vertically centres the box beside the list, less 30 pixels. For example, a list 200
            // high at Top 40 with a box 20 high gives (200-20-30)/2+40 = 115.
            txt_amountOffered.Top = (mAvailableGoodsUI.Height - txt_amountOffered.Height - 30) / 2 + mAvailableGoodsUI.Top;

            // Clamps the typed amount to between 1 and the selected good's quantity. The good
            // comes from whichever top list has a selection, with the available list checked
            // first. For a quantity of 5, typing 9 becomes "5", typing 0 becomes "1", and text
            // that is not a number becomes "5". Empty text is left as it is. With no selection in
            // either list, the box is emptied.
            txt_amountOffered.TextChanged += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    AvailableGood good = null;
                    if (mAvailableGoodsUI.SelectedIndex != ListBox.InvalidIndex)
                    {
                        good = mFaction.FactionGoods.AvailableGoods[mAvailableGoodsUI.SelectedIndex];
                    }
                    else if (mOfferedGoodsUI.SelectedIndex != ListBox.InvalidIndex)
                    {
                        good = mFaction.FactionGoods.OfferedGoods[mOfferedGoodsUI.SelectedIndex];
                    }
                    else
                    {
                        txt_amountOffered.Text = "";
                        
                        return;
                    }

                    int amount;
                    if (int.TryParse(txt_amountOffered.Text, out amount))
                    {
                        if (amount < 1)
                        {
                            txt_amountOffered.Text = "1";
                        }
                        else if (amount > good.mQuantity)
                        {
                            txt_amountOffered.Text = good.mQuantity.ToString();
                        }
                    }
                    else if (txt_amountOffered.Text != "")
                    {
                        txt_amountOffered.Text = good.mQuantity.ToString();
                    }
                });

            Add(txt_amountOffered);

            // Picking a faction good clears the offered list's selection, so at most one top list
            // is selected. It also puts the row's full quantity into the box. If clearing the
            // other selection raises that list's handler, its early return on InvalidIndex stops
            // it there.
            mAvailableGoodsUI.OnSelectionChange += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (mAvailableGoodsUI.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }
                    // The amount box handler and the buttons look at the available list first, so
                    // clearing the other list keeps the box tied to the row just picked.
                    mOfferedGoodsUI.SelectedIndex = ListBox.InvalidIndex;

                    txt_amountOffered.Text = mFaction.FactionGoods.AvailableGoods[mAvailableGoodsUI.SelectedIndex].mQuantity.ToString();
                });

            // Mirror of the handler above for the offered list: it clears the available list's
            // selection and shows the full quantity of the offered row.
            mOfferedGoodsUI.OnSelectionChange += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (mOfferedGoodsUI.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }
                    mAvailableGoodsUI.SelectedIndex = ListBox.InvalidIndex;

                    txt_amountOffered.Text = mFaction.FactionGoods.OfferedGoods[mOfferedGoodsUI.SelectedIndex].mQuantity.ToString();
                });

            Button btn_offer = new Button(this.Manager);
            btn_offer.Init();
            btn_offer.Glyph = new Glyph(Manager.Skin.Images["btn:Up:Right"].Resource);
            btn_offer.Glyph.SizeMode = SizeMode.Centered;
            btn_offer.Height = 25;
            btn_offer.Width = 25;
            // Left-aligned with the amount box and placed just under it.
            btn_offer.Left = mAvailableGoodsUI.Left + mAvailableGoodsUI.Width  + mAvailableGoodsUI.Margins.Right;
            btn_offer.Top = txt_amountOffered.Top + txt_amountOffered.Height + txt_amountOffered.Margins.Bottom;

            Add(btn_offer);

            Button btn_retract = new Button(this.Manager);
            btn_retract.Init();
            btn_retract.Glyph = new Glyph(Manager.Skin.Images["btn:Down:Left"].Resource);
            btn_retract.Glyph.SizeMode = SizeMode.Centered;
            btn_retract.Height = 25;
            btn_retract.Width = 25;
            // Right-aligned with the amount box. With a box 50 wide and a button 25 wide, the
            // button starts 25 pixels into the box.
            btn_retract.Left = txt_amountOffered.Left + txt_amountOffered.Width - btn_retract.Width;
            btn_retract.Top = btn_offer.Top;

            Add(btn_retract);

            Label lb_character_select = new Label(this.Manager);
            lb_character_select.Init();
            lb_character_select.Top = mOfferedGoodsUI.Top + mOfferedGoodsUI.Height + mOfferedGoodsUI.Margins.Bottom + lb_character_select.Margins.Top;
            lb_character_select.Left = lb_character_select.Margins.Left;
            lb_character_select.Width = 100;
            lb_character_select.Text = "Character:";

            Add(lb_character_select);

            // Before the stock is counted, the player's offered items are checked against the
            // faction goods at the position of the envoy, or of the ambassador if there is no
            // envoy. An envoy's own claimed items are passed along when its job is a
            // ForeignTradeJob. No check is made while the envoy is off the map.
            if (mFaction.PlayerEnvoy != null)
            {
                List<Item> claimedComponents = null;

                if (mFaction.PlayerEnvoy.Job is ForeignTradeJob)
                {
                    claimedComponents = mFaction.PlayerEnvoy.Job.ClaimedComponents;
                }

                if (mFaction.PlayerEnvoy.IsOffMap == false)
                {
                    mFaction.PlayerGoods.CheckOfferedItems(mFaction.PlayerEnvoy.Position, mFaction.FactionGoods, claimedComponents);
                }
            }
            else if (mFaction.Ambassador != null)
            {
                mFaction.PlayerGoods.CheckOfferedItems(mFaction.Ambassador.Position, mFaction.FactionGoods, null);
            }

            // Runs before mStockGoodsUI is built, so the stock rows start from a fresh count that
            // already subtracts the offered items.
            BuildStockGoods(mFaction.PlayerGoods);
          
            mStockGoodsUI = new TradePanelUI(this.Manager);
            mStockGoodsUI.Top = lb_character_select.Top + lb_character_select.Height + lb_character_select.Margins.Bottom;
            mStockGoodsUI.Left = lb_character_select.Left;
            // Built from mAvailableGoods itself, so the list entries and the panel rows share one
            // index order.
            mStockGoodsUI.BuildItems(this.mAvailableGoods, mFaction.FactionGoods, true);

            Add(mStockGoodsUI);

            Label lbStockOffering = new Label(this.Manager);
            lbStockOffering.Init();
            lbStockOffering.Top = this.mStockGoodsUI.Top + mStockGoodsUI.Height + this.mStockGoodsUI.Margins.Bottom + lbStockOffering.Margins.Top;
            lbStockOffering.Left = this.mStockGoodsUI.Left + mStockGoodsUI.Width + mStockGoodsUI.Margins.Right + lbStockOffering.Margins.Left + 20;
            lbStockOffering.Width = 130;
            lbStockOffering.Alignment = Alignment.MiddleCenter;
            lbStockOffering.Text = String.Format("Requesting: {0}", this.mFaction.PlayerGoods.YourOfferAmount);

            Add(lbStockOffering);

            mPlayerGoodsUI = new TradePanelUI(this.Manager);
            mPlayerGoodsUI.Top = mStockGoodsUI.Top;
            mPlayerGoodsUI.Left = lbStockOffering.Left;
            // Rows mirror PlayerGoods.OfferedItems by index.
            mPlayerGoodsUI.BuildItems(mFaction.PlayerGoods.OfferedItems, mFaction.FactionGoods, true);

            this.Add(mPlayerGoodsUI);

            TextBox txt_amountOffered_player = new TextBox(this.Manager);
            txt_amountOffered_player.Init();
            txt_amountOffered_player.Width = 50;
            txt_amountOffered_player.Left = mStockGoodsUI.Left + mStockGoodsUI.Width + mStockGoodsUI.Margins.Right;
            // Same centring formula as the top-row amount box, measured against the stock list.
            txt_amountOffered_player.Top = (mStockGoodsUI.Height - txt_amountOffered_player.Height - 30) / 2 + mStockGoodsUI.Top;

            // Same clamp as the top row, for the stock list and the player's offered list. Here
            // the box is emptied only when it holds text, which avoids setting Text when nothing
            // would change.
            txt_amountOffered_player.TextChanged += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    AvailableGood good = null;
                    if (mStockGoodsUI.SelectedIndex != ListBox.InvalidIndex)
                    {
                        good = mAvailableGoods[mStockGoodsUI.SelectedIndex];
                    }
                    else if (mPlayerGoodsUI.SelectedIndex != ListBox.InvalidIndex)
                    {
                        good = mFaction.PlayerGoods.OfferedItems[mPlayerGoodsUI.SelectedIndex];
                    }
                    else
                    {
                        if (txt_amountOffered_player.Text != "")
                            txt_amountOffered_player.Text = "";

                        return;
                    }

                    int amount;
                    if (int.TryParse(txt_amountOffered_player.Text, out amount))
                    {
                        if (amount < 1)
                        {
                            txt_amountOffered_player.Text = "1";
                        }
                        else if (amount > good.mQuantity)
                        {
                            txt_amountOffered_player.Text = good.mQuantity.ToString();
                        }
                    }
                    else if (txt_amountOffered_player.Text != "")
                    {
                        txt_amountOffered_player.Text = good.mQuantity.ToString();
                    }
                });

            Add(txt_amountOffered_player);

            // Selecting a stock row clears the player's offered selection and fills the box with
            // that row's full quantity.
            this.mStockGoodsUI.OnSelectionChange += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (mStockGoodsUI.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }

                    mPlayerGoodsUI.SelectedIndex = ListBox.InvalidIndex;

                    txt_amountOffered_player.Text = mAvailableGoods[mStockGoodsUI.SelectedIndex].mQuantity.ToString();
                });


            // Mirror for the player's offered list: it clears the stock selection and shows the
            // offered row's quantity.
            this.mPlayerGoodsUI.OnSelectionChange += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (mPlayerGoodsUI.SelectedIndex == ListBox.InvalidIndex)
                    {
                        return;
                    }

                    mStockGoodsUI.SelectedIndex = ListBox.InvalidIndex;

                    txt_amountOffered_player.Text = mFaction.PlayerGoods.OfferedItems[mPlayerGoodsUI.SelectedIndex].mQuantity.ToString();

                });

            Button btn_offer_player = new Button(this.Manager);
            btn_offer_player.Init();
            btn_offer_player.Glyph = new Glyph(Manager.Skin.Images["btn:Up:Right"].Resource);
            btn_offer_player.Glyph.SizeMode = SizeMode.Centered;
            btn_offer_player.Height = 25;
            btn_offer_player.Width = 25;
            btn_offer_player.Left = mStockGoodsUI.Left + mStockGoodsUI.Width  + mStockGoodsUI.Margins.Right;
            btn_offer_player.Top = txt_amountOffered_player.Top + txt_amountOffered_player.Height + txt_amountOffered_player.Margins.Bottom;

            Add(btn_offer_player);

            Button btn_retract_player = new Button(this.Manager);
            btn_retract_player.Init();
            btn_retract_player.Glyph = new Glyph(Manager.Skin.Images["btn:Down:Left"].Resource);
            btn_retract_player.Glyph.SizeMode = SizeMode.Centered;
            btn_retract_player.Height = 25;
            btn_retract_player.Width = 25;
            btn_retract_player.Left = txt_amountOffered_player.Left + txt_amountOffered_player.Width - btn_retract_player.Width;
            btn_retract_player.Top = btn_offer_player.Top;

            Add(btn_retract_player);

            Button btn_send_ambassador = new Button(this.Manager);
            btn_send_ambassador.Init();
            btn_send_ambassador.Width = 100;
            btn_send_ambassador.Top = mStockGoodsUI.Top + mStockGoodsUI.Height + mStockGoodsUI.Margins.Bottom + btn_send_ambassador.Margins.Top;
            btn_send_ambassador.Left = mStockGoodsUI.Left;

            // This button has two uses. If an envoy is on the map, it recalls the envoy and resets
            // the lists. Otherwise it claims the offered stock items for the selected character
            // and sends that character out. CanTrade gates both branches, and it also caches the
            // exit position that the send branch uses.
            btn_send_ambassador.Click += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (!CanTrade())
                    {
                        return;
                    }

                    // Recall branch. It cancels the envoy's job, empties every list except the
                    // faction's available goods, recounts the stock, refreshes both totals and
                    // turns the arrow buttons back on.
                    if (mFaction.PlayerEnvoy != null && !mFaction.PlayerEnvoy.IsOffMap)
                    {
                        mFaction.PlayerEnvoy.CancelJob(null);

                        // The lists are cleared before BuildStockGoods rebuilds
                        // mAvailableGoods, so the stock rows and their indices line up again.
                        mOfferedGoodsUI.RemoveAllGoods();
                        mPlayerGoodsUI.RemoveAllGoods();
                        mStockGoodsUI.RemoveAllGoods();

                        BuildStockGoods(mFaction.PlayerGoods);
                        mStockGoodsUI.BuildItems(this.mAvailableGoods, mFaction.FactionGoods, true);

                        lbOffering.Text = String.Format("Offering: {0}", this.mFaction.FactionGoods.OfferAmount);
                        lbStockOffering.Text = String.Format("Requesting: {0}", this.mFaction.PlayerGoods.YourOfferAmount);

                        btn_send_ambassador.Text = "Send Envoy";
                        btn_send_ambassador.Enabled = true;

                        btn_offer.Enabled = true;
                        btn_retract.Enabled = true;
                        btn_offer_player.Enabled = true;
                        btn_retract_player.Enabled = true;

                        return;
                    }

                    // Combo index 0 is the placeholder entry added by BuildCharacterList, so
                    // list index N maps to dictionary key N-1. CanTrade above has already rejected
                    // 0 and -1.
                    Character envoy = mAmbassadorDictionary[mCharacterComboBox.ItemIndex - 1];
                    // mExitDestination is not the sentinel here, because CanTrade returned true
                    // only after storing a found exit position.
                    ForeignTradeJob job = new ForeignTradeJob(mExitDestination, new ForeignTradeJobData(mFaction.ID));

                    StockManager stocks = GnomanEmpire.Instance.Fortress.StockManager;

                    // For each offered item, takes mQuantity unclaimed items of its item, quality
                    // and material from the fortress stock, in list order.
                    foreach (AvailableGood good in mFaction.PlayerGoods.OfferedItems)
                    {
                        ItemsByQuality iQuality = stocks.ItemsByQuality(good.ItemID);
                        // The second argument is false. The result is keyed by material ID, which
                        // selects the item list below.
                        Dictionary<string, List<Item>> iMaterials = iQuality.ItemsOfQuality(good.Quality, false).Items;

                        // Kept outside the loop, so each claim resumes the scan where the previous
                        // one stopped instead of starting from the front of the list.
                        int itemIndex = 0;
                        for (int i = 0; i < good.mQuantity; ++i)
                        {
                            Item item = iMaterials[good.MaterialID][itemIndex];
                            while (item.Claimed)
                            {
                                // Advances past claimed items; this relies on the stock list
                                // holding at least mQuantity unclaimed items of this material,
                                // which BuildStockGoods counted when building the stock list.
                                item = iMaterials[good.MaterialID][++itemIndex];
                            }

                            // A container is emptied of its contents before it is claimed.
                            if (item is StorageContainer)
                            {
                                (item as StorageContainer).DropAllItems();
                            }

                            item.Claim(envoy);
                            // These items are recorded on the job. SetupPanel passes them to
                            // CheckOfferedItems when the window is built while this job is active.
                            job.ClaimedComponents.Add(item);
                        }
                    }

                    envoy.TakeJob(job);
                    // From now on IsEnvoyOffMap follows this character, and while it is on the map
                    // the next click takes the recall branch.
                    mFaction.PlayerEnvoy = envoy;

                    btn_send_ambassador.Text = "Recall Envoy";

                    // The quantities are fixed once the envoy is sent, so the arrow buttons are
                    // locked.
                    btn_offer.Enabled = false;
                    btn_retract.Enabled = false;
                    btn_offer_player.Enabled = false;
                    btn_retract_player.Enabled = false;
                });

            Add(btn_send_ambassador);

            // Created empty here and filled by BuildCharacterList each time the panel is
            // activated.
            mAmbassadorDictionary = new Dictionary<int, Character>();

            mCharacterComboBox = new ComboBox(this.Manager);
            mCharacterComboBox.Init();
            mCharacterComboBox.Width = 200;
            mCharacterComboBox.ListBox.Width = 200;
            mCharacterComboBox.MaxItems = 10;
            mCharacterComboBox.Top = btn_send_ambassador.Top;
            // Placed to the right of the send button, on the same row.
            mCharacterComboBox.Left = btn_send_ambassador.Left + btn_send_ambassador.Width + btn_send_ambassador.Margins.Right + mCharacterComboBox.Margins.Left;

            Add(mCharacterComboBox);

            // IsEnvoyOffMap is true only while the envoy is off the map; the button is then locked
            // until the envoy returns.
            if (IsEnvoyOffMap())
            {
                btn_send_ambassador.Text = "Envoy Away";
                btn_send_ambassador.Enabled = false;
            }
            else if (mFaction.PlayerEnvoy == null)
            {
                btn_send_ambassador.Text = "Send Envoy";
                btn_send_ambassador.Enabled = CanTrade();
            }
            else
            {
                btn_send_ambassador.Text = "Recall Envoy";
                btn_send_ambassador.Enabled = true;
            }

            // Picking the placeholder disables sending. Picking a character clears the cached exit
            // so that CanTrade searches again for this character. Sending also stays disabled
            // while an envoy is off the map. The arrow buttons are enabled only when no envoy is
            // assigned.
            mCharacterComboBox.ItemIndexChanged += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (mCharacterComboBox.ItemIndex == 0)
                    {
                        btn_send_ambassador.Enabled = false;
                        return;
                    }

                    mExitDestination = -Vector3.One;

                    btn_send_ambassador.Enabled = CanTrade() && IsEnvoyOffMap() == false;

                    btn_offer.Enabled = mFaction.PlayerEnvoy == null;
                    btn_retract.Enabled = mFaction.PlayerEnvoy == null;
                    btn_offer_player.Enabled = mFaction.PlayerEnvoy == null;
                    btn_retract_player.Enabled = mFaction.PlayerEnvoy == null;
                });

            // Keeps the bottom row's amount box, arrow buttons, total label, send button and combo
            // box attached to the stock list when ResizePanel changes its size or position.
            mStockGoodsUI.Resize += new ResizeEventHandler(
                delegate(object sender, ResizeEventArgs e)
                {
                    txt_amountOffered_player.Left = mStockGoodsUI.Left + mStockGoodsUI.Width  + mStockGoodsUI.Margins.Right;
                    txt_amountOffered_player.Top = (mStockGoodsUI.Height - txt_amountOffered_player.Height - 30) / 2 + mStockGoodsUI.Top;

                    btn_offer_player.Left = mStockGoodsUI.Left + mStockGoodsUI.Width  + mStockGoodsUI.Margins.Right;
                    btn_offer_player.Top = txt_amountOffered_player.Top + txt_amountOffered_player.Height + txt_amountOffered_player.Margins.Bottom;
                    btn_retract_player.Left = txt_amountOffered_player.Left + txt_amountOffered_player.Width - btn_retract_player.Width;
                    btn_retract_player.Top = btn_offer_player.Top;

                    lbStockOffering.Top = mStockGoodsUI.Top + mStockGoodsUI.Height + mStockGoodsUI.Margins.Bottom + lbStockOffering.Margins.Top;

                    btn_send_ambassador.Top = mStockGoodsUI.Top + mStockGoodsUI.Height + mStockGoodsUI.Margins.Bottom + btn_send_ambassador.Margins.Top;

                    this.mCharacterComboBox.Top = mStockGoodsUI.Top + mStockGoodsUI.Height + mStockGoodsUI.Margins.Bottom + btn_send_ambassador.Margins.Top;
                });

            // Keeps the top row's amount box, arrow buttons, character label and total label
            // attached to the faction's available list.
            mAvailableGoodsUI.Resize += new ResizeEventHandler(
                delegate(object sender, ResizeEventArgs e)
                {
                    txt_amountOffered.Left = mAvailableGoodsUI.Left + mAvailableGoodsUI.Width  + mAvailableGoodsUI.Margins.Right;
                    txt_amountOffered.Top = (mAvailableGoodsUI.Height - txt_amountOffered.Height - 30) / 2 + mAvailableGoodsUI.Top;

                    btn_offer.Left = mAvailableGoodsUI.Left + mAvailableGoodsUI.Width  + mAvailableGoodsUI.Margins.Right;
                    btn_offer.Top = txt_amountOffered.Top + txt_amountOffered.Height + txt_amountOffered.Margins.Bottom;
                    btn_retract.Left = txt_amountOffered.Left + txt_amountOffered.Width - btn_retract.Width;
                    btn_retract.Top = btn_offer.Top;

                    lb_character_select.Top = this.mAvailableGoodsUI.Top + mAvailableGoodsUI.Height + this.mAvailableGoodsUI.Margins.Bottom + lb_character_select.Margins.Top;

                    lbOffering.Top = this.mAvailableGoodsUI.Top + mAvailableGoodsUI.Height + this.mAvailableGoodsUI.Margins.Bottom + lbOffering.Margins.Top;
                });

            // Moves amount units of the selected faction good into the faction's offered goods
            // through OfferGood. It returns early when the envoy is away or when the selection is
            // missing or past the model's count. An amount that does not parse falls back to 1.
            btn_retract.Click += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (IsEnvoyOffMap() || mAvailableGoodsUI.SelectedIndex == ListBox.InvalidIndex || mAvailableGoodsUI.SelectedIndex >= this.mFaction.FactionGoods.AvailableGoods.Count)
                    {
                        return;
                    }

                    AvailableGood good = this.mFaction.FactionGoods.AvailableGoods[mAvailableGoodsUI.SelectedIndex];

                    int amount;
                    if (!int.TryParse(txt_amountOffered.Text, out amount)) amount = 1;

                    // The code treats a non-negative result as the index of an existing offered
                    // row that gained the amount, and a negative result as needing a new row.
                    int retractedIndex = this.mFaction.FactionGoods.OfferGood(mAvailableGoodsUI.SelectedIndex, amount);

                    btn_send_ambassador.Enabled = CanTrade();

                    // mQuantity is read after the call to decide between updating and removing the
                    // row. For example, with 5 units, moving 2 leaves the row at 3, while moving 5
                    // removes the row.
                    if (good.mQuantity > 0)
                    {
                        this.mAvailableGoodsUI.SelectedItem().Quantity(good.mQuantity);

                        // If the box asks for more than is left, it is lowered to the remainder.
                        if (good.mQuantity < amount)
                        {
                            txt_amountOffered.Text = good.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        this.mAvailableGoodsUI.RemoveAt(mAvailableGoodsUI.SelectedIndex);
                    }

                    if (retractedIndex >= 0)
                    {
                        AvailableGood newGood = this.mFaction.FactionGoods.OfferedGoods[retractedIndex];
                        this.mOfferedGoodsUI.Items[retractedIndex].Quantity(newGood.mQuantity);
                    }
                    else
                    {
                        // Adds a new offered row that copies the good with only the moved amount.
                        this.mOfferedGoodsUI.AddGood(new AvailableGood(good, amount), mFaction.FactionGoods, true);
                    }

                    lbOffering.Text = String.Format("Offering: {0}", this.mFaction.FactionGoods.OfferAmount);
                });

            // Reverse of the handler above: moves amount units of the selected offered good back
            // to the faction's available goods through RetractGood. It uses the same guards, the
            // same fallback to 1 and the same meaning of the returned index.
            btn_offer.Click += new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (IsEnvoyOffMap() || mOfferedGoodsUI.SelectedIndex == ListBox.InvalidIndex || mOfferedGoodsUI.SelectedIndex >= this.mFaction.FactionGoods.OfferedGoods.Count)
                    {
                        return;
                    }

                    AvailableGood good = this.mFaction.FactionGoods.OfferedGoods[mOfferedGoodsUI.SelectedIndex];

                    int amount;
                    if (!int.TryParse(txt_amountOffered.Text, out amount)) amount = 1;

                    int retractedIndex = this.mFaction.FactionGoods.RetractGood(mOfferedGoodsUI.SelectedIndex, amount);

                    btn_send_ambassador.Enabled = CanTrade();

                    if (good.mQuantity > 0)
                    {
                        this.mOfferedGoodsUI.SelectedItem().Quantity(good.mQuantity);

                        if (good.mQuantity < amount)
                        {
                            txt_amountOffered.Text = good.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        this.mOfferedGoodsUI.RemoveAt(mOfferedGoodsUI.SelectedIndex);
                    }

                    if (retractedIndex >= 0)
                    {
                        AvailableGood newGood = this.mFaction.FactionGoods.AvailableGoods[retractedIndex];
                        this.mAvailableGoodsUI.Items[retractedIndex].Quantity(newGood.mQuantity);
                    }
                    else
                    {
                        this.mAvailableGoodsUI.AddGood(new AvailableGood(good, amount), mFaction.FactionGoods, true);
                    }

                    lbOffering.Text = String.Format("Offering: {0}", this.mFaction.FactionGoods.OfferAmount);
                });

            // Returns amount units from the player's offered items to the stock list. RemoveItem
            // returns the count left in the offered row, and that count decides whether the row is
            // updated or removed.
            btn_offer_player.Click +=new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (IsEnvoyOffMap() || mPlayerGoodsUI.SelectedIndex == ListBox.InvalidIndex || mPlayerGoodsUI.SelectedIndex >= this.mFaction.PlayerGoods.OfferedItems.Count)
                    {
                        return;
                    }

                    int amount;
                    if (!int.TryParse(txt_amountOffered_player.Text, out amount)) amount = 1;

                    AvailableGood good = this.mFaction.PlayerGoods.OfferedItems[mPlayerGoodsUI.SelectedIndex];

                    int remaining = this.mFaction.PlayerGoods.RemoveItem(mPlayerGoodsUI.SelectedIndex, this.mFaction.FactionGoods, amount);

                    btn_send_ambassador.Enabled = CanTrade();

                    lbStockOffering.Text = String.Format("Requesting: {0}", this.mFaction.PlayerGoods.YourOfferAmount);

                    if (remaining > 0)
                    {
                        // The displayed quantity is read from the good object, while the returned
                        // count decides the branch.
                        this.mPlayerGoodsUI.SelectedItem().Quantity(good.mQuantity);

                        if (good.mQuantity < amount)
                        {
                            txt_amountOffered_player.Text = good.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        this.mPlayerGoodsUI.RemoveAt(mPlayerGoodsUI.SelectedIndex);
                    }

                    // Finds the stock entry that Equals the returned good and adds the amount to
                    // it. For example, stock 2 plus 3 returned shows 5.
                    for (int i = 0; i < this.mAvailableGoods.Count; ++i)
                    {
                        if (this.mAvailableGoods[i].Equals(good))
                        {
                            AvailableGood stockGood = this.mAvailableGoods[i];
                            stockGood.mQuantity += amount;
                            this.mStockGoodsUI.Items[i].Quantity(stockGood.mQuantity);

                            return;
                        }
                    }

                    // With no matching stock entry, the good is appended to mAvailableGoods and to
                    // the panel together, so their indices stay aligned.
                    AvailableGood returnedGood = new AvailableGood(good, amount);
                    this.mAvailableGoods.Add(returnedGood);
                    this.mStockGoodsUI.AddGood(returnedGood, mFaction.FactionGoods, true);
                });

            // Moves amount units from the selected stock row into the player's offered items. The
            // stock entry is reduced first, then OfferNewItem returns -1 when a new offered row is
            // needed, or otherwise the index of the row that grew.
            btn_retract_player.Click +=new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (IsEnvoyOffMap() || mStockGoodsUI.SelectedIndex == ListBox.InvalidIndex || mStockGoodsUI.SelectedIndex >= this.mAvailableGoods.Count)
                    {
                        return;
                    }

                    int amount;
                    if (!int.TryParse(txt_amountOffered_player.Text, out amount)) amount = 1;

                    AvailableGood good = this.mAvailableGoods[mStockGoodsUI.SelectedIndex];
                    good.mQuantity -= amount;

                    if (good.mQuantity > 0)
                    {
                        this.mStockGoodsUI.SelectedItem().Quantity(good.mQuantity);

                        if (good.mQuantity < amount)
                        {
                            txt_amountOffered_player.Text = good.mQuantity.ToString();
                        }
                    }
                    else
                    {
                        // The list entry is removed while the panel's SelectedIndex still points
                        // at the row. Removing the panel row can change that selection.
                        this.mAvailableGoods.RemoveAt(mStockGoodsUI.SelectedIndex);
                        this.mStockGoodsUI.RemoveAt(mStockGoodsUI.SelectedIndex);
                    }

                    int retractedIndex = this.mFaction.PlayerGoods.OfferNewItem(good, this.mFaction.FactionGoods, amount);

                    btn_send_ambassador.Enabled = CanTrade();

                    if (retractedIndex == -1)
                    {
                        // The new row copies the good with only the moved amount, even after the
                        // good's stock quantity has reached zero.
                        this.mPlayerGoodsUI.AddGood(new AvailableGood(good, amount), mFaction.FactionGoods, true);
                    }
                    else
                    {
                        this.mPlayerGoodsUI.Items[retractedIndex].Quantity(mFaction.PlayerGoods.OfferedItems[retractedIndex].mQuantity);
                    }
                    lbStockOffering.Text = String.Format("Requesting: {0}", this.mFaction.PlayerGoods.YourOfferAmount);
                });

            // The initial width reaches the right edge of the player's offered list plus its
            // margin and the client margins.
            Width = mPlayerGoodsUI.Left + mPlayerGoodsUI.Width  + mPlayerGoodsUI.Margins.Right + ClientMargins.Horizontal;

            // Pins both total labels to the right edge: Left = ClientWidth - right margin - width.
            Resize += new ResizeEventHandler(
                delegate(object sender, ResizeEventArgs e)
                {
                    lbOffering.Left = ClientWidth - lbOffering.Margins.Right - lbOffering.Width;
                    lbStockOffering.Left = ClientWidth - lbStockOffering.Margins.Right - lbStockOffering.Width;
                });
        }
            
        /// <summary>
        /// Splits the client area into two columns and two rows. It keeps the current horizontal
        /// gap between the columns, the vertical gap between the rows and the empty space below the
        /// bottom row. The right-hand lists take whatever width and height the left-hand lists
        /// leave.
        /// </summary>
        void ResizePanel(object sender, ResizeEventArgs e)
        {
            int clientWidth = this.ClientWidth - this.mOfferedGoodsUI.Margins.Right;

            // Example: a clientWidth of 600 with the left list at 10 gives (600-10)/2 = 295. A gap
            // of 60 then makes the left list 265 wide, and the right list starts at 10+265+60 =
            // 335 with width 600-335 = 265.
            int usableWidth = (clientWidth - this.mAvailableGoodsUI.Left) / 2;
            int hSpacer = this.mOfferedGoodsUI.Left - ( this.mAvailableGoodsUI.Left + this.mAvailableGoodsUI.Width);
            this.mAvailableGoodsUI.Width = usableWidth - hSpacer / 2;
            this.mStockGoodsUI.Width = this.mAvailableGoodsUI.Width;

            this.mOfferedGoodsUI.Left = this.mAvailableGoodsUI.Left + this.mAvailableGoodsUI.Width + hSpacer;
            this.mOfferedGoodsUI.Width = clientWidth - this.mOfferedGoodsUI.Left;

            this.mPlayerGoodsUI.Left = this.mOfferedGoodsUI.Left;
            this.mPlayerGoodsUI.Width = this.mOfferedGoodsUI.Width;

            // Measured against e.OldHeight, so the space under the bottom row before the resize
            // stays the same. For example, an old height of 500, vertical margins of 20 and a
            // stock list bottom at 440 give 40.
            int bottomMargin = e.OldHeight - this.ClientMargins.Vertical - ( this.mStockGoodsUI.Top + this.mStockGoodsUI.Height);
            int clientHeight = this.ClientHeight - bottomMargin;

            int usableHeight = (clientHeight - this.mAvailableGoodsUI.Top ) / 2;
            int vSpacer = this.mStockGoodsUI.Top - ( this.mAvailableGoodsUI.Top + this.mAvailableGoodsUI.Height);
            // The same halving as for width. With a clientHeight of 500, a top at 40 and a gap of
            // 30, usableHeight is 230 and each top list becomes 215 high.
            this.mAvailableGoodsUI.Height = usableHeight - vSpacer / 2;
            this.mOfferedGoodsUI.Height = this.mAvailableGoodsUI.Height;

            this.mStockGoodsUI.Top = this.mAvailableGoodsUI.Top + this.mAvailableGoodsUI.Height + vSpacer;
            this.mStockGoodsUI.Height = clientHeight - this.mStockGoodsUI.Top;

            this.mPlayerGoodsUI.Top = this.mStockGoodsUI.Top;
            this.mPlayerGoodsUI.Height = this.mStockGoodsUI.Height;
    }

        /// <summary>
        /// Rebuilds the character list on every activation, then selects the current envoy's entry,
        /// or the placeholder when there is no envoy. The combo box stays enabled only while the
        /// envoy is off the map.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            this.BuildCharacterList();

            if (this.mFaction.PlayerEnvoy != null)
            {
                // Keys run 0..Count-1 because BuildCharacterList assigns them in sequence, so i
                // can index the dictionary directly.
                for (int i = 0; i < this.mAmbassadorDictionary.Count; ++i)
                {
                    if (this.mAmbassadorDictionary[i] == this.mFaction.PlayerEnvoy)
                    {
                        // Key i is shown at combo index i+1 because of the placeholder at index 0.
                        this.mCharacterComboBox.ItemIndex = i + 1;
                        this.mCharacterComboBox.Enabled = this.IsEnvoyOffMap() == true;

                        return;
                    }
                }
            }
            else
            {
                this.mCharacterComboBox.ItemIndex = 0;
            }
        }

        /// <summary>
        /// Returns false when no envoy is assigned, so the guards that use it pass before any envoy
        /// has been sent.
        /// </summary>
        private bool IsEnvoyOffMap()
        {
            if (mFaction.PlayerEnvoy != null)
            {
                return mFaction.PlayerEnvoy.IsOffMap;
            }

            return false;
        }

        /// <summary>
        /// Succeeds only when the faction accepts a merchant, a real character is selected, and an
        /// exit position exists for that character. The first successful lookup is cached in
        /// mExitDestination, and later calls return true without searching again until the combo
        /// handler resets the cache.
        /// </summary>
        private bool CanTrade()
        {
            if( mFaction.CanSendMerchant() )
            {
                if( mCharacterComboBox.ItemIndex != 0 && mCharacterComboBox.ItemIndex != ListBox.InvalidIndex )
                {
                    if( mExitDestination != -Vector3.One )
                        return true;
                    else
                    {
                        Character currEnvoy = mAmbassadorDictionary[ mCharacterComboBox.ItemIndex - 1 ];
                        mExitDestination = mFaction.FindRegionExitPosition( currEnvoy );
                        if( mExitDestination == -Vector3.One )
                            return false;
                        else
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds mAvailableGoods from the fortress stock. It walks every item definition except
        /// piles, corpses and limbs, then each quality and material, and counts the unclaimed items
        /// grouped by Value(). Each group's count is reduced by the matching offered quantity, and
        /// only positive results are kept. For example, 4 items at value 10, 1 at value 12, and 3
        /// offered at value 10 give entries of 1 at value 10 and 1 at value 12.
        /// </summary>
        private void BuildStockGoods(MarketStallGoods playerGoods)
        {
            mAvailableGoods.Clear();

            StockManager stocks = GnomanEmpire.Instance.Fortress.StockManager;

            GameDefs gameDef = GnomanEmpire.Instance.GameDefs;
            ItemSettings itemSettings = gameDef.ItemSettings;

            // stage one: discover the unclaimed items in the player stockpile
            foreach (KeyValuePair<string, GameLibrary.ItemDef> itemIds in gameDef.ItemDefs)
            {
                string itemId = itemIds.Key;

                if (itemSettings.IsPile(itemId) ||
                    itemSettings.CorpseItemID == itemId ||
                    itemSettings.LimbItemID == itemId)
                {
                    continue; 
                }
                                
                ItemsByQuality iQuality = stocks.ItemsByQuality(itemId);

                // Items with no stock entry are skipped.
                if (iQuality == null)
                    continue;

                foreach (KeyValuePair<GameLibrary.ItemQuality, ItemsByMaterial> iQual in iQuality.Items)
                {
                    foreach (KeyValuePair<string, List<Item>> iMaterials in iQual.Value.Items)
                    {
                        // A new dictionary is made for each material list, so counts from
                        // different materials or qualities never merge.
                        Dictionary<uint, int> itemTrades = new Dictionary<uint, int>();

                        foreach (Item itemcomp in iMaterials.Value)
                        {
                            if (itemcomp.Claimed == true)
                            {
                                continue;
                            }
                            uint fixedValue = itemcomp.Value();

                            int itemCount = 0;
                            if (itemTrades.TryGetValue(fixedValue, out itemCount))
                                itemTrades[fixedValue]=itemCount+ 1;
                            else
                                itemTrades[fixedValue] = 1;
                        }

                        foreach (KeyValuePair<uint, int> kvp in itemTrades)
                        {
                            int count = kvp.Value;

                            // The first offered item matching all four keys is subtracted, after
                            // which the search stops.
                            foreach (AvailableGood good in playerGoods.OfferedItems)
                            {
                                if (good.ItemID == itemId && good.MaterialID == iMaterials.Key && good.Quality == iQual.Key && good.mFixedValue == kvp.Key)
                                {
                                    count = kvp.Value - good.mQuantity;
                                    break;
                                }
                            }

                            if (count > 0)
                            {
                                AvailableGood good = new AvailableGood(
                                    itemId,
                                    iMaterials.Key,
                                    iQual.Key,
                                    count,
                                    kvp.Key);

                                this.mAvailableGoods.Add(good);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Puts a placeholder at combo index 0, then adds the player faction's members in ascending
        /// key order. Dictionary key i is shown at combo index i+1, which CanTrade, the send button
        /// and OnActivate rely on.
        /// </summary>
        private void BuildCharacterList()
        {
            mAmbassadorDictionary.Clear();

            this.mCharacterComboBox.Items.Clear();
            this.mCharacterComboBox.Items.Add("Is my character loader present?");

            int i = 0;

            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            foreach (KeyValuePair<uint, Character> kvp in from kvp in playerFaction.Members orderby kvp.Key ascending select kvp)
            {
                this.mAmbassadorDictionary[i++] = kvp.Value;
                this.mCharacterComboBox.Items.Add(new Game.GUI.Controls.ListItem(kvp.Value.NameAndTitle(), ""));
            }
        }

        /// <summary>
        /// Rewrites the shown names from index 1 onwards. The counter advances only for members
        /// without a squad, so the Nth squadless member in key order is written to row N.
        /// </summary>
        private void UpdateCharacterList()
        {
            // Only runs after BuildCharacterList has filled the list; starting at 1 skips the
            // placeholder.
            if (mCharacterComboBox.Items.Count == 0)
            {
                return;
            }

            int i = 1;

            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            foreach (KeyValuePair<uint, Character> kvp in from kvp in playerFaction.Members orderby kvp.Key ascending select kvp)
            {
                if (kvp.Value.Squad == null)
                {
                    this.mCharacterComboBox.Items[i++] = new Game.GUI.Controls.ListItem(kvp.Value.NameAndTitle(), "");
                }
            }
        }
    }
}
