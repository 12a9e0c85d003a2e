/*
 * Checks that what the game writes reads back through its own readers: entities through
 * GameEntityManager, a military export and import, a profession file, mod definitions, a
 * power-source job, pre-version-3 grass and blood, a character history, a goblin faction's saved
 * type tag and a weapon's attack scale. Many inputs are hand-written byte streams or uninitialized
 * shells whose fields are set by reflection. Tests set game.LoadingSaveVersion before reading,
 * because some readers act on it. Tests that change shared state (the defs' mod folder, the player
 * faction ID, the load version, the director's factions) restore it in a finally block so later
 * tests in the "Game" collection start from the shipped state.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using Game.Common;
using Game.GUI;
using Game.GUI.Controls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the game writes it reads back: entities through the entity manager, a military setup
    /// through its export file and the import list, professions through their export file, and a
    /// local mod as the setup window's picker stores it. The picker's window itself is not reached
    /// (NewGameWindow's world options read A.ConstantPool first), so its mod list is taken from the
    /// method that builds it.
    /// </summary>
    [Collection("Game")]
    public class SaveLoadTests
    {
        [Fact]
        public void ALiquidSavedByTheEntityManagerLoadsBackAsALiquid()
        {
            // All tests share the single game from GameStart; the load version is set so the
            // liquid is read with the current save layout.
            GnomanEmpire game = GameStart.Game;
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            // Field order must match what the Liquid reading constructor consumes; one value out
            // of place shifts every later read.
            w.Write(7u); w.Write(false); w.Write(3); w.Write(4); w.Write(5);    // ID, deleted, position
            w.Write("Water");
            foreach (float f in new[] { 0.75f, 0.75f, 1f, 0.1f }) w.Write(f);  // amount, goal, target, compression
            w.Write(false); w.Write(true); w.Write(false);                     // infinite, stable, move
            foreach (float f in new[] { 0.5f, 0f, 0f }) w.Write(f);            // viscosity, accumulators
            // Built from these bytes, the liquid has ID 7, material "Water" and amount 0.75, which
            // the final assert expects back.
            var liquid = new Liquid(new BinaryReader(new MemoryStream(body.ToArray())), null);

            var saver = new GameEntityManager();
            // The liquid is added straight into the dictionary under its own ID; the manager is
            // not otherwise involved.
            saver.Entities.Add(liquid.ID, liquid);
            var saved = new MemoryStream();
            saver.Serialize(new BinaryWriter(saved));
            var reader = new BinaryReader(new MemoryStream(saved.ToArray()));
            // The reading constructor rebuilds the manager and its entities from the saved bytes.
            var loaded = new GameEntityManager(reader);

            // The reader must stop exactly at the end of the saved bytes; a field written but not
            // read, or read but not written, would leave the position elsewhere.
            Assert.Equal(saved.Length, reader.BaseStream.Position);
            // Single requires exactly one entity, and IsType proves the type tag rebuilt a Liquid.
            Liquid back = Assert.IsType<Liquid>(Assert.Single(loaded.Entities.Values));
            Assert.Equal(("Water", 0.75f), (back.MaterialID, back.Amount));
        }

        [Fact]
        public void AnExportedMilitaryIsListedForImportAndImportsOverAnother()
        {
            GnomanEmpire game = GameStart.Game;
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            // A position's writer looks up the fortress's uniforms, and a fortress is not built
            // here, so the exported setup holds none; the one it is imported over has one.
            var empty = new MemoryStream();
            var w = new BinaryWriter(empty);
            // An empty military: seven zero-length lists, then -1 for the default uniform.
            for (int list = 0; list < 7; list++) w.Write(0);           // uniforms ... squads
            w.Write(-1);                                                // default uniform
            var full = new MemoryStream();
            w = new BinaryWriter(full);
            w.Write(0);                                                 // uniforms
            // One position named "Pikes", then its perk, six true flags and a float, so this
            // military has something for the import to replace.
            w.Write(1); w.Write("Pikes"); w.Write(-1); w.Write((int)SquadPositionPerk.None);
            for (int flag = 0; flag < 6; flag++) w.Write(true);
            w.Write(0f);
            for (int list = 0; list < 5; list++) w.Write(0);           // formations ... squads
            w.Write(-1);
            var exported = new Military(new BinaryReader(new MemoryStream(empty.ToArray())));
            var military = new Military(new BinaryReader(new MemoryStream(full.ToArray())));
            // The export file sits in the mods save folder under the given name plus ".lm";
            // deleting it first clears any copy left by an earlier run.
            string file = GnomanEmpire.SaveFolderPath(GnomanEmpire.MODS_SUBFOLDER) + "t17 setup.lm";
            File.Delete(file);
            try
            {
                exported.Export("t17 setup");
                var dialog = new ImportMilitaryDialog(game.GuiManager.Manager);
                // Init and SetupPanel build the dialog's controls; the single ListBox among them
                // lists the setups found.
                dialog.Init();
                dialog.SetupPanel();
                ListBox list = dialog.ClientControls.OfType<ListBox>().Single();
                Assert.Contains("t17 setup", list.Items);

                // Importing the name as the list holds it replaces the Pikes position with the
                // exported setup's none, so Positions ends empty.
                military.Import((string)list.Items[list.Items.IndexOf("t17 setup")]);
                Assert.Empty(military.Positions);
            }
            finally
            {
                // Deleted even when an assert fails, so the file is never listed in another test.
                File.Delete(file);
            }
        }

        /// <summary>
        /// A fortress and the world's player faction are built only by a new game or a load, which
        /// stop at pools; here they are empty shells holding what the export and import read.
        /// </summary>
        [Fact]
        public void ExportedProfessionsImportBackWithTheirPriorities()
        {
            GnomanEmpire game = GameStart.Game;
            var miner = new Profession("T17 Miner");
            miner.JobGroupOrder.Clear();
            // A nondefault order, Tinker before Mining, shows the file keeps the priority order
            // and not just the groups.
            miner.JobGroupOrder.AddRange(new[] { JobGroup.Tinker, JobGroup.Mining });
            var fortress = (Fortress)RuntimeHelpers.GetUninitializedObject(typeof(Fortress));
            // The shell fortress has only its professions list, the field the export and import
            // use here.
            typeof(Fortress).GetField("professions", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fortress, new List<Profession> { miner });
            var player = (Faction)RuntimeHelpers.GetUninitializedObject(typeof(Faction));
            // The player faction shell gets an empty members dictionary.
            typeof(Faction).GetField("mMembers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, new Dictionary<uint, Character>());
            // The real player faction ID is kept so the finally block can put it back.
            uint playerID = Faction.PlayerFactionID;
            Faction.PlayerFactionID = player.ID;
            // Registered with the AI director under the ID just set as the player's.
            game.World.AIDirector.AddFaction(player);
            // The export path: the "profession list" save folder, the name given to the export and
            // ".ini".
            string file = GnomanEmpire.SaveFolderPath("profession list") + "t17.ini";
            try
            {
                fortress.ExportProfessions("t17");
                fortress.ImportProfessions("t17");

                Profession back = Assert.Single(fortress.Professions);
                // NotSame proves the import built a new Profession from the file rather than
                // keeping the old instance.
                Assert.NotSame(miner, back);
                Assert.Equal("T17 Miner", back.Title);
                // Only the first two groups are compared, those the test placed at the front.
                Assert.Equal(new[] { JobGroup.Tinker, JobGroup.Mining }, back.JobGroupOrder.Take(2));
                Assert.True(back.AllowedSkills.IsSkillAllowed("Labor"));
            }
            finally
            {
                File.Delete(file);
                Faction.PlayerFactionID = playerID;
                // The world is rebuilt after the shell faction was added to its AI director.
                game.World.CreateWorld();
            }
        }

        [Fact]
        public void ALocalModAsThePickerStoresItLoadsItsDefsAndSpritesAndWritesItsLog()
        {
            GnomanEmpire game = GameStart.Game;
            string mod = Path.Combine("ModFolders", "T17Mod");
            Directory.CreateDirectory(Path.Combine(mod, "Defs"));
            Directory.CreateDirectory(Path.Combine(mod, "img"));
            File.WriteAllText(Path.Combine(mod, "Defs", "materials.xml"),
                "<Defs><ItemDef><ID>T17Ore</ID><Strength>3</Strength></ItemDef></Defs>");
            File.WriteAllText(Path.Combine(mod, "Defs", "sprites.xml"),
                "<Defs><ItemDef><SpriteID>T17Sprite</SpriteID><SpritePath>img/a.png</SpritePath><SourceRectangle>0,0,32,32</SourceRectangle></ItemDef></Defs>");
            File.Copy(Path.Combine("Content", "Sprites", "Blank.png"), Path.Combine(mod, "img", "a.png"));
            // The defs object is kept so the finally block can restore it even if the picker step
            // fails.
            GameDefs defs = game.GameDefs;
            try
            {
                var window = RuntimeHelpers.GetUninitializedObject(typeof(AdvancedSetupWindow));
                // The mod list method runs on an uninitialized window; it returns entries with
                // public Path and ID fields.
                var picks = (IList)typeof(AdvancedSetupWindow).GetMethod("appendAllItemFiles", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
                // Of all the listed entries, exactly one must end in T17Mod.
                object pick = picks.Cast<object>().Single(p => ((string)p.GetType().GetField("Path").GetValue(p)).EndsWith("T17Mod"));

                // As StartNewGame hands the world options to the defs.
                defs.ModFolder = (string)pick.GetType().GetField("Path").GetValue(pick);
                defs.SteamWorkshopItemID = (ulong)pick.GetType().GetField("ID").GetValue(pick);
                // ReadDefs(false) reloads the definitions with the chosen mod's files.
                defs.ReadDefs(false);

                Assert.True(defs.Materials.ContainsKey("T17Ore"));
                // The sprite path comes back resolved against the mod folder: ModFolders/T17Mod
                // joined with "img/a.png".
                Assert.Equal(Path.Combine(mod, "img/a.png"), defs.SpriteDef("T17Sprite").SpritePath);
                // Loading writes a log.txt into the mod folder that names the mod's material.
                Assert.Contains("T17Ore", File.ReadAllText(Path.Combine(mod, "log.txt")));
            }
            finally
            {
                defs.ModFolder = "";
                defs.SteamWorkshopItemID = 0;
                // Clearing the mod and rereading restores the shipped definitions for later tests.
                defs.ReadDefs(false);
                Directory.Delete(mod, true);
            }
        }

        /// <summary>
        /// A crank, engine or refuel job whose power source no longer loads keeps none; saving it
        /// again writes the "no entity" ID 0, which loads back as none.
        /// </summary>
        [Fact]
        public void AJobWhosePowerSourceDidNotLoadSavesAgain()
        {
            _ = GameStart.Game;
            // The reading constructor gets only a 4-byte ID, 999999, which names no entity the
            // manager holds.
            var data = new PowersourceJobData(new BinaryReader(new MemoryStream(System.BitConverter.GetBytes(999999u))));

            var saved = new MemoryStream();
            data.Serialize(new BinaryWriter(saved));
            // The saved form is exactly four zero bytes: the "no entity" ID and nothing else.
            Assert.Equal(System.BitConverter.GetBytes(0u), saved.ToArray());
        }

        [Fact]
        public void ASaveTakenAfterAnEntityIsSpawnedAndDeletedInOneTickLoads()
        {
            GnomanEmpire game = GameStart.Game;
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            // A map is set up first, since the entity is spawned at a map position.
            JobBoardTests.FloorMap(game, 3);
            var saver = new GameEntityManager();
            var entity = new GameEntity(new Microsoft.Xna.Framework.Vector3(1, 1, 0));
            saver.SpawnEntity(entity);
            // Deleted right after spawning, before any update runs, so the save is taken with both
            // steps in one tick.
            saver.DeleteEntityImmediate(entity);
            var saved = new MemoryStream();
            saver.Serialize(new BinaryWriter(saved));

            var loaded = new GameEntityManager(new BinaryReader(new MemoryStream(saved.ToArray())));

            Assert.Empty(loaded.Entities);
        }

        /// <summary>
        /// Saves before version 3 name one sprite per grass layer and per blood stain; the shipped
        /// settings hold none of them.
        /// </summary>
        [Fact]
        public void GrassAndBloodOfASaveBeforeWeightedSpritesSaveAgain()
        {
            GnomanEmpire game = GameStart.Game;
            // The current load version is kept for the finally block; version 2 makes both
            // entities read their pre-3 layouts.
            uint version = game.LoadingSaveVersion;
            game.LoadingSaveVersion = 2;
            try
            {
                var saved = new MemoryStream();
                var w = new BinaryWriter(saved);
                // Header: next ID 11, then a count of two entities, each written after its int
                // type tag.
                w.Write(11u); w.Write(2);                                           // next ID, entities
                w.Write((int)GameEntityType.Grass);
                w.Write(7u); w.Write(false); w.Write(1); w.Write(1); w.Write(0);   // ID, deleted, position
                w.Write(1f); w.Write(0); w.Write(0);                               // care, tile, detail tile
                w.Write((int)GameEntityType.Blood);
                w.Write(9u); w.Write(false); w.Write(2); w.Write(1); w.Write(0);
                w.Write(3u); w.Write(0); w.Write(0); w.Write(5f);                  // character, tile, flip, duration
                // Six empty trailing lists close the manager's data.
                for (int list = 0; list < 6; list++) w.Write(0);
                var loaded = new GameEntityManager(new BinaryReader(new MemoryStream(saved.ToArray())));

                Assert.Equal(2, loaded.Entities.Count);
                // Saving into a throwaway stream is the check: it must complete without throwing.
                loaded.Serialize(new BinaryWriter(new MemoryStream()));
            }
            finally
            {
                game.LoadingSaveVersion = version;
            }
        }

        [Fact]
        public void AHistoryWhoseClassIsInItsFactionsFirstSquadLoadsBackWithItsClass()
        {
            GnomanEmpire game = GameStart.Game;
            JobBoardTests.FloorMap(game, 1);
            game.World.CreateWorld();
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            // Faction ID 91 is loaded from the EnemyCiv definition and added to the director, so
            // the history's reader can look it up.
            Faction goblins = FactionTests.LoadFaction(91u, "EnemyCiv", null);
            game.World.AIDirector.Factions.Add(goblins.ID, goblins);
            try
            {
                // The class comes from the faction's first squad, the case the test name
                // describes.
                GameLibrary.RaceClassDef raider = goblins.FactionDef.Squads[0].Classes[0];
                var saved = new MemoryStream();
                new CharacterHistory(raider.RaceID, goblins.ID, raider, "Grub").Serialize(new BinaryWriter(saved));
                var reader = new BinaryReader(new MemoryStream(saved.ToArray()));
                var back = new CharacterHistory(reader);

                Assert.Equal(saved.Length, reader.BaseStream.Position);
                // Same requires the loaded history to resolve the class to the faction's own def
                // instance, not an equal copy.
                Assert.Same(raider, back.RaceClassDef);
            }
            finally
            {
                // The faction is removed so later tests start with no factions.
                game.World.AIDirector.Factions.Clear();
            }
        }

        [Fact]
        public void AGoblinFactionOfAnOrcDefinitionIsSavedUnderTheTagThatLoadsAGoblinFaction()
        {
            GnomanEmpire game = GameStart.Game;
            JobBoardTests.FloorMap(game, 1);
            game.World.CreateWorld();
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            Faction loaded = FactionTests.LoadFaction(91u, "EnemyCiv", null);
            var goblins = (GoblinFaction)RuntimeHelpers.GetUninitializedObject(typeof(GoblinFaction));
            foreach (FieldInfo field in typeof(Faction).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                field.SetValue(goblins, field.GetValue(loaded));
            typeof(Faction).GetField("mFactionDef", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(goblins, new GameLibrary.FactionDef { ID = "Orcs", Type = GameLibrary.FactionType.Orcs });
            // An empty raider list keeps the save from reaching a null list.
            GnomeWorkTests.Set(goblins, "mRaiders", new List<Character>());
            var director = new AIDirector();
            director.AddFaction(goblins);
            var saved = new MemoryStream();
            // Saving stops at the placeholder ID of the faction's missing tunnel, after the tag.
            GnomeWorkTests.AssertStopsIn("Game.GoblinFaction.Serialize", Record.Exception(() => director.Serialize(new BinaryWriter(saved))));
            // The tag read back starts 4 bytes into what was written before the stop; it must be
            // EnemyCiv, not Orcs.
            saved.Position = 4;
            Assert.Equal(GameLibrary.FactionType.EnemyCiv, (GameLibrary.FactionType)new BinaryReader(saved).ReadInt32());
        }

        [Fact]
        public void AWeaponsAttackLoadsBackWithItsDamageScale()
        {
            // Empty arrays stand in for unused move lists; 2.5 is the scale the load must keep.
            var attack = new GameLibrary.AttackDef { Verb = "Hack", DamageTypes = new GameLibrary.DamageType[0], DamageScale = 2.5f };
            var weapon = new GameLibrary.WeaponDef { Skill = "Axe", AttackMoves = new[] { attack },
                TargetedAttackMoves = new GameLibrary.TargetedAttackDef[0], DefendMoves = new GameLibrary.DefendDef[0] };
            var saved = new MemoryStream();
            weapon.Serialize(new BinaryWriter(saved));
            var reader = new BinaryReader(new MemoryStream(saved.ToArray()));

            // Read with the current version; position equal to length shows the attack's scale was
            // read and nothing left over.
            Assert.Equal(2.5f, new GameLibrary.WeaponDef(reader, GameSaveHeader.CurrentVersion).AttackMoves[0].DamageScale);
            Assert.Equal(saved.Length, reader.BaseStream.Position);
        }

        [Fact]
        public void ALocalModWhoseDependencyListHasABlankLineLoadsItsDefs()
        {
            GnomanEmpire game = GameStart.Game;
            string mod = Path.Combine("ModFolders", "T30Mod");
            Directory.CreateDirectory(Path.Combine(mod, "Defs"));
            File.WriteAllText(Path.Combine(mod, "Defs", "materials.xml"),
                "<Defs><ItemDef><ID>T30Ore</ID><Strength>3</Strength></ItemDef></Defs>");
            // The dependency list holds only a line break, so its one line is blank.
            File.WriteAllText(Path.Combine(mod, "dependencies.txt"), "\r\n");
            GameDefs defs = game.GameDefs;
            try
            {
                // The mod folder is set directly with workshop ID 0, as for a local mod.
                defs.ModFolder = mod;
                defs.SteamWorkshopItemID = 0;
                defs.ReadDefs(false);

                Assert.True(defs.Materials.ContainsKey("T30Ore"));
            }
            finally
            {
                defs.ModFolder = "";
                // Rereading with no mod folder restores the shipped definitions before the folder
                // is deleted.
                defs.ReadDefs(false);
                Directory.Delete(mod, true);
            }
        }
    }
}
