using LibNoise.Xna.Generator;
using LibNoise.Xna.Operator;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The depth layering of Map.CreateAshMap, built from the LibNoise modules as Map builds it
    /// (Map.GenerateMap itself needs a CreateWorldOptions, whose constructor reads a hidden pool).
    /// On a 20-level map the depth gradient minus 0.5 decides, per level: air on the two top
    /// levels, the surface mix at the top, the stone bands down to 30% of the depth, the deep
    /// stone below.
    /// </summary>
    public class MapNoiseTests
    {
        [Fact]
        public void DepthGradientLaysAirSurfaceAndStoneBandsByLevel()
        {
            const int depth = 20;
            Const air = new Const(0), surface = new Const(1), bandStone = new Const(2), deepStone = new Const(3);
            Cache cache1 = new Cache(new ScaleBias(1, -0.5, new Gradient(Vector3.Zero, new Vector3(0, 0, depth))));
            Select bands = new Select(depth * 0.3f, 0.1, 0, bandStone, deepStone, cache1);
            Select ground = new Select(0, 0, 0, surface, bands, cache1);
            Select finalLayer = new Select(0.99, 0, 0, air, ground, cache1);

            Assert.Equal(0, finalLayer.GetValue(3, 4, 0));
            Assert.Equal(0, finalLayer.GetValue(3, 4, 1));
            Assert.Equal(1, ground.GetValue(3, 4, 0));
            Assert.Equal(2, finalLayer.GetValue(3, 4, 2));
            Assert.Equal(2, finalLayer.GetValue(3, 4, 6));
            Assert.Equal(3, finalLayer.GetValue(3, 4, 7));
            Assert.Equal(3, finalLayer.GetValue(3, 4, depth - 1));
        }
    }
}
