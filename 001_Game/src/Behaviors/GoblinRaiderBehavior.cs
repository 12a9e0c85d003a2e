/*
 * Builds the goblin raider's decision tree out of nested selectors and sequences over a Character,
 * along with the condition and action callbacks that the tree runs. Survival and threat handling
 * come first. After that the raider tries to steal: it picks the most valuable desirable item,
 * claims it as CurrentNeedGoal, walks to it and picks it up. It then leaves the region, either by
 * taking an exit job or by going through its faction's linked tunnel pair. These steps share state
 * only through the character (CurrentNeedGoal, held items and Job). Every tunnel node fails when
 * the character's faction is not a GoblinFaction.
 */
using System.Collections.Generic;
using System.Linq;
using Game.BehaviorTree;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game.Behaviors
{
	public sealed class GoblinRaiderBehavior : BehaviorTree.Selector<Character>
	{
		/// <summary>
		/// Children are tried top to bottom, so breathing and threats take priority over stealing.
		/// The two wander nodes act only when nothing above them applies.
		/// </summary>
		public GoblinRaiderBehavior() 
		{

			AddNode(new SatisfyBreathing()); 
			AddNode(new SenseThreats());
			AddNode(new LeaveRegion());
			AddNode(new StealGoods());
			AddNode(new WanderNearTunnelEntrance());
			AddNode(new WanderInGeneral());
		}
	}
	public sealed class StealGoods : BehaviorTree.Selector<Character>
	{
		public StealGoods()
		{
			// Stealing on this side is tried first. TravelThroughTunnel runs only when
			// FindAccessibleGoods fails, for example when FindItem finds no desirable item.
			AddNode(new FindAccessibleGoods());
			AddNode(new TravelThroughTunnel());
		}


	}
	public sealed class FindAccessibleGoods : BehaviorTree.Sequence<Character>
	{
		public FindAccessibleGoods()
		{
			// FindValuable must leave either a held valuable or a goal before StealValuable
			// fetches the item and leaves.
			AddNode(new FindValuable());
			AddNode(new StealValuable());
		}
	}
	public sealed class FindValuable : BehaviorTree.Selector<Character>
	{
		public FindValuable()
		{
			// The checks run in this order: already carrying a valuable, then already having a
			// goal, and only then searching. This stops a goal from being replaced while the
			// goblin is still pursuing it.
			AddNode(new Condition<Character>(HasValuable));
			AddNode(new Condition<Character>(HasNeedGoal));
			AddNode(new Action<Character>(FindItem));
		}

		private BehaviorTree.TaskResult HasValuable(Character character, float dt)
		{
			foreach (Item item in character.Body.HeldItems)
			{
				if (GoblinFaction.IsItemValuable(item.ItemID))
				{
					// Once a valuable is in hand, the remembered goal is stale and is cleared
					// here. The copies of this check in GetValuable and LeaveRegionWithValuable
					// leave the goal untouched.
					character.CurrentNeedGoal = null;
					return TaskResult.Success;
				}
			}

			return TaskResult.Failure;
		}

		private BehaviorTree.TaskResult HasNeedGoal(Character character, float dt)
		{
			if (character.CurrentNeedGoal == null)
				return TaskResult.Failure;
			else
				return TaskResult.Success;
		}

		private BehaviorTree.TaskResult FindItem(Character character, float dt)
		{
			List<string> validitems = GnomanEmpire.Instance.GameDefs.GoblinSettings.DesirableItemIDs;

			var goods = new List<Item>();
			StockManager manager = GnomanEmpire.Instance.Fortress.StockManager;
			// Each desirable ID adds at most one candidate: the match closest to the goblin, of
			// any quality. IDs with no match add nothing, and an empty ID list ends in Failure.
			foreach (var itemID in validitems)
			{
				Item good = manager.FindClosestItem(
					character.Position, 
					itemID, 
					Map.ANY, 
					ItemQuality.Any,
					false,
					false,
					false);

				if (good != null)
					goods.Add(good);
			}
			// Candidates are sorted by Value, highest first. For example, if the closest A is
			// worth 10 and the closest B is worth 25, B is chosen. Ties keep the ID list order,
			// because OrderByDescending is stable.
			List<Item> valuablegoods = goods.OrderByDescending(item => item.Value()).ToList();

			if (valuablegoods.Count > 0)
			{
				// The chosen item becomes the goal and is claimed for this goblin. PickupNeedGoal
				// later reads the goal back as an Item.
				character.CurrentNeedGoal = valuablegoods[0];
				valuablegoods[0].Claim(character);
				return TaskResult.Success;
			}
			else
				return TaskResult.Failure;
		}
	}
	public sealed class StealValuable : BehaviorTree.Sequence<Character>
	{
		public StealValuable()
		{
			// GetValuable must leave a valuable in hand before the leave step runs.
			// LeaveRegionWithValuable checks for it again.
			AddNode(new GetValuable());
			AddNode(new LeaveRegionDirectlyOrThroughTunnel());
		}
	}
	public sealed class GetValuable : BehaviorTree.Selector<Character>
	{
		public GetValuable()
		{
			AddNode(new Condition<Character>(HasValuable));
			// Picking up the goal is reached only when no valuable is held yet.
			AddNode(new PickupNeedGoal());
		}

		private new TaskResult HasValuable(Character character, float dt)
		{
			foreach (Item item in character.Body.HeldItems)
			{
				if (GoblinFaction.IsItemValuable(item.ItemID))
				{
					return TaskResult.Success;
				}
			}
			return TaskResult.Failure;
		}
	}
	public sealed class LeaveRegionDirectlyOrThroughTunnel : BehaviorTree.Selector<Character>
	{
		public LeaveRegionDirectlyOrThroughTunnel() 
		{ 
			// Leaving through a job toward a map exit is preferred. The tunnel exit is the
			// fallback when that sequence fails.
			AddNode(new LeaveRegionWithValuable());
			AddNode(new LeaveRegionThroughTunnelExit());
		}
	}
	public sealed class LeaveRegionWithValuable : BehaviorTree.Sequence<Character>
	{
		public LeaveRegionWithValuable() {
			AddNode(new Condition<Character>(HasValuable));
			// TryToLeaveWithItem keeps the existing job or creates one, and PerformJob then
			// carries it out.
			AddNode(new TryToLeaveWithItem());
			AddNode(new PerformJob());
		}
		
		private new TaskResult HasValuable(Character character, float dt)
		{
			foreach (Item item in character.Body.HeldItems)
			{
				if (GoblinFaction.IsItemValuable(item.ItemID))
				{
					return TaskResult.Success;
				}
			}
			return TaskResult.Failure;
		}
	}
	public sealed class TryToLeaveWithItem : BehaviorTree.Selector<Character>
	{
		public TryToLeaveWithItem() 
		{ 
			// Any current job counts, not only a StealItemJob, so a job the goblin already holds
			// is never replaced here.
			AddNode(new Condition<Character>(HasJob));
			AddNode(new Action<Character>(CreateJob));
		}
		
		public TaskResult HasJob(Character character, float dt)
		{
			if (character.Job == null)
				return TaskResult.Failure;
			else
				return TaskResult.Success;
		}
		
		/// <summary>
		/// The destination is chosen in two stages. First comes the faction's envoy exit position.
		/// If that is the sentinel -Vector3.One, is not walkable, or cannot be reached, the
		/// faction's region entry position is used instead. The fallback point is accepted only
		/// after it passes the same walkable and reachable checks.
		/// </summary>
		public TaskResult CreateJob(Character character, float dt)
		{
			Vector3 edgepoint = -Vector3.One;
			Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID);
			edgepoint = faction.EnvoyExitPos(character);

			// Reachability is tested with walking allowed in every mode except Peaceful. The same
			// flag applies to both candidate points.
			bool walk = GnomanEmpire.Instance.GameMode != GameMode.Peaceful;
			if (edgepoint == -Vector3.One ||
				 !GnomanEmpire.Instance.Map.IsWalkable(edgepoint) || 
				 !character.CanReach(edgepoint, walk))
			{
				edgepoint = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID).FindRegionEntryPosition();
				if (edgepoint == -Vector3.One)
					return TaskResult.Failure;
			}
			
			if (GnomanEmpire.Instance.Map.IsWalkable(edgepoint) &&
				character.CanReach(edgepoint, walk))
			{
				var job = new StealItemJob(edgepoint);
				character.TakeJob(job);
				// Success is read back from Job after TakeJob rather than assumed.
				if (character.Job == null)
					return TaskResult.Failure;
				else
					return TaskResult.Success;
			}

			return TaskResult.Failure;
		}
	}
	public sealed class LeaveRegionThroughTunnelExit : BehaviorTree.Sequence<Character>
	{
		public LeaveRegionThroughTunnelExit()
		{
			// This fallback needs a GoblinFaction whose entrance has a linked tunnel. Without one
			// it fails, and so does the whole leave step.
			AddNode(new Condition<Character>(TunnelCondition));
			AddNode(new TravelThroughTunnelExit());
		}

		private BehaviorTree.TaskResult TunnelCondition(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null ||
				 faction.TunnelEntrance == null)
				return TaskResult.Failure;
			if (faction.TunnelEntrance.LinkedTunnel == null)
				return TaskResult.Failure;
			return TaskResult.Success;
		}
	}
	
	public sealed class PickupNeedGoal : BehaviorTree.Sequence<Character>
	{
		public PickupNeedGoal()
		{
			// The order matters: reach the goal, free the hands, then pick the item up. A goal
			// that is not an Item makes the last step fail.
			AddNode(new PathToNeedGoal());
			AddNode(new FreeHandsForItem());
			AddNode(new Action<Character>(PickupNeedGoalItem));
		}
		
		private BehaviorTree.TaskResult PickupNeedGoalItem(Character character, float dt)
		{
			var item = character.CurrentNeedGoal as Item;
			if (item != null)
			{
				if (character.PickupItem(item))
					return TaskResult.Success;
			}
			return TaskResult.Failure;
		}
	}
	
	public sealed class TravelThroughTunnel : BehaviorTree.Sequence<Character>
	{
		public TravelThroughTunnel()
		{
			AddNode(new Condition<Character>(TunnelCondition));
			AddNode(new TravelThroughTunnelEntrance());
		}
		private BehaviorTree.TaskResult TunnelCondition(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null ||
				 faction.TunnelEntrance == null)
				return TaskResult.Failure;
			if (faction.TunnelEntrance.LinkedTunnel != null)
				return TaskResult.Success;
			return TaskResult.Failure;
		}
	}
	public sealed class TravelThroughTunnelEntrance : BehaviorTree.Sequence<Character>
	{
		public TravelThroughTunnelEntrance()
		{
			AddNode(new Condition<Character>(EntranceCondition));
			AddNode(new PathToTunnelEntrance());
			AddNode(new Action<Character>(EnterTunnel));
		}
		
		/// <summary>
		/// This fails only on a known mismatch, that is, when both the entrance cell and the
		/// goblin's cell have nav graph nodes with different NavGraphIDs. A missing cell or a
		/// missing node passes, leaving the decision to PathToTunnelEntrance.
		/// </summary>
		private BehaviorTree.TaskResult EntranceCondition(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null ||
				 faction.TunnelEntrance == null)
				return TaskResult.Failure;
			if (faction.TunnelEntrance.LinkedTunnel != null)
			{
				MapCell tunnelCell = GnomanEmpire.Instance.Map.GetCell(faction.TunnelEntrance.Position);
				MapCell charcell = character.Cell();
				if (tunnelCell != null && 
					 tunnelCell.NavGraphNode != null &&
					 charcell.NavGraphNode != null &&
					 tunnelCell.NavGraphNode.NavGraphID != charcell.NavGraphNode.NavGraphID)
					 return TaskResult.Failure;
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}
		
		/// <summary>
		/// This works only when the goblin stands exactly on the entrance. It then moves the goblin
		/// straight to the linked tunnel's position.
		/// </summary>
		private BehaviorTree.TaskResult EnterTunnel(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null ||
				 faction.TunnelEntrance == null)
				return TaskResult.Failure;
			if (faction.TunnelEntrance.Position != character.Position)
				return TaskResult.Failure;
			if (faction.TunnelEntrance.LinkedTunnel == null)
				return TaskResult.Failure;
			character.MoveTo(faction.TunnelEntrance.LinkedTunnel.Position, true);
			return TaskResult.Success;
		}
	}
	public sealed class TravelThroughTunnelExit : BehaviorTree.Sequence<Character>
	{
		public TravelThroughTunnelExit()
		{
			// This mirrors TravelThroughTunnelEntrance: it paths to the linked end and then comes
			// out at the entrance.
			AddNode(new Condition<Character>(ExitCondition));
			AddNode(new PathToTunnelExit());
			AddNode(new Action<Character>(EnterTunnel));
		}
		
		private BehaviorTree.TaskResult ExitCondition(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null ||
				 faction.TunnelEntrance == null)
				return TaskResult.Failure;
			MapCell tunnelCell = GnomanEmpire.Instance.Map.GetCell(faction.TunnelEntrance.LinkedTunnel.Position);
			MapCell charcell = character.Cell();
			// This compares against the linked end, the cell walked to, as EntranceCondition
			// compares against the entrance.
			if (tunnelCell != null && 
				 tunnelCell.NavGraphNode != null &&
				 charcell.NavGraphNode != null &&
				 tunnelCell.NavGraphNode.NavGraphID != charcell.NavGraphNode.NavGraphID)
				 return TaskResult.Failure;
			return TaskResult.Success;
		}
		
		/// <summary>
		/// The goblin must stand exactly on the linked end. It is then moved to the entrance
		/// position.
		/// </summary>
		private BehaviorTree.TaskResult EnterTunnel(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null ||
				 faction.TunnelEntrance == null)
				return TaskResult.Failure;
			if (faction.TunnelEntrance.LinkedTunnel == null)
				return TaskResult.Failure;
			if (faction.TunnelEntrance.LinkedTunnel.Position != character.Position)
				return TaskResult.Failure;
			character.MoveTo(faction.TunnelEntrance.Position, true);
			return TaskResult.Success;
		}
	}
}
