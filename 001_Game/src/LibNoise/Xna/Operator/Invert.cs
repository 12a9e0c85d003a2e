namespace LibNoise.Xna.Operator
{
    /// <summary>
    /// Inverts the output value from a source module.
    /// </summary>
    public sealed class Invert : ModuleBase
    {
        /// <summary>
        /// The single source slot must be filled before GetValue is called.
        /// </summary>
        public Invert() : base(1)
        {
        }

        public Invert(ModuleBase input) : base(1)
        {
            m_modules[0] = input;
        }

        /// <summary>
        /// Returns the inverted value of the output value from a source module.
        /// </summary>
        /// <param name="x">The x coordinate of the sample</param>
        /// <param name="y">The y coordinate of the sample</param>
        /// <param name="z">The z coordinate of the sample</param>
        /// <returns>The inverted value of the output value from the source module.</returns>
        /// <remarks>This module requires one source module.</remarks>
        public override double GetValue(double x, double y, double z)
        {
            // This is plain negation, not a flip within a range. For example, 0.25 becomes -0.25
            // and 0 stays 0.
            return -m_modules[0].GetValue(x, y, z);
        }
    }
}
