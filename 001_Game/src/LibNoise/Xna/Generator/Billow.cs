/*
 * Produces billowy fractal noise by summing several octaves of gradient coherent noise. Each
 * octave's sample is folded by its absolute value and weighted by a persistence factor that decays
 * per octave. Coordinates are multiplied by the lacunarity after each octave. The properties only
 * store settings, which GetValue reads without changing.
 */
using System;
using Microsoft.Xna.Framework;

namespace LibNoise.Xna.Generator {
    public sealed class Billow : ModuleBase {
        private int _seed;
        private double _frequency = 1.0;
        private double _lacunarity = 2.0;
        private QualityMode _quality = QualityMode.Medium;
        private int _octaveCount = 6;
        private double _persistence = 0.5;

        public Billow()
            : base(0) {
        }

        /// <summary>
        /// Base noise frequency
        /// </summary>
        public double Frequency {
            get { return _frequency; }
            set { _frequency = value; }
        }

        /// <summary>
        /// Lacunarity between octaves
        /// </summary>
        public double Lacunarity {
            get { return _lacunarity; }
            set { _lacunarity = value; }
        }

        /// <summary>
        /// Noise Quality Level
        /// </summary>
        public QualityMode Quality {
            get { return _quality; }
            set { _quality = value; }
        }

        /// <summary>
        /// Number of octaves
        /// </summary>
        public int OctaveCount {
            get { return _octaveCount; }
            // Out-of-range octave counts are clamped into 1..Perlin.MaxOctave, so setting 0 gives
            // 1.
            set { _octaveCount = MathHelper.Clamp(value, 1, Perlin.MaxOctave); }
        }

        /// <summary>
        /// Persistence (rate of decay)
        /// </summary>
        public double Persistence {
            get { return _persistence; }
            set { _persistence = value; }
        }

        /// <summary>
        /// Seed to use for noise
        /// </summary>
        public int Seed {
            get { return _seed; }
            set { _seed = value; }
        }

        public override double GetValue(double x, double y, double z) {
            var value = 0.0;
            var signal = 0.0;
            var curPersistence = 1.0;

            x *= _frequency;
            y *= _frequency;
            z *= _frequency;

            // The x, y and z values keep growing by lacunarity across iterations, so each octave
            // samples a finer scale.
            for (var curOctave = 0; curOctave < _octaveCount; curOctave++) {
                var nx = Utils.MakeInt32Range(x);
                var ny = Utils.MakeInt32Range(y);
                var nz = Utils.MakeInt32Range(z);

                // Adding the octave index gives each octave its own seed; seed 10 uses 10, 11, 12
                // and so on.
                var seed = (_seed + curOctave) & 0xffffffff;
                signal = Utils.GradCoherentNoise3D(nx, ny, nz, seed, _quality);
                // For a signal in -1..1, this folds it into -1..1 with creases at zero; for
                // example, -0.3 becomes -0.4.
                signal = 2.0 * Math.Abs(signal) - 1.0;
                value += signal * curPersistence;

                x *= _lacunarity;
                y *= _lacunarity;
                z *= _lacunarity;
                // With the default persistence of 0.5, the octave weights run 1, 0.5, 0.25 and so
                // on.
                curPersistence *= _persistence;
            }
            value += 0.5;

            return value;
        }
    }
}
