/*
 * Enumerates creature body kinds, with Gnome pinned to zero and each later entry one higher in
 * declared order.
 */
#region Using Statements

#endregion
namespace GameLibrary
{
    public enum BodyType : int
    {

        Gnome = 0,

        Goblin,

        Alpaca,

       Yak,

       Emu,


       HoneyBadger,

       MonitorLizard,

       Bear,

       Spider,

       Golem,

       Ogre,
        
       BlueOgre,

       Mant,

       Beetle,

       BeetleCocoon,

       Zombie,

       Skeleton,

       Automaton

    }
}
