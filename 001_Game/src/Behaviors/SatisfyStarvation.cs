/*
 * Builds the behavior-tree branches that let a hungry or starving character eat. SatisfyStarvation
 * gates on the body's starving or looking-for-food flags, then StopStarvationOrEatAtTable tries
 * LookingForFood, for the merely hungry, before GetFedOrFeedSelf. That node either runs GetFed
 * when the throat works or FindFood to locate, fetch and eat food. The nodes keep no per-character
 * fields of their own; they read and clear the character's CurrentNeedGoal, and compare Pathfinder
 * and DesiredPosition to tell whether a walk still heads to the goal. EatFoodAtTableOrStanding and
 * EatAtTable add a chair search, a walk to the chair and a short wait before eating.
 */
using System;

namespace Game.Behaviors
{
    public sealed class SatisfyStarvation : BehaviorTree.Sequence<Character>
    {
        public SatisfyStarvation()
        {
            AddNode(new BehaviorTree.Condition<Character>(Condition));
            AddNode(new StopStarvationOrEatAtTable());
        }

        /// <summary>
        /// Succeeds if either flag is set, so a character that is only looking for food enters this
        /// branch as well as one that is starving.
        /// </summary>
        private BehaviorTree.TaskResult Condition(Character character, float dt)
        {
            return character.Body.IsStarving || character.Body.IsLookingForFood ? BehaviorTree.TaskResult.Success : BehaviorTree.TaskResult.Failure;
        }
    }

    public sealed class StopStarvationOrEatAtTable : BehaviorTree.Selector<Character>
    {
        public StopStarvationOrEatAtTable()
        {
            AddNode(new LookingForFood());
            AddNode(new GetFedOrFeedSelf());
        }
    }

    public sealed class LookingForFood : BehaviorTree.Sequence<Character>
    {
        public LookingForFood()
        {
            AddNode(new BehaviorTree.Condition<Character>(Condition));
            AddNode(new GetFedOrFeedSelfAtTable());
        }

        private BehaviorTree.TaskResult Condition(Character character, float dt)
        {
            // Only the hungry-but-not-starving case passes; a starving character fails here even
            // while looking for food, which leaves it to GetFedOrFeedSelf.
            if (character.Body.IsLookingForFood && !character.Body.IsStarving)
            {
                return BehaviorTree.TaskResult.Success;
            }
            else
            {
                return BehaviorTree.TaskResult.Failure;
            }
        }
    }

    public sealed class GetFedOrFeedSelf : BehaviorTree.Selector<Character>
    {
        public GetFedOrFeedSelf()
        {
            AddNode(new GetFed());
            AddNode(new FindFood());
        }
    }

    public sealed class GetFed : BehaviorTree.Sequence<Character>
    {
        public GetFed()
        {
            AddNode(new BehaviorTree.Condition<Character>(Condition));
            AddNode(new LookForHospitalBed());
            AddNode(new PathToNeedGoal());
        }

        private BehaviorTree.TaskResult Condition(Character character, float dt)
        {
            // Any throat ability above zero counts; at zero this sequence fails at its first step,
            // before LookForHospitalBed or PathToNeedGoal run.
            if (character.Body.AbilityLevel(GameLibrary.BodyFunction.Throat) > 0)
            {
                return BehaviorTree.TaskResult.Success;
            }
            else
            {
                return BehaviorTree.TaskResult.Failure;
            }
        }
    }

    public sealed class FindFood : BehaviorTree.Sequence<Character>
    {
        public FindFood()
        {
            AddNode(new LookForFood());
            AddNode(new GetFood());
            AddNode(new BehaviorTree.Action<Character>(EatHeldItems));
        }
        private BehaviorTree.TaskResult EatHeldItems(Character entity, float dt)
        {
            // The index is not advanced after EatFood, so the next item is read at the same index;
            // the loop ends only if eating takes the item out of HeldItems. For example, with
            // [food, tool], the food is eaten at index 0, the tool then sits at index 0 and is
            // skipped by moving to 1.
            for (int i = 0; i < entity.Body.HeldItems.Count; )
            {
                var item = entity.Body.HeldItems[i];
                if (item.EffectAmount(GameLibrary.ItemEffectType.Food) > 0)
                {
                    entity.EatFood(item);
                }
                else
                {
                    ++i;
                }
            }
            // Clearing the goal after eating keeps later conditions that read CurrentNeedGoal from
            // treating the eaten food as a target.
            entity.CurrentNeedGoal = null;
            return BehaviorTree.TaskResult.Success;
        }
    }

    public sealed class LookForFood : BehaviorTree.Selector<Character>
    {
        public LookForFood()
        {
            AddNode(new BehaviorTree.Condition<Character>(HeldFoodCondition));
            AddNode(new BehaviorTree.Action<Character>(EntityLookForFoodAction));
        }
        /// <summary>
        /// Succeeds at the first held item with a food effect and cancels any current job so the
        /// character stops working to eat; later items are not examined.
        /// </summary>
        private BehaviorTree.TaskResult HeldFoodCondition(Character entity, float dt)
        {
            foreach (var item in entity.Body.HeldItems)
            {
                if (entity.EntityHasEffect(item, GameLibrary.ItemEffectType.Food))
                {
                    if (entity.Job != null)
                    {
                        Item removedJobItem = null;
                        // Whether the food is one of the job's claimed components is recorded
                        // before CancelJob runs, and the item is picked up again after the cancel.
                        if (entity.Job.ClaimedComponents.Contains(item))
                        {
                            removedJobItem = item;
                        }
                        entity.CancelJob();
                        if (removedJobItem != null)
                        {
                            // pickup the item anyway for someone else
                            entity.PickupItem(removedJobItem);
                        }
                    }
                    return BehaviorTree.TaskResult.Success;
                }
            }
            // With no food in hand, an existing food goal also counts as success, so a search that
            // already chose a target is not repeated.
            if (entity.CurrentNeedGoal != null && entity.EntityHasEffect(entity.CurrentNeedGoal, GameLibrary.ItemEffectType.Food))
            {
                if (entity.Job != null)
                {
                    entity.CancelJob();
                }
                return BehaviorTree.TaskResult.Success;
            }

            return BehaviorTree.TaskResult.Failure;
        }
        private BehaviorTree.TaskResult EntityLookForFoodAction(Character entity, float dt)
        {
            // A successful search also marks the body as looking for food; when nothing is found
            // this returns Failure and FindFood stops here.
            if (entity.FindEntity(GameLibrary.ItemEffectType.Food))
            {
                entity.Body.LookingForFood();
                return BehaviorTree.TaskResult.Success;
            }

            return BehaviorTree.TaskResult.Failure;
        }
    }

    public sealed class GetFood : BehaviorTree.Selector<Character>
    {
        public GetFood()
        {
            AddNode(new BehaviorTree.Condition<Character>(HeldFoodCondition));
            AddNode(new PickupFood());
        }
        /// <summary>
        /// Unlike the version in LookForFood, this keeps no claimed job item and ignores
        /// CurrentNeedGoal: it succeeds only when food is actually held, otherwise PickupFood walks
        /// to the goal.
        /// </summary>
        private BehaviorTree.TaskResult HeldFoodCondition(Character entity, float dt)
        {
            foreach (var item in entity.Body.HeldItems)
            {
                if (entity.EntityHasEffect(item, GameLibrary.ItemEffectType.Food))
                {
                    if (entity.Job != null)
                    {
                        entity.CancelJob();
                    }
                    return BehaviorTree.TaskResult.Success;
                }
            }
            return BehaviorTree.TaskResult.Failure;
        }
    }

    public sealed class PickupFood : BehaviorTree.Sequence<Character>
    {
        public PickupFood()
        {
            AddNode(new PathToFood());
            AddNode(new FreeHandsForItem());
            AddNode(new BehaviorTree.Action<Character>(PickupFoodAction));
        }

        /// <summary>
        /// Runs after PathToFood has reached the goal and FreeHandsForItem has run; the goal is
        /// cleared once the item is picked up, so EatHeldItems works from what is held.
        /// </summary>
        private BehaviorTree.TaskResult PickupFoodAction(Character entity, float dt)
        {
            Item item = entity.CurrentNeedGoal as Item;
            entity.PickupItem(item);
            entity.CurrentNeedGoal = null;
            return BehaviorTree.TaskResult.Success;
        }
    }

    public sealed class PathToFood : BehaviorTree.Selector<Character>
    {
        public PathToFood()
        {
            AddNode(new BehaviorTree.Condition<Character>(Condition));
            AddNode(new BehaviorTree.Action<Character>(PathToFoodAction));
        }

        /// <summary>
        /// Reached when Condition does not report progress; passes true as the second PathTo
        /// argument, the same flag PathToBed sets for walkable constructions, and reports Running
        /// while PathTo accepts the path or Failure when it returns false.
        /// </summary>
        private BehaviorTree.TaskResult PathToFoodAction(Character entity, float dt)
        {
            if (entity.PathTo(entity.CurrentNeedGoal.Position, true))
            {
                return BehaviorTree.TaskResult.Running;
            }

            return BehaviorTree.TaskResult.Failure;
        }

        /// <summary>
        /// Expects CurrentNeedGoal to be set, since it is dereferenced without a check. Reports
        /// Running while the active path still ends at the goal, Success once the walk has stopped
        /// there, and Failure otherwise, which lets PathToFoodAction start a new path.
        /// </summary>
        private BehaviorTree.TaskResult Condition(Character entity, float dt)
        {
            // If we are going to do anything to the entity/construction we are pathing to, check if we are actually pathing there any more
            // If we are adjacent to the entity/construction, then we are close enough, promote it to a real claim

            if (entity.Pathfinder.Pathing)
            {
                // A goal whose position no longer matches DesiredPosition fails here, so a fresh
                // path toward the current goal is requested.
                if (entity.CurrentNeedGoal.Position == entity.DesiredPosition)
                {
                    return BehaviorTree.TaskResult.Running;
                }

                return BehaviorTree.TaskResult.Failure;
            }
            else
            {
                if (entity.AtEndPosition())
                {
                    if (entity.CurrentNeedGoal.Position == entity.DesiredPosition)
                    {
                        return BehaviorTree.TaskResult.Success;
                    }
                }

                return BehaviorTree.TaskResult.Failure;
            }
        }
    }

    /// <summary>
    /// Prefers eating at a chair; if LookForChairThenEatAtTable fails, the held food is eaten where
    /// the character stands.
    /// </summary>
    public sealed class EatFoodAtTableOrStanding : BehaviorTree.Selector<Character>
    {
        public EatFoodAtTableOrStanding()
        {
            AddNode(new LookForChairThenEatAtTable());
            AddNode(new BehaviorTree.Action<Character>(EatHeldItems));
        }

        /// <summary>
        /// Same loop as FindFood.EatHeldItems: food items are eaten in place without advancing the
        /// index, other items are stepped over.
        /// </summary>
        private BehaviorTree.TaskResult EatHeldItems(Character entity, float dt)
        {
            for (int i = 0; i < entity.Body.HeldItems.Count; )
            {
                var item = entity.Body.HeldItems[i];
                if (item.EffectAmount(GameLibrary.ItemEffectType.Food) > 0)
                {
                    entity.EatFood(item);
                }
                else
                {
                    ++i;
                }
            }
            entity.CurrentNeedGoal = null;
            return BehaviorTree.TaskResult.Success;
        }
    }

    public sealed class LookForChairThenEatAtTable : BehaviorTree.Sequence<Character>
    {
        public LookForChairThenEatAtTable()
        {
            AddNode(new LookForChair());
            AddNode(new EatAtTable());
        }
    }

    public sealed class LookForChair : BehaviorTree.Selector<Character>
    {
        public LookForChair()
        {
            AddNode(new BehaviorTree.Condition<Character>(ChairAlreadyClaimedCondition));
            AddNode(new BehaviorTree.Action<Character>(LookForChairAction));
        }

        private BehaviorTree.TaskResult ChairAlreadyClaimedCondition(Character entity, float dt)
        {
            // A goal that already has a sit effect is a chair found earlier, so it is reused
            // instead of searching again.
            if (entity.CurrentNeedGoal != null && entity.EntityHasEffect(entity.CurrentNeedGoal, GameLibrary.ItemEffectType.Sit))
            {
                // Reusing the chair also cancels any job, as the food conditions do, so the
                // character does not resume work before eating.
                if (entity.Job != null)
                {
                    entity.CancelJob();
                }
                return BehaviorTree.TaskResult.Success;
            }
            return BehaviorTree.TaskResult.Failure;
        }

        private BehaviorTree.TaskResult LookForChairAction(Character entity, float dt)
        {
            // PathToChair then walks to whatever CurrentNeedGoal holds after this search.
            if (entity.FindEntity(GameLibrary.ItemEffectType.Sit))
            {
                return BehaviorTree.TaskResult.Success;
            }
            return BehaviorTree.TaskResult.Failure;
        }
    }

    public sealed partial class EatAtTable : BehaviorTree.Sequence<Character>
    {
        private const float FOOD_WAIT_TIMER_MAX = 2f;
        /// <summary>
        /// The countdown lives on the node instance, not on the character passed to Wait, so every
        /// character run through the same EatAtTable instance shares it.
        /// </summary>
        private float foodWaitTime = FOOD_WAIT_TIMER_MAX;

        public EatAtTable()
        {
            AddNode(new PathToChair());
            AddNode(new BehaviorTree.Action<Character>(Wait));
            AddNode(new BehaviorTree.Action<Character>(EatHeldItems));
        }

        public BehaviorTree.TaskResult Wait(Character character, float dt)
        {
            // With dt of 0.5 each tick the timer goes 2, 1.5, 1, 0.5, 0, so Wait reports Running
            // three times and Success on the fourth call.
            foodWaitTime -= dt;
            if (foodWaitTime <= 0)
            {
                // Adding rather than assigning the maximum carries any overshoot into the next
                // wait: from 0.6 with dt 0.7 the timer reaches -0.1, succeeds and restarts at 1.9.
                foodWaitTime += FOOD_WAIT_TIMER_MAX;
                return BehaviorTree.TaskResult.Success;
            }
            return BehaviorTree.TaskResult.Running;
        }

        /// <summary>
        /// Runs only after the chair walk and the wait have both succeeded; eats every held food
        /// item in place and then clears the chair goal.
        /// </summary>
        private BehaviorTree.TaskResult EatHeldItems(Character entity, float dt)
        {
            for (int i = 0; i < entity.Body.HeldItems.Count; )
            {
                var item = entity.Body.HeldItems[i];
                if (item.EffectAmount(GameLibrary.ItemEffectType.Food) > 0)
                {
                    entity.EatFood(item);
                }
                else
                {
                    ++i;
                }
            }
            entity.CurrentNeedGoal = null;
            return BehaviorTree.TaskResult.Success;
        }
    }

    public sealed class PathToChair : BehaviorTree.Selector<Character>
    {
        public PathToChair()
        {
            AddNode(new BehaviorTree.Condition<Character>(Condition));
            AddNode(new BehaviorTree.Action<Character>(PathToChairAction));
        }

        private BehaviorTree.TaskResult PathToChairAction(Character entity, float dt)
        {
            // With no goal this succeeds instead of failing, so EatAtTable goes on to Wait and
            // EatHeldItems without walking.
            if (entity.CurrentNeedGoal == null)
            {
                return BehaviorTree.TaskResult.Success;
            }

            if (entity.PathTo(entity.CurrentNeedGoal.Position, true))
            {
                return BehaviorTree.TaskResult.Running;
            }

            return BehaviorTree.TaskResult.Failure;
        }

        /// <summary>
        /// Mirrors PathToFood.Condition but fails on a null goal first, handing that case to
        /// PathToChairAction.
        /// </summary>
        private BehaviorTree.TaskResult Condition(Character entity, float dt)
        {
            if (entity.CurrentNeedGoal == null)
            {
                return BehaviorTree.TaskResult.Failure;
            }

            // While the path targets the chair the walk goes on; the following Wait step starts
            // on arrival.
            if (entity.Pathfinder.Pathing)
            {
                if (entity.CurrentNeedGoal.Position == entity.DesiredPosition)
                {
                    return BehaviorTree.TaskResult.Running;
                }

                return BehaviorTree.TaskResult.Failure;
            }
            else
            {
                // Success needs the pathfinder idle, the character at its end position and that
                // position to be the chair's; anything else fails so PathToChairAction paths
                // again.
                if (entity.AtEndPosition())
                {
                    if (entity.CurrentNeedGoal.Position == entity.DesiredPosition)
                    {
                        return BehaviorTree.TaskResult.Success;
                    }
                }

                return BehaviorTree.TaskResult.Failure;
            }
        }
    }
}
