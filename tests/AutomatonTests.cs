using System;
using System.Collections.Generic;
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
    /// An automaton's own tree, AutomatonBehavior. A new automaton stops in its body as a gnome does
    /// (BodySection.cs:61) and its update before the tree (Character.BehaviorAndFleeing.cs:33), so it is made here as
    /// GnomeWorkTests makes a gnome, with its fuel and not falling, on that test's fortress and map.
    /// </summary>
    [Collection("Game")]
    public class AutomatonTests
    {
        static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static Automaton MakeAutomaton()
        {
            var automaton = (Automaton)RuntimeHelpers.GetUninitializedObject(typeof(Automaton));
            var body = (Body)RuntimeHelpers.GetUninitializedObject(typeof(Body));
            GnomeWorkTests.Set(body, "m_HeldItems", new List<Item>());
            GnomeWorkTests.Set(body, "m_Character", automaton);
            GnomeWorkTests.Set(body, "m_BodySections", new List<BodySection>());
            GnomeWorkTests.Set(body, "m_EquipmentSlots", new Dictionary<EquipmentType, List<BodySection>>());
            GnomeWorkTests.Set(body, "m_EquipmentSlotItems", new Dictionary<EquipmentType, Item>());
            var history = RuntimeHelpers.GetUninitializedObject(typeof(CharacterHistory));
            GnomeWorkTests.Set(history, "mRaceDef", GameStart.Game.GameDefs.RaceDef("Settler"));
            typeof(Character).GetField("mBody", Private).SetValue(automaton, body);
            typeof(Character).GetField("mHistory", Private).SetValue(automaton, history);
            typeof(Character).GetField("mMind", Private).SetValue(automaton, new Mind(automaton));
            typeof(Character).GetField("mPathfinder", Private).SetValue(automaton, new Pathfinder());
            typeof(Character).GetField("mRand", Private).SetValue(automaton, new Random(1));
            typeof(Character).GetField("mFallTarget", Private).SetValue(automaton, -Vector3.One);
            GnomeWorkTests.Set(automaton, "_FuelAmount", 4);
            GnomeWorkTests.Set(automaton, "_FuelTimeLeftOnCurrentFuel", 300f);
            automaton.Position = new Vector3(1, 1, 1);
            return automaton;
        }

        static Item NewItem(string itemID, Vector3 position)
        {
            Item item = (Item)RuntimeHelpers.GetUninitializedObject(typeof(Item));
            GnomeWorkTests.Set(item, "mHistory", new ItemHistory(itemID, "Wood"));
            item.Position = position;
            return item;
        }

        /// <summary>
        /// A powered automaton burns fuel and goes on: with a tool as its goal it leaves the tool be
        /// and goes on to fight, be disassembled and be repaired (which reads the pool); with a fuel
        /// item as its goal it walks there to refuel.
        /// </summary>
        [Fact]
        public void AnAutomatonBurnsFuelAndWalksToItsFuel()
        {
            GnomeWorkTests.MakeFortress();
            var tree = new AutomatonBehavior();
            Automaton automaton = MakeAutomaton();
            Item tool = NewItem("Pickaxe", new Vector3(2, 2, 1));
            Item fuel = NewItem(GameStart.Game.GameDefs.AutomatonSettings.FuelItemID, new Vector3(2, 4, 1));
            automaton.CurrentNeedGoal = tool;
            Exception stop = Record.Exception(() => tree.Execute(automaton, 1f));
            Assert.Equal("A.ConstantPool", Assert.IsType<TypeInitializationException>(stop).TypeName);
            Assert.Contains("Game.Body.NeedsBandage", stop.StackTrace);
            Assert.False(automaton.Pathfinder.Pathing);

            automaton.CurrentNeedGoal = fuel;
            Assert.Equal(TaskResult.Running, tree.Execute(automaton, 1f));
            Assert.True(automaton.FuelPercent() < 1f);
            Assert.True(automaton.Pathfinder.Pathing);
            Assert.Equal(fuel.Position, automaton.DesiredPosition);
        }

        /// <summary>
        /// An automaton waiting to be disassembled, with no goal or a goal that is no workshop, takes
        /// the repair workshop as its goal, walks to it and waits there with that goal, as a gnome's
        /// FindAutomatonJob looks for it. Workshop defs ship empty, so the shop's def is added here.
        /// </summary>
        [Fact]
        public void AnAutomatonToDisassembleFindsTheEngineerShopAndWalksThere()
        {
            GnomanEmpire game = GameStart.Game;
            Fortress fortress = GnomeWorkTests.MakeFortress();
            string shopID = game.GameDefs.AutomatonSettings.RepairWorkshopID;
            if (game.GameDefs.WorkshopDef(shopID) == null)
                typeof(GameDefs).GetMethod("AddWorkshopDef", Private).Invoke(game.GameDefs, new object[] { new WorkshopDef { ID = shopID } });
            var shop = (Workshop)RuntimeHelpers.GetUninitializedObject(typeof(Workshop));
            GnomeWorkTests.Set(shop, "mWorkshopID", shopID);
            shop.Position = new Vector3(2, 4, 1);
            fortress.Workshops.Add(shop);
            var tree = new AutomatonBehavior();
            Automaton automaton = MakeAutomaton();
            automaton.RequestDisassemble();

            Assert.Equal(TaskResult.Running, tree.Execute(automaton, 1f));
            Assert.Same(shop, automaton.CurrentNeedGoal);
            Assert.Equal(TaskResult.Running, tree.Execute(automaton, 1f));
            Assert.Equal(shop.Position, automaton.DesiredPosition);
            GnomeWorkTests.Walk(automaton);
            Assert.Equal(TaskResult.Success, tree.Execute(automaton, 1f));   // waits there for its disassembly
            Assert.Same(shop, automaton.CurrentNeedGoal);

            Automaton withTool = MakeAutomaton();
            withTool.RequestDisassemble();
            withTool.CurrentNeedGoal = NewItem("Pickaxe", new Vector3(2, 2, 1));
            Assert.Equal(TaskResult.Running, tree.Execute(withTool, 1f));
            Assert.Same(shop, withTool.CurrentNeedGoal);
        }

        /// <summary>
        /// An automaton burns its last unit like any other: once it and the time on it are spent it
        /// is unpowered and a refuel job is posted.
        /// </summary>
        [Fact]
        public void AnAutomatonRunsDryOnItsLastUnitAndAsksForFuel()
        {
            Fortress fortress = GnomeWorkTests.MakeFortress();
            Automaton automaton = MakeAutomaton();
            GnomeWorkTests.Set(automaton, "_FuelAmount", 1);
            GnomeWorkTests.Set(automaton, "_FuelTimeLeftOnCurrentFuel", 1f);

            automaton.BurnFuel(2f);
            automaton.BurnFuel(300f);
            Assert.False(automaton.IsPowered());
            Assert.IsType<RefuelAutomatonJob>(Assert.Single(fortress.JobBoard.Jobs));
        }
    }
}
