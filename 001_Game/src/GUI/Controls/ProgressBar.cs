using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A bar filled to <see cref="Value"/> of <see cref="Range"/>, or running back and forth
    /// when the end is not known.
    /// </summary>
    public class ProgressBar : Control
    {
        public ProgressBar(Manager manager) : base(manager)
        {
            Width = 64;
            Height = 16;
            Range = 100;
            Passive = true;
            CanFocus = false;
        }

        public int Value { get; set; }
        public int Range { get; set; }
        public ProgressBarMode Mode { get; set; }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            Margins m = MainLayer.ContentMargins;
            var inner = new Rectangle(rect.X + m.Left, rect.Y + m.Top, rect.Width - m.Horizontal, rect.Height - m.Vertical);
            Rectangle bar;
            if (Mode == ProgressBarMode.Indefinite)
            {
                // A block a quarter of the width runs across and back every two seconds.
                int block = inner.Width / 4;
                double phase = gameTime.TotalGameTime.TotalSeconds % 2.0;
                double t = phase < 1.0 ? phase : 2.0 - phase;
                bar = new Rectangle(inner.X + (int)((inner.Width - block) * t), inner.Y, block, inner.Height);
            }
            else
                bar = new Rectangle(inner.X, inner.Y, Range > 0 ? inner.Width * MathHelper.Clamp(Value, 0, Range) / Range : 0, inner.Height);
            renderer.DrawLayer(this, Skin.Layers["Bar"], bar);
        }
    }
}
