using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A channel of a <see cref="Console"/>: its number, name and text colour.
    /// </summary>
    public class ConsoleChannel
    {
        public ConsoleChannel(byte index, string name, Color color)
        {
            Index = index;
            Name = name;
            Color = color;
        }

        public byte Index { get; private set; }
        public string Name { get; private set; }
        public Color Color { get; private set; }
    }
}
