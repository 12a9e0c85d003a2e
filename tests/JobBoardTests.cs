using System.Collections.Generic;
using System.IO;
using Game;
using Game.Common;
using Game.GUI;
using GameLibrary;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The job board over a small map made as PathfinderTests makes it: one level of stone floor.
    /// A dug or walled area becomes one job a cell; a character's mind takes a job only while its
    /// profession allows the job's skill (Labor in the shipped job settings). Handing the job to a
    /// character (GetGroupedBuildJobs, ClaimJob) needs a Character, whose Body reads a pool.
    /// The tile selection's own area branches post to the Fortress's board, and a Fortress reads
    /// a pool when made (Military) or loaded (PastureManager): its cell rules are checked through
    /// NumJobsInSelection, whose box is the cell (0, 0, 0) until a selection starts.
    /// </summary>
    [Collection("Game")]
    public class JobBoardTests
    {
        internal static Map FloorMap(GnomanEmpire game, int size)
        {
            GameDefs defs = game.GameDefs;
            defs.ReadDefs();
            Map map = new Map(new TileSet(defs.Tilesheet, new Vector2(18, 13)));
            map.CreateMap(size, size, 1);
            Region region = new Region();
            region.Map = map;
            game.Region = region;
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    MapCell cell = new MapCell(defs.TerrainSettings.StoneMaterialIDs[0]);
                    cell.SetWallFromMaterialID(defs.TerrainSettings.AirMaterialID);
                    map.Levels[0][row][col] = cell;
                }
            }
            map.NavGraph = new NavGraph(map);
            return map;
        }

        [Fact]
        public void AreaBecomesJobsThatOnlyASkilledMindTakes()
        {
            GnomanEmpire game = GameStart.Game;
            Map map = FloorMap(game, 4);
            JobBoard board = new JobBoard();
            board.AddGroupJobs(new Rectangle(0, 0, 3, 1), 0, JobType.DigHole);
            Assert.IsType<DigFloorJob>(map.GetCell(new Vector3(1, 0, 0)).ProposedJob);
            Assert.IsType<DigFloorJob>(map.GetCell(new Vector3(3, 1, 0)).ProposedJob);
            Assert.Null(map.GetCell(new Vector3(0, 2, 0)).ProposedJob);

            board.AddGroupJobs(new Rectangle(0, 3, 1, 0), 0, JobType.BuildWall, "Wall", CameraOrientation.FrontLeft, new List<JobComponent> { new JobComponent("Block", "Stone") });
            Assert.IsType<BuildWallJob>(map.GetCell(new Vector3(1, 3, 0)).ProposedJob);

            Job job = map.GetCell(new Vector3(1, 0, 0)).ProposedJob;
            Mind mind = new Mind((Character)null);
            Assert.True(mind.AllowedToPerformJob(job));
            mind.Profession.AllowedSkills.RemoveSkill("Labor");
            Assert.False(mind.AllowedToPerformJob(job));
        }

        [Fact]
        public void MinedAreaBecomesMineJobsOnItsNaturalWallsThatLoadBack()
        {
            GnomanEmpire game = GameStart.Game;
            string stone = game.GameDefs.TerrainSettings.StoneMaterialIDs[0];
            Map map = FloorMap(game, 4);
            map.GetCell(new Vector3(1, 1, 0)).SetWallFromMaterialID(stone);
            map.GetCell(new Vector3(2, 1, 0)).SetWallFromMaterialID(stone);
            JobBoard board = new JobBoard();
            board.AddGroupJobs(new Rectangle(0, 1, 3, 0), 0, JobType.Mine);
            Assert.IsType<MineJob>(map.GetCell(new Vector3(1, 1, 0)).ProposedJob);
            Assert.IsType<MineJob>(map.GetCell(new Vector3(2, 1, 0)).ProposedJob);
            Assert.Null(map.GetCell(new Vector3(0, 1, 0)).ProposedJob);
            Assert.Null(map.GetCell(new Vector3(3, 1, 0)).ProposedJob);

            MemoryStream saved = new MemoryStream();
            board.Serialize(new BinaryWriter(saved));
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            map = FloorMap(game, 4);
            map.GetCell(new Vector3(1, 1, 0)).SetWallFromMaterialID(stone);
            map.GetCell(new Vector3(2, 1, 0)).SetWallFromMaterialID(stone);
            saved.Position = 0;
            new JobBoard(new BinaryReader(saved));
            Assert.Equal(saved.Length, saved.Position);
            Assert.IsType<MineJob>(map.GetCell(new Vector3(2, 1, 0)).ProposedJob);
        }

        [Fact]
        public void CancelNeedsAJobOnTheCellAndDeconstructSomethingBuilt()
        {
            GnomanEmpire game = GameStart.Game;
            Map map = FloorMap(game, 2);
            TileSelectionManager selection = new TileSelectionManager();

            selection.SetMouseAction(JobType.CancelJob, true);
            Assert.Equal(0u, selection.NumJobsInSelection());
            selection.SetMouseAction(JobType.Deconstruct, true);
            Assert.Equal(0u, selection.NumJobsInSelection());

            new DigFloorJob(Vector3.Zero);
            selection.SetMouseAction(JobType.CancelJob, true);
            Assert.Equal(1u, selection.NumJobsInSelection());
            selection.SetMouseAction(JobType.Deconstruct, true);
            Assert.Equal(0u, selection.NumJobsInSelection());
        }
    }
}
