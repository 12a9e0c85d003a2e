/*
 * Holds a whole number clamped to 0 through Range and maps it to and from a slider position along
 * the control's width. Pressing the mouse, dragging while pressed and turning the wheel all go
 * through the Value setter, which raises ValueChanged only when the clamped value changes.
 */
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A slider for a whole number from 0 to <see cref="Range"/>.
    /// </summary>
    public class TrackBar : Control
    {
        private int value;
        private int range = 100;

        public TrackBar(Manager manager) : base(manager)
        {
            Width = 64;
            Height = 20;
            StepSize = 1;
        }

        public int Value
        {
            get { return value; }
            set
            {
                int clamped = MathHelper.Clamp(value, 0, range);
                if (clamped == this.value)
                    return;
                this.value = clamped;
                if (ValueChanged != null)
                    ValueChanged(this, new EventArgs());
            }
        }

        public int Range
        {
            get { return range; }
            // A negative range becomes 0, and the current value is clamped to the new range.
            set { range = System.Math.Max(0, value); Value = this.value; }
        }

        /// <summary>
        /// Gets or sets how far the mouse wheel moves the value.
        /// </summary>
        public int StepSize { get; set; }

        public event EventHandler ValueChanged;

        private const int SliderWidth = 8;

        private void SetFromMouse(Point position)
        {
            Rectangle rect = AbsoluteRect;
            int track = rect.Width - SliderWidth;
            if (track > 0)
                Value = (int)System.Math.Round((position.X - rect.X - SliderWidth / 2) * (float)range / track);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e != null)
                SetFromMouse(e.Position);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Pressed && e != null)
                SetFromMouse(e.Position);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e != null && e.Delta != 0)
                Value += System.Math.Sign(e.Delta) * StepSize;
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            renderer.DrawLayer(this, MainLayer, new Rectangle(rect.X, rect.Center.Y - 2, rect.Width, 4));
            // The same mapping in reverse, in integer maths: value 50 of 100 at width 64 puts the
            // slider 28 pixels in. Range 0 keeps it at the left without dividing by zero.
            int x = range > 0 ? rect.X + (rect.Width - SliderWidth) * value / range : rect.X;
            renderer.DrawLayer(this, Skin.Layers["Slider"], new Rectangle(x, rect.Y, SliderWidth, rect.Height));
        }
    }
}
