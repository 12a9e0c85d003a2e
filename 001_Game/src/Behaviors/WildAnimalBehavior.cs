namespace Game.Behaviors
{
    /// <summary>
    /// Order is priority: breathing comes before threats, threats before leaving the edge, and
    /// wandering runs only when the rest fail.
    /// </summary>
    public sealed class WildAnimalBehavior : BehaviorTree.Selector<Character>
    {
        #region Constructors (1) 

        public WildAnimalBehavior()
        {
            //Satisfy my breathing needs
            AddNode(new SatisfyBreathing());

            //Look for nearby threats first
            AddNode(new SenseThreats());

            //Are we too close to the edge of this map region? Lets move away if so
            AddNode(new LeaveRegion());

            //If we didn't have to leave, consider moving around for no reason
            AddNode(new WanderInGeneral());
        }

        #endregion Constructors 
    }
}
