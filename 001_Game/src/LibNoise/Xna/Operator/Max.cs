using System;

namespace LibNoise.Xna.Operator
{
    /// <summary>
    /// Selects the maximum value of the two source modules.
    /// </summary>
    public sealed class Max : ModuleBase
    {
        /// <summary>
        /// Both source slots must be filled before GetValue is called.
        /// </summary>
        public Max() : base(2)
        {
        }

        public Max(ModuleBase lhs, ModuleBase rhs) : base(2)
        {
            m_modules[0] = lhs;
            m_modules[1] = rhs;
        }

        /// <summary>
        /// Returns the maximum value of the two source modules.
        /// </summary>
        /// <param name="x">The x coordinate of the sample</param>
        /// <param name="y">The y coordinate of the sample</param>
        /// <param name="z">The z coordinate of the sample</param>
        /// <returns>The maximum value of the two source modules.</returns>
        /// <remarks>This module requires two source modules.</remarks>
        public override double GetValue(double x, double y, double z)
        {
            // Both sources are always sampled, even when one of them would win anyway.
            double a = m_modules[0].GetValue(x, y, z);
            double b = m_modules[1].GetValue(x, y, z);
            // For example, a = -0.3 and b = 0.5 gives 0.5.
            return Math.Max(a, b);
        }
    }
}
