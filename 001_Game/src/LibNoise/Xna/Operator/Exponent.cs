/*
 * Reshapes one input's output by mapping it into 0..1, raising it to a power, then mapping it back
 * to -1..1.
 */
namespace LibNoise.Xna.Operator
{
    using System;

    public sealed class Exponent : ModuleBase
    {
        private double m_exponent = 1.0;

        public Exponent()
            : base(1)
        {
        }

        public double Value
        {
            get => 
                this.m_exponent;
            set => 
                this.m_exponent = value;
        }

        /// <summary>
        /// An input of 0 maps to 0.5; with exponent 2 that becomes 0.25, doubled to 0.5, then
        /// returned as -0.5.
        /// </summary>
        public override double GetValue(double x, double y, double z) => 
            ((Math.Pow(Math.Abs((base.m_modules[0].GetValue(x, y, z) + 1.0) / 2.0), this.m_exponent) * 2.0) - 1.0);
    }
}
