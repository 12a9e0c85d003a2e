using System;

namespace LibNoise.Xna.Generator
{
    /// <summary>
    /// Generates concentric cylinders (that is, the shape of an extremely
    /// tall, hollow pipe).
    /// </summary>
    public sealed class Cylinders : ModuleBase
    {
        private double m_frequency = 1.0d;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cylinders"/> class.
        /// </summary>
        public Cylinders() : base(0)
        {
        }

        /// <summary>
        /// Gets or sets the frequency of the concentric cylinders.
        /// </summary>
        public double Frequency
        {
            get
            {
                return m_frequency;
            }
            set
            {
                m_frequency = value;
            }
        }

        /// <summary>
        /// Returns the noise value at the specified coordinates.
        /// </summary>
        /// <param name="x">The x coordinate of the sample</param>
        /// <param name="y">The y coordinate of the sample</param>
        /// <param name="z">The z coordinate of the sample</param>
        /// <returns>The noise value at the specified coordinates.</returns>
        /// <remarks>This module does not require any source modules.</remarks>
        public override double GetValue(double x, double y, double z)
        {
            // Only x and z are scaled and y is never read, so the cylinder axis runs along y and
            // every height gives the same value.
            x *= m_frequency;
            z *= m_frequency;
            double dist = Math.Sqrt(x * x + z * z);
            // This is the fractional part of the radial distance, so the pattern repeats at every
            // whole unit of scaled distance.
            double distance = dist - Math.Floor(dist);
            double distance2 = 1.0 - distance;
            double result = Math.Min(distance, distance2);
            // result is the distance to the nearest whole radius, from 0 to 0.5, so the output
            // runs from 1 on a ring to -1 halfway between rings. For example, dist 2.25 gives
            // result 0.25 and output 0.
            return 1.0 - (result * 4.0);
        }
    }
}
