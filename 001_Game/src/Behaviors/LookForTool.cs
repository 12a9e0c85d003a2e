/*
 * Makes sure the character has a tool to go after: an Item goal whose ItemID matches the job's
 * ToolID counts as found, and otherwise the job is asked for one.
 */
namespace Game.Behaviors
{
	using BehaviorTree;
	using Game;

    public sealed class LookForTool : Selector<Character>
    {
        public LookForTool()
        {
            //If we have the item in our hand we're done
            AddNode( new Condition<Character>(( c, dt ) => 
            {
                if(c.CurrentNeedGoal != null)
                {
                    Item tool = c.CurrentNeedGoal as Item;

                    if(tool != null)
                    {
                        // c.Job is read here whenever the goal is an Item, so a job must be set.
                        if( tool.ItemID == c.Job.ToolID )
                            return TaskResult.Success;
                    }
                }

                return TaskResult.Failure;
            }
             ));

            AddNode( new Action<Character>((c,dt) =>
                    {
                        Item tool = c.Job.FindTool();
                        if(tool != null)
                        {
                            c.CurrentNeedGoal = tool;
                            // The found tool is claimed by this character; GetTool releases that
                            // claim if the pickup fails.
                            tool.Claim(c);
                            return TaskResult.Success;
                        }
                        else
                        {
                            return TaskResult.Failure;
                        }

                    }
                    ));



        }


    }
}
