namespace Game
{
    /// <summary>
    /// Save versions of the changes to a job's save format, oldest first: from
    /// MaterialsAndQuality on a job no longer writes its old placeholder value, and each later
    /// version adds the field it names (auto-queued craft jobs, the workshop job, the wheelbarrow).
    /// </summary>
    public static class UpdateScripts
    {
        public enum Version
        {
            MaterialsAndQuality = 76,
            AutoQueueCraftJobs = 77,
            WorkShopJobs = 80,
            UseWheelbarrows = 81,
        }
    }
}
