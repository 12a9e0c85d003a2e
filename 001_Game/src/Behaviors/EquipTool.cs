/*
 * Adds LookForTool and then GetTool, in that order, as the children of a Sequence over Character.
 */
using Game.BehaviorTree;

namespace Game.Behaviors
{
    public sealed class EquipTool : Sequence<Character>
    {
        public EquipTool()
            : base()
        {
            this.AddNode(new LookForTool());
            this.AddNode(new GetTool());
        }
    }
}
