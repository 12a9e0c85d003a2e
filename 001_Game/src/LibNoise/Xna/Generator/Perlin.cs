/*
 * Sums octaves of gradient noise at one point. The coordinates are scaled by Frequency once, and
 * each octave then multiplies them by Lacunarity and its own weight by Persistence, with the first
 * weight at 1.
 */
namespace LibNoise.Xna.Generator
{
    /// <summary>
    /// Sum of gradient-noise octaves: each octave samples Lacunarity times the frequency of the
    /// one before and adds Persistence times its weight.
    /// </summary>
    public sealed class Perlin : Fractal
    {
        public const int MaxOctave = 8;

        /// <summary>
        /// At 0.5 the octave weights run 1, 0.5, 0.25, and so on.
        /// </summary>
        private double m_persistence = 0.5;

        public Perlin()
        {
        }

        public Perlin(double frequency, double lacunarity, double persistence, int octaves, int seed, QualityMode quality)
        {
            Frequency = frequency;
            Lacunarity = lacunarity;
            Persistence = persistence;
            OctaveCount = octaves;
            Seed = seed;
            Quality = quality;
        }

        public double Persistence
        {
            get { return m_persistence; }
            set { m_persistence = value; }
        }

        public override double GetValue(double x, double y, double z)
        {
            double value = 0.0;
            double curPersistence = 1.0;

            x *= m_frequency;
            y *= m_frequency;
            z *= m_frequency;

            for (int curOctave = 0; curOctave < m_octaveCount; curOctave++)
            {
                // Each octave gets its own seed: the base seed plus the octave index, kept to its
                // low 32 bits as a non-negative long. For example, seed 7 at octave 2 gives 9.
                long seed = (m_seed + curOctave) & 0xffffffff;
                // MakeInt32Range wraps coordinates that grow large after repeated lacunarity
                // multiplies, so the lattice cast inside GradCoherentNoise3D cannot overflow.
                double signal = Utils.GradCoherentNoise3D(Utils.MakeInt32Range(x), Utils.MakeInt32Range(y), Utils.MakeInt32Range(z), seed, m_quality);
                value += signal * curPersistence;

                x *= m_lacunarity;
                y *= m_lacunarity;
                z *= m_lacunarity;
                // With persistence 0.5 and three octaves the result is n0 + 0.5·n1 + 0.25·n2, so
                // the sum is not rescaled and can pass 1.
                curPersistence *= m_persistence;
            }
            return value;
        }
    }
}
