using System.Linq;
using Game;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Squad formation rules through the military classes. Body tests (a body taking damage and
    /// bleeding; a body saved and loaded back) cannot be built here: Body's constructor builds its
    /// sections, and BodySection's constructor reads A.ConstantPool (69164), a hidden pool.
    /// </summary>
    public class MilitaryTests
    {
        [Fact]
        public void FormationKeepsFiveSlotsIgnoresIndicesPastThemAndEmptiesARemovedSlot()
        {
            var formation = new Formation("Wedge");
            var leader = new SquadPosition("Leader");

            formation.SetPosition(0, leader);
            formation.SetPosition(Formation.NumberOfPositions, new SquadPosition("Extra"));
            formation.RemovePosition(Formation.NumberOfPositions);

            Assert.Equal(5, formation.Positions.Length);
            Assert.Same(leader, formation.Positions[0]);
            Assert.All(formation.Positions.Skip(1), p => Assert.Null(p));

            formation.RemovePosition(0);
            Assert.Null(formation.Positions[0]);
        }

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

            position.Perk = SquadPositionPerk.Guard;        // other perks set no cooldown
            Assert.False(position.Update(100f));
        }
    }
}
