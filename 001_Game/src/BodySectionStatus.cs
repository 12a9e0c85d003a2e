using System;

namespace Game
{
    /// <summary>
    /// State flags of a body section. Saved as a UInt32.
    /// </summary>
    [Flags]
    public enum BodySectionStatus : uint
    {
        None = 0,
        Severed = 1,
        Essential = 2,
        Missing = 4,
        Prosthetic = 8
    }
}
