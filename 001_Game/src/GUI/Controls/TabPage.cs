namespace Game.GUI.Controls
{
    /// <summary>
    /// One page of a <see cref="TabControl"/>; its text is the tab's caption.
    /// </summary>
    public class TabPage : Container
    {
        public TabPage(Manager manager) : base(manager)
        {
            CanFocus = false;
        }
    }
}
