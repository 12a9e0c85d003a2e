/*
 * Edits a single line of text around a caret index: key presses insert at the caret, and Left,
 * Right, Home, End, Backspace and Delete move it or edit around it. Every edit goes through the
 * Text setter, which raises TextChanged and moves the caret to the end, so each edit sets the
 * caret again afterwards. Drawing places the caret by measuring the text before it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A one-line text field edited from the keyboard while it has the focus.
    /// </summary>
    public class TextBox : Control
    {
        /// <summary>
        /// Index in Text where the next character goes; every use clamps it to the text length
        /// first.
        /// </summary>
        private int caret;

        public TextBox(Manager manager) : base(manager)
        {
            Width = 128;
            Height = 20;
        }

        public bool ReadOnly { get; set; }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                // Equal text is ignored, so TextChanged fires only on a real change and the caret
                // stays where it is.
                if (value == base.Text)
                    return;
                base.Text = value;
                caret = base.Text.Length;
                OnTextChanged(new EventArgs());
            }
        }

        public event EventHandler TextChanged;

        protected virtual void OnTextChanged(EventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }

        protected override void OnKeyPress(KeyEventArgs e)
        {
            base.OnKeyPress(e);
            if (ReadOnly || e == null)
                return;
            int at = System.Math.Min(caret, Text.Length);
            Text = Text.Insert(at, e.Character.ToString());
            // Must come after the Text assignment, which moves the caret to the end: typing "x" at
            // 2 in "abcd" gives "abxcd" with the caret at 3.
            caret = at + 1;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e == null)
                return;
            int at = System.Math.Min(caret, Text.Length);
            switch (e.Key)
            {
                // Caret keys still work when ReadOnly is set; only edits are blocked.
                case Keys.Left: caret = System.Math.Max(0, at - 1); break;
                case Keys.Right: caret = System.Math.Min(Text.Length, at + 1); break;
                case Keys.Home: caret = 0; break;
                case Keys.End: caret = Text.Length; break;
                case Keys.Back:
                    if (!ReadOnly && at > 0)
                    {
                        Text = Text.Remove(at - 1, 1);
                        caret = at - 1;
                    }
                    break;
                case Keys.Delete:
                    if (!ReadOnly && at < Text.Length)
                    {
                        Text = Text.Remove(at, 1);
                        caret = at;
                    }
                    break;
            }
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            SkinLayer layer = MainLayer;
            renderer.DrawString(this, layer, Text, rect, true, Alignment.MiddleLeft);
            // The caret blinks twice a second while the field has the focus.
            if (Focused && !ReadOnly && layer.Text != null && layer.Text.Font != null && gameTime.TotalGameTime.Milliseconds < 500)
            {
                Margins m = layer.ContentMargins;
                // Measures the text before the caret in the layer's font and offsets it by the
                // left content margin.
                int x = rect.X + m.Left + (int)layer.Text.Font.Resource.MeasureString(Text.Substring(0, System.Math.Min(caret, Text.Length))).X;
                renderer.Draw(renderer.Pixel, new Rectangle(x, rect.Y + m.Top, 1, rect.Height - m.Vertical), layer.Text.Color);
            }
        }
    }
}
