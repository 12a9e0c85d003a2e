namespace Game.GUI.Controls
{
    /// <summary>
    /// A button that shows another glyph while it is held down.
    /// </summary>
    public class ImageButton : Button
    {
        public ImageButton(Manager manager) : base(manager)
        {
        }

        public Glyph PressedGlyph { get; set; }

        protected override Glyph CurrentGlyph
        {
            get { return Pressed && PressedGlyph != null ? PressedGlyph : Glyph; }
        }
    }
}
