/*
 * Names two character trait kinds: Excitable at zero and Quirkiness at one.
 */
#region Using Statements

#endregion
namespace GameLibrary
{
    public enum CharacterTraitType : int
    {
        Excitable,
        Quirkiness
    }
   
}
