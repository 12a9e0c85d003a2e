/*
 * Turns a text field into a number editor: the value is rounded to Rounding decimals, clamped to
 * Minimum and Maximum, and written back as invariant-culture text after every set. Arrow clicks,
 * the wheel and the Up and Down keys all go through StepBy into the Value setter, while typed
 * characters stay plain text until Enter parses them.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A number field stepped by the arrows at its right, the mouse wheel or the Up and Down
    /// keys, and kept between its minimum and maximum.
    /// </summary>
    public class SpinBox : TextBox
    {
        private float value;
        private float minimum;
        private float maximum = 100;
        private int rounding;

        public SpinBox(Manager manager, SpinBoxMode mode) : base(manager)
        {
            Mode = mode;
            Step = 1;
            Width = 64;
            ShowValue();
        }

        public SpinBoxMode Mode { get; private set; }

        public float Value
        {
            get { return value; }
            set
            {
                // Rounds before clamping: with Rounding 1, 3.14 becomes 3.1, and 150 with Maximum
                // 100 becomes 100. Rounding must stay within 0 to 15, the digits Math.Round
                // accepts.
                float clamped = MathHelper.Clamp((float)Math.Round(value, rounding), minimum, maximum);
                if (clamped != this.value)
                {
                    this.value = clamped;
                    if (ValueChanged != null)
                        ValueChanged(this, new EventArgs());
                }
                // Runs even when the value is unchanged, so edited text is reset to the stored
                // value.
                ShowValue();
            }
        }

        public float Minimum
        {
            get { return minimum; }
            // Reassigning the value clamps it to the new bounds: with value 80, setting Maximum to
            // 50 makes it 50 and raises ValueChanged.
            set { minimum = value; Value = this.value; }
        }

        public float Maximum
        {
            get { return maximum; }
            set { maximum = value; Value = this.value; }
        }

        public float Step { get; set; }

        /// <summary>
        /// Gets or sets the number of decimals the value keeps.
        /// </summary>
        public int Rounding
        {
            get { return rounding; }
            set { rounding = value; ShowValue(); }
        }

        /// <summary>
        /// Gets or sets whether the upper arrow steps down and the lower one up.
        /// </summary>
        public bool ReverseDirection { get; set; }

        public event EventHandler ValueChanged;

        private void ShowValue()
        {
            Text = value.ToString("F" + rounding, CultureInfo.InvariantCulture);
        }

        private void StepBy(int direction)
        {
            // ReverseDirection flips the sign, and the Value setter clamps, so stepping past a
            // bound stops at it.
            Value = value + (ReverseDirection ? -direction : direction) * Step;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Rectangle rect = AbsoluteRect;
            // The arrows fill a square as wide as the control is tall at its right edge, and
            // clicks above its middle step up: for a 64 by 20 control at the origin, x from 44 on
            // and y below 10 steps up.
            if (e != null && e.Position.X >= rect.Right - rect.Height)
                StepBy(e.Position.Y < rect.Y + rect.Height / 2 ? 1 : -1);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e != null && e.Delta != 0)
                StepBy(Math.Sign(e.Delta));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e == null)
                return;
            // The base field has already handled its caret and edit keys; Up and Down are not
            // among them.
            if (e.Key == Keys.Up)
                StepBy(1);
            else if (e.Key == Keys.Down)
                StepBy(-1);
            else if (e.Key == Keys.Enter)
                TakeTypedValue();
        }

        /// <summary>
        /// Takes a typed number as the value; text that is no number gives the value back.
        /// </summary>
        private void TakeTypedValue()
        {
            float typed;
            // Invariant culture makes a period the decimal separator, matching how ShowValue
            // writes the text.
            if (float.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out typed))
                Value = typed;
            else
                ShowValue();
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            // The upper arrow gets half the height rounded down and the lower one the rest, so
            // height 21 splits 10 and 11, the same split the mouse test uses.
            int size = rect.Height / 2;
            var up = new Rectangle(rect.Right - rect.Height, rect.Y, rect.Height, size);
            var down = new Rectangle(up.X, rect.Y + size, rect.Height, rect.Height - size);
            renderer.DrawLayer(this, Skin.Layers["Button"], up);
            renderer.DrawLayer(this, Skin.Layers["Button"], down);
            renderer.DrawString(this, MainLayer, "+", up, false, Alignment.MiddleCenter);
            renderer.DrawString(this, MainLayer, "-", down, false, Alignment.MiddleCenter);
        }
    }
}
