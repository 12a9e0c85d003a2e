using System;
using System.Collections.Generic;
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
    /// Subtrees of the gnome and pasture-animal trees below the conditions that read a pool when
    /// the game joins them (SatisfyBreathing's IsSuffocating, Body.SaveLoadAndNeeds.cs:346, comes before all the
    /// rest): a squad member retreating for its claimed ammo, a suffocating gnome whose walk ends
    /// in water, an idle gnome and its uniform, a hungry animal and its food. Gnomes (animals
    /// too) as GnomeWorkTests makes them, on PathfinderTests' map; items and item definitions are
    /// shells holding only what these paths read.
    /// </summary>
    [Collection("Game")]
    public class RetreatTests
    {
        static uint nextID = 2500;

        static Item NewItem(string itemID, Vector3 pos)
        {
            var item = (Item)RuntimeHelpers.GetUninitializedObject(typeof(Item));
            GnomeWorkTests.Set(item, "mHistory", new ItemHistory(itemID, "Wood"));
            typeof(GameEntity).GetField("m_id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(item, nextID++);
            item.Position = pos;
            GameStart.Game.Map.GetCell(pos).AddObject(item);
            return item;
        }

        /// <summary>A body with hands, holding the given item in the left one.</summary>
        static void Hold(Character gnome, Item item)
        {
            var hand = (BodySection)RuntimeHelpers.GetUninitializedObject(typeof(BodySection));
            GnomeWorkTests.Set(hand, "mHeldItem", item);
            GnomeWorkTests.Set(gnome.Body, "m_EquipmentSlots", new Dictionary<EquipmentType, List<BodySection>> { [EquipmentType.LeftHand] = new List<BodySection> { hand } });
            GnomeWorkTests.Set(gnome.Body, "m_EquipmentSlotItems", new Dictionary<EquipmentType, Item>());
        }

        /// <summary>
        /// A squad member set to retreat for ammo, holding a bow and with arrows claimed, goes on
        /// to fetch them: the retreat walks to the arrows.
        /// </summary>
        [Fact]
        public void ASquadMemberRetreatingForAmmoWalksToIt()
        {
            GameDefs defs = GameStart.Game.GameDefs;
            GnomeWorkTests.MakeFortress();
            var line = new Formation("Line");
            line.Positions[0] = new SquadPosition("Archer");
            Character archer = GnomeWorkTests.Gnome(GnomeWorkTests.MakeSquad(null, line));
            var bow = (ItemDef)RuntimeHelpers.GetUninitializedObject(typeof(ItemDef));
            bow.WeaponDef = new WeaponDef { AmmoItemID = "Arrow" };
            defs.ItemDefs["Bow"] = bow;
            try
            {
                Hold(archer, NewItem("Bow", archer.Position));
                Item arrows = NewItem("Arrow", new Vector3(2, 4, 1));
                archer.CurrentNeedGoal = arrows;

                var retreat = new RetreatToWork();
                Assert.Equal(TaskResult.Running, retreat.Execute(archer, 0.1f));
                Assert.Equal(arrows.Position, archer.DesiredPosition);
                GnomeWorkTests.Walk(archer);
                retreat.Execute(archer, 0.1f);
                Assert.Same(archer, arrows.ClaimedBy);
                Assert.DoesNotContain(arrows, GameStart.Game.Map.GetCell(arrows.Position).Objects);
            }
            finally
            {
                defs.ItemDefs.Remove("Bow");
            }
        }

        /// <summary>
        /// A squad member with no uniform, in its position or profession, retreating for arrows it
        /// claimed while holding a crossbow finds no ammo to fetch instead of failing the tick.
        /// </summary>
        [Fact]
        public void ASquadMemberWithNoUniformRetreatingForAmmoFindsNone()
        {
            GameDefs defs = GameStart.Game.GameDefs;
            GnomeWorkTests.MakeFortress();
            var line = new Formation("Line");
            line.Positions[0] = new SquadPosition("Archer");
            Character archer = GnomeWorkTests.Gnome(GnomeWorkTests.MakeSquad(null, line));
            archer.Mind.Profession.RemoveUniform();
            var crossbow = (ItemDef)RuntimeHelpers.GetUninitializedObject(typeof(ItemDef));
            crossbow.WeaponDef = new WeaponDef { AmmoItemID = "Bolt" };
            defs.ItemDefs["Crossbow"] = crossbow;
            try
            {
                Hold(archer, NewItem("Crossbow", archer.Position));
                archer.CurrentNeedGoal = NewItem("Arrow", new Vector3(2, 4, 1));

                Assert.Equal(TaskResult.Failure, new RetreatToWork().Execute(archer, 0.1f));
            }
            finally
            {
                defs.ItemDefs.Remove("Crossbow");
            }
        }

        /// <summary>
        /// A suffocating gnome walking to a cell under water drops that walk for dry land.
        /// </summary>
        [Fact]
        public void ASuffocatingGnomeWalkingIntoWaterLooksForDryLand()
        {
            GnomeWorkTests.MakeFortress();
            Map map = GameStart.Game.Map;
            Character gnome = GnomeWorkTests.Gnome();
            foreach (var pos in new[] { gnome.Position, new Vector3(1, 4, 1) })
                map.GetCell(pos).AddLiquid(new Liquid(pos, "Water", 1f, Vector3.Zero, false, true));
            Assert.True(gnome.PathTo(new Vector3(1, 4, 1)));

            Assert.Equal(TaskResult.Success, new PathToDryLand().Execute(gnome, 0.1f));
            Assert.False(map.GetCell(gnome.DesiredPosition).WillSuffocate());
        }

        /// <summary>
        /// An idle gnome with no need goal sees to its uniform before looking for work: with none
        /// set for its profession it takes off what it wears, which reads the pool.
        /// </summary>
        [Fact]
        public void AnIdleGnomeSeesToItsUniformBeforeWork()
        {
            GnomeWorkTests.MakeFortress();
            Character gnome = GnomeWorkTests.Gnome();
            gnome.Mind.Profession.RemoveUniform();

            GnomeWorkTests.AssertStopsIn("Game.Character.DropEverythingEquipped", Record.Exception(() => new DoWork().Execute(gnome, 0.1f)));
        }

        /// <summary>
        /// A hungry pasture animal walks to loose food it may eat and, at the walk's end next to it,
        /// eats it.
        /// </summary>
        [Fact]
        public void AHungryAnimalWalksToLooseFoodAndEatsIt()
        {
            GnomeWorkTests.MakeFortress();
            Character cow = GnomeWorkTests.Gnome();
            var race = new RaceDef { HungerLevel = 1f, FoodRatio = 1f };
            race.AdditionalDiet["Mushroom"] = 1f;
            GnomeWorkTests.Set(cow.History, "mRaceDef", race);
            Item food = NewItem("Mushroom", new Vector3(2, 4, 1));
            var mushroom = (ItemDef)RuntimeHelpers.GetUninitializedObject(typeof(ItemDef));
            mushroom.Effects = new List<ItemEffect> { new ItemEffect { Effect = ItemEffectType.Food, Amount = 1f } };
            GnomeWorkTests.Set(food, "mItemDef", mushroom);
            cow.CurrentNeedGoal = food;
            var pasture = new PastureBehavior();

            Assert.Equal(TaskResult.Running, pasture.Execute(cow, 0.1f));
            GnomeWorkTests.Walk(cow);
            GnomeWorkTests.AssertStopsIn("Game.Body.EatFood", Record.Exception(() => pasture.Execute(cow, 0.1f)));
        }

        /// <summary>
        /// A uniform's head slot of any material takes the materials in the order the settings list
        /// them: a helm of a later material does not beat the one worn, the worn one beats it.
        /// </summary>
        [Fact]
        public void AUniformPrefersTheHelmOfTheEarlierListedMaterial()
        {
            GnomeWorkTests.MakeFortress();
            var slot = (EquipmentSlot)RuntimeHelpers.GetUninitializedObject(typeof(EquipmentSlot));
            slot.mItemID = "Helm";
            slot.mMaterialID = EquipmentSlot.MaterialNone;
            slot.mQuality = ItemQuality.Poor;
            slot.mAtLeastQuality = true;
            var uniform = (Uniform)RuntimeHelpers.GetUninitializedObject(typeof(Uniform));
            GnomeWorkTests.Set(uniform, "mEquipmentSlots", new[] { slot });
            Dictionary<string, List<string>> allowed = GameStart.Game.GameDefs.UniformSettings.AllowedMaterialsPerItemIDs;
            allowed["Helm"] = new List<string> { "Iron", "Wood" };
            try
            {
                Item iron = NewItem("Helm", new Vector3(2, 4, 1));
                GnomeWorkTests.Set(iron, "mHistory", new ItemHistory("Helm", "Iron"));
                Item wood = NewItem("Helm", new Vector3(2, 4, 1));

                Assert.False(uniform.IsItemBetter(null, wood, iron, EquipmentType.Head));
                Assert.True(uniform.IsItemBetter(null, iron, wood, EquipmentType.Head));
            }
            finally
            {
                allowed.Remove("Helm");
            }
        }
    }
}
