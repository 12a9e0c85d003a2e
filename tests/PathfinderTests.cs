using Game;
using GameLibrary;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A small map made as Region.CreateRegion makes its map (the region's fortress is left out: it
    /// reads a hidden pool), with its cells set by hand as a generated map has them: air on level 0,
    /// a stone floor on level 1 (the NavGraph covers levels 1 and deeper, columns and rows from 1),
    /// solid stone on level 2. A wall runs down column 3; with a gap at row 5 the path from one
    /// side to the other goes through the gap, without it the two sides are apart.
    /// </summary>
    [Collection("Game")]
    public class PathfinderTests
    {
        internal static Map MakeMap(bool gap)
        {
            GnomanEmpire game = GameStart.Game;
            string air = game.GameDefs.TerrainSettings.AirMaterialID;
            string stone = game.GameDefs.TerrainSettings.StoneMaterialIDs[0];

            Map map = new Map(new TileSet(game.GameDefs.Tilesheet, new Vector2(18, 13)));
            map.CreateMap(7, 7, 3);
            game.Region = new Region();
            game.Region.Map = map;
            for (int row = 0; row < 7; row++)
            {
                for (int col = 0; col < 7; col++)
                {
                    map.Levels[0][row][col] = new MapCell(air);
                    map.Levels[1][row][col] = new MapCell(stone);
                    map.Levels[2][row][col] = new MapCell(stone);
                    if (col != 3 || (gap && row == 5))
                        map.Levels[1][row][col].SetWallFromMaterialID(air);
                }
            }
            NavGraphNode.ResetGUIDs();
            map.NavGraph = new NavGraph(map);
            return map;
        }

        [Fact]
        public void PathGoesThroughTheGapInAWall()
        {
            Map map = MakeMap(true);
            Pathfinder pathfinder = new Pathfinder();
            Assert.True(pathfinder.FindNavPath(new Vector3(1, 1, 1), new Vector3(5, 1, 1), false));
            Vector3 step;
            bool throughGap = false;
            do
            {
                step = pathfinder.NextPos();
                Assert.True(map.IsWalkable(step));
                throughGap |= step == new Vector3(3, 5, 1);
            } while (pathfinder.StepPath());
            Assert.True(throughGap);
            Assert.Equal(new Vector3(5, 1, 1), step);
            Assert.True(pathfinder.AtEndPosition(step));

            Assert.False(pathfinder.CanReach(new Vector3(1, 1, 1), new Vector3(3, 1, 1), false));
            Assert.True(pathfinder.CanReach(new Vector3(1, 1, 1), new Vector3(3, 1, 1), true));
        }

        [Fact]
        public void AWallWithoutAGapSplitsTheNavGraph()
        {
            Map map = MakeMap(false);
            Assert.True(map.IsConnected(new Vector3(1, 1, 1), new Vector3(2, 6, 1)));
            Assert.False(map.IsConnected(new Vector3(1, 1, 1), new Vector3(5, 1, 1)));
            Assert.False(new Pathfinder().FindNavPath(new Vector3(1, 1, 1), new Vector3(5, 1, 1), false));
        }
    }
}
