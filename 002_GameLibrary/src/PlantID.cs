/*
 * Identifies plant kinds. Count comes after Mushroom, so it holds nine, the number of plants
 * listed.
 */
#region Using Statements

#endregion
namespace GameLibrary
{
    public enum PlantID : int
    {
        Strawberry,
        Cotton,
        Wheat,
        OakTree,
        AppleTree,
        BirchTree,
        Grape,
        OrangeTree,
        Mushroom,
        Count
    }
    
}
