/*
 * Names the trap kinds, with SpikeTrap pinned to zero and BladeTrap at one.
 */
#region Using Statements

#endregion
namespace GameLibrary
{
    public enum TrapID
    {
        SpikeTrap = 0,
        BladeTrap,
    }
}
