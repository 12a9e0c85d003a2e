using Game;
using GameLibrary;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A small map made as Region.CreateRegion makes its map (the region's fortress is left out: it
    /// reads a hidden pool), with its cells set by hand: one level of
    /// floor, a wall across columns 2 from row 0 to row 3. The path from one side to the other
    /// goes round the wall's open end.
    /// </summary>
    [Collection("Game")]
    public class PathfinderTests
    {
        [Fact]
        public void PathGoesAroundAWall()
        {
            GnomanEmpire game = GameStart.Game;
            GameDefs defs = game.GameDefs;
            defs.ReadDefs();
            string air = defs.TerrainSettings.AirMaterialID;
            string stone = defs.TerrainSettings.StoneMaterialIDs[0];

            Map map = new Map(new TileSet(defs.Tilesheet, new Vector2(18, 13)));
            map.CreateMap(5, 5, 1);
            Region region = new Region();
            region.Map = map;
            game.Region = region;
            for (int row = 0; row < 5; row++)
            {
                for (int col = 0; col < 5; col++)
                {
                    MapCell cell = new MapCell(stone);
                    if (col != 2 || row == 4)
                        cell.SetWallFromMaterialID(air);
                    map.Levels[0][row][col] = cell;
                }
            }
            map.NavGraph = new NavGraph(map);

            Pathfinder pathfinder = new Pathfinder();
            Assert.True(pathfinder.FindNavPath(new Vector3(0, 0, 0), new Vector3(4, 0, 0), false));
            Vector3 step = Vector3.Zero;
            bool wentRound = false;
            do
            {
                step = pathfinder.NextPos();
                Assert.True(map.IsWalkable(step));
                wentRound |= step == new Vector3(2, 4, 0);
            } while (pathfinder.StepPath());
            Assert.True(wentRound);
            Assert.Equal(new Vector3(4, 0, 0), step);

            Assert.False(pathfinder.CanReach(new Vector3(0, 0, 0), new Vector3(2, 1, 0), false));
        }
    }
}
