namespace GameLibrary
{
    /// <summary>
    /// This identifies the type of status effect that an equipped weapon may
    /// inflict on a target in combat.
    /// </summary>
    public enum WeaponStatusEffectType
    {
        /// <summary>
        /// No status effect is inflicted.
        /// </summary>
        None,
        /// <summary>
        /// Inflicts the Zombie Virus on the target on-hit.
        /// </summary>
        ZombieVirus
    }
}
