using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using GameLibrary;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The fortress's stock as a save brings it back, counted and searched with the "any material"
    /// wildcard by the load, the mining job and the pasture; a farm with no seed; a new pile cell. Items, characters, troughs and the fortress read a pool when made, so they are
    /// empty shells here holding only the fields these paths read (an item its history and
    /// position, a character its mind, a trough its construction ID and contents, a fortress its
    /// stock and farms). A search that reaches a stocked item stops at Item.Claimed, which reads
    /// A.ConstantPool: that stop is what shows the item was found.
    /// </summary>
    [Collection("Game")]
    public class StockTests
    {
        static readonly BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;
        static uint nextID = 2100;

        static T Shell<T>(params (Type type, string name, object value)[] fields)
        {
            object shell = RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach (var f in fields)
                f.type.GetField(f.name, Field).SetValue(shell, f.value);
            return (T)shell;
        }

        internal static Item NewItem(GnomanEmpire game, string itemID, string materialID, ItemQuality quality, Vector3 pos)
        {
            Item item = Shell<Item>((typeof(Item), "mHistory", new ItemHistory(itemID, materialID) { Quality = quality }),
                (typeof(GameEntity), "m_id", nextID++));
            item.Position = pos;
            game.EntityManager.Entities.Add(item.ID, item);
            game.Map.GetCell(pos).AddObject(item);
            return item;
        }

        /// <summary>
        /// A fortress holding the stock a save of 0.11.0 lists (each item under its own quality and
        /// material), loaded as the game loads it; before 0.11.2 the food/drink count is recounted.
        /// </summary>
        internal static Fortress LoadFortress(GnomanEmpire game, params Item[] items)
        {
            game.LoadingSaveVersion = (uint)Game.Version.V0_11_0;
            MemoryStream saved = new MemoryStream();
            BinaryWriter w = new BinaryWriter(saved);
            w.Write(items.Select(i => i.ItemID).Distinct().Count());
            foreach (var byID in items.GroupBy(i => i.ItemID))
            {
                w.Write(byID.Key);
                w.Write(byID.Count());
                foreach (Item item in byID)
                {
                    w.Write((int)item.Quality); w.Write(1); w.Write(item.MaterialID); w.Write(1); w.Write(item.ID);
                }
            }
            w.Write(0); w.Write(0); w.Write(0); w.Write(0u);   // piles, tracked groups, food count, next pile
            saved.Position = 0;
            StockManager stock = new StockManager(new BinaryReader(saved));
            stock.OnSerializationComplete();
            Fortress fortress = Shell<Fortress>((typeof(Fortress), "stockManager", stock), (typeof(Fortress), "farmManager", new FarmManager()));
            game.Fortress = fortress;
            return fortress;
        }

        /// <summary>
        /// Air, a stone floor on level 1 and solid stone, as PathfinderTests has it: the NavGraph
        /// covers level 1 from column and row 1 on.
        /// </summary>
        internal static Map StockMap(GnomanEmpire game)
        {
            Map map = JobBoardTests.FloorMap(game, 6);
            map.CreateMap(6, 6, 3);
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 6; x++)
                {
                    map.Levels[0][y][x] = new MapCell(game.GameDefs.TerrainSettings.AirMaterialID);
                    map.Levels[1][y][x] = new MapCell(game.GameDefs.TerrainSettings.StoneMaterialIDs[0]);
                    map.Levels[2][y][x] = new MapCell(game.GameDefs.TerrainSettings.StoneMaterialIDs[0]);
                    map.Levels[1][y][x].SetWallFromMaterialID(game.GameDefs.TerrainSettings.AirMaterialID);
                }
            NavGraphNode.ResetGUIDs();
            map.NavGraph = new NavGraph(map);
            game.EntityManager = new GameEntityManager();
            return map;
        }

        static void AssertStopsAtClaimedItem(Exception stop)
        {
            TypeInitializationException pool = Assert.IsType<TypeInitializationException>(stop);
            Assert.Equal("A.ConstantPool", pool.TypeName);
            Assert.Contains("Game.Item.get_Claimed", stop.StackTrace);
        }

        [Fact]
        public void FoodAndAMiningToolInStockAreFoundInAnyMaterial()
        {
            GnomanEmpire game = GameStart.Game;
            string stone = game.GameDefs.TerrainSettings.StoneMaterialIDs[0];
            StockMap(game).GetCell(new Vector3(4, 4, 1)).SetWallFromMaterialID(stone);
            LoadFortress(game,
                NewItem(game, "Mushroom", "Flesh", ItemQuality.Poor, new Vector3(2, 1, 1)),
                NewItem(game, "Mushroom", "Wood", ItemQuality.Poor, new Vector3(3, 1, 1)),
                NewItem(game, "Beer", "Water", ItemQuality.Fine, new Vector3(3, 2, 1)),
                NewItem(game, "Pickaxe", "Wood", ItemQuality.Average, new Vector3(2, 2, 1)));
            Assert.Equal(2, game.Fortress.StockManager.FoodDrinkCount);   // Poor grade only, as first written

            JobSetting mine = game.GameDefs.JobSettings.GetJobSetting(JobType.Mine);
            string noTool = mine.RequiredToolItemID;
            mine.RequiredToolItemID = "Pickaxe";
            try
            {
                MineJob job = new MineJob(new Vector3(4, 4, 1));
                Character miner = Shell<Character>();
                miner.Position = new Vector3(1, 1, 1);
                job.Claim(miner);
                AssertStopsAtClaimedItem(Record.Exception(() => job.FindTool()));
            }
            finally
            {
                mine.RequiredToolItemID = noTool;
            }
        }

        [Fact]
        public void AFarmWithNoSeedChosenOffersNoPlanting()
        {
            GnomanEmpire game = GameStart.Game;
            Map map = StockMap(game);
            for (int y = 1; y < 5; y++)
                for (int x = 1; x < 5; x++)
                {
                    MapCell cell = map.GetCell(new Vector3(x, y, 1));
                    cell.SetFloorFromMaterialID(game.GameDefs.DesignationSettings.FarmMaterialID);
                    cell.EmbeddedFloor = new TilledSoil(new Vector3(x, y, 1));
                    cell.Outside = true;    // a surface farm takes outside cells
                }
            Fortress fortress = LoadFortress(game);
            Farm farm = new Farm(1);
            farm.DivideIntoAllowedAreas(new Rectangle(1, 1, 3, 3));
            fortress.FarmManager.Farms.Add(farm);
            Assert.NotEqual(-Vector3.One, farm.UnplantedSpot());

            Character farmer = Shell<Character>();
            farmer.Mind = new Mind(farmer);
            Assert.Null(fortress.FarmManager.FindJob(farmer));
        }

        /// <summary>
        /// Troughs are constructions, whose defs ship empty; a mod gives the trough its capacity.
        /// </summary>
        [Fact]
        public void APastureSetToAnyFindsFoodInStockForItsTrough()
        {
            GnomanEmpire game = GameStart.Game;
            GameDefs defs = game.GameDefs;
            string mod = Path.Combine("ModFolders", "T21Mod");
            Directory.CreateDirectory(Path.Combine(mod, "Defs"));
            File.WriteAllText(Path.Combine(mod, "Defs", "constructions.xml"),
                "<Defs><ItemDef><ID>Trough</ID><Effect><Effect>Storage</Effect><Amount>2</Amount></Effect></ItemDef></Defs>");
            defs.ModFolder = mod;
            try
            {
                StockMap(game);
                LoadFortress(game, NewItem(game, Tags.O_BlackGrubs, "Flesh", ItemQuality.Average, new Vector3(3, 3, 1)));
                Trough trough = Shell<Trough>((typeof(Construction), "mConstructionID", "Trough"),
                    (typeof(Trough), "m_containedResources", new System.Collections.Generic.List<Item>()));
                trough.Position = new Vector3(1, 1, 1);
                Pasture pasture = new Pasture(1);
                pasture.AddTrough(trough);

                pasture.SetFoodMaterial(Map.MatStone);   // the pasture window's "Any" row
                AssertStopsAtClaimedItem(Record.Exception(() => pasture.FindTroughToFill()));
            }
            finally
            {
                defs.ModFolder = "";
                defs.ReadDefs(false);
                Directory.Delete(mod, true);
            }
        }

        /// <summary>
        /// The pasture window's male limit set to the two males pastured: CanFitAnimal takes two.
        /// </summary>
        [Fact]
        public void AMaleLimitSetToTheMalesPasturedKeepsThemAll()
        {
            StockMap(GameStart.Game);
            Pasture pasture = new Pasture(1);
            for (int i = 0; i < 2; i++)
            {
                Character male = GnomeWorkTests.Gnome();
                GnomeWorkTests.Set(male.History, "mGender", GenderType.Male);
                male.JoinPasture(pasture);
            }

            pasture.MaxMales = 2;
            Assert.Equal(2, pasture.PasturedAnimals.Count);
        }

        [Fact]
        public void AllowedItemsLyingOnANewPileCellBecomeStocked()
        {
            GnomanEmpire game = GameStart.Game;
            StockMap(game);
            Item log = NewItem(game, "Log", "Wood", ItemQuality.Average, new Vector3(2, 1, 1));
            Item plank = NewItem(game, "Plank", "Wood", ItemQuality.Average, new Vector3(1, 2, 1));
            LoadFortress(game, log, plank);
            Stockpile pile = new Stockpile(1);
            pile.AddAllowedItem("Log");

            pile.DivideIntoAllowedAreas(new Rectangle(1, 1, 3, 3));
            Assert.True(log.InStockpile);
            Assert.False(plank.InStockpile);
            Assert.Equal(1, pile.StockedItems["Log"].QuantityInStock(ItemQuality.Any, Map.ANY));
        }

        /// <summary>
        /// A pile laid round a wall in its last row keeps to the cells it took: the strip left of
        /// the wall is that one row, not the row below the area as well.
        /// </summary>
        [Fact]
        public void APileRoundAWallCoversOnlyTheCellsItTook()
        {
            GnomanEmpire game = GameStart.Game;
            StockMap(game).GetCell(new Vector3(3, 4, 1)).SetWallFromMaterialID(game.GameDefs.TerrainSettings.StoneMaterialIDs[0]);
            Stockpile pile = new Stockpile(1);

            pile.DivideIntoAllowedAreas(new Rectangle(1, 1, 4, 3));
            foreach (Rectangle area in pile.Areas)
                for (int y = area.Top; y <= area.Bottom; y++)
                    for (int x = area.Left; x <= area.Right; x++)
                        Assert.Same(pile, game.Map.GetCell(new Vector3(x, y, 1)).Designation);
        }

        /// <summary>
        /// A stock job taking a log into a chest ends with the log gone (used up on the way): the
        /// chest keeps neither the job nor the slot it held for the log.
        /// </summary>
        [Fact]
        public void AStockJobWhoseItemIsGoneLeavesItsContainerFree()
        {
            GnomanEmpire game = GameStart.Game;
            StockMap(game);
            Item log = NewItem(game, "Log", "Wood", ItemQuality.Average, new Vector3(2, 1, 1));
            StorageContainer chest = Shell<StorageContainer>((typeof(StorageContainer), "mStockJobs", new System.Collections.Generic.List<Job>()),
                (typeof(StorageContainer), "mReservedSlots", 1), (typeof(GameEntity), "m_id", nextID++));
            chest.Position = new Vector3(4, 4, 1);
            game.EntityManager.Entities.Add(chest.ID, chest);
            StockItemJob job = new StockItemJob(chest.Position, log, new StockItemJobData(log.ID, chest.ID));
            chest.AddStockJob(job);

            game.EntityManager.Entities.Remove(log.ID);
            job.Complete(null);
            Assert.Empty(chest.StockJobs);
            Assert.False(chest.HasReservations());
        }

        /// <summary>
        /// A prospector's order for a Fine stone at most searches the stock for its Average rock
        /// (the search stops at Item.Claimed) instead of being dropped unsearched. Workshop defs
        /// ship empty, so the prospector's def is added here.
        /// </summary>
        [Fact]
        public void AProspectorsAtMostOrderSearchesTheStock()
        {
            GnomanEmpire game = GameStart.Game;
            string stone = game.GameDefs.TerrainSettings.StoneMaterialIDs[0];
            string shopID = game.GameDefs.WorkshopSettings.ProspectorID;
            StockMap(game);
            typeof(GameDefs).GetMethod("AddWorkshopDef", Field).Invoke(game.GameDefs, new object[] { new WorkshopDef { ID = shopID } });
            Fortress fortress = LoadFortress(game, NewItem(game, "Rock", stone, ItemQuality.Average, new Vector3(3, 3, 1)));
            typeof(Fortress).GetField("jobBoard", Field).SetValue(fortress, new JobBoard());
            Prospector prospector = Shell<Prospector>((typeof(Workshop), "mWorkshopID", shopID),
                (typeof(Workshop), "mJobQueue", new System.Collections.Generic.List<WorkshopJob>()), (typeof(GameEntity), "m_id", nextID++));
            prospector.Position = new Vector3(1, 1, 1);
            ItemComponent rock = (ItemComponent)RuntimeHelpers.GetUninitializedObject(typeof(ItemComponent));
            rock.ItemID = "Rock";
            rock.Quantity = 1;
            CraftableItem gem = new CraftableItem { ItemID = "Gem", Components = new[] { rock }, AttributeUsed = new[] { CharacterAttributeType.Fitness } };
            prospector.CraftItem(gem, new System.Collections.Generic.List<string> { stone }, ItemQuality.Fine, true);

            AssertStopsAtClaimedItem(Record.Exception(() => prospector.GetJob(null)));
        }

        /// <summary>
        /// A save of 0.9.18 holds no stock records and no food count: piles, the old tracked-group
        /// count and capacity, next pile ID.
        /// </summary>
        [Fact]
        public void AStockOfA0_9_18SaveLoads()
        {
            GnomanEmpire game = GameStart.Game;
            uint version = game.LoadingSaveVersion;
            game.LoadingSaveVersion = (uint)Game.Version.V0_9_18;
            try
            {
                MemoryStream saved = new MemoryStream();
                BinaryWriter w = new BinaryWriter(saved);
                w.Write(0); w.Write(0); w.Write(0); w.Write(0u);
                saved.Position = 0;
                StockManager stock = new StockManager(new BinaryReader(saved));

                stock.OnSerializationComplete();
                Assert.Empty(stock.Stockpiles);
            }
            finally
            {
                game.LoadingSaveVersion = version;
            }
        }
    }
}
