namespace LibNoise.Xna.Operator
{
    /// <summary>
    /// Samples the source at a point pushed along each axis by that axis' distortion module
    /// times its power. An axis without a module is not moved.
    /// </summary>
    public sealed class Turbulence : ModuleBase
    {
        private ModuleBase m_xDistort;
        private ModuleBase m_yDistort;
        private ModuleBase m_zDistort;
        private double m_xPower;
        private double m_yPower;
        private double m_zPower;

        public Turbulence(ModuleBase xDistort, ModuleBase yDistort, ModuleBase zDistort, double xPower, double yPower, double zPower, ModuleBase input)
            : base(1)
        {
            m_modules[0] = input;
            m_xDistort = xDistort;
            m_yDistort = yDistort;
            m_zDistort = zDistort;
            m_xPower = xPower;
            m_yPower = yPower;
            m_zPower = zPower;
        }

        public override double GetValue(double x, double y, double z)
        {
            double dx = x + (m_xDistort == null ? 0.0 : m_xDistort.GetValue(x, y, z) * m_xPower);
            double dy = y + (m_yDistort == null ? 0.0 : m_yDistort.GetValue(x, y, z) * m_yPower);
            double dz = z + (m_zDistort == null ? 0.0 : m_zDistort.GetValue(x, y, z) * m_zPower);
            return m_modules[0].GetValue(dx, dy, dz);
        }
    }
}
