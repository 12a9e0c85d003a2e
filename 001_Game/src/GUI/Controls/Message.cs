namespace Game.GUI.Controls
{
    /// <summary>
    /// Messages the <see cref="Manager"/> (or a control) sends to a control with
    /// <see cref="Control.SendMessage"/>.
    /// </summary>
    public enum Message
    {
        Click,
        MouseDown,
        MouseUp,
        MouseMove,
        MouseOver,
        MouseOut,
        MouseWheel,
        KeyDown,
        KeyPress,
        MouseWheelChanged = MouseWheel,
        MouseWheelScroll = MouseWheel
    }
}
