/*
 * Builds behavior trees for mant characters out of selector and sequence nodes. Scouts tend to
 * breathing and threats, then leave at night or wander; workers also leave when starving or
 * parched, and try to steal food or drink before wandering. Stealing runs in stages that share
 * state through the character's CurrentNeedGoal: FindFoodOrDrink claims the nearest desirable
 * stock item as the goal, GetFoodOrDrink gets it into the mant's hands, and
 * LeaveRegionWithFoodOrDrink sends the carrier away. Which items count as desirable comes from
 * MantSettings.DesirableItemIDs in the game definitions. Leaving goes through TryToLeave, which
 * keeps an existing job or creates a LeaveRegionJob, followed by a PerformJob node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using GameLibrary;

using Game;

using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// Scout root: child order sets priority, so breathing and threats come before the nightly
    /// departure, and wandering is the fallback when nothing earlier succeeds.
    /// </summary>
    public sealed class MantScoutBehavior : Selector<Character>
    {
        public MantScoutBehavior()
            : base()
        {
            AddNode(new SatisfyBreathing());
            AddNode(new SenseThreats());
            AddNode(new LeaveRegionAtNight());
            AddNode(new WanderInGeneral());
        }

    }

    /// <summary>
    /// Worker root: same priority scheme as the scout, but leaving is triggered by starvation or
    /// thirst rather than night, and stealing is tried before wandering.
    /// </summary>
    public sealed class MantWorkerBehavior : Selector<Character>
    {
        public MantWorkerBehavior()
            : base()
        {
            AddNode(new SatisfyBreathing());
            AddNode(new SenseThreats());
            AddNode(new LeaveRegion());
            AddNode(new StealFood());
            AddNode(new WanderInGeneral());
        }
    }




    /// <summary>
    /// A goal must be found or already in hand before the pick-up-and-leave stage runs.
    /// </summary>
    public sealed class StealFood : Sequence<Character>
    {
        public StealFood()
            : base()
        {
            AddNode(new FindFoodOrDrink());
            AddNode(new StealFoodOrDrink());
        }
    }

    public sealed class FindFoodOrDrink : Selector<Character>
    {
        public FindFoodOrDrink()
            : base()
        {
            // Already carrying a desirable item means no stock item needs to be targeted, so
            // CurrentNeedGoal is cleared and the node succeeds at once.
            AddNode(new Condition<Character>((c, dt) =>
                {
                    foreach (var item in c.Body.HeldItems)
                        if (DesirableItem(item.ItemID))
                        {
                            c.CurrentNeedGoal = null;
                            return TaskResult.Success;
                        }

                    return TaskResult.Failure;
                }));

            // A goal set on an earlier tick is kept, so the claimed item is not searched for again
            // on every update.
            AddNode(new Condition<Character>((c, dt) => 
            {
                if (c.CurrentNeedGoal != null)
                    return TaskResult.Success;
                else
                return TaskResult.Failure; 
            }));

             AddNode(new BehaviorTree.Action<Character>((c, dt) =>
                 {
                     //find some goals
                     var desireableItems = GnomanEmpire.Instance.GameDefs.MantSettings.DesirableItemIDs;
                     var possibleGoals = new List<Item>();

                     var stockManager = GnomanEmpire.Instance.Fortress.StockManager;

                     // Looks up the closest item for each desirable ID, passing Map.ANY and
                     // ItemQuality.Crude; IDs with no match add nothing, so the list holds at most
                     // one item per ID.
                     foreach (var desireableItem in desireableItems)
                     {
                         var closestItem = stockManager.FindClosestItem(c.Position, desireableItem, Map.ANY, ItemQuality.Crude);

                         if (closestItem != null)
                             possibleGoals.Add(closestItem);

                     }

                     //order the goals by distance from the character

                     var orderedGoals = possibleGoals.OrderBy(cd => Map.DistanceSquaredWithBias(c.Position, cd.Position));

                     //pick one and goal it
                     foreach (var orderedGoal in orderedGoals)
                     {
                         // Only the first, nearest candidate is used: it becomes the goal and is
                         // claimed by this character before returning.
                         c.CurrentNeedGoal = orderedGoal;
                         orderedGoal.Claim(c);

                         return TaskResult.Success;
                     }

                     // Reached only when no desirable ID had a matching item in stock.
                     return TaskResult.Failure;
                 }));
        }

        /// <summary>
        /// True when the ID appears in the configured desirable list; the same check is repeated in
        /// the other node classes below.
        /// </summary>
        private bool DesirableItem(string itemID)
        {
            if (GnomanEmpire.Instance.GameDefs.MantSettings.DesirableItemIDs.Contains(itemID))
                return true;

            return false;
        }
    }

    /// <summary>
    /// The item must be in hand before the leaving branch is attempted.
    /// </summary>
    public sealed class StealFoodOrDrink : Sequence<Character>
    {
        public StealFoodOrDrink()
            : base()
        {
            AddNode(new GetFoodOrDrink());
            AddNode(new LeaveRegionWithFoodOrDrink());
        }
    }

    public sealed class GetFoodOrDrink : Selector<Character>
    {
        public GetFoodOrDrink()
            : base()
        {
            // Holding a desirable item counts as done and clears the goal; otherwise
            // PickupNeedGoal works on the claimed goal.
            AddNode(new Condition<Character>((c, dt) =>
                {
                    foreach (var item in c.Body.HeldItems)
                        if (DesirableItem(item.ItemID))
                        {
                            c.CurrentNeedGoal = null;
                            return TaskResult.Success;
                        }

                    return TaskResult.Failure;
                }));

            AddNode(new PickupNeedGoal());

        }

        private bool DesirableItem(string itemID)
        {
            if (GnomanEmpire.Instance.GameDefs.MantSettings.DesirableItemIDs.Contains(itemID))
                return true;

            return false;
        }
    }


    public sealed class LeaveRegionWithFoodOrDrink : Sequence<Character>
    {
        public LeaveRegionWithFoodOrDrink()
            : base()
        {
            // Re-checks the held items so a mant not carrying a desirable item does not leave
            // through this branch.
            AddNode(new Condition<Character>((c, dt) =>
                {
                    foreach (var item in c.Body.HeldItems)
                        if (DesirableItem(item.ItemID))
                        {
                            return TaskResult.Success;
                        }

                    return TaskResult.Failure;
                }));
            AddNode(new TryToLeaveWithItem());
            AddNode(new PerformJob());
        }

        private bool DesirableItem(string itemID)
        {
            if (GnomanEmpire.Instance.GameDefs.MantSettings.DesirableItemIDs.Contains(itemID))
                return true;

            return false;
        }

    }

    public sealed class LeaveRegion : Sequence<Character>
    {
        public LeaveRegion()
            : base()
        {
            // Only starving or dying-of-thirst workers leave; otherwise this sequence fails and
            // the worker goes on to stealing.
            AddNode(new Condition<Character>((c, dt) =>
            {

                if (c.Body.IsStarving || c.Body.IsDyingOfThirst)            
                    return TaskResult.Success;

                return TaskResult.Failure; 
            }));

            AddNode(new TryToLeave());
            AddNode(new PerformJob());
        }


    }

    public sealed class LeaveRegionAtNight : Sequence<Character>
    {
        public LeaveRegionAtNight()
            : base()
        {
            // Fires whenever the region reports that it is not daytime.
            AddNode(new Condition<Character>((c, dt) =>    
            {
                if (!GnomanEmpire.Instance.Region.IsDayTime())
                    return TaskResult.Success;

                return TaskResult.Failure; 
            }));

            AddNode(new TryToLeave());
            AddNode(new PerformJob());
        }
    }

    public sealed class TryToLeave : Selector<Character>
    {
        public TryToLeave()
            : base()
        {
            // An existing job of any kind counts as success, so a new exit job is created only
            // when the character has none.
            AddNode(new Condition<Character>(HasJob));
            AddNode(new BehaviorTree.Action<Character>(CreateJob));
        }

        public TaskResult HasJob(Character character, float dt)
        {
            if (character.Job == null)
                return TaskResult.Failure;

            return TaskResult.Success;
        }

        public TaskResult CreateJob(Character character, float dt)
        {
            // -Vector3.One serves as the no-position marker; the same value is checked again after
            // FindRegionEntryPosition.
            Vector3 exitPos = -Vector3.One;

            var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID);

            //look for a fixed exit
            exitPos = faction.EnvoyExitPos(character);

            //if no fixed exit, go to a random edge
            if (exitPos == Vector3.One * -1 || 
                GnomanEmpire.Instance.Map.IsWalkable(exitPos) == false ||
                character.CanReach(exitPos, true) == false)            
            {
                // The faction's fixed exit is dropped when unset, not walkable or unreachable, and
                // a region entry position is used instead; if none is found the node fails.
                exitPos      = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID).FindRegionEntryPosition();

                if (exitPos == -Vector3.One)                
                    return TaskResult.Failure;                
            }

            // The fallback position is not validated above, so walkability and reachability are
            // tested again here, and failing either fails the node.
            if (GnomanEmpire.Instance.Map.IsWalkable(exitPos) &&character.CanReach(exitPos, true))
            {
                var job  = new LeaveRegionJob(exitPos);
                character.TakeJob(job);

                // TakeJob can leave Job unset, so success is judged from character.Job rather than
                // from the call itself.
                if (character.Job == null)
                    return TaskResult.Failure;
                else
                    return TaskResult.Success;
            }

            return TaskResult.Failure;
        }




    }
}
