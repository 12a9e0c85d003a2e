using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using Game.Common;
using GameLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Factions as a save brings them back (a new faction reads the fortress's wealth, and a new
    /// Fortress reads a pool in its Military): the AI kingdom moves its envoys on, and the shipped
    /// factions hold the squads the spawns pick from. A due ambassador is spawned as a Character,
    /// whose making reads a pool.
    /// </summary>
    [Collection("Game")]
    public class FactionTests
    {
        [Fact]
        public void FriendlyKingdomBringsInItsDueAmbassador()
        {
            GnomanEmpire game = GameStart.Game;
            Map map = JobBoardTests.FloorMap(game, 4);
            map.CreateMap(4, 4, 201);                   // FindGroundPos goes up from level 0, the ground
            string air = game.GameDefs.TerrainSettings.AirMaterialID;
            for (int z = 0; z < 201; z++)
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 4; x++)
                    {
                        MapCell cell = new MapCell(z == 0 ? game.GameDefs.TerrainSettings.StoneMaterialIDs[0] : air);
                        cell.SetWallFromMaterialID(air);
                        map.Levels[z][y][x] = cell;
                    }
            map.NavGraph = new NavGraph(map);
            game.World.CreateWorld();
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(90u);
            writer.Write("FriendlyCiv");
            writer.Write("Kingdom");
            writer.Write(0); writer.Write(0); writer.Write(0);          // relations, members, dead
            writer.Write(0f); writer.Write(false); writer.Write(0); writer.Write(0u);
            writer.Write(80f);                                          // distance
            writer.Write(1);
            writer.Write((uint)EnvoyType.Ambassador);
            new Envoy(EnvoyType.Ambassador, 0f, 1f).Serialize(writer);  // due since day 0
            writer.Write(GameEntity.INVALID); writer.Write(GameEntity.INVALID);
            writer.Write(false); writer.Write(false);
            stream.Position = 0;
            Faction kingdom = new Faction(new BinaryReader(stream), game.World.AIDirector);
            Assert.Equal(FactionType.FriendlyCiv, kingdom.FactionDef.Type);
            Assert.True(kingdom.IsKingdom());

            Exception stop = Record.Exception(() => kingdom.Update(1f));
            TypeInitializationException pool = Assert.IsType<TypeInitializationException>(stop);
            Assert.Equal("A.ConstantPool", pool.TypeName);
            Assert.Contains("Game.Ambassador..ctor", stop.StackTrace);
        }

        [Fact]
        public void ShippedFactionsHoldTheSquadsTheirSpawnsPick()
        {
            GameDefs defs = GameStart.Game.GameDefs;
            defs.ReadDefs();
            SquadDef immigrants = defs.FactionDefs["PlayerCiv"].Squads.Single(s => s.Type == SquadType.Undesirable);
            Assert.True(immigrants.BaseCombatValue <= 1f);   // NeutralSpawn spends at least 1
            FactionDef kingdom = defs.FactionDefs["FriendlyCiv"];
            Assert.Contains(kingdom.Squads, s => s.Type == SquadType.Ambassador);
            Assert.Contains(kingdom.Squads, s => s.Type == SquadType.Merchant);
        }

        [Fact]
        public void AMerchantHeldOffByAHostileOnTheMapComesOnceTheHostileHasGone()
        {
            GnomanEmpire game = GameStart.Game;
            GnomeWorkTests.MakeFortress();              // sky at level 0, ground on level 1
            game.World.CreateWorld();
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            Faction player = LoadFaction(Faction.PlayerFactionID, "PlayerCiv", null);
            Faction goblins = LoadFaction(91u, "EnemyCiv", null);
            Faction kingdom = LoadFaction(90u, "FriendlyCiv", new Envoy(EnvoyType.Merchant, -100f, 1f));
            game.World.AIDirector.Factions.Add(player.ID, player);
            game.World.AIDirector.Factions.Add(goblins.ID, goblins);
            goblins.Members.Add(1u, (Character)RuntimeHelpers.GetUninitializedObject(typeof(Character)));
            try
            {
                kingdom.Update(1f);                     // a goblin on the map holds the merchant off
                goblins.Members.Clear();
                Exception stop = Record.Exception(() => kingdom.Update(1f));
                GnomeWorkTests.AssertStopsIn("Game.Merchant..ctor", stop);
            }
            finally
            {
                game.World.AIDirector.Factions.Clear();
            }
        }

        /// <summary>
        /// A job that sends an envoy (an insult, tribute or a trade trip) on GnomeWorkTests' fortress
        /// (ground on level 1), to a faction 80 days away, by a gnome at (1, 1, 1): it runs while the
        /// envoy is away and ends once the envoy is home again. blockLevel1 walls level 1 over
        /// before the envoy comes home, so neither its return cell nor any edge cell can take it,
        /// then clears it again.
        /// </summary>
        static void SendEnvoy(string job, bool blockLevel1, Action<Job, Character, Faction> home = null)
        {
            GnomanEmpire game = GameStart.Game;
            GnomeWorkTests.MakeFortress();
            game.World.CreateWorld();
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            Faction goblins = LoadFaction(91u, "EnemyCiv", null);
            game.World.AIDirector.Factions.Add(goblins.ID, goblins);
            GnomeWorkTests.Set(game.World, "m_NotificationManager", new NotificationManager());
            Character gnome = GnomeWorkTests.Gnome();
            GnomeWorkTests.Set(gnome.Body, "m_BodySections", new System.Collections.Generic.List<BodySection>());
            Job envoyJob = job == "Insult" ? new SendInsultJob(gnome.Position, new SendInsultJobData(goblins.ID))
                : job == "Tribute" ? new SendTributeJob(gnome.Position, new SendTributeJobData(goblins.ID))
                : new ForeignTradeJob(gnome.Position, new ForeignTradeJobData(goblins.ID));
            try
            {
                Assert.False(envoyJob.Progress(gnome, 1f));             // off the map, on the way
                GnomeWorkTests.Set(game.Region, "mDay", game.Region.Day + 100);
                Assert.False(envoyJob.Progress(gnome, 1f));             // there
                Assert.False(envoyJob.Progress(gnome, 100f));           // done, and on the way back
                GnomeWorkTests.Set(game.Region, "mDay", game.Region.Day + 100);
                if (blockLevel1)
                {
                    SetLevel1Walls(game, game.GameDefs.TerrainSettings.StoneMaterialIDs[0]);
                    Assert.False(envoyJob.Progress(gnome, 1f));         // home, with no way in
                    Assert.False(envoyJob.Progress(gnome, 1f));
                    SetLevel1Walls(game, game.GameDefs.TerrainSettings.AirMaterialID);
                    // An insult takes the way in it finds; tribute and trade check it on the next update.
                    Assert.True(envoyJob.Progress(gnome, 1f) || envoyJob.Progress(gnome, 1f));
                }
                else
                    Assert.True(envoyJob.Progress(gnome, 1f));
                home?.Invoke(envoyJob, gnome, goblins);
            }
            finally
            {
                game.World.AIDirector.Factions.Clear();
            }
        }

        static void SetLevel1Walls(GnomanEmpire game, string material)
        {
            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 7; x++)
                    game.Map.GetCell(new Microsoft.Xna.Framework.Vector3(x, y, 1)).SetWallFromMaterialID(material);
        }

        [Theory]
        [InlineData("Insult")]
        [InlineData("Tribute")]
        [InlineData("Trade")]
        public void AnEnvoyJobRunsUntilItsEnvoyIsHomeAgain(string job)
        {
            SendEnvoy(job, false);
        }

        [Theory]
        [InlineData("Insult")]
        [InlineData("Tribute")]
        [InlineData("Trade")]
        public void AnEnvoyWithNoWayBackOntoTheMapTriesAgainUntilThereIsOne(string job)
        {
            SendEnvoy(job, true);
        }

        [Fact]
        public void AMantFactionSendsOutNoNewScoutPartyWhileOneIsAway()
        {
            GnomanEmpire game = GameStart.Game;
            GnomeWorkTests.MakeFortress();
            game.World.CreateWorld();
            GnomeWorkTests.Set(game.World, "m_Difficulty", new DifficultySetting());
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            FactionDef def = game.GameDefs.FactionDefs["Mant"];
            SquadDef scouts = new SquadDef { Type = SquadType.MantScout, Classes = def.Squads[0].Classes };
            def.Squads.Add(scouts);
            try
            {
                MantFaction mants = (MantFaction)LoadFaction(92u, "Mant", null, true);     // its spawn time is up
                var envoys = (System.Collections.Generic.List<Envoy>)typeof(Faction)
                    .GetField("mEnvoys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(mants);
                mants.Update(1f);
                Assert.Single(envoys);
                mants.Update(1f);
                Assert.Single(envoys);
            }
            finally
            {
                def.Squads.Remove(scouts);
                GnomeWorkTests.Set(game.World, "m_Difficulty", null);
            }
        }

        /// <summary>
        /// An insult or tribute carrier home again comes back alone: a recruit the goblins were
        /// offering in a trade is not made (making one would stop here: the test has no neutral
        /// faction to make it from).
        /// </summary>
        [Theory]
        [InlineData("Insult")]
        [InlineData("Tribute")]
        public void AnInsultOrTributeCarrierHomeAgainBringsNoGoods(string job)
        {
            SendEnvoy(job, false, (envoyJob, gnome, goblins) =>
            {
                Faction player = LoadFaction(Faction.PlayerFactionID, "PlayerCiv", null);
                GameStart.Game.World.AIDirector.Factions.Add(player.ID, player);   // goods follow its strength
                RaceClassDef goblin = goblins.FactionDef.Squads[0].Classes[0];
                goblin.TradeGoods = new TradeGood[0];               // the shipped class lists none
                goblin.TradeModifiers = new TradeModifier[0];
                goblins.GenerateGoods();
                goblins.FactionGoods.OfferedGoods.Add(new AvailableGood("Settler", GenderType.Male, 1));

                envoyJob.Complete(gnome);

                Assert.Equal(new Microsoft.Xna.Framework.Vector3(1, 1, 1), gnome.Position);   // back on the map
            });
        }

        /// <summary>An insult job shows the insult window (whose size, read from a pool, stops it here).</summary>
        [Fact]
        public void AnInsultJobShowsTheInsultWindow()
        {
            SendEnvoy("Insult", false, (envoyJob, gnome, goblins) =>
                GnomeWorkTests.AssertStopsIn("Game.GUI.SendThreatUI..ctor", Record.Exception(() => envoyJob.ShowUI())));
        }

        /// <summary>A faction as a save holds it, with no members and at most one envoy.</summary>
        internal static Faction LoadFaction(uint id, string def, Envoy envoy, bool mant = false)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(id);
            writer.Write(def);
            writer.Write(def);
            writer.Write(0); writer.Write(0); writer.Write(0);          // relations, members, dead
            writer.Write(0f); writer.Write(false); writer.Write(0); writer.Write(0u);
            writer.Write(80f);                                          // distance
            writer.Write(envoy == null ? 0 : 1);
            if (envoy != null)
            {
                writer.Write((uint)envoy.Type);
                envoy.Serialize(writer);
            }
            writer.Write(GameEntity.INVALID); writer.Write(GameEntity.INVALID);
            writer.Write(false); writer.Write(false);
            stream.Position = 0;
            if (mant)
                return new MantFaction(new BinaryReader(stream), GameStart.Game.World.AIDirector);
            return new Faction(new BinaryReader(stream), GameStart.Game.World.AIDirector);
        }
    }
}
