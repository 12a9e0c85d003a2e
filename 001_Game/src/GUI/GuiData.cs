namespace Game.GUI
{
    /// <summary>
    /// Standard sizes of the window controls, in pixels.
    /// </summary>
    public static class GuiData
    {
        public const int ControlHeight = 20;
        public const int SpinBoxHeight = 60;
        public const int RadioButtonWidth = 120;
        public const int StandardWidth = 200;
        public const int EntityListButtonSize = 70;
    }
}
