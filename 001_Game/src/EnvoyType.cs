namespace Game
{
    /// <summary>
    /// What an envoy travels for; saved as a uint ahead of each envoy, and picks the subclass read.
    /// </summary>
    public enum EnvoyType
    {
        Merchant,
        Ambassador,
        Raid,
        TunnelRaid,
        MantRaid,
        Scout,
        TradeDepart
    }
}
