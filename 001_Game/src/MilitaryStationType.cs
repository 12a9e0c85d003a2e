namespace Game
{
    /// <summary>
    /// Kind of a military station. Saved as an int.
    /// </summary>
    public enum MilitaryStationType
    {
        GuardArea,
        PatrolRoute,
        TrainingStation
    }
}
