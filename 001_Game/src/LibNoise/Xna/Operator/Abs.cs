/*
 * Wraps one input module and returns the absolute value of its output at each point; the input
 * slot must be filled before GetValue.
 */
namespace LibNoise.Xna.Operator
{
    using System;

    public sealed class Abs : ModuleBase
    {
        public Abs()
            : base(1)
        {
        }

        public Abs(ModuleBase input)
            : base(1)
        {
            base.m_modules[0] = input;
        }

        public override double GetValue(double x, double y, double z) => 
            Math.Abs(base.m_modules[0].GetValue(x, y, z));
    }
}
