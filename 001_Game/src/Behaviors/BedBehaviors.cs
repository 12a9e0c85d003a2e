/*
 * Behavior-tree nodes that handle a character's sleep. UnconsciousThought runs only for a
 * character already asleep: it may cancel the current job and wakes the body when it should wake.
 * SatisfyExhaustion first tries a forced pass-out on the spot. If that does not apply, it checks
 * for exhaustion and then looks for a bed, falling back to passing out on the floor. Both sleep
 * gates refuse while the character is starving, dying of thirst, or the fortress is in lockdown,
 * so those needs win.
 */
using System;
using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// As a sequence, the wake-up check runs only after IsUnconscious succeeds; an awake character
    /// fails the condition and the sequence stops there.
    /// </summary>
    public sealed class UnconsciousThought : Sequence<Character>
    {
        public UnconsciousThought() : base()
        {
            this.AddNode(new Condition<Character>(this.IsUnconscious));
            this.AddNode(new BehaviorTree.Action<Character>(this.WakeUpIfNecessary));
        }

        private TaskResult IsUnconscious(Character charObject, float dt)
        {
            if (charObject.Body.IsSleeping)
            {
                // Only jobs flagged CancelWhenSleeping are dropped, and this happens each time the
                // sleeping state is checked; other jobs stay assigned through sleep.
                if (charObject.Job != null)
                    if (charObject.Job.CancelWhenSleeping)
                        charObject.CancelJob(null);

                return TaskResult.Success;
            }

            return TaskResult.Failure;
        }

        private TaskResult WakeUpIfNecessary(Character charObject, float dt)
        {
            if (charObject.Body.ShouldWakeUp())
                charObject.Body.WakeUp();

            // Success is returned whether or not the character woke, so a sleeping character
            // always completes this branch.
            return TaskResult.Success;
        }
    }

    public sealed class SatisfyExhaustion : Selector<Character>
    {
        public SatisfyExhaustion() : base()
        {
            // Order matters: a forced pass-out is tried before the ordinary exhaustion path, so a
            // character that must pass out does so where it stands instead of seeking a bed.
            this.AddNode(new SatisfyPassOut());
            this.AddNode(new HandleExhaustion());
        }
    }

    public sealed class HandleExhaustion : Sequence<Character>
    {
        public HandleExhaustion() : base()
        {
            this.AddNode(new Condition<Character>(this.NeedsSleep));
            this.AddNode(new FindSomePlaceToSleep());
        }

        /// <summary>
        /// Success means the character is exhausted and should sleep.
        /// Starvation, thirst and lockdown block sleep so those needs come first.
        /// </summary>
        private TaskResult NeedsSleep(Character charObject, float dt)
        {
            if (charObject.Body.IsExhausted && !charObject.Body.IsStarving &&
                !charObject.Body.IsDyingOfThirst && !GnomanEmpire.Instance.Fortress.LockDown)
                return TaskResult.Success;

            return TaskResult.Failure;
        }
    }

    public sealed class SatisfyPassOut : Sequence<Character>
    {
        public SatisfyPassOut() : base()
        {
            this.AddNode(new Condition<Character>(this.MustPassOut));
            this.AddNode(new BehaviorTree.Action<Character>(this.SatisfyPassOutToSleep));
        }

        private TaskResult MustPassOut(Character charObject, float dt)
        {
            // Same blockers as NeedsSleep, but keyed on ShouldPassOut instead of IsExhausted.
            if (charObject.Body.ShouldPassOut && !charObject.Body.IsStarving &&
                !charObject.Body.IsDyingOfThirst && !GnomanEmpire.Instance.Fortress.LockDown)
                return TaskResult.Success;

            return TaskResult.Failure;
        }

        private TaskResult SatisfyPassOutToSleep(Character charObject, float dt)
        {
            charObject.PassedOut();
            return TaskResult.Success;
        }
    }
    
    public sealed class FindSomePlaceToSleep : Selector<Character>
    {
        public FindSomePlaceToSleep() : base()
        {
            this.AddNode(new FindBed());
            // Tried when FindBed fails; it always returns Success, so an exhausted character
            // sleeps somewhere even with no bed.
            this.AddNode(new BehaviorTree.Action<Character>(this.PassOutOnFloor));
        }

        private TaskResult PassOutOnFloor(Character charObject, float dt)
        {
            charObject.PassedOut();
            return TaskResult.Success;
        }
    }

    public sealed class FindBed : Sequence<Character>
    {
        public FindBed() : base()
        {
            // The bed must be found before the walk to it starts.
            this.AddNode(new LookForBed());
            this.AddNode(new GoToBed());
        }
    }
}
