/*
 * Carries one part at a time: pick up the job's next part, then drop it off.
 */
namespace Game.Behaviors
{
    using Game.BehaviorTree;

    public sealed class GatherNextComponent : Game.BehaviorTree.Sequence<Character>
    {
        public GatherNextComponent() {
            this.AddNode(new PickupNextComponent());
            this.AddNode(new DropOffComponent());
        }
    }
}
