/*
 * Drives a character that, unless it is already following a path, counts down a wait timer and
 * then asks for a path to a random spot in the great hall. The nodes are added in this order: path
 * check, wait, path request.
 */
using System;
using Game.BehaviorTree;
using Game;

namespace Game.Behaviors
{
    public sealed class WanderInGreatHall : Selector<Character>
    {
        private const float WaitTime = 20f;
        private float _wait = WaitTime;

        public WanderInGreatHall()
        {
            AddNode(new Condition<Character>(Pathing));

            AddNode(new BehaviorTree.Action<Character>(Wait));

            AddNode(new BehaviorTree.Action<Character>(PathToGreatHall));
        }

        public TaskResult Pathing(Character character, float dt)
        {
            if (character.Pathfinder.Pathing) return TaskResult.Success;
            return TaskResult.Failure;
        }

        public TaskResult PathToGreatHall(Character character, float dt)
        {
            if (character.PathTo(GnomanEmpire.Instance.Fortress.RoomManager.GreatHall.RandomPosition(),true))
                return TaskResult.Success;

            return TaskResult.Failure;
        }

        public TaskResult Wait(Character character, float dt)
        {
            _wait -= dt;
            if (_wait > 0)
            {
                return TaskResult.Running;
            }

            // Adds the period instead of resetting to it, so the overshoot carries over: a _wait
            // of -0.5 becomes 19.5.
            _wait += WaitTime;
            return TaskResult.Failure;
        }
    }

}
