/*
 * Builds the hunger branch of a character behavior tree. A sequence holds a hunger check followed
 * by a selector whose nodes are GetFed and FindFoodAndEatAtTable, and the latter chains
 * LookForFood, GetFood and LookForChairThenEatAtTable in that order.
 */
using System;
using Game.BehaviorTree;
namespace Game.Behaviors
{
    public sealed class SatisfyHunger : Game.BehaviorTree.Sequence<Character>
    {
        public SatisfyHunger():base()
		{
			AddNode(new Game.BehaviorTree.Condition<Character>((character,dt)=>IsHungry(character,dt)));
			AddNode(new GetFedOrFeedSelfAtTable());
		}
        /// <summary>
        /// Maps the body's hunger flag onto a task result; dt is not read.
        /// </summary>
        Game.BehaviorTree.TaskResult IsHungry(Character character,System.Single dt)
		{
			if(character.Body.IsHungry)
			{
				return Game.BehaviorTree.TaskResult.Success;
			}

			return Game.BehaviorTree.TaskResult.Failure;
		}
	}

	public sealed class GetFedOrFeedSelfAtTable : Game.BehaviorTree.Selector<Character>
	{
		public GetFedOrFeedSelfAtTable():base()
		{
			AddNode(new Behaviors.GetFed());
			AddNode(new Behaviors.FindFoodAndEatAtTable());
		}
	}

	public sealed class FindFoodAndEatAtTable : Game.BehaviorTree.Sequence<Character>
	{
		public FindFoodAndEatAtTable():base()
		{
			AddNode(new Behaviors.LookForFood());
			AddNode(new Behaviors.GetFood());
			AddNode(new Behaviors.LookForChairThenEatAtTable());
		}
	}
}
