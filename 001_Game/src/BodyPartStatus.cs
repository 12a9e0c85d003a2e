using System;

namespace Game
{
    /// <summary>
    /// Wound flags of a body part. Saved as an int.
    /// </summary>
    [Flags]
    public enum BodyPartStatus
    {
        OK = 0,
        BLEEDING = 1,
        ARTERY = 2,
        BROKEN = 4,
        MAIMED = 8,
        SEVERED = 16,
        DESTROYED = 32,
        NEEDSBANDAGE = 64
    }
}
