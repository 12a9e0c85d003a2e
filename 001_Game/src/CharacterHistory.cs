/*
 * Holds one character's lasting record: race, optional race class, faction, gender, join and death
 * days, keyed skill levels, six attribute levels, kills and template material IDs. New characters
 * are rolled from race and class definitions through GnomanEmpire.MappedNormalDistribution, and
 * gender comes from a weighted pick. Saved characters are rebuilt by the BinaryReader constructor,
 * which upgrades older save versions field by field and reads in the order Serialize writes. Kills
 * are saved and loaded only as IDs. OnSerializationComplete must run after every history is loaded
 * so those IDs become CharacterHistory references again through the fortress HistoryManager.
 */
using GameLibrary;
using System;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    /// <summary>
    /// Instances are shared by reference, because each killer's Kills dictionary stores the
    /// victim's history object itself, so changes to a victim show up through every killer's
    /// record.
    /// </summary>
    public sealed class CharacterHistory
    {
        /// <summary>
        /// Builds a history from the race definition alone. Every skill known to GameDefs starts as
        /// a fresh CharacterSkill, and the six attribute slots are rolled from the race's ranges.
        /// The join day is the region's current day, and RaceClassDef stays null, so Name falls
        /// back to GenderName.
        /// </summary>
        public CharacterHistory(string raceID, uint factionID, string name = "")
        {
            mName = name;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            mRaceID = raceID;
            mRaceDef = gameDefs.RaceDef(mRaceID);
            mRaceClassDef = null;
            mFactionID = factionID;
            // Needs mRaceDef assigned first; if the race lists no genders, mGender keeps its
            // default value.
            this.SetGender(mRaceDef);
            mJoinDate = GnomanEmpire.Instance.Region.Day;
            // uint.MaxValue marks a living character; Died replaces it with the current day and
            // Ressurrect restores it.
            mDiedDate = uint.MaxValue;
            // One entry per defined skill, so SetSkillLevel and IncreaseSkill find every ID from
            // SkillDefs; other IDs are ignored by those methods.
            mSkills = new Dictionary<string, CharacterSkill>();
            foreach (KeyValuePair<string, SkillDef> keyValuePair in gameDefs.SkillDefs)
            {
                this.mSkills.Add(keyValuePair.Key, new CharacterSkill());
            }
            // Six slots indexed by the numeric value of CharacterAttributeType; the attribute
            // methods below return 0, false or do nothing for values at or past the array length.
            this.mAttributes = new CharacterAttribute[6];
            for (int j = 0; j < this.mAttributes.Length; j++)
            {
                this.mAttributes[j] = new CharacterAttribute();
            }
            for (int k = 0; k < this.mRaceDef.Attributes.Count; k++)
            {
                AttributeDef attributeDef = this.mRaceDef.Attributes[k];
                // The spread is a quarter of the wider side of the range around the mean. Example:
                // Min 5, Mean 8, Max 15 gives max(3, 7) * 0.25 = 1.75. The roll is rounded to the
                // nearest integer before it is stored.
                double levelf = GnomanEmpire.MappedNormalDistribution(attributeDef.Min, attributeDef.Max, attributeDef.Mean, Math.Max(attributeDef.Mean - (double)attributeDef.Min, (double)attributeDef.Max - attributeDef.Mean) * 0.25);
                this.SetAttributeLevel(attributeDef.Attribute, (int)Math.Round(levelf));
            }
            mKills = new Dictionary<uint, CharacterHistory>();
            mTemplateMaterialIDs = null;
        }

        /// <summary>
        /// Performs the same race roll as the other constructor, then rolls the class definition's
        /// attribute ranges and starting skills on top; raceClassDef must not be null because its
        /// lists are read directly.
        /// </summary>
        public CharacterHistory(string raceID, uint factionID, RaceClassDef raceClassDef, string name = "")
        {
            mName = name;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            mRaceID = raceID;
            mRaceDef = gameDefs.RaceDef(mRaceID);
            mRaceClassDef = raceClassDef;
            mFactionID = factionID;
            this.SetGender(mRaceDef);
            mJoinDate = GnomanEmpire.Instance.Region.Day;
            mDiedDate = uint.MaxValue;
            mSkills = new Dictionary<string, CharacterSkill>();
            foreach (KeyValuePair<string, SkillDef> keyValuePair in gameDefs.SkillDefs)
            {
                this.mSkills.Add(keyValuePair.Key, new CharacterSkill());
            }
            this.mAttributes = new CharacterAttribute[6];
            for (int j = 0; j < this.mAttributes.Length; j++)
            {
                this.mAttributes[j] = new CharacterAttribute();
            }
            for (int k = 0; k < this.mRaceDef.Attributes.Count; k++)
            {
                AttributeDef attributeDef = this.mRaceDef.Attributes[k];
                double levelf = GnomanEmpire.MappedNormalDistribution(attributeDef.Min, attributeDef.Max, attributeDef.Mean, Math.Max(attributeDef.Mean - (double)attributeDef.Min, (double)attributeDef.Max - attributeDef.Mean) * 0.25);
                this.SetAttributeLevel(attributeDef.Attribute, (int)Math.Round(levelf));
            }
            // Runs after the race loop, so an attribute listed by both race and class ends up with
            // the class roll.
            foreach (AttributeDef attributeDef2 in mRaceClassDef.Attributes)
            {
                double levelf2 = GnomanEmpire.MappedNormalDistribution(attributeDef2.Min, attributeDef2.Max, attributeDef2.Mean, Math.Max(attributeDef2.Mean - (double)attributeDef2.Min, (double)attributeDef2.Max - attributeDef2.Mean) * 0.25);
                this.SetAttributeLevel(attributeDef2.Attribute, (int)Math.Round(levelf2));
            }
            // Only skills already added from SkillDefs take a level; SetSkillLevel silently skips
            // a starting skill whose ID is not among them.
            foreach (StartingSkillDef startingSkillDef in mRaceClassDef.Skills)
            {
                double levelf3 = GnomanEmpire.MappedNormalDistribution(startingSkillDef.Min, startingSkillDef.Max, startingSkillDef.Mean, Math.Max(startingSkillDef.Mean - (double)startingSkillDef.Min, startingSkillDef.Max - startingSkillDef.Mean) * 0.25);
                this.SetSkillLevel(startingSkillDef.Skill, (int)Math.Round(levelf3));
            }
            mKills = new Dictionary<uint, CharacterHistory>();
            // Keeps the class's material array, so Serialize later writes these IDs with the flag
            // set to true.
            mTemplateMaterialIDs = mRaceClassDef.TemplateMaterialIDs;
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them, branching on LoadingSaveVersion for
        /// older layouts. Kills are collected only as IDs here; mKills stays empty until
        /// OnSerializationComplete runs.
        /// </summary>
        public CharacterHistory(BinaryReader reader)
        {
            mCharacterID = reader.ReadUInt32();
            mName = reader.ReadString();
            if (GnomanEmpire.Instance.LoadingSaveVersion < 45u)
            {
                // Saves before version 45 stored the race as an integer, which
                // AIDirector.ConvertRaceID maps to the string ID.
                mRaceID = AIDirector.ConvertRaceID(reader.ReadInt32());
            }
            else
            {
                mRaceID = reader.ReadString();
            }
            mRaceDef = GnomanEmpire.Instance.GameDefs.RaceDef(mRaceID);
            mFactionID = reader.ReadUInt32();
            // The class is stored as a squad position and a class position inside the faction
            // definition, not as an ID. A second int follows only when the first is above zero;
            // from 0xC0D00018 on the first is the squad position plus one, so squad 0 is kept.
            int squadIndex = reader.ReadInt32();
            if (squadIndex > 0)
            {
                int classIndex = reader.ReadInt32();
                if (GnomanEmpire.Instance.LoadingSaveVersion >= 0xC0D00018)
                {
                    squadIndex--;
                }
                // The faction must already be loaded by the AIDirector; if it is not found, the
                // class stays null even though both indices were already consumed from the stream.
                Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(this.FactionID);
                if (faction != null)
                {
                    // Older saves used different squad and class positions for some faction types;
                    // the Convert*Indices helpers remap both in place before the lookup.
                    if (GnomanEmpire.Instance.LoadingSaveVersion < 16u && faction.FactionDef.Type == GameLibrary.FactionType.EnemyCiv)
                    {
                        Faction.ConvertGoblinIndices(ref squadIndex, ref classIndex);
                    }
                    else if (GnomanEmpire.Instance.LoadingSaveVersion < 14u)
                    {
                        if (faction.FactionDef.Type == GameLibrary.FactionType.Beetle)
                        {
                            Faction.ConvertBeetleIndices(ref squadIndex, ref classIndex);
                        }
                        else if (faction.FactionDef.Type == GameLibrary.FactionType.Subteranean)
                        {
                            Faction.ConvertSubteraneanIndices(ref squadIndex, ref classIndex);
                        }
                    }
                    // A position outside the faction definition's squads or classes throws here.
                    this.mRaceClassDef = faction.FactionDef.Squads[squadIndex].Classes[classIndex];
                }
            }
            mGender = (GenderType)reader.ReadInt32();
            mJoinDate = reader.ReadUInt32();
            mDiedDate = reader.ReadUInt32();
            // Versions below 3 stored a fixed-position skill array instead of keyed entries.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 3u)
            {
                ReadLegacySkills(reader);
            }
            else
            {
                // Keyed layout: a count, then each skill ID string followed by its record. Skills
                // defined after the save was made get no entry, so SkillLevel reports 0 for them.
                int capacity = reader.ReadInt32();
                this.mSkills = new Dictionary<string, CharacterSkill>(capacity);
                for (int i = 0; i < capacity; i++)
                {
                    string key = reader.ReadString();
                    this.mSkills.Add(key, new CharacterSkill(reader));
                }
            }
            // Six attribute records are read every time, matching the loop in Serialize.
            mAttributes = new CharacterAttribute[6];
            for (int j = 0; j < this.mAttributes.Length; j++)
            {
                this.mAttributes[j] = new CharacterAttribute(reader);
            }
            // The kill count sizes both collections, but only mKillIDs is filled here.
            int killCount = reader.ReadInt32();
            this.mKillIDs = new List<uint>(killCount);
            this.mKills = new Dictionary<uint, CharacterHistory>(killCount);
            for (int k = 0; k < killCount; k++)
            {
                mKillIDs.Add(reader.ReadUInt32());
            }
            // Saves before version 220 take the class's template materials as the starting value;
            // a list stored in the stream and read below replaces it.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 220u)
            {
                if (mRaceClassDef != null)
                {
                    mTemplateMaterialIDs = mRaceClassDef.TemplateMaterialIDs;
                }
            }
            // Before version 58, each material was stored as a Material enum integer, which is
            // converted to its enum name string here.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 58u)
            {
                if (reader.ReadBoolean())
                {
                    int materialCount = reader.ReadInt32();
                    mTemplateMaterialIDs = new string[materialCount];
                    for (int l = 0; l < materialCount; l++)
                    {
                        mTemplateMaterialIDs[l] = ((Material)reader.ReadInt32()).ToString();
                    }
                }
            }
            else if (reader.ReadBoolean())
            {
                // Current layout: after a true flag, a count and that many string IDs, the form
                // Serialize writes.
                int materialCount = reader.ReadInt32();
                mTemplateMaterialIDs = new string[materialCount];
                for (int m = 0; m < materialCount; m++)
                {
                    mTemplateMaterialIDs[m] = reader.ReadString();
                }
            }
        }

        public uint CharacterID
        {
            get
            {
                return this.mCharacterID;
            }
            set
            {
                mCharacterID = value;
            }
        }

        public string RaceID
        {
            get
            {
                return this.mRaceID;
            }
        }

        public RaceDef RaceDef
        {
            get
            {
                return this.mRaceDef;
            }
        }

        public RaceClassDef RaceClassDef
        {
            get
            {
                return this.mRaceClassDef;
            }
        }

        public uint FactionID
        {
            get
            {
                return mFactionID;
            }
        }

        public GenderType Gender
        {
            get
            {
                return this.mGender;
            }
        }

        public uint JoinDate
        {
            get
            {
                return this.mJoinDate;
            }
        }

        public uint DiedDate
        {
            get
            {
                return this.mDiedDate;
            }
        }

        public Dictionary<uint, CharacterHistory> Kills
        {
            get
            {
                return this.mKills;
            }
        }

        /// <summary>
        /// Falls back to the class definition's materials when no list was stored for this
        /// character.
        /// </summary>
        public string[] TemplateMaterialIDs
        {
            get
            {
                if (mTemplateMaterialIDs == null)
                {
                    return RaceClassDef.TemplateMaterialIDs;
                }
                return mTemplateMaterialIDs;
            }
        }

        /// <summary>
        /// Legacy saves held a fixed number of skill records, and the count grew with the version.
        /// Later positions are generated by the chained Initialize* steps. All 19 positions are
        /// then keyed by CharacterSkillType names.
        /// </summary>
        private void ReadLegacySkills(BinaryReader reader)
        {
            CharacterSkill[] skills = new CharacterSkill[19];
            if (GnomanEmpire.Instance.LoadingSaveVersion < 2u)
            {
                if (GnomanEmpire.Instance.LoadingSaveVersion < 1u)
                {
                    // Version 0 held 19 - 4 = 15 records. Initialize0To1 rolls positions 15 to 17,
                    // then Initialize1To2 also runs for this version and replaces positions 10 and
                    // 15.
                    for (int i = 0; i < skills.Length - 4; i++)
                    {
                        skills[i] = new CharacterSkill(reader);
                    }
                    this.Initialize0To1(skills);
                }
                else
                {
                    // Version 1 held 19 - 3 = 16 records; Initialize1To2 then replaces positions
                    // 10 and 15 with new rolls.
                    for (int j = 0; j < skills.Length - 3; j++)
                    {
                        skills[j] = new CharacterSkill(reader);
                    }
                }
                this.Initialize1To2(skills);
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 5u)
            {
                // 19 - 2 = 17 records are read; Initialize2To3 and Initialize3To4 then replace
                // positions 8 and 14.
                for (int k = 0; k < skills.Length - 2; k++)
                {
                    skills[k] = new CharacterSkill(reader);
                }
                this.Initialize2To3(skills);
                this.Initialize3To4(skills);
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 6u)
            {
                // 19 - 1 = 18 records are read; Initialize3To4 then re-rolls position 14.
                for (int l = 0; l < skills.Length - 1; l++)
                {
                    skills[l] = new CharacterSkill(reader);
                }
                this.Initialize3To4(skills);
            }
            else
            {
                // A full set of 19 records, with no generated positions.
                for (int m = 0; m < skills.Length; m++)
                {
                    skills[m] = new CharacterSkill(reader);
                }
            }
            this.mSkills = new Dictionary<string, CharacterSkill>();
            for (int n = 0; n < skills.Length; n++)
            {
                // Keys are the enum names by skills position, so reordering CharacterSkillType
                // would mislabel legacy skills.
                this.mSkills.Add(((CharacterSkillType)n).ToString(), skills[n]);
            }
        }

        /// <summary>
        /// Each step rolls a fresh skill from a fixed minimum, maximum, mean and a spread of 2.5,
        /// then rounds it. Replacing an entry discards whatever was read at that position.
        /// </summary>
        private void Initialize0To1(CharacterSkill[] skills)
        {
            double levelf = GnomanEmpire.MappedNormalDistribution(5.0, 15.0, 10.0, 2.5);
            skills[17] = new CharacterSkill();
            skills[17].SetSkillLevel((int)Math.Round(levelf));
            double levelf2 = GnomanEmpire.MappedNormalDistribution(6.0, 16.0, 10.0, 2.5);
            skills[15] = new CharacterSkill();
            skills[15].SetSkillLevel((int)Math.Round(levelf2));
            double levelf3 = GnomanEmpire.MappedNormalDistribution(2.0, 12.0, 8.0, 2.5);
            skills[16] = new CharacterSkill();
            skills[16].SetSkillLevel((int)Math.Round(levelf3));
        }

        /// <summary>
        /// Overwrites positions 10 and 15. For version 0 this runs after Initialize0To1, so
        /// position 15 ends up with this roll rather than the earlier one.
        /// </summary>
        private void Initialize1To2(CharacterSkill[] skills)
        {
            double levelf = GnomanEmpire.MappedNormalDistribution(8.0, 18.0, 13.0, 2.5);
            skills[10] = new CharacterSkill();
            skills[10].SetSkillLevel((int)Math.Round(levelf));
            double levelf2 = GnomanEmpire.MappedNormalDistribution(11.0, 21.0, 14.0, 2.5);
            skills[15] = new CharacterSkill();
            skills[15].SetSkillLevel((int)Math.Round(levelf2));
        }

        /// <summary>
        /// Replaces position 8 with a roll between 5 and 15 around a mean of 10.
        /// </summary>
        private void Initialize2To3(CharacterSkill[] skills)
        {
            double levelf = GnomanEmpire.MappedNormalDistribution(5.0, 15.0, 10.0, 2.5);
            skills[8] = new CharacterSkill();
            skills[8].SetSkillLevel((int)Math.Round(levelf));
        }

        /// <summary>
        /// Replaces position 14 with a roll between 6 and 16 around a mean of 10.
        /// </summary>
        private void Initialize3To4(CharacterSkill[] skills)
        {
            double levelf = GnomanEmpire.MappedNormalDistribution(6.0, 16.0, 10.0, 2.5);
            skills[14] = new CharacterSkill();
            skills[14].SetSkillLevel((int)Math.Round(levelf));
        }

        /// <summary>
        /// Writes the current layout: race as a string ID, class as a squad and class position,
        /// every keyed skill, six attributes, kill IDs only, and an optional material list. The
        /// reading constructor has to change in step with any change here.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mCharacterID);
            writer.Write(mName);
            writer.Write(mRaceID);
            writer.Write(mFactionID);
            // A 0 tells the reader not to read a class position.
            if (mRaceClassDef == null)
            {
                writer.Write(0);
            }
            else
            {
                Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(this.FactionID);
                bool written = false;
                for (int i = 0; i < faction.FactionDef.Squads.Count; i++)
                {
                    // Writes the first squad that contains the class, plus one (0 means no
                    // class), followed by the class's position in that squad. This is the pair
                    // the reading constructor looks up again.
                    int value = faction.FactionDef.Squads[i].Classes.IndexOf(this.mRaceClassDef);
                    if (value != -1)
                    {
                        writer.Write(i + 1);
                        writer.Write(value);
                        written = true;
                        break;
                    }
                }
                // A class found in none of the faction's squads is saved the same way as no class.
                if (!written)
                {
                    writer.Write(0);
                }
            }
            writer.Write((int)this.mGender);
            writer.Write(mJoinDate);
            writer.Write(mDiedDate);
            writer.Write(this.mSkills.Count);
            foreach (KeyValuePair<string, CharacterSkill> keyValuePair in mSkills)
            {
                writer.Write(keyValuePair.Key);
                keyValuePair.Value.Serialize(writer);
            }
            for (int j = 0; j < mAttributes.Length; j++)
            {
                this.mAttributes[j].Serialize(writer);
            }
            // Only victim IDs are written; each victim's history is saved in its own record and
            // reconnected on load.
            writer.Write(this.mKills.Count);
            foreach (KeyValuePair<uint, CharacterHistory> kill in mKills)
            {
                writer.Write(kill.Key);
            }
            if (mTemplateMaterialIDs != null)
            {
                writer.Write(true);
                writer.Write(mTemplateMaterialIDs.Length);
                foreach (string s in mTemplateMaterialIDs)
                {
                    writer.Write(s);
                }
            }
            else
            {
                writer.Write(false);
            }
        }

        /// <summary>
        /// Call this after every history has been read, so HistoryManager.History can find each
        /// victim. Histories built by the other constructors have no mKillIDs and are skipped.
        /// mKillIDs is not cleared, so a second call adds the same keys again and Dictionary.Add
        /// throws.
        /// </summary>
        public void OnSerializationComplete()
        {
            HistoryManager historyManager = GnomanEmpire.Instance.Region.Fortress.HistoryManager;
            if (mKillIDs != null)
            {
                foreach (uint key in mKillIDs)
                {
                    mKills.Add(key, historyManager.History(key));
                }
            }
        }

        /// <summary>
        /// Picks a gender in proportion to its RandomWeight, but both the total and the running sum
        /// start at 1, which adds one unit to the first gender's share. Example: weights 1 and 1
        /// give a total of 3; a roll below 2 picks the first and 2 to 3 the second. With no genders
        /// nothing is assigned.
        /// </summary>
        private void SetGender(RaceDef raceDef)
        {
            float totalWeight = 1f;
            foreach (GenderDef genderDef in raceDef.Genders)
            {
                totalWeight += genderDef.RandomWeight;
            }
            float roll = (float)GnomanEmpire.Instance.Rand.NextDouble() * totalWeight;
            float cumulativeWeight = 1f;
            foreach (GenderDef genderDef in raceDef.Genders)
            {
                cumulativeWeight += genderDef.RandomWeight;
                if (roll < cumulativeWeight)
                {
                    this.mGender = genderDef.Gender;
                    return;
                }
            }
        }

        public void SetGender(GenderType gender)
        {
            mGender = gender;
        }

        /// <summary>
        /// Uses the stored name when one is set; otherwise a class-and-material description for
        /// class members, or the race's gender name.
        /// </summary>
        public string Name()
        {
            if (!this.HasUniqueName())
            {
                return ((this.mRaceClassDef != null) ? this.RaceClassGenderName() : this.GenderName());
            }
            return this.mName;
        }

        /// <summary>
        /// Fills the localized HISTORY_RACE_CLASS_GENDER template with the first template
        /// material's group name or name and the gender name; with no materials it returns the
        /// gender name alone.
        /// </summary>
        private string RaceClassGenderName()
        {
            string text = this.GenderName();
            if (mRaceClassDef != null && TemplateMaterialIDs != null)
            {
                if (TemplateMaterialIDs.Length > 0)
                {
                    MaterialProperty materialProperty = GnomanEmpire.Instance.GameDefs.MaterialDef(TemplateMaterialIDs[0]);
                    return string.Format(Localization.Get("HISTORY_RACE_CLASS_GENDER"), materialProperty.GroupNameOrName(), text);
                }
            }
            return text;
        }

        /// <summary>
        /// Returns the name of the first race gender entry matching mGender, or the race's name
        /// when none matches.
        /// </summary>
        private string GenderName()
        {
            if (this.HasUniqueName())
            {
                return this.mName;
            }
            foreach (GenderDef genderDef in mRaceDef.Genders)
            {
                if (genderDef.Gender == this.mGender)
                {
                    return genderDef.Name;
                }
            }
            return this.mRaceDef.Name;
        }

        /// <summary>
        /// Returns a localization key joined directly to the race name; genders other than Male and
        /// Female get no prefix.
        /// </summary>
        public static string GenderPlusName(string raceID, GenderType gender)
        {
            RaceDef raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(raceID);
            string text = "";
            if (gender == GenderType.Male)
            {
                text = "HISTORY_MALE_PLUS_NAME";
            }
            else if (gender == GenderType.Female)
            {
                text = "HISTORY_FEMALE_PLUS_NAME";
            }
            return text + raceDef.Name;
        }

        public void SetName(string name)
        {
            mName = name;
        }

        /// <summary>
        /// Any name other than the empty string counts as unique. The constructors default to the
        /// empty string, so generated characters use generic names until SetName or Killed gives
        /// them one.
        /// </summary>
        public bool HasUniqueName()
        {
            return this.mName != "";
        }

        /// <summary>
        /// Returns localization keys, not text; any gender other than Male or Female maps to the
        /// "it" forms.
        /// </summary>
        public string Pronoun()
        {
            if (this.mGender != GenderType.Male)
            {
                if (this.mGender != GenderType.Female)
                {
                    return "HISTORY_IT_PRONOUN";
                }
                return "HISTORY_SHE_PRONOUN";
            }
            else
            {
                return "HISTORY_HE_PRONOUN";
            }
        }

        public string PossessivePronoun()
        {
            if (this.mGender != GenderType.Male)
            {
                if (this.mGender != GenderType.Female)
                {
                    return "HISTORY_ITS_PRONOUN";
                }
                return "HISTORY_HERS_PRONOUN";
            }
            else
            {
                return "HISTORY_HIS_PRONOUN";
            }
        }

        /// <summary>
        /// An unknown ID reads as level 0 rather than throwing.
        /// </summary>
        public int SkillLevel(string id)
        {
            CharacterSkill characterSkill;
            if (this.mSkills.TryGetValue(id, out characterSkill))
            {
                return characterSkill.SkillLevel;
            }
            return 0;
        }

        /// <summary>
        /// Example: level 12 gives 12 / 6f = 2.0.
        /// </summary>
        public float SkillModifier(string id)
        {
            return this.SkillLevel(id) / 6f;
        }

        /// <summary>
        /// Returns what CharacterSkill.Increase reports, or false for an unknown ID.
        /// </summary>
        public bool IncreaseSkill(string id, float xp)
        {
            CharacterSkill characterSkill;
            if (this.mSkills.TryGetValue(id, out characterSkill))
            {
                return characterSkill.Increase(xp);
            }
            return false;
        }

        public void SetSkillLevel(string id, int level)
        {
            CharacterSkill characterSkill;
            if (this.mSkills.TryGetValue(id, out characterSkill))
            {
                characterSkill.SetSkillLevel(level);
            }
        }

        /// <summary>
        /// Scales the raw level by 1/100; a raw level of 75 gives 0.75.
        /// </summary>
        public float AttributeLevel(CharacterAttributeType type)
        {
            return this.RawAttributeLevel(type) / 100f;
        }

        public int RawAttributeLevel(CharacterAttributeType type)
        {
            if ((int)type >= this.mAttributes.Length)
            {
                return 0;
            }
            return this.mAttributes[(int)type].AttributeLevel;
        }

        /// <summary>
        /// Growth since the starting level; a raw 60 that started at 50 yields 10.
        /// </summary>
        public int AttributeDeltaLevel(CharacterAttributeType type)
        {
            if ((int)type >= this.mAttributes.Length)
            {
                return 0;
            }
            return this.mAttributes[(int)type].AttributeLevel - this.mAttributes[(int)type].StartingAttributeLevel;
        }

        /// <summary>
        /// Short-circuits, so an out-of-range type returns false without indexing the array.
        /// </summary>
        public bool IncreaseAttribute(CharacterAttributeType type, float xp)
        {
            return (int)type < this.mAttributes.Length && this.mAttributes[(int)type].Increase(xp);
        }

        public void SetAttributeLevel(CharacterAttributeType type, int level)
        {
            if ((int)type >= this.mAttributes.Length)
            {
                return;
            }
            this.mAttributes[(int)type].SetAttributeLevel(level);
        }

        /// <summary>
        /// Looks the entity up by mCharacterID; the as cast yields null when that entity is not a
        /// Character.
        /// </summary>
        public Character Character()
        {
            return GnomanEmpire.Instance.EntityManager.Entity(this.mCharacterID) as Character;
        }

        /// <summary>
        /// Records the victim by ID; Dictionary.Add throws if the same victim is recorded twice. A
        /// non-player character without a unique name gets a random name once its kills reach the
        /// lower of half the player faction's member count or two. Example: with 3 members, 3 / 2 =
        /// 1, so the first kill names it; with 10 members the second kill does.
        /// </summary>
        public void Killed(Character victim)
        {
            this.mKills.Add(victim.ID, victim.History);
            if (this.FactionID != Faction.PlayerFactionID)
            {
                if (!this.HasUniqueName())
                {
                    Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(Faction.PlayerFactionID);
                    if (mKills.Count >= faction.Members.Count / 2 || mKills.Count >= 2)
                    {
                        GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                        RaceDef raceDef = gameDefs.RaceDef(this.mRaceID);
                        string text = gameDefs.LanguageSettings.RandomEnemyName(raceDef.LanguageID, this.mRaceID, this.mGender);
                        // Name() is evaluated before SetName, so the notification shows the old
                        // generic name next to the new one.
                        GnomanEmpire.Instance.World.NotificationManager.AddNotification(string.Format(Localization.Get("NOTIFICATION_UNKNOWN_ENEMY_KILLING_TEMPLATE"), this.Name(), text), true);
                        this.SetName(text);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the current region day as the death date.
        /// </summary>
        public void Died()
        {
            this.mDiedDate = GnomanEmpire.Instance.Region.Day;
        }

        /// <summary>
        /// Restores the living marker and applies a 0.1 penalty to every skill and every attribute.
        /// </summary>
        public void Ressurrect()
        {
            this.mDiedDate = uint.MaxValue;
            foreach (KeyValuePair<string, CharacterSkill> keyValuePair in mSkills)
            {
                keyValuePair.Value.ApplyPenalty(0.1f);
            }
            CharacterAttribute[] attributes = this.mAttributes;
            for (int i = 0; i < attributes.Length; i++)
            {
                CharacterAttribute characterAttribute = attributes[i];
                characterAttribute.ApplyPenalty(0.1f);
            }
        }

        /// <summary>
        /// Copies the name, the gender, the levels of skills both histories share, and the
        /// attribute levels by position. Race, faction, class, dates and kills stay as they were.
        /// Both attribute arrays are built with six slots, so the indexes line up.
        /// </summary>
        public void CopyHistory(CharacterHistory source)
        {
            this.mName = source.mName;
            this.mGender = source.Gender;
            foreach (KeyValuePair<string, CharacterSkill> keyValuePair in source.mSkills)
            {
                CharacterSkill characterSkill;
                if (this.mSkills.TryGetValue(keyValuePair.Key, out characterSkill))
                {
                    characterSkill.SetSkillLevel(keyValuePair.Value.SkillLevel);
                }
            }
            for (int i = 0; i < this.mAttributes.Length; i++)
            {
                this.mAttributes[i].SetAttributeLevel(source.mAttributes[i].AttributeLevel);
            }
        }

        /// <summary>
        /// Also takes the source's join day and kills; Dictionary.Add throws if a kill ID is
        /// already present here.
        /// </summary>
        public void ConvertHistory(CharacterHistory source)
        {
            this.CopyHistory(source);
            this.mJoinDate = source.JoinDate;
            foreach (KeyValuePair<uint, CharacterHistory> keyValuePair in source.mKills)
            {
                this.mKills.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        public void SetRaceClassDef(RaceClassDef raceClass)
        {
            this.mRaceClassDef = raceClass;
        }

        /// <summary>
        /// Entity ID used by Character(). Only the reading constructor assigns it, so new histories
        /// get it through the CharacterID setter.
        /// </summary>
        private uint mCharacterID;

        private string mName;

        private RaceDef mRaceDef;

        private RaceClassDef mRaceClassDef;

        private uint mFactionID;

        private string mRaceID;

        private GenderType mGender;

        private uint mJoinDate;

        private uint mDiedDate;

        private Dictionary<string, CharacterSkill> mSkills;

        private CharacterAttribute[] mAttributes;

        private Dictionary<uint, CharacterHistory> mKills;

        /// <summary>
        /// Victim IDs read from a save and held until OnSerializationComplete resolves them; null
        /// for histories not loaded from a stream.
        /// </summary>
        private List<uint> mKillIDs;

        /// <summary>
        /// Null means no list is stored and TemplateMaterialIDs falls back to the class definition;
        /// Serialize writes a flag recording which case applies.
        /// </summary>
        protected string[] mTemplateMaterialIDs;
    }
}
