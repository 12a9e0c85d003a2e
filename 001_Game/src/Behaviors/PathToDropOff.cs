/*
 * Moves a character toward its job's component position as a selector: the check step reports
 * Running or Success while the current path already aims there, and the action step requests a new
 * path only when the check fails. If no route exists, the job is cancelled.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Game.BehaviorTree;


namespace Game.Behaviors
{
    public sealed class PathToDropOff : Selector<Character>
    {
        public PathToDropOff()
        {
            AddNode(new Condition<Character>(IsAtOrPathingToDropOff));
            AddNode(new BehaviorTree.Action<Character>(StartPathToDropOff));
        }

        /// <summary>
        /// Running while the active path, Success once the finished path, targets the job's
        /// component position; any other destination falls through to StartPathToDropOff to re-path.
        /// </summary>
        private TaskResult IsAtOrPathingToDropOff(Character me, float time)
        {
            if (me.Pathfinder.Pathing)
            {
                if (me.DesiredPosition == me.Job.ComponentPosition)
                {
                    return TaskResult.Running;
                }
                return TaskResult.Failure;
            } // else
            if (me.AtEndPosition())
            {                                
                if (me.DesiredPosition == me.Job.ComponentPosition)
                {
                    return TaskResult.Success;
                }
            }            
            return TaskResult.Failure;
        }

        private TaskResult StartPathToDropOff(Character me, float time)
        {
            if (!me.PathTo(me.Job.ComponentPosition, me.Job.AdjacentComponents))
            {
                // Without a route the job is cancelled and this selector fails, so the enclosing
                // drop-off sequence fails too.
                me.CancelJob("No route found to drop off item. ");
                return TaskResult.Failure;
            } // else
            // Running after a successful request lets the next tick's check see the active path
            // and keep reporting Running until arrival.
            return TaskResult.Running;
        }
    }
}
