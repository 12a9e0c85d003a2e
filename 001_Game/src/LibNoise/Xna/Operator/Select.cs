namespace LibNoise.Xna.Operator
{
    /// <summary>
    /// Outputs the second source where the controller's value lies from Minimum to Maximum (or
    /// from Minimum up, when Maximum is not above it) and the first source elsewhere. A positive fall-off blends the two over that width on each
    /// side of a bound.
    /// </summary>
    public sealed class Select : ModuleBase
    {
        private double m_min;
        private double m_max;
        private double m_fallOff;

        public Select(double min, double max, double fallOff, ModuleBase input1, ModuleBase input2, ModuleBase controller)
            : base(3)
        {
            m_modules[0] = input1;
            m_modules[1] = input2;
            m_modules[2] = controller;
            m_min = min;
            // A maximum at or below the minimum leaves the range open above: the second source is
            // chosen wherever the controller is at or above the minimum. Map's layers are built
            // that way (stone bands below a depth, air above the surface).
            m_max = max <= min ? double.PositiveInfinity : max;
            // The fall-off is at most half the range, so the two blends never overlap.
            m_fallOff = System.Math.Min(fallOff, (m_max - min) / 2.0);
        }

        public override double GetValue(double x, double y, double z)
        {
            double cv = m_modules[2].GetValue(x, y, z);
            if (m_fallOff > 0.0)
            {
                if (cv < m_min - m_fallOff)
                {
                    return m_modules[0].GetValue(x, y, z);
                }
                if (cv < m_min + m_fallOff)
                {
                    return Blend(m_modules[0], m_modules[1], (cv - (m_min - m_fallOff)) / (2.0 * m_fallOff), x, y, z);
                }
                if (cv < m_max - m_fallOff)
                {
                    return m_modules[1].GetValue(x, y, z);
                }
                if (cv < m_max + m_fallOff)
                {
                    return Blend(m_modules[1], m_modules[0], (cv - (m_max - m_fallOff)) / (2.0 * m_fallOff), x, y, z);
                }
                return m_modules[0].GetValue(x, y, z);
            }
            if (cv < m_min || cv > m_max)
            {
                return m_modules[0].GetValue(x, y, z);
            }
            return m_modules[1].GetValue(x, y, z);
        }

        private static double Blend(ModuleBase from, ModuleBase to, double a, double x, double y, double z)
        {
            // Cubic S-curve, so the blend starts and ends without a kink.
            a = a * a * (3.0 - 2.0 * a);
            double v0 = from.GetValue(x, y, z);
            return v0 + (to.GetValue(x, y, z) - v0) * a;
        }
    }
}
