namespace Game
{
    /// <summary>
    /// Groups of work a profession orders by priority (Profession.JobGroupOrder); Character.FindJob
    /// looks for a job in each group in that order, and has a finder for every group. Saved as its
    /// integer value, and parsed by name when professions are imported, so new groups go at the end.
    /// </summary>
    public enum JobGroup
    {
        Mining,
        Hauling,
        Agriculture,
        Build,
        Mechanic,
        Hospital,
        Workshop,
        Farm,
        Grove,
        Pasture,
        Tinker
    }
}
