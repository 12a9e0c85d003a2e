/*
 * Fixed-size, centred window titled with the item's name, holding one Description tab built by
 * ItemOverviewUI.
 */
namespace Game.GUI
{
	public class ViewItemUI : TabbedWindow
	{
		private Item item;
		
		public ViewItemUI(Controls.Manager manager, Item item) : base(manager)
		{
			this.item = item;
			Text = this.item.Name();
			Resizable = false;
			Center();
			AddPage("Description", new ItemOverviewUI(manager, this.item));
		}
	}
}
