/*
 * Lists the kinds of ammunition. Count follows the last real entry, so its value of 2 equals the
 * number of kinds.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion
namespace GameLibrary
{
    public enum AmmoType : int
    {
       
        MusketRound,
        Bolt,
        Count
    }
 
   
   
}
