/*
 * Builds the behavior tree that drives a merchant. MerchantBehavior is a Selector whose children
 * are tried in the order added, so survival needs come first, then leaving once ready, then
 * finding and staffing a market stall, and only then ordinary thirst, hunger, tiredness, idling
 * and wandering. The stall and exit branches pair a condition that recognises a walk already under
 * way with an action that starts a new path and reports Running, so a path is not requested afresh
 * while one is in progress. Most nodes cast the character to Merchant with as, so the tree must
 * run only on Merchant characters, or the casts give null and the property reads throw.
 */
#region USING

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using GameLibrary;

using Game.BehaviorTree;

#endregion USING

namespace Game.Behaviors
{
    /// <summary>
    /// Earlier nodes take precedence, so a merchant breathes and treats wounds before anything
    /// else, but goes to its stall before ordinary drinking or eating.
    /// </summary>
    public sealed class MerchantBehavior : Selector<Character>
    {
        public MerchantBehavior()
        {
			base.AddNode(new UnconsciousThought());
			base.AddNode(new SatisfyBreathing());
			base.AddNode(new SenseThreats());
            base.AddNode(new SatisfyWounds());
            base.AddNode(new SatisfyDyingOfThirst());
            base.AddNode(new SatisfyStarvation());
			base.AddNode(new SatisfyExhaustion());
            base.AddNode(new SeekMedicalHelp());
			
			// Sits after the survival needs and before stall work, so a merchant that is ready to
			// go heads out instead of returning to its stall.
			base.AddNode(new LeaveIfReady());
            base.AddNode(new FindOrWorkMarketStall());

            base.AddNode(new SatisfyThirst());
            base.AddNode(new SatisfyHunger());
            base.AddNode(new SatisfyTiredness());
			base.AddNode(new IdleAtGreatHall());
			base.AddNode(new WanderInGeneral());
        }
    }

	/// <summary>
	/// PathToExit runs only after the ReadyToLeave check succeeds, since a Sequence stops at its
	/// first failing child.
	/// </summary>
	public sealed class LeaveIfReady : Sequence<Character>
	{
		public LeaveIfReady()
		{
			base.AddNode(new Condition<Character>(
					(cc, dt) =>
                    {
                        Merchant merchant = cc as Merchant;
                        if (merchant.ReadyToLeave)
                            return TaskResult.Success;

						return TaskResult.Failure;
                    }));

			base.AddNode(new PathToExit());			
		}
	}

    // Find or work stall
    public sealed class FindOrWorkMarketStall : Sequence<Character>
    {
        public FindOrWorkMarketStall()
        {
            base.AddNode(new GetMarketStall());
            base.AddNode(new WorkMarketStall());
        }
    }

    public sealed class GetMarketStall : Selector<Character>
    {
        public GetMarketStall()
        {
            // Keeps an existing stall; only when MarketStall is null does the second child try
            // FindNewMarketStall, and if that fails the whole FindOrWorkMarketStall branch fails
            // and the top selector moves on to thirst, hunger and the rest.
            base.AddNode(new Condition<Character>(
                    (cc, dt) =>
                    {
                        Merchant merchant = cc as Merchant;
                        if (merchant.MarketStall != null)
                            return TaskResult.Success;

                        return TaskResult.Failure;
                    }));

            base.AddNode(new BehaviorTree.Action<Character>(
                    (cc, dt) =>
                    {
                        Merchant merchant = cc as Merchant;
                        if (merchant.FindNewMarketStall())
                            return TaskResult.Success;

                        return TaskResult.Failure;
                    }));
        }
    }

    public sealed class WorkMarketStall : Selector<Character>
    {
        public WorkMarketStall()
        {
            // Succeeds at once when the merchant is already at its stall; otherwise
            // GoToMarketStall takes over.
            base.AddNode(new Condition<Character>(
                (cc, dt) =>
                {
                    Merchant merchant = cc as Merchant;
                    if (merchant.IsAtMarketStall())
                        return TaskResult.Success;

                    return TaskResult.Failure;
                }));

            base.AddNode(new GoToMarketStall());
        }
    }

    public sealed class GoToMarketStall : Sequence<Character>
    {
        public GoToMarketStall()
        {
            // Repeats the not-at-stall check so the sequence fails rather than starting a path
            // when the merchant is already there.
            base.AddNode(new Condition<Character>(
                (cc, dt) =>
                {
                    Merchant merchant = cc as Merchant;
                    if (!merchant.IsAtMarketStall())
                        return TaskResult.Success;

                    return TaskResult.Failure;
                }));

            base.AddNode(new PathToMarketStall());
        }
    }

    public sealed class PathToMarketStall : Selector<Character>
    {
        public PathToMarketStall()
        {
            // Success means the walk is already handled: either a path is running toward the
            // stall, or pathing has stopped at the end position while still heading there. A path
            // running toward anything else fails this check, so the action below replaces it.
            base.AddNode(new Condition<Character>(
                (cc, dt) =>
                {
                    Merchant merchant = cc as Merchant;
                    if (cc.Pathfinder.Pathing)
                    {
                        if (merchant.IsHeadingToMarketStall())
                            return TaskResult.Success;
                        else
                            return TaskResult.Failure;
                    }
                    else if (cc.AtEndPosition() && merchant.IsHeadingToMarketStall())
                        return TaskResult.Success;

                    return TaskResult.Failure;
                }));

            base.AddNode(new BehaviorTree.Action<Character>(
                (cc, dt) =>
                {
                    Merchant merchant = cc as Merchant;
                    // Running keeps this node going while the walk is under way.
                    if (merchant.PathToMarketStall())
                        return TaskResult.Running;

                    // A path that cannot be started fails the branch so lower-priority nodes get a
                    // turn.
                    return TaskResult.Failure;
                }));
        }
    }

    // Leave
    public sealed class PathToExit : Selector<Character>
    {
        public PathToExit()
        {
            // Same pattern as PathToMarketStall but for the exit: an active path while IsLeaving,
            // or a finished one at the end position while leaving, counts as done; any other state
            // triggers a new PathToExit request.
            base.AddNode(new Condition<Character>(
                (cc, dt) =>
                {
                    Merchant merchant = cc as Merchant;
                    if (cc.Pathfinder.Pathing)
                    {
                        if (merchant.IsLeaving())
                            return TaskResult.Success;
                        else
                            return TaskResult.Failure;
                    }
                    else if (cc.AtEndPosition())
                    {
                        if (merchant.IsLeaving())
                            return TaskResult.Success;
                    }

                    return TaskResult.Failure;
                }));

            base.AddNode(new BehaviorTree.Action<Character>(
                (cc, dt) =>
                {
                    Merchant merchant = cc as Merchant;
                    if (merchant.PathToExit())
                        return TaskResult.Running;

                    return TaskResult.Failure;
                }));
        }
    }

	/// <summary>
	/// Proceeds only when the body needs bandaging and more than one healing item of the first body
	/// section's material is in stock, so at least two are required; both checks must pass before
	/// PathToEngineerShop runs.
	/// </summary>
	public sealed class SatisfyRepair : Sequence<Character>
	{
		public SatisfyRepair()
		{
			base.AddNode(new Condition<Character>(
					(cc, dt) =>
					{
						if (cc.Body.NeedsBandage())
							return TaskResult.Success;

						return TaskResult.Failure;
					}));

			base.AddNode(new Condition<Character>(
					(cc, dt) =>
					{
						if (GnomanEmpire.Instance.Fortress.StockManager.QuantityInStock(cc.RaceDef.HealingItemID,
							cc.Body.BodySections[0].MaterialID) > 1)
							return TaskResult.Success;

						return TaskResult.Failure;
					}));


			base.AddNode(new PathToEngineerShop());			
		}
	}
}
