/*
 * Identifies storage kinds, from piles to containers. Count comes last and equals thirteen, the
 * number of entries before it.
 */
#region Using Statements
#endregion
namespace GameLibrary
{
    public enum StorageID
    {
        ResourcePile,
        MusketRoundPile,
        CrossbowBoltPile,
        StrawPile,
        SilicaPile,

        Crate ,
        Barrel,
        Bag ,
         
        AmmoPouch ,
        Quiver,
        Wheelbarrow,
     
        Bucket ,

        Sack,
        Count ,
    }
}
