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
    /// A gnome's needs through the trees PlayerCharacterBehavior joins after the pool-reading
    /// checks ahead of them (SatisfyBreathing stops at Body.IsSuffocating). Furniture is made
    /// without its constructor (GameEntity's reads a pool), with a def holding the one effect.
    /// Reading a furniture's effect amount stops at the pool: Construction.EffectAmount reads
    /// ItemDef.EffectModifier.
    /// </summary>
    [Collection("Game")]
    public class NeedTests
    {
        static T Furniture<T>(string id, ItemEffectType effect, Vector3 position) where T : Construction
        {
            var def = new ConstructionDef { ID = id, Name = id, Effects = new List<ItemEffect> { new ItemEffect { Effect = effect, Amount = 1 } } };
            typeof(GameDefs).GetMethod("AddConstructionDef", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(GameStart.Game.GameDefs, new object[] { def });
            var furniture = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            GnomeWorkTests.Set(furniture, "mConstructionID", id);
            GnomeWorkTests.Set(furniture, "mConstructionDef", def);
            GnomeWorkTests.Set(furniture, "mProperties", new ConstructionProperties(0));
            GnomeWorkTests.Set(furniture, "mComponents", new List<Item>());
            furniture.Position = position;
            return furniture;
        }

        static void AssertStopsInEffectAmount(Exception stop, string node)
        {
            GnomeWorkTests.AssertStopsIn("Game.Construction.EffectAmount", stop);
            Assert.Contains(node, stop.StackTrace);
        }

        /// <summary>
        /// A tired gnome holding its bed as need goal and no job takes no job (the work tree
        /// fails, it does not reach PerformJob), so the tree goes on to sleep: the bed check.
        /// </summary>
        [Fact]
        public void ATiredGnomeHoldingItsBedTakesNoJobAndGoesOnToSleep()
        {
            GnomeWorkTests.MakeFortress();
            Character gnome = GnomeWorkTests.Gnome();
            GnomeWorkTests.Set(gnome.Body, "m_RestLevel", 0.5f);   // tired (Settler: below 0.8), not exhausted
            GnomeWorkTests.Set(gnome.Body, "m_HungerLevel", 2f);
            GnomeWorkTests.Set(gnome.Body, "m_ThirstLevel", 2f);
            Construction bed = Furniture<Construction>("T25Bed", ItemEffectType.Sleep, new Vector3(2, 5, 1));
            gnome.CurrentNeedGoal = bed;

            Assert.Equal(TaskResult.Failure, new TakeAndPerformJob().Execute(gnome, 0.1f));
            Assert.Null(gnome.Job);
            Assert.Same(bed, gnome.CurrentNeedGoal);
            AssertStopsInEffectAmount(Record.Exception(() => new SatisfyTiredness().Execute(gnome, 0.1f)), "Game.Behaviors.LookForBed");
        }

        /// <summary>
        /// A drink from a (dry) well is taken only once the gnome stands at the well.
        /// </summary>
        [Fact]
        public void DrinkingWaitsForArrival()
        {
            GnomeWorkTests.MakeFortress();
            Character gnome = GnomeWorkTests.Gnome();
            Well well = Furniture<Well>("T25Well", ItemEffectType.Drink, new Vector3(2, 5, 1));
            gnome.CurrentNeedGoal = well;
            var drink = new DrinkItem();

            Assert.Equal(TaskResult.Running, drink.Execute(gnome, 0.1f));
            Assert.Equal(well.Position, gnome.DesiredPosition);
            Assert.Equal(TaskResult.Running, drink.Execute(gnome, 0.1f));
            Assert.Same(well, gnome.CurrentNeedGoal);
            GnomeWorkTests.Walk(gnome);
            Assert.Equal(TaskResult.Success, drink.Execute(gnome, 0.1f));
            Assert.Null(gnome.CurrentNeedGoal);
        }

        /// <summary>
        /// Eating at a table waits for arrival at the chair, then waits two seconds and eats;
        /// a gnome holding a chair asks it for its Sit effect.
        /// </summary>
        [Fact]
        public void EatingAtATableWaitsForArrivalAtTheChair()
        {
            GnomeWorkTests.MakeFortress();
            Character gnome = GnomeWorkTests.Gnome();
            Construction chair = Furniture<Construction>("T25Chair", ItemEffectType.Sit, new Vector3(2, 5, 1));
            gnome.CurrentNeedGoal = chair;
            var eat = new EatAtTable();

            Assert.Equal(TaskResult.Running, eat.Execute(gnome, 2f));
            Assert.Equal(TaskResult.Running, eat.Execute(gnome, 2f));
            Assert.Same(chair, gnome.CurrentNeedGoal);
            GnomeWorkTests.Walk(gnome);
            Assert.Equal(TaskResult.Success, eat.Execute(gnome, 2f));
            Assert.Null(gnome.CurrentNeedGoal);

            gnome.CurrentNeedGoal = chair;
            AssertStopsInEffectAmount(Record.Exception(() => new LookForChair().Execute(gnome, 0.1f)), "ChairAlreadyClaimedCondition");
        }
    }
}
