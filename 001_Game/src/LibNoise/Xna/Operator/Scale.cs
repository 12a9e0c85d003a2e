namespace LibNoise.Xna.Operator
{
    /// <summary>
    /// Samples the source at the point multiplied by a factor per axis.
    /// </summary>
    public sealed class Scale : ModuleBase
    {
        private double m_x;
        private double m_y;
        private double m_z;

        public Scale(double x, double y, double z, ModuleBase input)
            : base(1)
        {
            m_modules[0] = input;
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public override double GetValue(double x, double y, double z)
        {
            return m_modules[0].GetValue(x * m_x, y * m_y, z * m_z);
        }
    }
}
