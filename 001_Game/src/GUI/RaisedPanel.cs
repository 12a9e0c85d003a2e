using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// A panel drawn standing out of its parent (skin "RaisedPanel"), used as a menu's frame.
    /// </summary>
    public class RaisedPanel : Panel
    {
        public RaisedPanel(Manager manager) : base(manager)
        {
        }
    }
}
