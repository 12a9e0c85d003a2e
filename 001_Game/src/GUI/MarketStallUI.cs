using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Market stall window: the workshop overview and the trade with the stall's merchant.
	/// </summary>
	public sealed class MarketStallUI : TabbedWindow
	{
		public MarketStallUI(Manager manager, MarketStall stall)
			: base(manager)
		{
			Text = stall.Name();
			AddPage("Overview", new WorkshopOverviewUI(manager, stall));
			AddPage("Trade", new MarketStallTradeUI(manager, stall));
		}
	}
}
