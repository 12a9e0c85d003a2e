using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using Game.Behaviors;
using Game.BehaviorTree;
using GameLibrary;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Goblin raiders and tunnelers and breeding animals through their own trees, on PathfinderTests'
    /// map or StockTests' stock, with creatures
    /// made as GnomeWorkTests makes them; a goblin belongs to a goblin faction and tunnels made
    /// without their constructors. The jobs stop at hidden pools: a found valuable at Item.Claimed,
    /// a dug entrance in GoblinTunnel's constructor, a dig in GoblinTunnel.ProgressDig, mating in
    /// Body.Impregnate.
    /// </summary>
    [Collection("Game")]
    public class RaiderTests
    {
        static GoblinFaction Goblins(Character goblin)
        {
            var goblins = (GoblinFaction)RuntimeHelpers.GetUninitializedObject(typeof(GoblinFaction));
            typeof(Faction).GetField("mID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(goblins, 2600u);
            GnomeWorkTests.Set(goblin.History, "mFactionID", 2600u);
            GameStart.Game.World.CreateWorld();
            GameStart.Game.World.AIDirector.AddFaction(goblins);
            return goblins;
        }

        /// <summary>
        /// A raider with no goal yet looks for the settings' desirable item (a clipping) in any
        /// material, and reaches the stocked one.
        /// </summary>
        [Fact]
        public void ANewRaiderLooksForAValuableOfAnyMaterial()
        {
            GnomanEmpire game = GameStart.Game;
            StockTests.StockMap(game);
            StockTests.LoadFortress(game, StockTests.NewItem(game, "Clipping", "Wood", ItemQuality.Average, new Vector3(3, 3, 1)));
            Character raider = GnomeWorkTests.Gnome();

            GnomeWorkTests.AssertStopsIn("Game.Item.get_Claimed", Record.Exception(() => new FindAccessibleGoods().Execute(raider, 0.1f)));
        }

        /// <summary>
        /// With no entrance the tunneler digs one where it stands. With an entrance and no exit it
        /// walks to the entrance (running all the way) and digs on there.
        /// </summary>
        [Fact]
        public void ATunnelerDigsAnEntranceThenWalksBackToItToDigOn()
        {
            GnomeWorkTests.MakeFortress();
            Character gnome = GnomeWorkTests.Gnome();
            var tunneler = (Tunneler)RuntimeHelpers.GetUninitializedObject(typeof(Tunneler));
            foreach (string field in new[] { "mBody", "mHistory", "mPathfinder" })
            {
                FieldInfo f = typeof(Character).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                f.SetValue(tunneler, f.GetValue(gnome));
            }
            tunneler.Position = new Vector3(1, 1, 1);
            GoblinFaction goblins = Goblins(tunneler);
            var dig = new DigTunnel();
            GnomeWorkTests.AssertStopsIn("Game.GoblinTunnel..ctor", Record.Exception(() => dig.Execute(tunneler, 0.1f)));

            var entrance = (GoblinTunnel)RuntimeHelpers.GetUninitializedObject(typeof(GoblinTunnel));
            entrance.Position = new Vector3(2, 4, 1);
            goblins.SetTunnelEntrance(entrance);
            Assert.Equal(TaskResult.Running, dig.Execute(tunneler, 0.1f));
            Assert.Equal(entrance.Position, tunneler.DesiredPosition);
            GnomeWorkTests.Walk(tunneler, false);
            Assert.Equal(TaskResult.Running, dig.Execute(tunneler, 0.1f));
            GnomeWorkTests.Walk(tunneler, true);
            GnomeWorkTests.AssertStopsIn("Game.GoblinTunnel.ProgressDig", Record.Exception(() => dig.Execute(tunneler, 0.1f)));
        }

        /// <summary>
        /// With a wall between the entrance and the far end, a raider walks to the entrance (running
        /// all the way) and comes out at the far end; fleeing, it walks to the far end and comes out
        /// at the entrance.
        /// </summary>
        [Fact]
        public void ARaiderGoesThroughTheTunnelPastAWallBothWays()
        {
            GnomeWorkTests.MakeFortress();
            PathfinderTests.MakeMap(false);
            Character raider = GnomeWorkTests.Gnome();
            var entrance = (GoblinTunnel)RuntimeHelpers.GetUninitializedObject(typeof(GoblinTunnel));
            var exit = (GoblinTunnel)RuntimeHelpers.GetUninitializedObject(typeof(GoblinTunnel));
            entrance.Position = new Vector3(1, 4, 1);
            exit.Position = new Vector3(5, 1, 1);
            entrance.Link(exit);
            Goblins(raider).SetTunnelEntrance(entrance);

            var enter = new TravelThroughTunnel();
            Assert.Equal(TaskResult.Running, enter.Execute(raider, 0.1f));
            Assert.Equal(entrance.Position, raider.DesiredPosition);
            GnomeWorkTests.Walk(raider, true);
            Assert.Equal(TaskResult.Success, enter.Execute(raider, 0.1f));
            Assert.Equal(exit.Position, raider.Position);

            raider.Position = new Vector3(5, 5, 1);
            var flee = new TravelThroughTunnelExit();
            Assert.Equal(TaskResult.Running, flee.Execute(raider, 0.1f));
            Assert.Equal(exit.Position, raider.DesiredPosition);
            GnomeWorkTests.Walk(raider, false);
            Assert.Equal(TaskResult.Running, flee.Execute(raider, 0.1f));
            GnomeWorkTests.Walk(raider, true);
            Assert.Equal(TaskResult.Success, flee.Execute(raider, 0.1f));
            Assert.Equal(entrance.Position, raider.Position);
        }

        /// <summary>
        /// An animal walks to its mate, follows it when it moves away, and mates once there.
        /// </summary>
        [Fact]
        public void AnAnimalWalksToItsMateBeforeMating()
        {
            GnomeWorkTests.MakeFortress();
            Character animal = GnomeWorkTests.Gnome(), mate = GnomeWorkTests.Gnome();
            mate.Position = new Vector3(2, 4, 1);
            animal.CurrentNeedGoal = mate;
            var breed = new MakeBabies();

            Assert.Equal(TaskResult.Running, breed.Execute(animal, 0.1f));
            GnomeWorkTests.Walk(animal, false);
            Assert.Equal(TaskResult.Running, breed.Execute(animal, 0.1f));
            mate.Position = new Vector3(1, 5, 1);
            Assert.Equal(TaskResult.Running, breed.Execute(animal, 0.1f));
            Assert.Equal(mate.Position, animal.DesiredPosition);
            GnomeWorkTests.Walk(animal, true);
            GnomeWorkTests.AssertStopsIn("Game.Body.Impregnate", Record.Exception(() => breed.Execute(animal, 0.1f)));
        }
    }
}
