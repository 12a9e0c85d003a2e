namespace Game
{
    /// <summary>
    /// Where an envoy is on its trip; Envoy.Update moves Departing to OnLocation and Returning to
    /// Lost when the region clock passes its time. Saved as a uint.
    /// </summary>
    public enum EnvoyState
    {
        Departing,
        OnLocation,
        Returning,
        Lost,
        Arrived,
        Dismissed
    }
}
