/*
 * Samples LibNoise modules at fixed points to check that a Perlin generator repeats for a seed,
 * stays bounded and changes with the seed, and that Select picks between two constant sources by
 * the control value.
 */
using LibNoise.Xna;
using LibNoise.Xna.Generator;
using LibNoise.Xna.Operator;
using Xunit;

namespace Tests
{
    public class LibNoiseTests
    {
        [Fact]
        public void PerlinIsDeterministicForASeedAndBounded()
        {
            Perlin a = new Perlin(0.75, 2.0, 0.5, 6, 1234, QualityMode.High);
            Perlin b = new Perlin(0.75, 2.0, 0.5, 6, 1234, QualityMode.High);
            Perlin other = new Perlin(0.75, 2.0, 0.5, 6, 99, QualityMode.High);
            bool differs = false;
            for (int i = 0; i < 200; i++)
            {
                // Over 200 samples x runs from -30 to about 43.6, y from 0 to about 21.9, and z
                // cycles through 0 to 6.
                double x = i * 0.37 - 30, y = i * 0.11, z = i % 7;
                double v = a.GetValue(x, y, z);
                Assert.Equal(v, b.GetValue(x, y, z));
                // Six octaves of persistence 0.5 sum to less than 2.
                Assert.InRange(v, -2.0, 2.0);
                // One differing sample anywhere is enough to show that seed 99 changes the output.
                differs |= v != other.GetValue(x, y, z);
            }
            Assert.True(differs);
        }

        [Fact]
        public void SelectPicksTheSourceByTheControlModule()
        {
            Gradient depth = new Gradient(new Microsoft.Xna.Framework.Vector3(0, 0, 0), new Microsoft.Xna.Framework.Vector3(0, 0, 4));
            Select select = new Select(0.5, 1.0, 0, new Const(7), new Const(3), depth);
            // The gradient along z is the depth z, from 0 to 4.
            Assert.Equal(7, select.GetValue(0, 0, 0));
            // A control of 0.75 lies between 0.5 and 1.0 and takes the second source; 0 and 3 fall
            // outside and take the first.
            Assert.Equal(3, select.GetValue(0, 0, 0.75));
            Assert.Equal(7, select.GetValue(5, 5, 3));
        }

        [Fact]
        public void SelectWithMaximumNotAboveMinimumIsOpenAbove()
        {
            Gradient depth = new Gradient(new Microsoft.Xna.Framework.Vector3(0, 0, 0), new Microsoft.Xna.Framework.Vector3(0, 0, 4));
            Select select = new Select(0.5, 0.1, 0, new Const(7), new Const(3), depth);
            Assert.Equal(7, select.GetValue(0, 0, 0));
            // With 0.1 below 0.5, a control of 3 still takes the second source, so there is no
            // upper limit.
            Assert.Equal(3, select.GetValue(0, 0, 3));
        }
    }
}
