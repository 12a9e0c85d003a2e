namespace Game
{
    /// <summary>
    /// Names of the state sprite sets of a construction definition beside its plain sprites.
    /// </summary>
    public static class ConstructionState
    {
        /// <summary>Wall sprites drawn while the map shows half walls.</summary>
        public const string HalfWalls = "HalfWalls";
        /// <summary>Lower half of a two-level construction (stairs, scaffolding).</summary>
        public const string POWERED = "Powered";
        /// <summary>A job's look for a cell already built the way the job would leave it.</summary>
        public const string AlreadyBuilt = "AlreadyBuilt";
    }
}
