using System;
using System.IO;
using System.Linq;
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
            map.CreateMap(4, 4, 201);                   // FindGroundPos comes down from level 200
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
    }
}
