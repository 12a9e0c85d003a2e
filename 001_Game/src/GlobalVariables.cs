namespace Game
{
    /// <summary>
    /// Tuning values of the butcher shop's jobs, read by name through one shared instance.
    /// </summary>
    public sealed class GlobalVariables
    {
        public static readonly GlobalVariables Instance = new GlobalVariables();

        /// <summary>Levels above the workshop at which its jobs stand (its own level).</summary>
        public float workshopComponentZ = 0f;
        /// <summary>Difficulty of a butcher job.</summary>
        public float componentGatherSpeed = 1f;
        /// <summary>Skill level a butcher job requires.</summary>
        public int componentPrereqPriority = 0;
        /// <summary>A foreign faction's animal may be butchered at or below this relation (0 is neutral).</summary>
        public float AnimalNeutralFactionHostilityThreshold = 0f;
    }
}
