/*
 * Returns the smaller of two input modules' outputs at each point. Both inputs are evaluated every
 * time, so neither module's cost is skipped.
 */
namespace LibNoise.Xna.Operator
{
    using System;

    public sealed class Min : ModuleBase
    {
        public Min()
            : base(2)
        {
        }

        public Min(ModuleBase lhs, ModuleBase rhs)
            : base(2)
        {
            base.m_modules[0] = lhs;
            base.m_modules[1] = rhs;
        }

        public override double GetValue(double x, double y, double z)
        {
            double value0 = base.m_modules[0].GetValue(x, y, z);
            double value1 = base.m_modules[1].GetValue(x, y, z);
            return Math.Min(value0, value1);
        }
    }
}
