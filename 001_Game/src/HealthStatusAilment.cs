namespace Game
{
    /// <summary>
    /// Ailments a body can suffer, keyed in Body's status effects. Saved as an int, so new
    /// members go at the end.
    /// </summary>
    public enum HealthStatusAilment
    {
        Unconcious,
        Dazed,
        Faint,
        Winded,
        Dizzy,
        FallenOver,
        Blind,
        ZombieVirus,
        BloodLoss,
        BrainDamage,
        ExistingDamage,
        Old,
        SleepDisorder,
        SocialDeficiency,
        Dead,
        Sepsis,
        DroppedItem,
        Stunned,
        MarksmanTarget,
        Werebeast,
        Flanked
    }
}
