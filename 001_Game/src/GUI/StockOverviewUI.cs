/*
 * Builds a stock tab with two text rows stacked above a scrolling panel and refills them each time
 * the tab is shown. SetupPanel must run before OnActivate, because OnActivate writes to the labels
 * and panel that SetupPanel creates. Each activation reads the fortress stock manager, disposes
 * the previous group labels and lays out one new label per tracked group, so rows from an earlier
 * showing do not remain.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Stock window's first tab: the number of stockpiles, the food and drink in stock, and the
    /// count of each tracked item group.
    /// </summary>
    public sealed class StockOverviewUI : TabbedWindowPanel
    {
        private Label mStockpilesLabel;
        private Label mFoodDrinkLabel;
        private LoweredPanel mGroupsPanel;

        public StockOverviewUI(Manager manager)
            : base(manager)
        {
        }

        public override void SetupPanel()
        {
            mStockpilesLabel = new Label(Manager);
            mStockpilesLabel.Init();
            mStockpilesLabel.Left = mStockpilesLabel.Margins.Left;
            mStockpilesLabel.Top = mStockpilesLabel.Margins.Top;
            mStockpilesLabel.Width = 250;
            Add(mStockpilesLabel);

            mFoodDrinkLabel = new Label(Manager);
            mFoodDrinkLabel.Init();
            mFoodDrinkLabel.Left = mFoodDrinkLabel.Margins.Left;
            // Each row's top is the previous row's top plus its height and bottom margin, plus
            // this control's top margin, so the gap between rows is the sum of the two margins.
            mFoodDrinkLabel.Top = mStockpilesLabel.Top + mStockpilesLabel.Height + mStockpilesLabel.Margins.Bottom + mFoodDrinkLabel.Margins.Top;
            mFoodDrinkLabel.Width = 250;
            Add(mFoodDrinkLabel);

            mGroupsPanel = new LoweredPanel(Manager);
            mGroupsPanel.Init();
            mGroupsPanel.Anchor = Anchors.All;
            mGroupsPanel.Left = mGroupsPanel.Margins.Left;
            mGroupsPanel.Top = mFoodDrinkLabel.Top + mFoodDrinkLabel.Height + mFoodDrinkLabel.Margins.Bottom + mGroupsPanel.Margins.Top;
            // The panel takes the rest of the client area, and with Anchors.All it then grows and
            // shrinks with the tab.
            mGroupsPanel.Width = ClientWidth - mGroupsPanel.Margins.Horizontal;
            mGroupsPanel.Height = ClientHeight - mGroupsPanel.Top - mGroupsPanel.Margins.Bottom;
            // Group labels can stack past the panel's height, so vertical scrolling is needed,
            // while horizontal scrolling stays off because each label is sized to the client
            // width.
            mGroupsPanel.AutoScroll = true;
            mGroupsPanel.HorizontalScrollBarEnabled = false;
            mGroupsPanel.Passive = false;
            mGroupsPanel.CanFocus = false;
            Add(mGroupsPanel);
        }

        /// <summary>
        /// Stock changes while the window is open, so the figures are read each time the tab shows.
        /// </summary>
        public override void OnActivate()
        {
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            mStockpilesLabel.Text = string.Format("Stockpiles: {0}", stockManager.Stockpiles.Count);
            mFoodDrinkLabel.Text = string.Format("Food and drink: {0}", stockManager.FoodDrinkCount);

            // The controls are copied into a new list first, because removing them from the
            // collection being enumerated would break the foreach.
            foreach (Control control in new System.Collections.Generic.List<Control>(mGroupsPanel.ClientArea.Controls))
            {
                mGroupsPanel.Remove(control);
                control.Dispose();
            }

            // top is the running bottom edge of the last label; e.g. a 20-high label with 2-pixel
            // margins placed at top 0 gets Top 2, and top moves on to 24.
            int top = 0;
            foreach (TrackedItemGroup group in stockManager.TrackedItemGroups)
            {
                Label groupLabel = new Label(Manager);
                groupLabel.Init();
                groupLabel.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
                groupLabel.Left = groupLabel.Margins.Left;
                groupLabel.Top = top + groupLabel.Margins.Top;
                groupLabel.Width = mGroupsPanel.ClientWidth - groupLabel.Margins.Horizontal;
                groupLabel.Text = string.Format("{0}: {1}", group.Name.Value, group.ItemCount.Value);
                top = groupLabel.Top + groupLabel.Height + groupLabel.Margins.Bottom;
                mGroupsPanel.Add(groupLabel);
            }
        }
    }
}
