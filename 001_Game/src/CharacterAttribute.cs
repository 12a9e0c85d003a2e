/*
 * Tracks one character attribute as a starting level, a current level and experience toward the
 * next level, and reads and writes those three values in the same order. Increase raises the level
 * one step at a time, and each step costs more the further the level sits above the start.
 * SetAttributeLevel rebases all three values, and ApplyPenalty scales back only the levels gained
 * since the start.
 */
using System.IO;

namespace Game
{
    public sealed class CharacterAttribute
    {
        #region Fields

        int m_iStartingAttributeLevel;
        int m_iAttributeLevel;
        float m_fExperience;

        #endregion

        #region Constructors

        public CharacterAttribute()
        {
            m_iStartingAttributeLevel = 0;
            m_iAttributeLevel = 0;
            m_fExperience = 0.0f;
        }

        public CharacterAttribute(BinaryReader reader)
        {
            m_iStartingAttributeLevel = reader.ReadInt32();
            m_iAttributeLevel = reader.ReadInt32();
            m_fExperience = reader.ReadSingle();
        }

        #endregion

        #region Accessors

        public int AttributeLevel
        {
            get { return m_iAttributeLevel; }
        }

        public int StartingAttributeLevel
        {
            get { return m_iStartingAttributeLevel; }
        }

        public float Experience
        {
            get { return m_fExperience; }
        }

        #endregion

        #region Interface Implementations

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(m_iStartingAttributeLevel);
            writer.Write(m_iAttributeLevel);
            writer.Write(m_fExperience);
        }

        #endregion

        public bool Increase(float xp)
        {
            m_fExperience += xp;
            // The cost grows linearly with levels gained: two levels above the start, it is the
            // starting cost plus twice the per-level cost.
            float xpNeeded = GameSettings.AttributeLevelStartingExperience + (m_iAttributeLevel - m_iStartingAttributeLevel) * GameSettings.AttributeLevelIncreaseCost;
            // At most one level is gained per call and any surplus carries over, so a large award
            // can leave experience above the next threshold until the next call.
            if (m_fExperience > xpNeeded)
            {
                m_iAttributeLevel += 1;
                m_fExperience -= xpNeeded;
                return true;
            }
            return false;
        }

        public void SetAttributeLevel(int level)
        {
            m_iStartingAttributeLevel = level;
            m_iAttributeLevel = level;
            m_fExperience = 0.0f;
        }

        public void ApplyPenalty(float percent)
        {
            // Keeps a fraction of the levels gained, truncated toward zero: start 3, level 8 and
            // percent 0.5 give 3 + (int)2.5 = 5.
            m_iAttributeLevel = (int)((m_iAttributeLevel - m_iStartingAttributeLevel) * percent) + m_iStartingAttributeLevel;
            m_fExperience = 0.0f;
        }
    }
}
