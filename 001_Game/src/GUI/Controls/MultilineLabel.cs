/*
 * Splits text at line breaks, then greedily at spaces, so each line fits the width minus the
 * layer's content margins. DrawControl and FullHeight both rebuild the same lines, so the drawn
 * text matches the reported height. A word wider than the space keeps a line to itself and is not
 * cut.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A label whose text wraps at word boundaries to its width.
    /// </summary>
    public class MultilineLabel : Label
    {
        public MultilineLabel(Manager manager) : base(manager)
        {
            // Each wrapped line is placed within its own row, so top-left alignment keeps the
            // lines left-aligned.
            Alignment = Alignment.TopLeft;
        }

        /// <summary>
        /// Gets the height the wrapped text needs, with the layer's content margins.
        /// </summary>
        public int FullHeight
        {
            get
            {
                SkinLayer layer = MainLayer;
                // Without a font the text cannot be measured, so the current height is returned.
                if (layer == null || layer.Text == null || layer.Text.Font == null)
                    return Height;
                // Example: 3 lines, LineSpacing 18 and top and bottom margins of 4 give 3 * 18 + 8
                // = 62.
                return Lines(layer).Count * layer.Text.Font.Resource.LineSpacing + layer.ContentMargins.Vertical;
            }
        }

        private List<string> Lines(SkinLayer layer)
        {
            SpriteFont font = layer.Text.Font.Resource;
            int width = Width - layer.ContentMargins.Horizontal;
            var lines = new List<string>();
            // Removing "\r" lets CRLF and LF both give a single break.
            foreach (string paragraph in Text.Replace("\r", "").Split('\n'))
            {
                var line = new StringBuilder();
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    // The first word of a line is always taken, even if too wide, so wrapping
                    // cannot loop or drop it.
                    if (line.Length > 0 && font.MeasureString(candidate).X > width)
                    {
                        lines.Add(line.ToString());
                        line.Clear().Append(word);
                    }
                    else
                        line.Clear().Append(candidate);
                }
                // Each paragraph adds at least one line, so an empty paragraph gives a blank line.
                lines.Add(line.ToString());
            }
            return lines;
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            SkinLayer layer = MainLayer;
            if (layer == null || layer.Text == null || layer.Text.Font == null)
                return;
            int spacing = layer.Text.Font.Resource.LineSpacing;
            Margins m = layer.ContentMargins;
            int y = rect.Y + m.Top;
            foreach (string line in Lines(layer))
            {
                // Margins are already applied here, so false keeps DrawString from subtracting
                // them again.
                renderer.DrawString(this, layer, line, new Rectangle(rect.X + m.Left, y, rect.Width - m.Horizontal, spacing), false, Alignment);
                y += spacing;
            }
        }
    }
}
