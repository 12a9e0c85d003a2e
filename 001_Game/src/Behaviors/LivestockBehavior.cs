/*
 * Builds the livestock behavior tree as a selector over ordered child behaviors, plus a sequence
 * that sends unclaimed livestock out of the region.
 */
using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// Basic behaviour for livestocks. 
    /// PastureBehavior
    /// WanderInGeneral
    /// </summary>
    public sealed class LivestockBehavior : BehaviorTree.Selector<Character>
    {
        public LivestockBehavior()
        {
            // Child order sets priority: the selector tries these in turn, so breathing and
            // threats are handled before leaving, pasture or wandering.
            this.AddNode(new SatisfyBreathing());
            this.AddNode(new SenseThreats());
            this.AddNode(new LeaveRegionIfNotClaimed());
            this.AddNode(new PastureBehavior());
            this.AddNode(new WanderInGeneral());
        }
    }

    public sealed class LeaveRegionIfNotClaimed : Sequence<Character>
    {
        public LeaveRegionIfNotClaimed()
        {
            // Succeeds only for unclaimed characters, so LeaveRegion runs only for them; a claimed
            // animal fails here and the parent selector moves on.
            this.AddNode(new Condition<Character>(
                (character, dt) =>
                {
                    if (!character.Claimed)
                        return TaskResult.Success;
                    return TaskResult.Failure;
                }));
            this.AddNode(new LeaveRegion());
        }
    }       
}
