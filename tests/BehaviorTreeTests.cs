using Game;
using Game.Behaviors;
using Game.BehaviorTree;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A Selector stops at its first child that does not fail, a Sequence at its first child that
    /// does not succeed; the children after that point never run. The game's own behaviours stand
    /// behind the stopping point, so they would throw on the missing character if they were run.
    /// </summary>
    public class BehaviorTreeTests
    {
        static Condition<Character> Returns(TaskResult result)
        {
            return new Condition<Character>((c, dt) => result);
        }

        [Fact]
        public void SelectorReturnsTheFirstResultThatIsNotFailure()
        {
            Selector<Character> selector = new Selector<Character>();
            selector.AddNode(Returns(TaskResult.Failure));
            selector.AddNode(new Game.BehaviorTree.Action<Character>((c, dt) => TaskResult.Running));
            selector.AddNode(new WanderInGeneral());

            Assert.Equal(TaskResult.Running, selector.Execute(null, 0.1f));
            Assert.Equal(TaskResult.Failure, new Selector<Character>().Execute(null, 0.1f));
        }

        [Fact]
        public void SequenceStopsAtTheFirstResultThatIsNotSuccess()
        {
            Sequence<Character> sequence = new Sequence<Character>();
            sequence.AddNode(Returns(TaskResult.Success));
            sequence.AddNode(Returns(TaskResult.Failure));
            sequence.AddNode(new SatisfyBreathing());

            Assert.Equal(TaskResult.Failure, sequence.Execute(null, 0.1f));

            Sequence<Character> waits = new Sequence<Character>();
            waits.AddNode(Returns(TaskResult.Success));
            waits.AddNode(Returns(TaskResult.Running));
            waits.AddNode(new SatisfyBreathing());
            Assert.Equal(TaskResult.Running, waits.Execute(null, 0.1f));

            Sequence<Character> passes = new Sequence<Character>();
            passes.AddNode(Returns(TaskResult.Success));
            passes.AddNode(Returns(TaskResult.Success));
            Assert.Equal(TaskResult.Success, passes.Execute(null, 0.1f));
        }
    }
}
