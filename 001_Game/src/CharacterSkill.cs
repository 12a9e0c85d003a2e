/*
 * Tracks one skill as a starting level plus levels gained since, with experience building toward
 * the next level. A new skill draws its starting level from GnomanEmpire.MappedNormalDistribution,
 * while a loaded skill reads its three fields in the same order Serialize writes them. Increase
 * adds experience and raises the level when the threshold is passed, and ApplyPenalty scales back
 * only the gained levels.
 */
using System;
using System.Linq;
using System.IO;

namespace Game
{
    public sealed class CharacterSkill
    {
        private int _skillLevel;

        private int _startingSkillLevel;

        private float _experience;

        public CharacterSkill()
        {
            this._startingSkillLevel = NormalDistribution(3, 7, 12);
            this._skillLevel = this._startingSkillLevel;
            this._experience = 0f;
        }

        public CharacterSkill(BinaryReader reader)
        {
            // The read order must match the write order in Serialize, or the values land in the
            // wrong fields.
            this._startingSkillLevel = reader.ReadInt32();
            this._skillLevel = reader.ReadInt32();
            this._experience = reader.ReadSingle();
        }

        public int SkillLevel
        {
            get { return this._skillLevel; }
        }

        public int StartingSkillLevel
        {
            get { return this._startingSkillLevel; }
        }

        public float Experience
        {
            get { return this._experience; }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this._startingSkillLevel);
            writer.Write(this._skillLevel);
            writer.Write(this._experience);
        }

        private int NormalDistribution(int min, int max, int mean)
        {
            // For the constructor's arguments (3, 7, 12) the spread is Math.Max(9, -5) * 2.5 =
            // 22.5, and the result is rounded to the nearest int.
            double level = GnomanEmpire.MappedNormalDistribution(min, max, mean, Math.Max(mean - min, max - mean) * 2.5f);
            return (int)Math.Round(level);
        }

        public bool Increase(float xp)
        {
            this._experience += xp;

            // The threshold grows by 250 per gained level: 500 at the starting level, 1000 after
            // two gained levels. A call raises at most one level, any surplus carries over, and
            // reaching the threshold exactly does not level up.
            float levelXp = 500 + (this._skillLevel - this._startingSkillLevel) * 250;
            if (this._experience > levelXp)
            {
                this._skillLevel++;
                this._experience -= levelXp;
                return true;
            }

            return false;
        }

        public void SetSkillLevel(int level)
        {
            this._startingSkillLevel = level;
            this._skillLevel = level;
            this._experience = 0f;
        }
        public void ApplyPenalty(float percent)
        {
            // Start 5, level 9, percent 0.5 gives (int)(4 * 0.5) + 5 = 7; the cast truncates
            // toward zero, and experience is cleared.
            this._skillLevel = (int)((this._skillLevel - this._startingSkillLevel) * percent) + this._startingSkillLevel;
            this._experience = 0f;
        }
    }
}
