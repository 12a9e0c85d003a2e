using Game;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A sapling of the shipped Wood tree on the floor map of JobBoardTests, on the region's first
    /// day (spring): it counts down its plant's grow time and then gives its cell to a tree. Winter
    /// needs the day to advance, and Region.Update's day events notify through the World's
    /// NotificationManager, which only a new or loaded world makes (a new world stops at
    /// CreateWorldOptions' hidden pool).
    /// </summary>
    [Collection("Game")]
    public class GroveTests
    {
        [Fact]
        public void SaplingBecomesATreeAfterItsGrowTime()
        {
            GnomanEmpire game = GameStart.Game;
            Map map = JobBoardTests.FloorMap(game, 2);
            float growTime = game.GameDefs.PlantDefFromMaterial("Wood").GrowTimeMax * 30 * 12;
            Assert.NotEqual(Season.Winter, game.Region.Season());

            Sapling sapling = new Sapling(new Vector3(1, 1, 0), "Wood");
            game.EntityManager.SpawnEntityImmediate(sapling);
            sapling.Update(growTime / 2);
            Assert.Same(sapling, map.GetCell(new Vector3(1, 1, 0)).EmbeddedWall);
            sapling.Update(growTime);
            Tree tree = Assert.IsType<Tree>(map.GetCell(new Vector3(1, 1, 0)).EmbeddedWall);
            Assert.Equal("Wood", tree.MaterialID);
        }

        [Theory]
        [InlineData(75u, "svn.materials.air", "material.empty")]
        [InlineData(77u, "svn.materials.dirt", "material.dirt")]
        public void AGroveOfASaveBeforeTheMaterialRenamesLoadsItsClippingMaterialRenamed(uint saveVersion, string saved, string loaded)
        {
            GnomanEmpire game = GameStart.Game;
            JobBoardTests.FloorMap(game, 1);
            var stream = new System.IO.MemoryStream();
            new Grove(0) { ClippingMaterialID = saved }.Serialize(new System.IO.BinaryWriter(stream));
            uint version = game.LoadingSaveVersion;
            game.LoadingSaveVersion = saveVersion;
            try
            {
                var grove = new Grove(new System.IO.BinaryReader(new System.IO.MemoryStream(stream.ToArray())));
                Assert.Equal(loaded, grove.ClippingMaterialID);
            }
            finally
            {
                game.LoadingSaveVersion = version;
            }
        }
    }
}
