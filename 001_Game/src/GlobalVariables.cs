namespace Game
{
    /// <summary>
    /// Tuning values shared by the workshops' own jobs (the butcher's jobs), read by name.
    /// </summary>
    public sealed class GlobalVariables
    {
        public static readonly GlobalVariables Instance = new GlobalVariables();

        /// <summary>Height of a workshop job above the workshop's level: jobs stand on the workshop's own level.</summary>
        public float workshopComponentZ = 0f;
        /// <summary>Difficulty of a butcher job, in the units of the other jobs' difficulties.</summary>
        public float componentGatherSpeed = 0.5f;
        /// <summary>Skill level a butcher job asks for.</summary>
        public int componentPrereqPriority = 0;
        /// <summary>Relation at or below which an animal's faction is no friend: neutral, as the butcher's craft list.</summary>
        public float AnimalNeutralFactionHostilityThreshold = 0f;
    }
}
