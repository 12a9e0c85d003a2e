using System;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A line of a <see cref="Console"/>, sent on one channel.
    /// </summary>
    public class ConsoleMessage
    {
        public ConsoleMessage(string text, byte channel)
        {
            Text = text;
            Channel = channel;
            Time = DateTime.Now;
        }

        public string Text { get; private set; }
        public byte Channel { get; private set; }
        public DateTime Time { get; private set; }
    }
}
