/*
 * Names the mouse buttons; None marks messages tied to no button.
 */
namespace Game.GUI.Controls
{
    public enum MouseButton
    {
        None,
        Left,
        Right,
        Middle
    }
}
