/*
 * Builds a scrollable list of trade rows, each showing a quantity, a good's name and a price, and
 * tracks at most one selected row. TradePanelUI stacks TradeItemUI rows top to bottom as goods are
 * added and wires each row's click to set the selected index. Selection is stored as an index into
 * the row list, with -1 meaning none, so removing a row re-lays the rows below it and resets the
 * selection. The change handler runs when the selection actually changes or a removal forces it.
 * Rows pass mouse-wheel events to their parent so scrolling over a row still scrolls the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class TradeItemUI : Panel
    {
        private Label mQtyLabel;
        private Label mNameLabel;
        private Label mPriceLabel;

        public TradeItemUI(Manager manager, int width, AvailableGood good, MerchantGoods tradeGoods, bool merchantStock)
            : base(manager)
        {
            Init();

            // RemoveAt re-lays rows at multiples of 22, so this height must stay in step with it.
            Height = 22;
            Width = width;
            Anchor = Anchors.Left | Anchors.Right;
            Color = Color.Transparent;

            mQtyLabel = new Label(Manager);

            mQtyLabel.Init();

            mQtyLabel.Height = Height;
            mQtyLabel.Width = 50;

            mQtyLabel.Left = 0;
            mQtyLabel.Top = 0;

            mQtyLabel.Text = string.Format(Localization.Get("Gui.Hauling.ItemCount"), good.mQuantity);

            Add(mQtyLabel);

            mNameLabel = new Label(Manager);

            mNameLabel.Init();

            mNameLabel.Anchor = Anchors.All;

            mNameLabel.Height = Height;
            // The name column takes whatever is left after the 50-wide quantity column and the
            // 100-wide price column; a 400-wide row leaves 250.
            mNameLabel.Width = ClientWidth - 150;

            mNameLabel.Left = mQtyLabel.Left + mQtyLabel.Width;
            mNameLabel.Top = 0;

            mNameLabel.Text = good.Name();

            Add(mNameLabel);

            mPriceLabel = new Label(Manager);

            mPriceLabel.Init();

            mPriceLabel.Anchor = Anchors.All;

            mPriceLabel.Height = Height;
            mPriceLabel.Width = 100;

            mPriceLabel.Left = mNameLabel.Left + mNameLabel.Width;
            mPriceLabel.Top = 0;

            float price;

            // Merchant stock is priced with SellRate and other goods with BuyRate; a value of 10
            // at a rate of 1.5 shows 15.
            if (merchantStock)
            {
                price = good.Value() * tradeGoods.SellRate(good.ItemID);
            }
            else
            {
                price = good.Value() * tradeGoods.BuyRate(good.ItemID);
            }

            mPriceLabel.Text = string.Format(Localization.Get("Gui.Hauling.WagonCost"), price);

            Add(mPriceLabel);
        }

        public void Select()
        {
            Color = Color.DarkRed;
        }

        public void Unselect()
        {
            Color = Color.Transparent;
        }

        /// <summary>
        /// Only the quantity text changes; the price label keeps the value computed at
        /// construction.
        /// </summary>
        public void Quantity(int qty)
        {
            mQtyLabel.Text = string.Format(Localization.Get("Gui.Hauling.ItemCount"), qty);
        }

        /// <summary>
        /// Without forwarding, wheel events over a row would not reach the scrolling panel.
        /// </summary>
        protected override void OnMouseWheel(Game.GUI.Controls.MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (Parent != null)
            {
                Parent.SendMessage(Message.MouseWheelChanged, e);
            }
        }
    }

    public sealed class TradePanelUI : LoweredPanel
    {
        private List<TradeItemUI> mItems;
        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        private int mSelectedIndex;

        private Game.GUI.Controls.EventHandler mSelectionChange;
        
        public TradePanelUI(Manager manager) : base(manager)
        {
            Init();

            Height = 110;
            Width = 150;
            AutoScroll = true;
            VerticalScrollBarShow = true;
                        
            mItems = new List<TradeItemUI>();

            mSelectedIndex = -1;
        }

        public List<TradeItemUI> Items
        {
            get { return mItems; }
        }

        public int SelectedIndex
        {
            get { return mSelectedIndex; }

            set
            {
                // The public setter does not force, so assigning the current index does nothing
                // and raises no event.
                SetSelectedIndex(value, false);
            }
        }

        public Game.GUI.Controls.EventHandler OnSelectionChange
        {
            get { return mSelectionChange; }
            set { mSelectionChange = value; }
        }

        public void BuildItems(List<AvailableGood> goods, MerchantGoods tradeGoods, bool merchantStock)
        {
            foreach (AvailableGood good in goods)
            {
                AddGood(good, tradeGoods, merchantStock);
            }
        }

        public void AddGood(AvailableGood good, MerchantGoods tradeGoods, bool merchantStock)
        {
            int nextTop;

            nextTop = 0;

            if (mItems.Count > 0)
            {
                // Each new row sits directly below the last one.
                nextTop = mItems[mItems.Count - 1].Top + mItems[mItems.Count - 1].Height;
            }

            TradeItemUI item;

            // Rows take the panel's ClientWidth at the moment they are added.
            item = new TradeItemUI(Manager, ClientWidth, good, tradeGoods, merchantStock);

            item.Top = nextTop;

            Add(item);

            // The index is looked up at click time, so it stays correct after earlier rows are
            // removed.
            item.Click += delegate(object sender, Game.GUI.Controls.EventArgs e)
            {
                SelectedIndex = mItems.IndexOf(item);
            };

            mItems.Add(item);
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= mItems.Count)
            {
                return;
            }

            // The old highlight is cleared first, because the selected row may be the one being
            // removed.
            if (SelectedItem() != null)
            {
                SelectedItem().Unselect();
            }

            mItems[index].Dispose();

            Remove(mItems[index]);

            mItems.RemoveAt(index);

            // Later rows move up one slot; removing index 1 of four rows puts the remaining two at
            // 22 and 44.
            for (int i = index; i < mItems.Count; i++)
            {
                mItems[i].Top = i * 22;
            }

            // The removed index is selected whatever was selected before, clamped to the new last
            // row. With three rows, removing index 2 selects 1; removing the only row gives -1.
            // Forcing fires the event even though the index number may be unchanged.
            SetSelectedIndex(Math.Min(index, mItems.Count - 1), true);
        }

        public void RemoveAllGoods()
        {
            foreach (TradeItemUI item in mItems)
            {
                item.Dispose();
                Remove(item);
            }

            mItems.Clear();

            // The index is reset directly, so no selection-change event is raised here.
            mSelectedIndex = -1;
        }

        public TradeItemUI SelectedItem()
        {
            // Any index outside the list yields null rather than throwing.
            if (mSelectedIndex <= -1 || mSelectedIndex >= mItems.Count)
            {
                return null;
            }

            return mItems[mSelectedIndex];
        }

        private void SetSelectedIndex(int value, bool forceSet = false)
        {
            if (!forceSet)
            {
                if (mSelectedIndex == value)
                {
                    return;
                }
            }

            if (mSelectedIndex > -1)
            {
                if (mSelectedIndex < mItems.Count)
                {
                    mItems[mSelectedIndex].Unselect();
                }
            }

            // Out-of-range values, such as -1 from an empty list, become no selection.
            if (value < 0 || value >= mItems.Count)
            {
                value = -1;
            }

            mSelectedIndex = value;

            if (mSelectedIndex > -1)
            {
                mItems[mSelectedIndex].Select();
            }

            // The handler runs after the new index and highlight are in place, so it can read
            // SelectedItem.
            if (mSelectionChange != null)
            {
                mSelectionChange(this, new Game.GUI.Controls.EventArgs());
            }
        }
    }
}
