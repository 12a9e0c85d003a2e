using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using Game.Common;
using Game.GUI;
using Game.GUI.Controls;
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
    /// NumJobsInSelection, whose box is the cell (0, 0, 0) until a selection starts, and its tools
    /// run as a mouse press runs them (MouseActionJob), the build chooser's Build button clicked.
    /// </summary>
    [Collection("Game")]
    public class JobBoardTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The tile selection's own handling, on the region of the last FloorMap, with a Fortress
        /// and an in-game HUD made without their constructors (both read a pool: Military, HUD),
        /// holding only what these paths read: the job board, stock and rooms, and the HUD's window
        /// list. The HUD stands in the GUI until the action ends.
        /// </summary>
        static void WithTools(GnomanEmpire game, System.Action<TileSelectionManager, InGameHUD> action)
        {
            Fortress fortress = (Fortress)RuntimeHelpers.GetUninitializedObject(typeof(Fortress));
            typeof(Fortress).GetField("jobBoard", Private).SetValue(fortress, new JobBoard());
            typeof(Fortress).GetField("stockManager", Private).SetValue(fortress, new StockManager());
            typeof(Fortress).GetField("roomManager", Private).SetValue(fortress, new RoomManager());
            game.Fortress = fortress;
            TileSelectionManager selection = new TileSelectionManager();
            game.Region.TileSelectionManager = selection;
            InGameHUD hud = (InGameHUD)RuntimeHelpers.GetUninitializedObject(typeof(InGameHUD));
            typeof(InGameHUD).GetField("mWindows", Private).SetValue(hud, new List<Window>());
            MenuStack menu = game.GuiManager.MenuStack;
            bool paused = game.World.Paused;
            game.GuiManager.MenuStack = hud;
            try
            {
                action(selection, hud);
            }
            finally
            {
                hud.CloseWindow();
                game.GuiManager.MenuStack = menu;
                game.World.Paused.Value = paused;
            }
        }

        /// <summary>
        /// The construction "T19Wall" of two "T19Block" in stone. ItemComponent and ItemDef read a
        /// pool when made, so they are made without their constructors, with the fields read here.
        /// </summary>
        static string AddWallDef(GnomanEmpire game)
        {
            string stone = game.GameDefs.TerrainSettings.StoneMaterialIDs[0];
            ItemDef block = (ItemDef)RuntimeHelpers.GetUninitializedObject(typeof(ItemDef));
            block.ID = "T19Block";
            game.GameDefs.ItemDefs.Add(block.ID, block);
            ItemComponent component = (ItemComponent)RuntimeHelpers.GetUninitializedObject(typeof(ItemComponent));
            component.ItemID = block.ID;
            component.Quantity = 2;
            component.AllowedMaterials = new List<string> { stone };
            component.RestrictedMaterials = new List<string>();
            ConstructionDef wall = new ConstructionDef { ID = "T19Wall", Name = "Wall", Components = new[] { component } };
            typeof(GameDefs).GetMethod("AddConstructionDef", Private).Invoke(game.GameDefs, new object[] { wall });
            return stone;
        }

        /// <summary>
        /// Runs the armed tool on the box from one corner to the other, as a mouse press does.
        /// </summary>
        static void Act(TileSelectionManager selection, Vector3 from, Vector3 to)
        {
            typeof(TileSelectionManager).GetField("m_BottomCorner", Private).SetValue(selection, from);
            typeof(TileSelectionManager).GetField("m_TopCorner", Private).SetValue(selection, to);
            typeof(TileSelectionManager).GetField("m_ActionCell", Private).SetValue(selection, from);
            typeof(TileSelectionManager).GetMethod("MouseActionJob", Private).Invoke(selection, null);
        }

        static bool ClickBuild(Control root)
        {
            if (root == null)
                return false;
            foreach (Control child in root.ClientControls.ToArray())
            {
                if (child is Button && child.Text == "Build")
                {
                    typeof(Control).GetMethod("OnClick", Private).Invoke(child, new object[] { new Game.GUI.Controls.EventArgs() });
                    return true;
                }
                if (ClickBuild(child))
                    return true;
            }
            return false;
        }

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

        /// <summary>
        /// A ramp mined up into a cell whose floor the player built: the shipped item settings give
        /// the mined wall no item, which the stock can't take, so both ways end in an exception.
        /// </summary>
        [Fact]
        public void ARampMinedUpToABuiltFloorLeavesTheFloor()
        {
            GnomanEmpire game = GameStart.Game;
            GnomeWorkTests.Set(GnomeWorkTests.MakeFortress(), "entitiesByEffect", new Dictionary<ItemEffectType, List<GameEntity>>());
            game.EntityManager = new GameEntityManager();
            MapCell above = game.Map.GetCell(new Vector3(3, 1, 0));     // open air over the wall at (3, 1, 1)
            var floor = (ConstructedTerrain)RuntimeHelpers.GetUninitializedObject(typeof(ConstructedTerrain));
            GnomeWorkTests.Set(floor, "mType", ConstructedTerrainType.Floor);
            floor.Position = new Vector3(3, 1, 0);
            above.SetInFloor(floor);

            Record.Exception(() => new MineRampUp(new Vector3(3, 1, 1)).Complete(null));
            Assert.Same(floor, above.EmbeddedFloor);
        }

        /// <summary>
        /// A dig area in a corridor walled at its far end: the job beside the open floor is the
        /// edge and ranks above the jobs inside, which take their rank from their neighbours.
        /// </summary>
        [Fact]
        public void DigJobsInACorridorRankTheOpenEdgeFirst()
        {
            GnomanEmpire game = GameStart.Game;
            string stone = game.GameDefs.TerrainSettings.StoneMaterialIDs[0];
            Map map = FloorMap(game, 5);
            for (int x = 0; x < 5; x++)
            {
                map.GetCell(new Vector3(x, 0, 0)).SetWallFromMaterialID(stone);
                map.GetCell(new Vector3(x, 2, 0)).SetWallFromMaterialID(stone);
            }
            map.GetCell(new Vector3(4, 1, 0)).SetWallFromMaterialID(stone);
            new JobBoard().AddGroupJobs(new Rectangle(1, 1, 2, 0), 0, JobType.DigHole);

            uint edge = ((OrderedJob)map.GetCell(new Vector3(1, 1, 0)).ProposedJob).Priority;
            Assert.True(edge > ((OrderedJob)map.GetCell(new Vector3(2, 1, 0)).ProposedJob).Priority);
            Assert.True(edge > ((OrderedJob)map.GetCell(new Vector3(3, 1, 0)).ProposedJob).Priority);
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

            // Built furniture; a Construction reads a pool when made, and the rule reads its type only.
            map.GetCell(Vector3.Zero).Objects.Add((Construction)RuntimeHelpers.GetUninitializedObject(typeof(Construction)));
            Assert.Equal(1u, selection.NumJobsInSelection());
        }

        [Fact]
        public void BuildAreaBecomesJobsOfTheChosenConstructionAndMaterials()
        {
            GnomanEmpire game = GameStart.Game;
            Map map = FloorMap(game, 4);
            string stone = AddWallDef(game);
            var settings = (Dictionary<JobType, JobSetting>)typeof(Game.JobSettings).GetField("assignedDict", Private).GetValue(game.GameDefs.JobSettings);
            settings[JobType.BuildWallArea] = new JobSetting { Type = JobType.BuildWallArea, ConstructionIDs = new List<string> { "T19Wall" } };
            WithTools(game, (selection, hud) =>
            {
                selection.SetMouseAction(JobType.BuildWallArea, true);
                Assert.True(ClickBuild(hud.ActiveWindow));
                Assert.Null(hud.ActiveWindow);
                Act(selection, new Vector3(0, 1, 0), new Vector3(3, 1, 0));
                BuildWallJob job = Assert.IsType<BuildWallJob>(map.GetCell(new Vector3(2, 1, 0)).ProposedJob);
                Assert.Equal("T19Wall", ((BuildConstructionJobData)job.Data).ConstructionID);
                Assert.Equal(2, job.RequiredComponents.Count);
                Assert.Equal("T19Block", job.RequiredComponents[1].ItemID);
                Assert.Equal(stone, job.RequiredComponents[1].MaterialID);
                Assert.IsType<BuildWallJob>(map.GetCell(new Vector3(3, 1, 0)).ProposedJob);
            });
        }

        [Fact]
        public void RightClickPlacementPlacesTheChosenConstructionFacingItsWay()
        {
            GnomanEmpire game = GameStart.Game;
            Map map = FloorMap(game, 4);
            AddWallDef(game);
            WithTools(game, (selection, hud) =>
            {
                // As the right-click menu's PlaceOnWall does.
                selection.SetMouseAction(JobType.BuildFurniture, new BuildConstructionJobData("T19Wall", CameraOrientation.BackRight), false, false, false);
                Assert.True(ClickBuild(hud.ActiveWindow));
                Act(selection, new Vector3(1, 2, 0), new Vector3(1, 2, 0));
                BuildConstructionJob job = Assert.IsType<BuildConstructionJob>(map.GetCell(new Vector3(1, 2, 0)).ProposedJob);
                Assert.Equal("T19Wall", ((BuildConstructionJobData)job.Data).ConstructionID);
                Assert.Equal(CameraOrientation.BackRight, ((BuildConstructionJobData)job.Data).Orientation);
                Assert.Equal(2, job.RequiredComponents.Count);
            });
        }

        [Fact]
        public void RoomToolsMakeTheRoomTypesTheRoomManagerReads()
        {
            GnomanEmpire game = GameStart.Game;
            FloorMap(game, 8);
            WithTools(game, (selection, hud) =>
            {
                selection.SetMouseAction(JobType.CreateHospital, true);
                Act(selection, new Vector3(0, 0, 0), new Vector3(3, 3, 0));
                selection.SetMouseAction(JobType.CreateDiningRoom, true);
                Act(selection, new Vector3(4, 0, 0), new Vector3(7, 3, 0));
                selection.SetMouseAction(JobType.CreateDormitory, true);
                Act(selection, new Vector3(0, 4, 0), new Vector3(3, 7, 0));
                Dictionary<RoomType, List<CommunityRoom>> rooms = game.Fortress.RoomManager.CommunityRooms;
                Assert.IsType<Hospital>(Assert.Single(rooms[RoomType.Hospital]));
                Assert.Single(rooms[RoomType.DiningRoom]);
                Assert.Single(rooms[RoomType.Dormitory]);
            });
        }
    }
}
