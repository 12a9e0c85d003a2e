/*
 * The two layout directions, horizontal and vertical.
 */
namespace Game.GUI.Controls
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
}
