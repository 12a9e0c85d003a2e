/*
 * Holds one game's difficulty: the mode label, metal depth and amount levels, enemy strength,
 * attack rate and size, the strength-growth flag, the goblin tunneler flag, a set of disallowed
 * race IDs, and the region day it was made or swapped. Preset methods reached through
 * SetDifficulty fill every field together, while each public setter that changes a value relabels
 * the mode as Custom. Serialize writes the fields in the order the BinaryReader constructor reads
 * them, and the reader adapts to older save versions. The multiplier methods turn the stored
 * levels and the current day into scale factors.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    public sealed class DifficultySetting
    {
        /// <summary>
        /// Mode label only; it becomes Custom as soon as any single value or race entry is edited.
        /// </summary>
        GameMode difficulty;
        /// <summary>
        /// Presets use levels 0 to 2; MetalDepthScale maps any other value to 1.0.
        /// </summary>
        int metalDepth;
        int metalAmount;
        float enemyStrength;
        float attackRate;
        float attackSize;
        bool bStrengthIncreasesOverTime;
        /// <summary>
        /// Race ID strings that are excluded; an empty set means every race is allowed.
        /// </summary>
        HashSet<string> unallowedRaces;
        bool disallowGoblinTunneler;
        /// <summary>
        /// Set on construction and by ChangeDifficulty; SetDifficulty and the setters leave it
        /// alone.
        /// </summary>
        uint dayChanged;

        public DifficultySetting(GameMode gameMode = GameMode.Normal)
        {
            // Must exist before SetDifficulty runs, because every preset except Custom calls Clear
            // on it.
            unallowedRaces = new HashSet<string>();

            // Needs GnomanEmpire.Instance.Region to be non-null here.
            dayChanged = GnomanEmpire.Instance.Region.Day;
            // Passing Custom only relabels, so the numeric fields keep their default zero and
            // false values.
            SetDifficulty(gameMode);
        }

        public DifficultySetting(BinaryReader reader)
        {
            // Read order must match Serialize field for field, or every later value shifts.
            difficulty = (GameMode)reader.ReadInt32();
            metalDepth = reader.ReadInt32();
            metalAmount = reader.ReadInt32();
            enemyStrength = reader.ReadSingle();
            attackRate = reader.ReadSingle();
            attackSize = reader.ReadSingle();
            bStrengthIncreasesOverTime = reader.ReadBoolean();

            unallowedRaces = new HashSet<string>();

            int count = reader.ReadInt32();

            // Before save version 2, races were stored as integer enum values.
            if(GnomanEmpire.Instance.LoadingSaveVersion < 2)	//RaceIDs used to be an enum
            {
                // The loop steps by sizeof(int), so count is taken as a byte length: a count of 12
                // reads three IDs.
                for (int i = 0; i < count; i += sizeof(int))
                {
                    // The enum name is stored so old entries match the string IDs used by
                    // IsRaceAllowed.
                    var id = ((GameLibrary.RaceID)reader.ReadInt32()).ToString();
                    unallowedRaces.Add(id);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    unallowedRaces.Add(reader.ReadString());
                }
            }

            // Saves before version 3 lack the flag, so it is derived from the mode the same way
            // SetHard and SetSuddenDeath set it.
            if(GnomanEmpire.Instance.LoadingSaveVersion < 3)
            {
                disallowGoblinTunneler = (difficulty == GameMode.Hard || difficulty == GameMode.SuddenDeath) ? true : false;
            }
            else
            {
                disallowGoblinTunneler = reader.ReadBoolean();
            }

            // Read last, matching its place after the tunneler flag in Serialize.
            dayChanged = reader.ReadUInt32();
        }

        public GameMode Difficulty
        {
            get
            {
                return difficulty;
            }
            set
            {
                SetDifficulty(value);
            }
        }

        public int MetalDepth
        {
            get
            {
                return metalDepth;
            }
            set
            {
                // Comparing first means assigning the current value keeps the preset label instead
                // of switching to Custom.
                if (metalDepth != value)
                    SetCustomDifficulty();

                metalDepth = value;
            }
        }

        public int MetalAmount
        {
            get
            {
                return metalAmount;
            }
            set
            {
                if (metalAmount != value)
                    SetCustomDifficulty();

                metalAmount = value;
            }
        }

        /// <summary>
        /// Stored strength without the day-based growth that EnemyStrength applies.
        /// </summary>
        public float RawEnemyStrength
        {
            get
            {
                return enemyStrength;
            }
        }

        public float EnemyStrength
        {
            get
            {
                // With growth on, a strength of 1.5 on day 80 gives 1.5 * ((80 - 30) / 25 + 0.5) =
                // 3.75.
                return enemyStrength * StrengthOverTime();
            }
            set
            {
                // Compares against the raw stored value, not the scaled value the getter returns.
                if (enemyStrength != value)
                    SetCustomDifficulty();

                enemyStrength = value;
            }
        }

        public float AttackRate
        {
            get
            {
                return attackRate;
            }
            set
            {
                if (attackRate != value)
                    SetCustomDifficulty();

                attackRate = value;
            }
        }

        public float AttackSize
        {
            get
            {
                return attackSize;
            }
            set
            {
                if (attackSize != value)
                    SetCustomDifficulty();

                attackSize = value;
            }
        }

        public bool IncreaseOverTime
        {
            get
            {
                return bStrengthIncreasesOverTime;
            }
            set
            {
                if (bStrengthIncreasesOverTime != value)
                    SetCustomDifficulty();

                bStrengthIncreasesOverTime = value;
            }
        }

        public bool DisallowGoblinTunneler
        {
            get
            {
                return disallowGoblinTunneler;
            }
            set
            {
                if (disallowGoblinTunneler != value)
                    SetCustomDifficulty();

                disallowGoblinTunneler = value;
            }
        }

        // Wild animal spawning (WildFaction): seconds between spawns, the shorter first wait of a
        // game joined after day one, and the strength curve
        // max * ratio * wealth / (postScale + ratio * wealth) + min, rolled between the random bounds.
        public float WildAnimalSpawnTime { get { return 60.0f; } }
        public float MinimumWildAnimalSpawnTime { get { return 30.0f; } }
        public float WildAnimalSpawnMax { get { return 10.0f; } }
        public float WildAnimalSpawnRatio { get { return 0.01f; } }
        public float WildAnimalSpawnMin { get { return 1.0f; } }
        public float WildAnimalSpawnDamagePostScale { get { return 50.0f; } }
        public float WildAnimalSpawnRandomMin { get { return 0.5f; } }
        public float WildAnimalSpawnRandomMax { get { return 1.5f; } }

        public uint DayChanged
        {
            get
            {
                return dayChanged;
            }
        }

        #region DifficultyTxt
        public void Serialize(BinaryWriter writer)
        {
            writer.Write((int)difficulty);
            writer.Write(metalDepth);
            writer.Write(metalAmount);
            writer.Write(enemyStrength);
            writer.Write(attackRate);
            writer.Write(attackSize);
            writer.Write(bStrengthIncreasesOverTime);

            // The count goes first so the reader knows how many strings follow.
            writer.Write(unallowedRaces.Count);

            foreach (var race in unallowedRaces)
                writer.Write(race);

            // The tunneler flag and day follow the race list, which is where version 3 and later
            // readers expect them.
            writer.Write(disallowGoblinTunneler);
            writer.Write(dayChanged);
        }
        #endregion

        #region DifficultyFunctions
        /// <summary>
        /// Copies the mode, strength, attack rate and size, the growth flag and the race set; metal
        /// levels and the tunneler flag keep their current values.
        /// </summary>
        public void ChangeDifficulty(DifficultySetting difficultySetting)
        {
            // Resets the change day to today rather than taking the source's day.
            dayChanged = GnomanEmpire.Instance.Region.Day;
            difficulty = difficultySetting.difficulty;
            enemyStrength = difficultySetting.enemyStrength;
            attackRate = difficultySetting.attackRate;
            attackSize = difficultySetting.attackSize;
            bStrengthIncreasesOverTime = difficultySetting.bStrengthIncreasesOverTime;
            // The set itself is shared with the source, not copied, so later AllowRace calls on
            // either object change both.
            unallowedRaces = difficultySetting.unallowedRaces;
        }
        public void SetDifficulty(GameMode gameMode)
        {
            // A value outside these cases leaves every field unchanged.
            switch (gameMode)
            {
                case GameMode.Peaceful:
                    SetPeaceful();
                    break;
                case GameMode.Easy:
                    SetEasy();
                    break;
                case GameMode.Normal:
                    SetNormal();
                    break;
                case GameMode.Hard:
                    SetHard();
                    break;
                case GameMode.SuddenDeath:
                    SetSuddenDeath();
                    break;
                case GameMode.Custom:
                    // Keeps all current values and only changes the label.
                    SetCustomDifficulty();
                    break;
            }
        }

        /// <summary>
        /// Any value not listed falls back to "Normal".
        /// </summary>
        public string DifficultyString()
        {
            switch (difficulty)
            {
                case GameMode.Peaceful:
                    return "Peaceful";
                case GameMode.Easy:
                    return "Easy";
                case GameMode.Normal:
                    return "Normal";
                case GameMode.Hard:
                    return "Hard";
                case GameMode.SuddenDeath:
                    return "Sudden Death";
                case GameMode.Custom:
                    return "Custom";
                default:
                    return "Normal";
            }
        }

        private void SetNormal()
        {
            difficulty = GameMode.Normal;
            metalDepth = 1;
            metalAmount = 1;
            enemyStrength = 1.0f;
            attackRate = 1.0f;
            attackSize = 1.0f;
            bStrengthIncreasesOverTime = false;
            disallowGoblinTunneler = false;
            unallowedRaces.Clear();
        }

        private void SetPeaceful()
        {
            difficulty = GameMode.Peaceful;
            metalDepth = 1;
            metalAmount = 1;
            enemyStrength = 0.0f;
            attackRate = 0.0f;
            attackSize = 0.0f;
            bStrengthIncreasesOverTime = false;
            disallowGoblinTunneler = false;

            unallowedRaces.Clear();

            // Peaceful disallows every race listed in any group of EnemyRaceOptions, on top of
            // zero strength, rate and size.
            var newGameSettings = GnomanEmpire.Instance.GameDefs.NewGameSettings;
            foreach (var enemyGroup in newGameSettings.EnemyRaceOptions)
                foreach (var enemyRaceID in enemyGroup.RaceIDs)
                    unallowedRaces.Add(enemyRaceID);
        }

        private void SetEasy()
        {
            difficulty = GameMode.Easy;
            // Level 0 maps to the largest scale factor, 2.0, in MetalDepthScale and
            // MetalAmountScale.
            metalDepth = 0;
            metalAmount = 0;
            enemyStrength = 0.5f;
            attackRate = 1.0f;
            attackSize = 1.0f;
            bStrengthIncreasesOverTime = false;
            disallowGoblinTunneler = false;

            unallowedRaces.Clear();
        }

        private void SetHard()
        {
            difficulty = GameMode.Hard;
            // Hard and SuddenDeath both use level 2, which maps to 1.25.
            metalDepth = 2;
            metalAmount = 2;
            enemyStrength = 1.5f;
            attackRate = 1.0f;
            attackSize = 1.0f;
            bStrengthIncreasesOverTime = false;
            disallowGoblinTunneler = true;

            unallowedRaces.Clear();
        }

        private void SetSuddenDeath()
        {
            difficulty = GameMode.SuddenDeath;
            metalDepth = 2;
            metalAmount = 2;
            enemyStrength = 3.0f;
            attackRate = 1.0f;
            attackSize = 3.0f;
            bStrengthIncreasesOverTime = false;
            disallowGoblinTunneler = true;

            unallowedRaces.Clear();
        }

        private void SetCustomDifficulty()
        {
            difficulty = GameMode.Custom;
        }
        #endregion

        #region DifficultyMods
        /// <summary>
        /// Acts only when membership actually changes: allowing a race that is already allowed
        /// neither edits the set nor relabels the mode.
        /// </summary>
        public void AllowRace(string raceID, bool allow)
        {
            if (allow && unallowedRaces.Contains(raceID))
            {
                SetCustomDifficulty();
                unallowedRaces.Remove(raceID);
            }
            else if (!allow && !unallowedRaces.Contains(raceID))
            {
                SetCustomDifficulty();
                unallowedRaces.Add(raceID);
            }
        }

        public bool IsRaceAllowed(string raceID)
        {
            return !unallowedRaces.Contains(raceID);
        }
        #endregion

        #region DifficultyMultipliers
        public float StrengthOverTime()
        {
            // Without a region there is no day count, so the factor stays at 1.0.
            if (bStrengthIncreasesOverTime && GnomanEmpire.Instance.Region != null)
            {
                // The cast to int lets Day - 30 go negative before Max clamps it, instead of
                // wrapping as a uint would. Days up to 30 give 0.5, day 55 gives 1.5, and the
                // factor first reaches 1.0 at day 43.
                float scale = Math.Max((int)GnomanEmpire.Instance.Region.Day - 30, 0) / 25.0f + 0.5f;
                return scale;
            }
            return 1.0f;
        }

        public float MetalDepthScale()
        {
            // Levels 0, 1 and 2 give 2.0, 1.5 and 1.25; any other value, including a negative one,
            // gives 1.0.
            switch (metalDepth)
            {
                case 0:
                    return 2.0f;

                case 1:
                    return 1.5f;

                case 2:
                    return 1.25f;

                default:
                    return 1.0f;
            }
        }

        public float MetalAmountScale()
        {
            // Uses the same level-to-factor table as MetalDepthScale.
            switch (metalAmount)
            {
                case 0:
                    return 2.0f;

                case 1:
                    return 1.5f;

                case 2:
                    return 1.25f;

                default:
                    return 1.0f;
            }
        }

        #endregion
    }
}
