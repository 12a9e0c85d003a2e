/*
 * Builds a behavior-tree sequence that first paths a character to its job's drop-off position,
 * then drops the carried next component and claims it for that character; the drop step runs only
 * after the path step succeeds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Game.BehaviorTree;

namespace Game.Behaviors
{
    public sealed class DropOffComponent : Sequence<Character>
    {
        public DropOffComponent()
        {
            AddNode(new PathToDropOff());
            AddNode(new BehaviorTree.Action<Character>(DropCarriedComponent));          
        }

        private TaskResult DropCarriedComponent(Character me, float time)
        {
            var nextComponent = me.Job.NextComponent();
            // With no next component left in the job, the drop step fails instead of succeeding.
            if (nextComponent == null)
            {
                return TaskResult.Failure;
            }

            //check if holding item
            if (me.Body.HasItem(nextComponent))
            {
                //drop item
                me.DropItem(nextComponent);

                // Claim runs only after a successful drop, with this character as claimant.
                nextComponent.Claim(me);

                return TaskResult.Success;
            }

            // Not holding the component returns Failure, so the sequence does not report a finished
            // drop.
            return TaskResult.Failure;
        }
    }
}
