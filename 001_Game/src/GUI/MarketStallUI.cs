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
			// The trade tab's four goods panels and their labels need a 520 by 308 client area.
			MinimumHeight = 256;
			MinimumWidth = 320;
			Height = 420;
			Width = 560;
			Resizable = true;
			Center();
			Text = stall.Name();
			AddPage("Overview", new WorkshopOverviewUI(manager, stall));
			AddPage("Trade", new MarketStallTradeUI(manager, stall));
		}
	}
}
