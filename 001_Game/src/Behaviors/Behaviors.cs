/*
 * Two behavior-tree selectors over Character, built from lambda nodes. FollowPath reports success
 * while the pathfinder is walking or once the character stands at its end position. PathToNeedGoal
 * checks whether the current walk or arrival matches the current need goal's position and
 * otherwise asks the character to path there.
 */
using System;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game.Behaviors
{
    public sealed class FollowPath : BehaviorTree.Selector<Character>
    {
        public FollowPath()
        {
            // Returns Success, not Running, while the pathfinder is walking.
            AddNode( new BehaviorTree.Condition<Character>( ( c, x ) =>
            {
                if( c.Pathfinder.Pathing )
                {
                    return BehaviorTree.TaskResult.Success;
                }
                return BehaviorTree.TaskResult.Failure;
            } ) );

            AddNode( new BehaviorTree.Condition<Character>( ( c, x ) =>
            {
                if( c.AtEndPosition() )
                {
                    return BehaviorTree.TaskResult.Success;
                }
                return BehaviorTree.TaskResult.Failure;
            } ) );
        }
    }

    /// <summary>
    /// Runs while the current walk is for the need goal's position and succeeds on arrival there.
    /// Otherwise it starts a new path to that position.
    /// </summary>
    public sealed class PathToNeedGoal : BehaviorTree.Selector<Character>
    {
        public PathToNeedGoal()
        {
            AddNode( new BehaviorTree.Condition<Character>( ( c, x ) =>
            {
                if( c.Pathfinder.Pathing )
                {
                    // A walk toward some other position fails here, which lets the next node
                    // replace it with a path to the goal.
                    if( c.CurrentNeedGoal.Position == c.DesiredPosition )
                    {
                        return BehaviorTree.TaskResult.Running;
                    }
                    
                    return BehaviorTree.TaskResult.Failure;
                }

                // Standing at the end of a finished path only counts when that end is the goal
                // position; arriving anywhere else falls through to Failure.
                if( c.AtEndPosition() )
                {
                    if( c.CurrentNeedGoal.Position == c.DesiredPosition )
                    {
                        return BehaviorTree.TaskResult.Success;
                    }
                }

                return BehaviorTree.TaskResult.Failure;
            } ) );

            AddNode( new BehaviorTree.Action<Character>( ( c, x ) =>
            {
                // Running when PathTo accepts the goal position, Failure when it returns false.
                if( c.PathTo( c.CurrentNeedGoal.Position, true ) )
                {
                    return BehaviorTree.TaskResult.Running;
                }
                return BehaviorTree.TaskResult.Failure;
            } ) );
        }
    }
}
