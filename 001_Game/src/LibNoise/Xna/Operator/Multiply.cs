namespace LibNoise.Xna.Operator
{
    /// <summary>
    /// Output domain: unknown
    /// Output range: unknown
    /// This noise module is a noise operator that calculates the product of two
    /// output values from two source modules.
    /// </summary>
    public sealed class Multiply
        : ModuleBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Multiply"/> class.
        /// </summary>
        public Multiply()
            : base( 2 )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Multiply"/> class.
        /// </summary>
        public Multiply( ModuleBase lhs, ModuleBase rhs )
            : base( 2 )
        {
            m_modules[0] = lhs;
            m_modules[1] = rhs;
        }

        /// <summary>
        /// Returns the output value for the given input coordinates.
        /// </summary>
        public override double GetValue( double x, double y, double z )
        {
            // The product's range follows from the sources: two sources in [-1, 1] give [-1, 1],
            // and where either source is 0 the result is 0.
            return m_modules[0].GetValue( x, y, z ) *
                m_modules[1].GetValue( x, y, z );
        }
    }
}
