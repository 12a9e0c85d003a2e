using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using GameLibrary;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Mechanisms joining into one mechanical system as they are built, on GnomeWorkTests' fortress
    /// and PathfinderTests' map. A mechanism is made without its constructor (GameEntity's reads a
    /// pool), holding the fields a new one has and no parts; its defs are added as the game reads
    /// them, a gear that links to its east and west neighbours.
    /// </summary>
    [Collection("Game")]
    public class MechanismTests
    {
        static Mechanism NewGear(Vector3 position)
        {
            var gear = (Mechanism)RuntimeHelpers.GetUninitializedObject(typeof(Mechanism));
            GnomeWorkTests.Set(gear, "mMechanismID", "T30Gear");
            GnomeWorkTests.Set(gear, "mConnections", new List<Mechanism>());
            GnomeWorkTests.Set(gear, "mAcceptingNewConnections", true);
            GnomeWorkTests.Set(gear, "mConstructionID", "T30Gear");
            GnomeWorkTests.Set(gear, "mProperties", new ConstructionProperties(0));
            GnomeWorkTests.Set(gear, "mComponents", new List<Item>());
            gear.Position = position;
            return gear;
        }

        [Fact]
        public void TwoGearsBuiltSideBySideShareOneSystem()
        {
            Fortress fortress = GnomeWorkTests.MakeFortress();
            GnomeWorkTests.Set(fortress, "mechanicalSystems", new List<MechanicalSystem>());
            GnomeWorkTests.Set(fortress, "entitiesByEffect", new Dictionary<ItemEffectType, List<GameEntity>>());
            GameDefs defs = GameStart.Game.GameDefs;
            typeof(GameDefs).GetMethod("AddConstructionDef", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(defs, new object[] { new ConstructionDef { ID = "T30Gear", Name = "Gear", Effects = new List<ItemEffect>() } });
            var mechanismDefs = (Dictionary<string, MechanismDef>)typeof(GameDefs)
                .GetField("mechanismDefs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(defs);
            mechanismDefs["T30Gear"] = new MechanismDef { MechanismID = "T30Gear", ConstructionID = "T30Gear",
                BuildsIn = MechanismDef.BuildSlot.Wall, ConnectionCells = new[] { Vector3.UnitX, -Vector3.UnitX } };

            Mechanism west = NewGear(new Vector3(1, 1, 1));
            Mechanism east = NewGear(new Vector3(2, 1, 1));
            west.OnSpawn();
            east.OnSpawn();

            Assert.NotNull(west.System);
            Assert.Same(west.System, east.System);
        }
    }
}
