/*
 * Builds a beetle's behavior from four choices added in order: breathing, threats, laying an egg,
 * and wandering near its nest.
 */
namespace Game.Behaviors
{
    using BehaviorTree;
    using Microsoft.Xna.Framework;

    public sealed class BeetleBehavior : Selector<Character>
    {
        public BeetleBehavior()
            :
            base()
        {
            AddNode(new SatisfyBreathing());
            AddNode(new SenseThreats());
            AddNode(new LayEgg());
            AddNode(new WanderNearNest());
        }
    }
}
