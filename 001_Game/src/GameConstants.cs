namespace Game
{
    /// <summary>
    /// Game tuning values and ids the code names by a visible name, kept in one place.
    /// </summary>
    public static class GameConstants
    {
        /// <summary>The id of an entity the manager has not spawned; the manager's ids start at 1.</summary>
        public const uint INVALID_ENTITY_ID = 0;
        public const int MERCHANT_ID = (int)GameEntityType.Merchant;
        public const int TUNNELER_ID = (int)GameEntityType.Tunneler;
        /// <summary>Seed material of a farm with no seed chosen: it plants nothing.</summary>
        public const string MaterialNone = "";

        /// <summary>Saves older than this regenerate the goods of goblin traders on load.</summary>
        public const uint TRADERS_COMPLETE_SAVE_VERSION = 120;
        /// <summary>First save version that holds the world's game mode.</summary>
        public const uint GameModeSetVersion = 90;
        /// <summary>First save version that holds the world's full difficulty settings.</summary>
        public const uint DifficultySetVersion = 100;
        /// <summary>Days a trader stays in the kingdom before leaving.</summary>
        public const uint TRADER_STAY_DURATION = 3;

        // Falling: the fall accumulator grows by FallStep a second; each step past 1 / PathingFPS
        // drops the character FallStepLevels levels.
        public const int PathingFPS = 10;
        public const float FallStep = 0.1f;
        public const float FallStepLevels = 1f;

        // Weapon handling (AbilityLevel, the share of working parts) needed for one-handed and
        // two-handed weapons.
        public const float BODYFUNCTIONLEVEL_UNNATURAL = 0.5f;
        public const float BODYFUNCTIONLEVEL_NATURAL = 1f;

        // Job progress and attribute gain, as the other jobs write them.
        public const float JOB_PROGRESSION_PER_SECOND = 0.1667f;
        public const float JOB_INTELLIGENCE_PER_UNIT_DIFFICULTY = 1f;
        public const float JOB_CONSTITUTION_PER_UNIT_DIFFICULTY = 1f;
        public const float JOB_WISDOM_PER_UNIT_DIFFICULTY = 1f;
        public const float JOB_STRENGTH_PER_UNIT_DIFFICULTY = 1f;

        public static class Durations
        {
            /// <summary>Seconds mud lasts before it dries.</summary>
            public const int MaxMudTime = 300;
        }

        public static class Scales
        {
            public const float MudDecayTimeRndScale = 0.2f;
            public const float RoughstoneFloorColorScale = 1f;
        }
    }
}
