/*
 * Walks to the CurrentNeedGoal tool, frees the hands for it, then picks it up; each step runs only
 * after the one before it succeeds.
 */
namespace Game.Behaviors
{
	using BehaviorTree;
	using Game;

    public sealed class GetTool : Sequence<Character>
    {
        public GetTool()
        {

            AddNode( new PathToNeedGoal());
            AddNode( new FreeHandsForItem());
            AddNode( new Action<Character>((c,dt) =>
                {
                    //CurrentNeedGoal should be the tool by now
                     Item tool = c.CurrentNeedGoal as Item;

                     // A failed pickup drops the tool's claim if this character holds it; either
                     // way the goal is cleared and the node succeeds.
                     if(!c.PickupItem(tool))
                     {
                         if(tool.ClaimedBy == c)
                            tool.Abandon();
                     }

                     c.CurrentNeedGoal = null;
               

                     return TaskResult.Success;
                }));


        }

    }
}
