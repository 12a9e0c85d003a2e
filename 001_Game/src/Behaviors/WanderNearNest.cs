/*
 * Wanders a beetle near its hatch position. While a path is active, nothing else runs. Otherwise
 * it may trigger a population-cap attack, waits five seconds, then paths to a random tile in a
 * neighbouring nav-graph area, or home if that tile is too far from the hatch position.
 */
using System;
using Game.BehaviorTree;
using Microsoft.Xna.Framework;

namespace Game.Behaviors
{
	public sealed class WanderNearNest : Selector<Character>
	{
		/// <summary>
		/// Countdown in seconds, kept on this node instance rather than on the character and reset
		/// by Wait.
		/// </summary>
		private float _currentWaitTime = 5f;

		public WanderNearNest() : base()
		{
			AddNode(new Condition<Character>(Pathing));
			
			AddNode(new BehaviorTree.Action<Character>(AttackIfAtPopCap));
			
			AddNode(new BehaviorTree.Action<Character>(Wait));

			AddNode(new BehaviorTree.Action<Character>(PathToNeighbourNode));
		}

		public TaskResult Pathing(Character character, float dt)
		{
			if (character.Pathfinder.Pathing)
			{
				return TaskResult.Success;
			}

			return TaskResult.Failure;
		}

		public TaskResult PathToNeighbourNode(Character character, float dt)
		{
			// Compared with a squared distance, so the radius is about 5.5 tiles: offsets of 3 and
			// 4 give 25 and are accepted, while 4 and 4 give 32 and send the beetle home.
			int wanderStep = 30;
			Random rand = GnomanEmpire.Instance.Rand;
			NavGraphNode node = character.Cell().NavGraphNode;
			if (node == null)
			{
				return TaskResult.Running;
			}
			Beetle beetle = character as Beetle;
			int x = -1;
			int y = -1;
			if ((node.Connections == null) || (node.Connections.Count == 0))
			{
				//没有连接点时
				x = rand.Next(node.Area.Left, node.Area.Right + 1);
				y = rand.Next(node.Area.Top, node.Area.Bottom + 1);
				Vector3 dest = new Vector3(x, y, node.Level);
				if (Vector3.DistanceSquared(dest, beetle.HatchPos) < wanderStep)
				{
					//在巢穴周围
					character.PathTo(dest);
				}
				else
				{
					//距离孵化点太远时，朝向孵化点走
					character.PathTo(beetle.HatchPos);
				}

				return TaskResult.Success;
			}


			NavGraphNode target = node.Connections[rand.Next(node.Connections.Count)];
			x = rand.Next(target.Area.Left, target.Area.Right + 1);
			y = rand.Next(target.Area.Top, target.Area.Bottom + 1);

			Vector3 dest2 = new Vector3(x, y, target.Level);
			if (Vector3.DistanceSquared(dest2, beetle.HatchPos) < wanderStep)
			{
				character.PathTo(dest2);
			}
			else
			{
				character.PathTo(beetle.HatchPos);
			}

			return TaskResult.Success;
		}

		public TaskResult AttackIfAtPopCap(Character character, float dt)
		{
			BeetleFaction faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as Game.BeetleFaction;
			if (faction == null)
			{
				return TaskResult.Failure;
			}

			faction.AttackIfAtPopulationCap(character);
			// Always Failure, so the selector goes on to Wait whatever the faction does.
			return TaskResult.Failure;
		}

		public TaskResult Wait(Character character, float dt)
		{
			_currentWaitTime -= dt;
			if (_currentWaitTime > 0)
			{
				return TaskResult.Running;
			}
			// Adding rather than assigning keeps the overshoot: 0.1 left with dt 0.3 gives -0.2,
			// then 4.8.
			_currentWaitTime += 5f;
			return TaskResult.Failure;
		}
	}
}
