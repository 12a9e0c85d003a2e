using System.IO;
using System.Linq;
using Game;
using Game.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Squad formation rules through the military classes. A Squad itself cannot be built here: its
    /// constructor reads A.ConstantPool (57680) at Squad.cs:29.
    /// </summary>
    public class MilitaryTests
    {
        [Fact]
        public void HighlanderPerkFiresOnceWhenItsCooldownRunsOutThenWaitsAgain()
        {
            var position = new SquadPosition("Vanguard");
            position.Perk = SquadPositionPerk.Highlander;   // puts the perk on its 90 s cooldown

            Assert.False(position.IsPerkReady);
            Assert.False(position.Update(89f));
            Assert.True(position.Update(2f));               // the tick it runs out
            Assert.False(position.IsPerkReady);             // and it restarts
            Assert.False(position.Update(1f));

            position.Perk = SquadPositionPerk.Guard;        // sets no cooldown, leaves the running one
            Assert.True(position.Update(100f));             // which runs out once (callers check the perk)
            Assert.True(position.IsPerkReady);              // and does not restart
            Assert.False(position.Update(100f));
        }
    }
    /// <summary>
    /// A military loaded as a save holds it. A new fortress's military (new Military()) stops at its
    /// default uniform: EquipmentSlot's constructor reads A.StringPool (EquipmentSlot.cs:26).
    /// </summary>
    [Collection("Game")]
    public class MilitaryLoadTests
    {
        [Fact]
        public void ALoadedFormationFillsItsSlotsFromTheLoadedPositionsAndLosesThemWhenThePositionGoes()
        {
            GnomanEmpire game = GameStart.Game;
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            var saved = new MemoryStream();
            var w = new BinaryWriter(saved);
            w.Write(0);                                                 // uniforms
            w.Write(1); WritePosition(w, "All", SquadPositionPerk.Highlander, 30f);
            w.Write(1); w.Write("Default");                             // formations
            foreach (int slot in new[] { -1, 0, 0, 0, 0 }) w.Write(slot);
            w.Write((int)FormationPerk.ShieldWall); w.Write(true); w.Write(false); w.Write(true);
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);             // guard stations, patrols, training, squads
            w.Write(-1);                                                // default uniform
            var reader = new BinaryReader(new MemoryStream(saved.ToArray()));

            var military = new Military(reader);

            Assert.Equal(saved.Length, reader.BaseStream.Position);
            SquadPosition all = Assert.Single(military.Positions);
            Formation formation = Assert.Single(military.Formations);
            Assert.Null(all.Uniform);
            Assert.False(all.IsPerkReady);
            Assert.Null(formation.Positions[(int)ESquadAssignment.Leader]);
            Assert.All(formation.Positions.Skip(1), p => Assert.Same(all, p));
            Assert.Equal(FormationPerk.ShieldWall, formation.Perk);
            Assert.True(formation.DefendGnomes && !formation.CarryOutAttackOrders && formation.AvoidEnemies);

            military.RemovePosition(all);
            Assert.All(formation.Positions, p => Assert.Null(p));

            game.LoadingSaveVersion = GnomanEmpire.Squads_2_3_1_SaveVersion - 1;   // Blind was cleared before 2.3.1
            saved.SetLength(0);
            WritePosition(w, "Scouts", SquadPositionPerk.Blind, 0f);
            Assert.Equal(SquadPositionPerk.None, new SquadPosition(new BinaryReader(new MemoryStream(saved.ToArray())), military).Perk);
        }

        static void WritePosition(BinaryWriter w, string name, SquadPositionPerk perk, float cooldown)
        {
            w.Write(name); w.Write(-1); w.Write((int)perk);
            for (int flag = 0; flag < 6; flag++) w.Write(true);
            w.Write(cooldown);
        }
    }
}
