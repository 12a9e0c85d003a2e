using System;

namespace LibNoise.Xna.Generator
{
    /// <summary>
    /// Ridged multifractal noise: each octave folds the noise into sharp ridges (1 - |n|),
    /// squares it and weights it by the octave before, so ridges gather detail and valleys stay
    /// smooth. The output runs from about -1 to 1.
    /// </summary>
    public sealed class RiggedMultifractal : Fractal
    {
        private const double Offset = 1.0;
        private const double Gain = 2.0;

        public RiggedMultifractal()
        {
        }

        public RiggedMultifractal(double lacunarity, double frequency, int octaves, int seed, QualityMode quality)
        {
            Lacunarity = lacunarity;
            Frequency = frequency;
            OctaveCount = octaves;
            Seed = seed;
            Quality = quality;
        }

        public override double GetValue(double x, double y, double z)
        {
            x *= m_frequency;
            y *= m_frequency;
            z *= m_frequency;

            double value = 0.0;
            double weight = 1.0;
            double spectralWeight = 1.0;
            double total = 0.0;

            for (int curOctave = 0; curOctave < m_octaveCount; curOctave++)
            {
                long seed = (long)(m_seed + curOctave) & 0x7fffffff;
                double signal = Utils.GradCoherentNoise3D(Utils.MakeInt32Range(x), Utils.MakeInt32Range(y), Utils.MakeInt32Range(z), seed, m_quality);

                signal = Offset - Math.Abs(signal);
                signal *= signal;
                signal *= weight;

                weight = Math.Min(Math.Max(signal * Gain, 0.0), 1.0);

                value += signal * spectralWeight;
                total += spectralWeight;

                x *= m_lacunarity;
                y *= m_lacunarity;
                z *= m_lacunarity;
                spectralWeight *= 0.5;
            }
            return total > 0.0 ? (2.0 * value / total) - 1.0 : -1.0;
        }
    }
}
