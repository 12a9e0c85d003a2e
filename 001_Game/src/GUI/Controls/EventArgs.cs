namespace Game.GUI.Controls
{
    /// <summary>
    /// Base of the arguments of every GUI event.
    /// </summary>
    public class EventArgs : System.EventArgs
    {
        /// <summary>
        /// Set by a handler that consumed the event, so it is not passed on.
        /// </summary>
        public bool Handled { get; set; }

        public EventArgs()
        {
        }
    }
}
