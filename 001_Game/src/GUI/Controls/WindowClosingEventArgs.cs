namespace Game.GUI.Controls
{
    public delegate void WindowClosingEventHandler(object sender, WindowClosingEventArgs e);

    public class WindowClosingEventArgs : EventArgs
    {
        /// <summary>
        /// Set by a handler to keep the window open.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
