/*
 * Names the liquid kinds, with Water pinned to zero and Lava at one.
 */
#region Using Statements

#endregion
namespace GameLibrary
{
    public enum LiquidType
    {
        Water = 0,
        Lava,
    }
}
