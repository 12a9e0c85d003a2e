using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// A panel drawn sunk into its parent (skin "LoweredPanel"), used to frame lists and groups.
    /// </summary>
    public class LoweredPanel : Panel
    {
        public LoweredPanel(Manager manager) : base(manager)
        {
        }
    }
}
