namespace Game.Behaviors
{
    using BehaviorTree;
    using GameLibrary;
    using Microsoft.Xna.Framework;  
    
    /// <summary>
    /// Children are tried in the order added, so breathing always outranks threat response, leaving
    /// the region and wandering.
    /// </summary>
    public sealed class CharacterBehavior : Selector<Character>
    {
        public CharacterBehavior()
        {
            AddNode(new SatisfyBreathing()); // First priority!
            AddNode(new SenseThreats());
            AddNode(new LeaveRegion());
            AddNode(new WanderInGeneral());
        }
    }

    public sealed class GuardArea : Sequence<Character>
    {
        public GuardArea()
        {
            AddNode(new Condition<Character>(
                (character, dt) => character.Squad.Station is GuardStation ? 
                    TaskResult.Success : 
                    TaskResult.Failure
            ));
            AddNode(new TakeGuardPost());
            AddNode(new PerformJob());
        }
    }
    
    /// <summary>
    /// A guard already holding a DefendOrder succeeds at once; otherwise it succeeds when
    /// FindGuardPost gives it a post and fails when there is none.
    /// </summary>
    public sealed class TakeGuardPost : Selector<Character>
    {
        public TakeGuardPost()
        {
            AddNode(
                new Condition<Character>((c, dt) =>
                    c.Job is DefendOrder ? TaskResult.Success : TaskResult.Failure)
            );
            AddNode(new Action<Character>((c,dt) => c.FindGuardPost() ? TaskResult.Success : 
            TaskResult.Failure));
        }
    }
}
