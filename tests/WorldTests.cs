using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    /// <summary>
    /// World generation as a new game runs it: Map.GenerateMap on a small region's map. The world
    /// options' constructor reads A.ConstantPool (the default size, offsets and terrain values), so
    /// they are made without it and hold what the advanced setup sets. The offsets put the map where
    /// the hills let the layered ground show (around offsets 0, 0 the hill noise is near 1 and every
    /// cell comes out air). A second stone makes the depth bands' draws from the seed show.
    /// </summary>
    [Collection("Game")]
    public class WorldTests
    {
        static List<string> Generate(GnomanEmpire game, uint seed)
        {
            var options = (CreateWorldOptions)RuntimeHelpers.GetUninitializedObject(typeof(CreateWorldOptions));
            options.Seed = seed;
            options.OffsetX = -500;
            options.OffsetY = -840;
            options.GroundHeight = 1;
            options.GroundFrequency = 0.05;
            options.GroundOctave = 3;
            Map map = new Map(new TileSet(game.GameDefs.Tilesheet, new Vector2(18, 13)));
            map.CreateMap(8, 8, 12);
            game.Region = new Region();
            game.Region.Map = map;
            game.EntityManager = new GameEntityManager();
            map.GenerateMap(options);
            return (from z in Enumerable.Range(0, 12) from y in Enumerable.Range(0, 8) from x in Enumerable.Range(0, 8)
                    let cell = map.GetCell(new Vector3(x, y, z))
                    select cell.GetWallMaterialID() + "/" + cell.GetFloorMaterialID()).ToList();
        }

        [Fact]
        public void GeneratedWorldHasAirAboveGroundAndStoneBelowTheSameForTheSameSeed()
        {
            GnomanEmpire game = GameStart.Game;
            game.GameDefs.ReadDefs();
            List<string> stones = game.GameDefs.TerrainSettings.StoneMaterialIDs;
            stones.Add("Obsidian");
            try
            {
                List<string> cells = Generate(game, 7);
                for (int i = 0; i < 64; i++)
                {
                    Assert.Equal("Air/Air", cells[i]);
                    string below = cells[128 + i].Split('/')[0];
                    Assert.Equal("Air/" + below, cells[64 + i]);    // the ground: a floor of the stone below
                    for (int z = 2; z < 10; z++)
                        Assert.Contains(cells[z * 64 + i].Split('/')[0], stones);
                }
                Assert.Equal(cells, Generate(game, 7));
                Assert.NotEqual(cells, Generate(game, 8));
            }
            finally
            {
                stones.Remove("Obsidian");
            }
        }

        [Fact]
        public void TheVanillaTilesheetOpensAtItsPathInTheContentFolder()
        {
            GnomanEmpire game = GameStart.Game;
            Directory.CreateDirectory(Path.Combine("content", "gfx"));
            using (FileStream file = File.Create(game.World.TileSheet))
                new Texture2D(game.GraphicsDevice, 3, 2).SaveAsPng(file, 3, 2);
            try
            {
                Assert.Equal(3, game.World.GetTilesheet().Width);
            }
            finally
            {
                Directory.Delete(Path.Combine("content", "gfx"), true);
            }
        }

        /// <summary>
        /// Digging out the ground's floor under open sky (GnomeWorkTests' fortress on
        /// PathfinderTests' map: air on levels 0 and 1, stone below, all of it seen) exposes the
        /// stone cell below to the sky.
        /// </summary>
        [Fact]
        public void TheCellBelowAFloorDugUnderOpenSkyIsOutside()
        {
            Fortress fortress = GnomeWorkTests.MakeFortress();
            GnomeWorkTests.Set(fortress, "entitiesByEffect", new Dictionary<GameLibrary.ItemEffectType, List<GameEntity>>());
            Map map = GameStart.Game.Map;
            foreach (MapCell[][] level in map.Levels)
                foreach (MapCell[] row in level)
                    foreach (MapCell cell in row)
                        cell.IsVisible = true;
            MapCell below = map.GetCell(new Vector3(1, 1, 2));
            below.Outside = false;

            map.RemoveFloor(new Vector3(1, 1, 1), false);

            Assert.True(below.Outside);
        }
    }
}
