/*
 * Builds a Selector over Character from three children, kept in the order they are added. The
 * first is a check that the character's job needs no tool. The second is a check that the
 * character's body already holds the job's tool. The third is the EquipTool sequence that looks
 * for a tool and fetches it.
 */
using Game.BehaviorTree;

namespace Game.Behaviors
{
    public sealed class GatherTools : Selector<Character>
    {
        public GatherTools()
            : base()
        {
            this.AddNode(new Condition<Character>(isToolNotRequired));
            this.AddNode(new Condition<Character>(hasTool));            

            // Added after both checks, so fetching a tool comes last among the children.
            this.AddNode(new EquipTool());
        }

        /// <summary>
        /// Reports Success only when the current job does not require a tool; deltaTime plays no
        /// part.
        /// </summary>
        private TaskResult isToolNotRequired(Character context, float deltaTime)
        {
            if (!context.Job.ToolRequired())
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }

        /// <summary>
        /// Reports Success when the body holds an item whose ID equals the job's ToolID.
        /// </summary>
        private TaskResult hasTool(Character context, float deltaTime)
        {
            if (context.Body.HasItem(context.Job.ToolID))
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }

    }
}
