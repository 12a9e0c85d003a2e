namespace Game.Behaviors
{
	using BehaviorTree;
	using Game;

    /// <summary>
    /// Order is priority: breeding beats eating, a trough is tried before loose food, and wandering
    /// is the fallback.
    /// </summary>
    public sealed class PastureBehavior : Selector<Character>
    {

        public PastureBehavior()
        {
            //Consider breeding if we can
            AddNode(new Breed());
            //Look for food if hungry and in pasture find Trough with food
            AddNode(new EatFromTrough());
            //Look for food in pasture find items
            AddNode(new EatUnTroughedFood());
            //otherwise, just wander around the pasture aimlessly
            AddNode(new WanderInPasture());

        }
    }
}
