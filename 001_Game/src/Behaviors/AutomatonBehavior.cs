namespace Game.Behaviors {
	/// <summary>
	/// A selector, so the children are tried in order until one succeeds. Fuel and the falling
	/// check come before every kind of work.
	/// </summary>
	public sealed class AutomatonBehavior : BehaviorTree.Selector<Character> {
        public AutomatonBehavior() {
            this.AddNode(new ConsumeFuel());
            this.AddNode(new BehaviorTree.Condition<Character>(this.CheckFalling));
            this.AddNode(new Refuel());
            this.AddNode(new SenseThreats());
            this.AddNode(new SatisfyDisassemble());
            this.AddNode(new SatisfyRepair());
            this.AddNode(new PerformMilitaryDuties());
            this.AddNode(new DoWork());
            this.AddNode(new IdleAtGreatHall());
            this.AddNode(new WanderInGeneral());
        }

        /// <summary>
        /// Returns Success while the automaton is falling, which ends the selector early for
        /// this tick, and Failure while it is not falling.
        /// </summary>
        private BehaviorTree.TaskResult CheckFalling(Character character, float msDelta) {
            if (!character.IsFalling)
                return BehaviorTree.TaskResult.Failure;
            else
                return BehaviorTree.TaskResult.Success;
        }
	}
}
