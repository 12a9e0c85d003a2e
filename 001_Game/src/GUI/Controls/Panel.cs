namespace Game.GUI.Controls
{
    /// <summary>
    /// A plain container drawn with its skin's background.
    /// </summary>
    public class Panel : Container
    {
        public Panel(Manager manager) : base(manager)
        {
            Width = 64;
            Height = 64;
            CanFocus = false;
        }
    }
}
