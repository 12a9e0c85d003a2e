namespace Game.GUI.Controls
{
    /// <summary>
    /// Kind of value a <see cref="SpinBox"/> steps through.
    /// </summary>
    public enum SpinBoxMode
    {
        Range,
        List,
        Integer = Range,
        Int = Range,
        IntMode = Range,
        Number = Range,
        Up = Range,
        Float = Range,
        FloatingPoint = Range
    }
}
