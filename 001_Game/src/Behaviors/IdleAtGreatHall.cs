/*
 * Drives an idle character toward the great hall through a small behavior tree. IdleAtGreatHall
 * checks that a great hall exists and that a random spot in it can be reached, then hands over to
 * MoveToGreatHall, which offers sitting on a chair ahead of wandering. SitAtChairInGreatHall keeps
 * or finds a chair goal through LookForChairInGreatHall, paths to it and waits, then clears the
 * character's CurrentNeedGoal so the next pass picks a chair afresh. The waits count down
 * per-instance timers by the frame's dt and carry any overshoot into the next period.
 */
using System;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game.Behaviors
{
    public sealed class IdleAtGreatHall : BehaviorTree.Sequence<Character>
    {
        public IdleAtGreatHall()
        {
            // The existence check is added first because CanReach dereferences GreatHall with no
            // null check of its own.
            this.AddNode(new BehaviorTree.Condition<Character>(this.GreatHallExists));
            this.AddNode(new BehaviorTree.Condition<Character>(this.CanReach));
            this.AddNode(new MoveToGreatHall());
        }

        private BehaviorTree.TaskResult GreatHallExists(Character c, float dt)
        {
            return GnomanEmpire.Instance.Fortress.RoomManager.GreatHall != null
                ? BehaviorTree.TaskResult.Success
                : BehaviorTree.TaskResult.Failure;
        }

        public BehaviorTree.TaskResult CanReach(Character character, float dt)
        {
            return character.CanReach(GnomanEmpire.Instance.Fortress.RoomManager.GreatHall.RandomPosition(), false)
                ? BehaviorTree.TaskResult.Success
                : BehaviorTree.TaskResult.Failure;
        }
    }

    public sealed class MoveToGreatHall : BehaviorTree.Selector<Character>
    {
        /// <summary>
        /// Starts at zero, so the first Wait call succeeds at once and sets up a 10-unit wait for
        /// later calls.
        /// </summary>
        private float timer = 0.0f;

        public MoveToGreatHall()
        {
            this.AddNode(new SitAtChairInGreatHall());
            this.AddNode(new WanderInGreatHall());
        }

        public BehaviorTree.TaskResult Pathing(Character character, float dt)
        {
            if (character.Pathfinder.Pathing)
            {
                return BehaviorTree.TaskResult.Running;
            }

            return BehaviorTree.TaskResult.Failure;
        }

        public BehaviorTree.TaskResult PathToGreatHall(Character character, float dt)
        {
            if (character.PathTo(GnomanEmpire.Instance.Fortress.RoomManager.GreatHall.RandomPosition(), false))
            {
                return BehaviorTree.TaskResult.Success;
            }

            return BehaviorTree.TaskResult.Failure;
        }

        public BehaviorTree.TaskResult Wait(Character character, float dt)
        {
            // While the character stands on an embedded wall item with the Sit effect, the
            // countdown runs 32 times slower: with dt 0.5 the timer drops by 0.015625 per tick,
            // stretching a 10-unit wait to 320 units of dt.
            var cell = character.Cell();
            if (cell.EmbeddedWall != null)
            {
                if (cell.EmbeddedWall.EffectAmount(ItemEffectType.Sit) > 0f)
                {
                    dt /= 32f;
                }
            }

            this.timer -= dt;
            if (this.timer > 0.0f)
            {
                return BehaviorTree.TaskResult.Running;
            }

            // Adding rather than resetting keeps the overshoot: a timer at -0.5 becomes 9.5, so
            // the periods do not drift.
            this.timer += 10;
            return BehaviorTree.TaskResult.Success;
        }
    }

    public sealed class SitAtChairInGreatHall : BehaviorTree.Sequence<Character>
    {
        /// <summary>
        /// The first sit ends after 2 units of dt, and each later one after 30 less the previous
        /// overshoot.
        /// </summary>
        private float timer = 2.0f;

        public SitAtChairInGreatHall()
        {
            this.AddNode(new LookForChairInGreatHall());
            this.AddNode(new PathToChair());
            this.AddNode(new BehaviorTree.Action<Character>(Wait));
        }

        public BehaviorTree.TaskResult Wait(Character character, float dt)
        {
            this.timer -= dt;
            if (this.timer > 0.0f)
            {
                return BehaviorTree.TaskResult.Running;
            }

            this.timer += 30.0f;
            // Dropping the goal makes HaveChair fail on the next pass, so LookForChairInGreatHall
            // picks a fresh random chair.
            character.CurrentNeedGoal = null;
            return BehaviorTree.TaskResult.Success;
        }
    }

    public sealed class LookForChairInGreatHall : BehaviorTree.Selector<Character>
    {
        public LookForChairInGreatHall()
        {
            // The current goal is kept only while it is an entity with the Sit effect; otherwise
            // FindChair searches for a new one.
            this.AddNode(new BehaviorTree.Condition<Character>(this.HaveChair));
            this.AddNode(new BehaviorTree.Action<Character>(this.FindChair));
        }

        private BehaviorTree.TaskResult HaveChair(Character c, float dt)
        {
            if (c.CurrentNeedGoal != null && c.EntityHasEffect(c.CurrentNeedGoal, ItemEffectType.Sit))
            {
                return BehaviorTree.TaskResult.Success;
            }

            return BehaviorTree.TaskResult.Failure;
        }

        private BehaviorTree.TaskResult FindChair(Character c, float dt)
        {
            return c.FindRandomChairInGreatHall()
                ? BehaviorTree.TaskResult.Success
                : BehaviorTree.TaskResult.Failure;
        }
    }
}
