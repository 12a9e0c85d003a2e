using System;
using System.Collections.Generic;
using System.IO;

namespace GameLibrary
{
    /// <summary>
    /// Skill group sets all the skills that are allowed for something to
    /// have. In this case it is meant to be used for something to allay
    /// which skills it is using or not, and since some don't have skill lists it
    /// won't have anything. Stores them as a hash set based on the human
    /// readable name used for a skill.
    /// </summary>
    public sealed class SkillGroup
    {
        #region Private variables

        //A lookup of all the allowed skills
        HashSet<string> allowedSkills;

        #endregion

        #region Public properties

        /// <summary>
        /// Returns all the skills that the group allows.
        /// </summary>
        public HashSet<string> AllowedSkills
        {
            // Returns the live set rather than a copy, so callers that change it change this
            // group.
            get { return allowedSkills; }
        }

        #endregion

        /// <summary>
        /// Initalizes a new instance of the <see cref="SkillGroup"/> class.
        /// </summary>
        public SkillGroup()
        {
            allowedSkills = new HashSet<string>();
        }

        /// <summary>
        /// Initalizes a new instance of the <see cref="SkillGroup"/> class.
        /// The skills HashSet is copied over to make teh list of allowed skills
        /// </summary>
        /// <param name="skills">The skills to start with.</param>
        public SkillGroup(HashSet<string> skills)
        {
            // Copies the caller's set, so later changes to the passed set do not reach this group.
            allowedSkills = new HashSet<string>(skills);
        }

        /// <summary>
        /// Initalizes a new instance of the <see cref="SkillGroup"/> class.
        /// The skills array is converted and used to make the list of allowed skills.
        /// </summary>
        /// <param name="items">The skills to start with.</param>
        public SkillGroup(uint[] items)
        {
            // The packed bits are turned into skill names once here; the group never keeps the
            // bits, so it stores names like every other constructor.
            Converter converter = new Converter(items);
            converter.ConvertTo(out allowedSkills);
        }

        /// <summary>
        /// Initalizes a new instance of the <see cref="SkillGroup"/> class.
        /// The data is read from the binary reader and converted into a skill
        /// group to use. Nice and easy serialization.
        /// </summary>
        /// <param name="reader">The reader to use for deserialization.</param>
        /// <param name="saveVersion">The version the save game is using.</param>
        public SkillGroup(BinaryReader reader, uint saveVersion)
        {
            // Layout must match Serialize: an Int32 count, then that many strings. A count of zero
            // or below reads no strings and leaves the group empty. saveVersion is not read, so
            // every version uses this same layout.
            int skillCount;
            skillCount = reader.ReadInt32();

            allowedSkills = new HashSet<string>();

            for (int i = 0; i < skillCount; i ++)
                allowedSkills.Add(reader.ReadString());
        }

        /// <summary>
        /// This function serializes the skill group out to the binary writer
        /// provided, ready to be read in later on.
        /// </summary>
        /// <param name="writer">The writer to use for serialization.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Written before the names so the reading constructor knows how many strings follow.
            // Order within the set is not fixed, and it does not matter because the names are read
            // back into a set.
            writer.Write(allowedSkills.Count);

            foreach (string skill in allowedSkills)
            {
                writer.Write(skill);
            }
        }

        /// <summary>
        /// Checks if a skill can be used by a game character.
        /// </summary>
        /// <param name="id">The id of the skill to check with.</param>
        /// <returns>True if the skill is allowed, false otherwise.</returns>
        public bool IsSkillAllowed(string id)
        {
            return allowedSkills.Contains(id);
        }

        /// <summary>
        /// Adds a skill to a skill group, allowing the group to access
        /// that skill in any way it needs.
        /// </summary>
        /// <param name="id">The id of the skill to add.</param>
        public void AddSkill(string id)
        {
            // HashSet.Add returns false for a name already present, so adding a duplicate leaves
            // the group as it was.
            allowedSkills.Add(id);
        }

        /// <summary>
        /// Removes a skill from the skill group, making it
        /// unavailable for use.
        /// </summary>
        /// <param name="id">The id of the skill to remove.</param>
        public void RemoveSkill(string id)
        {
            // Removing a name that is not in the group does nothing and does not throw.
            allowedSkills.Remove(id);
        }

        /// <summary>
        /// Clears all skills from the skill group, making it so that nothing is allowed.
        /// </summary>
        public void ClearAll()
        {
            allowedSkills.Clear();
        }

        /// <summary>
        /// Converts skill flags stored as a packed bit array, one bit per
        /// skill type, into a set of skill names.
        /// </summary>
        private sealed class Converter
        {
            //Number of skill bits stored in each value
            private const int BitsPerValue = 32;

            //Number of skill types that can be stored
            private static readonly int SkillTypeCount = Enum.GetValues(typeof(CharacterSkillType)).Length;

            //Number of values needed to hold every skill type
            private static readonly int ValueCount = (int)Math.Ceiling(SkillTypeCount / (float)BitsPerValue);

            //The packed skill bits
            private uint[] values;

            /// <summary>
            /// Initalizes a new instance of the <see cref="Converter"/> class with no skills set.
            /// </summary>
            public Converter()
            {
                // ValueCount is the enum size rounded up to whole 32-bit values. For example, 40
                // skill types need ceil(40 / 32) = 2 values.
                values = new uint[ValueCount];
                for (int i = 0; i < values.Length; i++)
                    values[i] = 0;
            }

            /// <summary>
            /// Initalizes a new instance of the <see cref="Converter"/> class.
            /// The items are copied over when they fit into the storage.
            /// </summary>
            /// <param name="items">The packed skill bits to start with.</param>
            public Converter(uint[] items)
            {
                values = new uint[ValueCount];
                for (int i = 0; i < values.Length; i++)
                    values[i] = 0;

                // An array longer than the storage is ignored as a whole, leaving every bit clear.
                // A shorter array fills the leading values, and the rest stay zero.
                if (items.Length > values.Length)
                    return;

                for (int i = 0; i < items.Length; i++)
                    values[i] = items[i];
            }

            /// <summary>
            /// Returns the packed skill bits.
            /// </summary>
            public uint[] Values
            {
                get { return values; }
            }

            /// <summary>
            /// Reads packed skill bits from the binary reader.
            /// </summary>
            /// <param name="reader">The reader to use for deserialization.</param>
            public static Converter Deserialize(BinaryReader reader)
            {
                // Any stored count is read, but Converter(uint[]) drops arrays longer than
                // ValueCount, so a save holding more values than the current enum needs loads with
                // no skills set.
                int count = reader.ReadInt32();
                uint[] items = new uint[count];

                for (int i = 0; i < count; i++)
                    items[i] = reader.ReadUInt32();

                return new Converter(items);
            }

            /// <summary>
            /// Writes the packed skill bits to the binary writer.
            /// </summary>
            /// <param name="writer">The writer to use for serialization.</param>
            public void Serialize(BinaryWriter writer)
            {
                writer.Write(values.Length);

                foreach (uint value in values)
                    writer.Write(value);
            }

            /// <summary>
            /// Checks if the bit for a skill is set.
            /// </summary>
            /// <param name="skill">The skill to check.</param>
            public bool IsSet(CharacterSkillType skill)
            {
                uint mask = GetMask(skill);
                // The mask has exactly one bit, so comparing the result to the mask means "that
                // bit is set".
                return (values[GetIndex(skill)] & mask) == mask;
            }

            /// <summary>
            /// Sets the bit for a skill.
            /// </summary>
            /// <param name="skill">The skill to set.</param>
            public void Set(CharacterSkillType skill)
            {
                values[GetIndex(skill)] |= GetMask(skill);
            }

            /// <summary>
            /// Clears the bit for a skill.
            /// </summary>
            /// <param name="skill">The skill to clear.</param>
            public void Unset(CharacterSkillType skill)
            {
                values[GetIndex(skill)] &= ~GetMask(skill);
            }

            /// <summary>
            /// Clears the bits for all skills.
            /// </summary>
            public void ClearAll()
            {
                for (int i = 0; i < values.Length; i++)
                    values[i] = 0;
            }

            private int GetIndex(CharacterSkillType skill)
            {
                // Skill 37 goes in value 37 / 32 = 1, at bit 37 % 32 = 5, which gives the mask 1u
                // << 5 = 0x20.
                return (int)skill / BitsPerValue;
            }

            private uint GetMask(CharacterSkillType skill)
            {
                return 1u << ((int)skill % BitsPerValue);
            }

            /// <summary>
            /// Builds the set of names of all the skills whose bits are set.
            /// </summary>
            /// <param name="skills">The resulting set of skill names.</param>
            public void ConvertTo(out HashSet<string> skills)
            {
                skills = new HashSet<string>();

                // Walks values 0 to SkillTypeCount-1, which assumes the enum values are contiguous
                // from zero. The name stored for each skill is the enum member name, which is what
                // IsSkillAllowed is matched against.
                for (CharacterSkillType skill = 0; (int)skill < SkillTypeCount; skill++)
                {
                    if (IsSet(skill))
                        skills.Add(skill.ToString());
                }
            }
        }
    }
}
