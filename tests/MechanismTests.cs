using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using Game.Common;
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

        static Fortress GearFortress()
        {
            Fortress fortress = GnomeWorkTests.MakeFortress();
            GnomeWorkTests.Set(fortress, "mechanicalSystems", new List<MechanicalSystem>());
            GnomeWorkTests.Set(fortress, "entitiesByEffect", new Dictionary<ItemEffectType, List<GameEntity>>());
            GameDefs defs = GameStart.Game.GameDefs;
            typeof(GameDefs).GetMethod("AddConstructionDef", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(defs, new object[] { new ConstructionDef { ID = "T30Gear", Name = "Gear", Effects = new List<ItemEffect>(), Animation = new AnimFrame[0] } });
            var mechanismDefs = (Dictionary<string, MechanismDef>)typeof(GameDefs)
                .GetField("mechanismDefs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(defs);
            mechanismDefs["T30Gear"] = new MechanismDef { MechanismID = "T30Gear", ConstructionID = "T30Gear",
                BuildsIn = MechanismDef.BuildSlot.Wall, ConnectionCells = new[] { Vector3.UnitX, -Vector3.UnitX } };
            return fortress;
        }

        [Fact]
        public void TwoGearsBuiltSideBySideShareOneSystem()
        {
            GearFortress();

            Mechanism west = NewGear(new Vector3(1, 1, 1));
            Mechanism east = NewGear(new Vector3(2, 1, 1));
            west.OnSpawn();
            east.OnSpawn();

            Assert.NotNull(west.System);
            Assert.Same(west.System, east.System);
        }

        /// <summary>
        /// A lever's job first on the open list, then first on the in-progress list, through a save
        /// and a load of the entity manager.
        /// </summary>
        [Fact]
        public void AGearsJobFirstOnEitherListLoadsBack()
        {
            GnomanEmpire game = GameStart.Game;
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            foreach (bool open in new[] { true, false })
            {
                Fortress fortress = GearFortress();
                var job = new FlipLeverJob(new Vector3(1, 1, 1), null);
                (open ? fortress.JobBoard.Jobs : fortress.JobBoard.InProgressJobs).Add(job);
                Mechanism gear = NewGear(new Vector3(1, 1, 1));
                gear.ID = 7;
                GnomeWorkTests.Set(gear, "mMechanismJob", job);
                var saver = new GameEntityManager();
                saver.Entities.Add(gear.ID, gear);
                var saved = new MemoryStream();
                saver.Serialize(new BinaryWriter(saved));
                game.EntityManager = new GameEntityManager(new BinaryReader(new MemoryStream(saved.ToArray())));
                game.EntityManager.OnSerializationComplete();

                Assert.Same(job, ((Mechanism)Assert.Single(game.EntityManager.Entities.Values)).Job);
            }
        }
    }
}
