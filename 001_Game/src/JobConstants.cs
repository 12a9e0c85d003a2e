namespace Game
{
    /// <summary>
    /// Fixed values of the ordered (grouped) job search.
    /// </summary>
    public static class JobConstants
    {
        /// <summary>Map levels between one world level and the one below it.</summary>
        public const int Z_LEVELS_PER_WORLD_LEVEL = 1;

        /// <summary>The lowest job priority; any active job ranks at least this high.</summary>
        public const uint GOAL_MANAGER_MINIMUM_PRIORITY = 0;

        /// <summary>The least quality a tool may have (ItemQuality.Poor).</summary>
        public const int MIN_QUALITY_TOOL = 0;

        /// <summary>Base difficulty of a digging job, scaled by the material where it applies.</summary>
        public const float JOB_AVERAGE_AMT = 10f;

        /// <summary>Skill level a digging job requires.</summary>
        public const int JOB_AVERAGE_TIME = 0;

        /// <summary>Attribute gained per unit of difficulty on completing a job.</summary>
        public const float JOB_ATTRIBUTE_INCREASE = 0.001f;
    }
}
