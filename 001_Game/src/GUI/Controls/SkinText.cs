/*
 * Describes how a layer's text is drawn, and can copy itself so a copied layer gets its own text
 * settings.
 */
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Font, colours and alignment of the text of a <see cref="SkinLayer"/>.
    /// </summary>
    public class SkinText : SkinElement
    {
        public SkinFont Font { get; set; }
        public Color Color { get; set; }
        public Color HoverColor { get; set; }
        public Color DisabledColor { get; set; }
        public Alignment Alignment { get; set; }

        public SkinText()
        {
        }

        /// <summary>
        /// Shallow copy: the Font reference is shared with the source, while the colours and
        /// alignment are value types and are copied.
        /// </summary>
        public SkinText(SkinText source)
        {
            Name = source.Name;
            Font = source.Font;
            Color = source.Color;
            HoverColor = source.HoverColor;
            DisabledColor = source.DisabledColor;
            Alignment = source.Alignment;
        }
    }
}
