using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// One drawn part of a control: an image tinted per state, the margins its content keeps and
    /// the text drawn on it.
    /// </summary>
    public class SkinLayer : SkinElement
    {
        public SkinImage Image { get; set; }
        public Color Color { get; set; }
        public Color HoverColor { get; set; }
        public Color PressedColor { get; set; }
        public Color FocusedColor { get; set; }
        public Color DisabledColor { get; set; }
        public Margins ContentMargins { get; set; }
        public SkinText Text { get; set; }

        public SkinLayer()
        {
        }

        public SkinLayer(SkinLayer source)
        {
            Name = source.Name;
            Image = source.Image;
            Color = source.Color;
            HoverColor = source.HoverColor;
            PressedColor = source.PressedColor;
            FocusedColor = source.FocusedColor;
            DisabledColor = source.DisabledColor;
            ContentMargins = source.ContentMargins;
            Text = source.Text != null ? new SkinText(source.Text) : null;
        }
    }
}
