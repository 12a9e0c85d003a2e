/*
 * Behavior trees for goblin characters that work with their faction's tunnel: escorting raiders,
 * digging the tunnel, walking to its ends and wandering near its entrance. A sequence stops at its
 * first failing child, and a selector stops at its first child that does not fail, so the order of
 * AddNode calls sets priority. Most nodes look up the character's GoblinFaction through the AI
 * director and read its Raiders list, its TunnelEntrance and that entrance's LinkedTunnel.
 * EscortRaiders writes the character's CurrentNeedGoal, and the PathToRaider branches read it to
 * choose between a direct path and a route through the tunnel.
 */
using System;
using System.Linq;
using Game.BehaviorTree;
using Game;
using Microsoft.Xna.Framework;

namespace Game.Behaviors
{
	public sealed class EscortRaiders : Sequence<Character>
	{
		public EscortRaiders()
		{
			// Raiders are sorted nearest first by biased squared distance. Idle raiders, with
			// neither a need goal nor a current target, are skipped. The first active raider
			// becomes the goal, or is kept if it already is the goal. For example, if A is nearest
			// but idle and B has a CurrentTarget, the goal becomes B.
			AddNode(new BehaviorTree.Action<Character>((c, dt) =>
			{
				var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;

				if (faction == null)
					return TaskResult.Failure;

				if (faction.Raiders.Count == 0)
					return TaskResult.Failure;

				var targets = faction.Raiders.OrderBy(cb => Map.DistanceSquaredWithBias(cb.Position, c.Position));
				Character target = null;
				foreach (var raider in targets)
				{
					if (target == null)
						target = raider;
					if (raider.CurrentNeedGoal == null && raider.CurrentTarget == null)
						continue;
					if (c.CurrentNeedGoal == raider)
						break;
					c.CurrentNeedGoal = raider;
					break;
				}
				
				// When no raider is active, CurrentNeedGoal is not changed here, so a goal set on
				// an earlier tick still counts as success.
				if(c.CurrentNeedGoal == null) 
					return TaskResult.Failure;

				return TaskResult.Success;
			}));
			
			AddNode(new PathToRaider());
		}
	}
	
	/// <summary>
	/// Tries a direct path to the goal first. The two tunnel routes are fallbacks, tried only when
	/// that path fails.
	/// </summary>
	public sealed class PathToRaider : Selector<Character>
	{
		public PathToRaider()
		{
			AddNode(new PathToNeedGoal());
			AddNode(new TravelThroughTunnelEntranceToRaider());
			AddNode(new TravelThroughTunnelExitToRaider());
		}
	}
	
	public sealed class TravelThroughTunnelEntranceToRaider : Sequence<Character>
	{
		public TravelThroughTunnelEntranceToRaider()
		{
			AddNode(new Condition<Character>((c, dt) =>
			{
				var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;

				if (faction == null || faction.TunnelEntrance == null)
					return TaskResult.Failure;

				if (faction.TunnelEntrance.LinkedTunnel == null)
					return TaskResult.Failure;

				// CurrentNeedGoal here is the raider chosen by the first step of EscortRaiders.
				var sourceCell = GnomanEmpire.Instance.Map.GetCell(c.CurrentNeedGoal.Position);
				var destinationCell = GnomanEmpire.Instance.Map.GetCell(faction.TunnelEntrance.LinkedTunnel.Position);

				// Succeeds only when the raider's cell and the linked tunnel's cell both have nav
				// nodes with the same NavGraphID. Only then does entering at the entrance lead
				// toward the raider.
				if (sourceCell.NavGraphNode != null && destinationCell.NavGraphNode != null && sourceCell.NavGraphNode.NavGraphID == destinationCell.NavGraphNode.NavGraphID)
					return TaskResult.Success;

				return TaskResult.Failure;
			}));

			AddNode(new TravelThroughTunnel());
		}
	}
	
	public sealed class TravelThroughTunnelExitToRaider : Sequence<Character>
	{
		public TravelThroughTunnelExitToRaider()
		{
			AddNode(new Condition<Character>((c, dt) =>
			{
				var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;

				if (faction == null || faction.TunnelEntrance == null)
					return TaskResult.Failure;

				if (faction.TunnelEntrance.LinkedTunnel == null)
					return TaskResult.Failure;

				// This is the mirror of the entrance route: the raider must share a nav graph with
				// the entrance cell, so the character goes in through the far end.
				var sourceCell = GnomanEmpire.Instance.Map.GetCell(c.CurrentNeedGoal.Position);
				var destinationCell = GnomanEmpire.Instance.Map.GetCell(faction.TunnelEntrance.Position);

				if (sourceCell.NavGraphNode != null && destinationCell.NavGraphNode != null && sourceCell.NavGraphNode.NavGraphID == destinationCell.NavGraphNode.NavGraphID)
					return TaskResult.Success;

				return TaskResult.Failure;
			}));

			AddNode(new TravelThroughTunnelExit());
		}
	}

}

namespace Game.Behaviors
{
	/// <summary>
	/// Children are listed in priority order. Breathing and threat handling come before leaving or
	/// digging, and general wandering is the last fallback when every other branch fails.
	/// </summary>
	public sealed class GoblinTunnelerBehavior : Selector<Character>
	{
		public GoblinTunnelerBehavior()
		{
			AddNode(new SatisfyBreathing());
			AddNode(new SenseThreats());
			AddNode(new LeaveRegion());
			AddNode(new LeaveRegionIfNoRaiders());
			AddNode(new DigTunnel());
			AddNode(new WanderNearTunnelEntrance());
			AddNode(new WanderInGeneral());
		}
	}

	public sealed class DigTunnel : Sequence<Character>
	{
		public DigTunnel()
		{
			// Lets only a Tunneler that has no exit yet into digging. Once the exit exists, the
			// whole DigTunnel branch fails and the root selector moves on to wandering.
			AddNode(new Condition<Character>((c, dt) =>
			    {
			    	var tunneler = c as Tunneler;
			    	if (tunneler == null)
			    		return TaskResult.Failure;
			    	if(tunneler.GetTunnelExit() != null)
			    		return TaskResult.Failure;
			    	return TaskResult.Success;
			    })); 
			// Because this is a sequence, the exit step runs only after the entrance step
			// succeeds, either because an entrance exists or because one was just dug.
			AddNode(new DigTunnelEntrance());
			AddNode(new DigTunnelExit());
		}
	}

	/// <summary>
	/// A selector: if an entrance already exists, the condition succeeds and nothing is dug. If there
	/// is no entrance yet, the condition fails and the dig action runs. That action fails unless the
	/// tunneler stands on plain floor with no wall or ramp.
	/// </summary>
	public sealed class DigTunnelEntrance : Selector<Character>
	{
		public DigTunnelEntrance()
		{
			AddNode(new Condition<Character>((c, dt) =>
			    {
			    	var tunneler = c as Tunneler;
			    	if (tunneler == null)
			    		return TaskResult.Failure;
			    	if(tunneler.GetTunnelEntrance() == null)
			    		return TaskResult.Failure;
			    	return TaskResult.Success;
			    })); 
			AddNode(new BehaviorTree.Action<Character>((c, dt) =>
			    {
			    	var tunneler = c as Tunneler;
			    	if (tunneler == null)
			    		return TaskResult.Failure;
			    	var cell = GnomanEmpire.Instance.Map.GetCell(c.Position);
			    	if (!cell.HasFloor() || cell.HasWall() || cell.HasRamp())
			    		return TaskResult.Failure;
			    	
			    	// The entrance is placed at the tunneler's own cell, which the check above
			    	// confirmed is plain floor.
			    	tunneler.DigTunnelEntrance(c.Position);
			    	return TaskResult.Success;
			    })); 
		}
	}

	/// <summary>
	/// A selector, so the first child that does not fail ends the tick. Once an exit exists, the
	/// condition succeeds and the later steps do not run. With no exit yet they run, with walking
	/// to the entrance, then progressing the dig, then completing the tunnel as fallbacks.
	/// </summary>
	public sealed class DigTunnelExit : Selector<Character>
	{
		public DigTunnelExit()
		{
			AddNode(new Condition<Character>((c, dt) =>
			    {
			    	var tunneler = c as Tunneler;
			    	if (tunneler == null)
			    		return TaskResult.Failure;
			    	if(tunneler.GetTunnelExit() == null)
			    		return TaskResult.Failure;
			    	return TaskResult.Success;
			    })); 
			AddNode(new GoToTunnelEntrance());
			// Reached only while the character stands on the entrance, because GoToTunnelEntrance
			// fails only there. A Success return ends the tick, so digging advances by dt once per
			// tick until it is done.
			AddNode(new BehaviorTree.Action<Character>(ProgressDig));
			AddNode(new BehaviorTree.Action<Character>((c, dt) =>
			    {
			    	var tunneler = c as Tunneler;
			    	if (tunneler == null)
			    		return TaskResult.Failure;
			    	
			    	// This runs only after ProgressDig fails, which happens when the dig is
			    	// finished or the faction or entrance is missing.
			    	var targets = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members.ToList();
			    	
			    	if (targets.Count == 0)
			    		return TaskResult.Failure;

			    	var rand = GnomanEmpire.Instance.Rand;
			    	// Picks a player faction member uniformly at random. With three members,
			    	// rand.Next(3) yields 0, 1 or 2. If that member's cell is unsuitable, the node
			    	// fails for this tick and the next tick draws again.
			    	var target = targets[rand.Next(targets.Count)];
			    	var cell = GnomanEmpire.Instance.Map.GetCell(target.Value.Position);

			    	if (cell.HasWall() || !cell.HasFloor() || cell.HasRamp())
			    		return TaskResult.Failure;
			    	
			    	// The exit is placed at the chosen member's position. After this, the
			    	// DigTunnelExit condition and the DigTunnel gate see an exit.
			    	tunneler.CompleteTunnel(target.Value.Position);
					return TaskResult.Success;
				}));
		}

		public TaskResult ProgressDig(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null)
				return TaskResult.Failure;
			var tunnel = faction.TunnelEntrance;
			if (tunnel == null)
				return TaskResult.Failure;

			// Failure once the dig is done lets the selector fall through to completing the tunnel.
			if(tunnel.ProgressDig(dt))
				return TaskResult.Failure;
			return TaskResult.Success;
		}
	}

	public sealed class GoToTunnelEntrance : Sequence<Character>
	{
		public GoToTunnelEntrance()
		{
			AddNode(new Condition<Character>((c,dt) =>
			    {
			    	var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;
			    	
			    	if(faction == null)
			    		return TaskResult.Failure;

			    	var tunnel = faction.TunnelEntrance;
					
			    	if(tunnel == null)
			    		return TaskResult.Failure;

			    	// Fails once the character stands on the entrance, so the selector goes on to
			    	// dig; otherwise the character walks there.
			    	if (tunnel.Position == c.Position)
			    		return TaskResult.Failure;
			    	return TaskResult.Success;
			    }));
			// While walking, this returns Running, which keeps the DigTunnelExit selector from
			// moving on to digging.
			AddNode(new PathToTunnelEntrance());
		}
	}

	public sealed class PathToTunnelEntrance : Selector<Character>
	{
		public PathToTunnelEntrance()
		{
			AddNode(new Condition<Character>((c, dt) =>
			    {
			    	var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;
			    	
			    	if(faction == null)
			    		return TaskResult.Failure;

			    	var tunnel = faction.TunnelEntrance;
			    	if(tunnel == null)
			    		return TaskResult.Failure;

			    	// While a path is in progress, run on only if it leads to the entrance. This
			    	// keeps a path already in progress from being started again each tick.
			    	if(c.Pathfinder.Pathing)
			    	{
			    		if(tunnel.Position == c.DesiredPosition)
			    			return TaskResult.Running;
			    		return TaskResult.Failure;
			    	}
			    	
			    	// After a path ends, success only if it ended at the entrance. A finished path
			    	// that ended elsewhere falls through to the action, which starts a new path.
			    	if(c.AtEndPosition())
			    	{
			    		if(tunnel.Position == c.DesiredPosition)
			    			return TaskResult.Success;
			    	}
			    	return TaskResult.Failure;
			    }));
			AddNode(new BehaviorTree.Action<Character>((c, dt) =>
			    {
			    	var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;
			    	if(faction == null)
			    		return TaskResult.Failure;

			    	var tunnel = faction.TunnelEntrance;
			    	if(tunnel == null)
			    		return TaskResult.Failure;
			    	// If no path to the entrance can be made, this returns Failure, so the
			    	// enclosing selector moves on to its next child.
			    	if(!c.PathTo(tunnel.Position))
			    		return TaskResult.Failure;
			    	return TaskResult.Running;
			    }));
		}
	}
	
	/// <summary>
	/// Same pattern as PathToTunnelEntrance, except the target is the far end of the tunnel (the
	/// entrance's LinkedTunnel), so both must exist.
	/// </summary>
	public sealed class PathToTunnelExit : Selector<Character>
	{
		public PathToTunnelExit()
		{
			AddNode(new Condition<Character>((c, dt) =>
			    {
			    	var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;
			    	
			    	if(faction == null || faction.TunnelEntrance == null)
			    		return TaskResult.Failure;

			    	var tunnel = faction.TunnelEntrance.LinkedTunnel;
			    	if(tunnel == null)
			    		return TaskResult.Failure;

			    	if(c.Pathfinder.Pathing)
			    	{
			    		if(tunnel.Position == c.DesiredPosition)
			    			return TaskResult.Running;
			    		return TaskResult.Failure;
			    	}
			    	
			    	if(c.AtEndPosition())
			    	{
			    		if(tunnel.Position == c.DesiredPosition)
			    			return TaskResult.Success;
			    	}
			    	return TaskResult.Failure;
			    }));
			AddNode(new BehaviorTree.Action<Character>((c, dt) =>
			    {
			    	var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;
			    	if(faction == null || faction.TunnelEntrance == null)
			    		return TaskResult.Failure;

			    	var tunnel = faction.TunnelEntrance.LinkedTunnel;
			    	if(tunnel == null)
			    		return TaskResult.Failure;
			    	if(!c.PathTo(tunnel.Position))
			    		return TaskResult.Failure;
			    	return TaskResult.Running;
			    }));
		}
	}

	/// <summary>
	/// Only claimed characters whose faction has an entrance wander near it. Any other character
	/// falls through to WanderInGeneral in GoblinTunnelerBehavior.
	/// </summary>
	public sealed class WanderNearTunnelEntrance : Sequence<Character>
	{
		public WanderNearTunnelEntrance()
		{
			AddNode(new Condition<Character>((c, dt) =>
			    {
			    	if(!c.Claimed)
			    		return TaskResult.Failure;
			    	return TaskResult.Success;
			    })); 
			AddNode(new Condition<Character>((c, dt) =>
			    {
			    	var faction = GnomanEmpire.Instance.World.AIDirector.Faction(c.FactionID) as GoblinFaction;
			    	if(faction == null || faction.TunnelEntrance == null)
			    		return TaskResult.Failure;
			    	return TaskResult.Success;
			    }));
			AddNode(new TunnelEntranceWander());
		}
	}
}
