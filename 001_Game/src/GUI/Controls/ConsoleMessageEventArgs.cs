/*
 * Carries the message a Console has just added to its buffer to handlers of its MessageSent event.
 */
namespace Game.GUI.Controls
{
    public delegate void ConsoleMessageEventHandler(object sender, ConsoleMessageEventArgs e);

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(ConsoleMessage message)
        {
            Message = message;
        }

        public ConsoleMessage Message { get; private set; }
    }
}
