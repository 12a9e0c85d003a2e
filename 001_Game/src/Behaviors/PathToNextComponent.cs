using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// Selector tries IsAtOrPathingToComponent first; only when it fails does StartPathToComponent issue a new path
    /// request, so an already valid route is not recomputed each tick.
    /// </summary>
    public sealed class PathToNextComponent : Selector<Character>
    {
        public PathToNextComponent()
        {
            AddNode(new Condition<Character>(IsAtOrPathingToComponent));
            AddNode(new BehaviorTree.Action<Character>(StartPathToComponent));
        }

        /// <summary>
        /// Running means the current path still leads to the next component; arrival, or a
        /// component that has become invalid when not pathing, yields Success.
        /// </summary>
        private TaskResult IsAtOrPathingToComponent(Character me, float time)
        {
            var nextComponent = me.Job.NextComponent();
            if (me.Pathfinder.Pathing)
            {
                // While pathing, the route is kept only if it still targets the component's
                // current position; a moved or invalid component forces a re-path.
                if (nextComponent != null && nextComponent.IsValid() 
                    && nextComponent.Position == me.DesiredPosition)
                {
                    return TaskResult.Running;
                }
                return TaskResult.Failure;
            } // else
            if (nextComponent != null && !nextComponent.IsValid())
            {
                return TaskResult.Success;
            } // else
            if (me.AtEndPosition() && nextComponent != null && nextComponent.Position == me.DesiredPosition)
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }

        private TaskResult StartPathToComponent(Character me, float time)
        {
            if (PathToJobComponent(me))
            {
                return TaskResult.Success;
            } // else
            return TaskResult.Running;
        }

        /// <summary>
        /// Returns true when this node can report success: no component is left, or the missing
        /// component has been reported. False means a path was started.
        /// </summary>
        private bool PathToJobComponent(Character me)
        {
            var nextComponent = me.Job.NextComponent();
            if (nextComponent == null)
            {
                return true;
            }
            // A failed path request is handled like an invalid component, so the job learns the
            // item is missing instead of retrying forever.
            if (!nextComponent.IsValid() || !me.PathTo(nextComponent.Position, true))
            {
                me.ComponentMissing();
                return true;
            }
            return false;

        }

    }
}
