using System;

namespace LibNoise.Xna
{
    /// <summary>
    /// Gradient coherent noise shared by the generators.
    /// </summary>
    public static class Utils
    {
        private const int XNoiseGen = 1619;
        private const int YNoiseGen = 31337;
        private const int ZNoiseGen = 6971;
        private const int SeedNoiseGen = 1013;

        // The twelve edge directions of a cube, so every lattice gradient has the same length.
        private static readonly int[,] Gradients =
        {
            { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 }
        };

        /// <summary>
        /// Wraps a coordinate into the range of a 32-bit integer so the lattice cast cannot
        /// overflow.
        /// </summary>
        public static double MakeInt32Range(double value)
        {
            if (value >= 1073741824.0)
            {
                return (2.0 * Math.IEEERemainder(value, 1073741824.0)) - 1073741824.0;
            }
            if (value <= -1073741824.0)
            {
                return (2.0 * Math.IEEERemainder(value, 1073741824.0)) + 1073741824.0;
            }
            return value;
        }

        /// <summary>
        /// Gradient noise at a point, about -1 to 1: zero on every lattice point, smoothed in
        /// between by the quality's S-curve.
        /// </summary>
        public static double GradCoherentNoise3D(double x, double y, double z, long seed, QualityMode quality)
        {
            int x0 = x > 0.0 ? (int)x : (int)x - 1;
            int y0 = y > 0.0 ? (int)y : (int)y - 1;
            int z0 = z > 0.0 ? (int)z : (int)z - 1;

            double xs = SCurve(x - x0, quality);
            double ys = SCurve(y - y0, quality);
            double zs = SCurve(z - z0, quality);

            double n00 = Lerp(GradNoise3D(x, y, z, x0, y0, z0, seed), GradNoise3D(x, y, z, x0 + 1, y0, z0, seed), xs);
            double n10 = Lerp(GradNoise3D(x, y, z, x0, y0 + 1, z0, seed), GradNoise3D(x, y, z, x0 + 1, y0 + 1, z0, seed), xs);
            double n01 = Lerp(GradNoise3D(x, y, z, x0, y0, z0 + 1, seed), GradNoise3D(x, y, z, x0 + 1, y0, z0 + 1, seed), xs);
            double n11 = Lerp(GradNoise3D(x, y, z, x0, y0 + 1, z0 + 1, seed), GradNoise3D(x, y, z, x0 + 1, y0 + 1, z0 + 1, seed), xs);

            return Lerp(Lerp(n00, n10, ys), Lerp(n01, n11, ys), zs);
        }

        private static double GradNoise3D(double fx, double fy, double fz, int ix, int iy, int iz, long seed)
        {
            long index = (XNoiseGen * ix + YNoiseGen * iy + ZNoiseGen * iz + SeedNoiseGen * seed) & 0xffffffff;
            index ^= index >> 8;
            int g = (int)(index % 12);
            return (Gradients[g, 0] * (fx - ix) + Gradients[g, 1] * (fy - iy) + Gradients[g, 2] * (fz - iz)) * 0.5;
        }

        private static double SCurve(double a, QualityMode quality)
        {
            switch (quality)
            {
                case QualityMode.Low:
                    return a;
                case QualityMode.Medium:
                    return a * a * (3.0 - 2.0 * a);
                default:
                    return a * a * a * (a * (a * 6.0 - 15.0) + 10.0);
            }
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }
    }
}
