using System.IO;
using Game;
using Game.Common;
using GameLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Wounds as the body keeps and saves them, status effects and skills. A whole Body cannot
    /// be built here: a new one builds its main BodySection, which reads A.ConstantPool at
    /// BodySection.cs:61; a loaded one reads it at BodySection.cs:145, right after its part tree.
    /// The part tree itself loads and saves without one.
    /// </summary>
    [Collection("Game")]
    public class CharacterTests
    {
        [Fact]
        public void AWoundedArmSavedAtTheCurrentVersionLoadsBackFieldForField()
        {
            GnomanEmpire game = GameStart.Game;
            game.LoadingSaveVersion = GameSaveHeader.CurrentVersion;
            var arm = new BodyPartDef { ID = "Arm", Name = "Arm", MaterialID = "Flesh" };
            arm.ContainedParts.Add(new BodyPartDef { ID = "Hand", Name = "Hand", MaterialID = "Flesh", Symmetrical = true });

            // BodyPart.Serialize's layout: name, prosthetic ID, weapon flag, damage, children, status.
            var saved = new MemoryStream();
            var w = new BinaryWriter(saved);
            w.Write("Arm"); w.Write(0u); w.Write(0); w.Write(2.5f);
            w.Write("Right Hand"); w.Write(0u); w.Write(0); w.Write(4f); w.Write((int)(BodyPartStatus.BLEEDING | BodyPartStatus.ARTERY));
            w.Write("Left Hand"); w.Write(0u); w.Write(0); w.Write(0f); w.Write((int)BodyPartStatus.SEVERED);
            w.Write((int)BodyPartStatus.BROKEN);
            byte[] bytes = saved.ToArray();

            var reader = new BinaryReader(new MemoryStream(bytes));
            var part = new BodyPart(null, "Arm", arm, reader);

            Assert.Equal(bytes.Length, reader.BaseStream.Position);
            Assert.Equal(BodyPartStatus.BROKEN, part.Status);
            Assert.True(part.IsBleeding());
            Assert.Equal(1, part.BleedingCount());
            Assert.Equal(1, part.DamagedArteriesCount());
            Assert.False(part.IsSevered());                 // severed only when the whole subtree is
            Assert.True(part.Contains[1].IsSevered());

            var again = new MemoryStream();
            part.Serialize(new BinaryWriter(again));
            Assert.Equal(bytes, again.ToArray());
        }

        [Fact]
        public void AStatusEffectWearsOffOnlyOnceItsAmountFallsBelowZero()
        {
            var effect = new HealthStatusEffect(HealthStatusAilment.Dazed, 10f, 2f);

            Assert.False(effect.Update(5f));                // exactly 0 left: still active
            Assert.True(effect.Update(0.1f));
        }

        [Fact]
        public void ASkillGainsAtMostOneLevelPerCallAtACostRisingWithLevelsGainedAndAPenaltyScalesOnlyThose()
        {
            var skill = new CharacterSkill();
            skill.SetSkillLevel(5);

            Assert.False(skill.Increase(500f));             // must pass 500, not reach it
            Assert.True(skill.Increase(1f));
            Assert.True(skill.Increase(2000f));             // 2001 passes 750: one level, 1251 kept
            Assert.Equal(7, skill.SkillLevel);
            Assert.True(skill.Increase(0f));                // the kept 1251 passes 1000
            Assert.Equal(8, skill.SkillLevel);

            skill.ApplyPenalty(0.5f);                       // 5 + (int)(3 * 0.5)
            Assert.Equal(6, skill.SkillLevel);
            Assert.Equal(0f, skill.Experience);
        }

        [Fact]
        public void AHappyGnomesMoodDriftsDownTowardNeutral()
        {
            _ = GameStart.Game;
            var mind = new Mind((Character)null);            // starts at 75, above neutral 50

            mind.Update(10f);                                 // 0.1 a second
            Assert.Equal(74f, mind.HappinessLevel, 3);
        }

        /// <summary>
        /// Backing away from a target one cell west with a reach of 4.5 (squared): the cell east is 4
        /// from it, the cell below that 5, out of reach. The step east is still taken.
        /// </summary>
        [Fact]
        public void ACharacterBacksStraightAwayThoughTheCellBelowThatStepIsOutOfReach()
        {
            GnomeWorkTests.MakeFortress();
            Character archer = GnomeWorkTests.Gnome(), target = GnomeWorkTests.Gnome();
            archer.Position = new Microsoft.Xna.Framework.Vector3(5, 1, 1);
            target.Position = new Microsoft.Xna.Framework.Vector3(4, 1, 1);
            var reach = new WeaponDef { AttackMoves = new[] { new AttackDef { AttackRange = new Microsoft.Xna.Framework.Vector2(1.8f, 4.5f) } } };
            GnomeWorkTests.Set(archer.Body, "m_HeldWeapons", new System.Collections.Generic.List<Weapon>());
            GnomeWorkTests.Set(archer.Body, "m_NaturalWeapons", new System.Collections.Generic.List<Weapon> { new Weapon(new NaturalWeaponDef { WeaponDef = reach }) });
            GnomeWorkTests.Set(archer, "mCurrentTarget", target);

            Assert.True(archer.MoveToMaxRange());
            Assert.Equal(new Microsoft.Xna.Framework.Vector3(6, 1, 1), archer.DesiredPosition);
        }

        /// <summary>Casts light as a character's sight and a torch do, noting each cell it reaches.</summary>
        sealed class Eye : GameEntity
        {
            public readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> Seen = new();
            public Eye(Microsoft.Xna.Framework.Vector3 position) : base(position) { }
            public void Look(int radius) { CastLight(radius); }
            protected override void VisibleCell(MapCell cell, Microsoft.Xna.Framework.Vector3 position) { Seen.Add(position); }
        }

        [Fact]
        public void SightOnOpenGroundReachesEveryCellWithinItsRadius()
        {
            GnomanEmpire game = GameStart.Game;
            JobBoardTests.FloorMap(game, 7);
            var eye = new Eye(new Microsoft.Xna.Framework.Vector3(3, 3, 0));

            eye.Look(3);

            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 7; x++)
                    if ((x - 3) * (x - 3) + (y - 3) * (y - 3) < 9)
                        Assert.Contains(new Microsoft.Xna.Framework.Vector3(x, y, 0), eye.Seen);
        }
    }
}
