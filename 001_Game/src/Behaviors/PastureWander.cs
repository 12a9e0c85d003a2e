/*
 * Lets a character roam its pasture, but only if it has a pasture and is not claimed. Within that,
 * a path already in progress keeps running, an unexpired wait timer keeps it idle, and once the
 * timer runs out it paths to a random spot in the pasture.
 */
namespace Game.Behaviors
{
    using BehaviorTree;

    public sealed class WanderInPasture : Sequence<Character>
    {
        public WanderInPasture()
        {
            AddNode(new Condition<Character>((c, dt) =>
                c.Pasture != null ? TaskResult.Success : TaskResult.Failure));
            AddNode(new Condition<Character>((c, dt) =>
                !c.Claimed ? TaskResult.Success : TaskResult.Failure));
            AddNode(new PastureWander());
        }
    }

    public sealed class PastureWander : Selector<Character>
    {
        /// <summary>
        /// Starts at one second, so the first wait is short; later waits are five seconds each.
        /// </summary>
        private float mWaitTimer = 1f;

        public PastureWander()
        {
            AddNode(new Condition<Character>(Pathing));
            AddNode(new Action<Character>(Wait));
            AddNode(new Action<Character>(PathInPasture));
        }

        public TaskResult Pathing(Character character, float dt)
        {
            return character.Pathfinder.Pathing ? TaskResult.Running : TaskResult.Failure;
        }

        public TaskResult PathInPasture(Character character, float dt)
        {
            return character.PathTo(character.Pasture.RandomPosition()) ? TaskResult.Running : TaskResult.Failure;
        }

        public TaskResult Wait(Character character, float dt)
        {
            mWaitTimer -= dt;

            // Any overshoot carries over: a timer at 0.1 ticked by 0.3 drops to -0.2, returns
            // Failure so PathInPasture can be tried, and is reset to 4.8 rather than 5.
            if (mWaitTimer > 0f)
                return TaskResult.Running;
            else
            {
                mWaitTimer += 5f;
                return TaskResult.Failure;
            }
        }
    }
}
