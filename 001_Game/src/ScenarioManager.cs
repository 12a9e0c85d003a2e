namespace Game
{
    /// <summary>
    /// The scenario the running game plays. A normal game plays none (an empty name); a test that
    /// builds its own map names Unit_Test, and mechanisms then act without waiting on a system.
    /// </summary>
    public sealed class ScenarioManager
    {
        public const string Unit_Test = "Unit_Test";

        public ScenarioManager()
        {
            ScenarioName = "";
        }

        public string ScenarioName { get; set; }
    }
}
