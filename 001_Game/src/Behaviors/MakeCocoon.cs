/*
 * Gives a beetle a cocoon-making job when it has none. The selector first checks for an existing
 * job. Otherwise it searches a few tiles around the beetle's hatch position for one that is
 * walkable, reachable and free of cocoons. The first such tile becomes a MakeCocoonJob handed to
 * TakeJob.
 */
using System;
using System.Collections.Generic;
using Game.BehaviorTree;
using Microsoft.Xna.Framework;

namespace Game.Behaviors
{
    public sealed class MakeCocoon : Selector<Character>
    {
        public MakeCocoon() : base()
        {
            AddNode(new Condition<Character>(HasJob));

            AddNode(new BehaviorTree.Action<Character>(CreateJob));
        }


        /// <summary>
        /// Success here ends the selector, so CreateJob runs only for characters without a job.
        /// </summary>
        public TaskResult HasJob(Character character, float dt)
        {
            if (character.Job == null)
            {
                return TaskResult.Failure;
            }

            return TaskResult.Success;
        }

        public TaskResult CreateJob(Character character, float dt)
        {
            Beetle beetle = character as Beetle;
            // The hatch position is tried first, then the four diagonal offsets in random order.
            // Each offset is tried at its own Z and at Z+1 and Z-1, giving 13 candidates in all.
            List<Vector3> candidates = new List<Vector3>(); 
            candidates.Add(beetle.HatchPos);
            List<Vector3> offsets = new List<Vector3>();
            offsets.Add(new Vector3(1,0,-1));
            offsets.Add(new Vector3(1,0,1));
            offsets.Add(new Vector3(-1,0,1));
            offsets.Add(new Vector3(-1,0,-1));
            int index;
            while (offsets.Count > 0)
            {
                index = GnomanEmpire.Instance.Rand.Next(offsets.Count);
                candidates.Add(beetle.HatchPos + offsets[index]);
                // Example: HatchPos (10,10,5) with offset (1,0,-1) adds (11,10,4), (11,10,5) and
                // (11,10,3).
                candidates.Add(beetle.HatchPos + offsets[index]+ Vector3.UnitZ);
                candidates.Add(beetle.HatchPos + offsets[index]- Vector3.UnitZ);
                offsets.RemoveAt(index);
            }

            foreach (Vector3 candidate in candidates)
            {
                if (IsGoodCocoonLocation(beetle, candidate))
                {
                    MakeCocoonJob job = new MakeCocoonJob(candidate);
                    beetle.TakeJob(job);
                    // TakeJob may leave Job unset; then Running is returned so the tree retries
                    // next tick instead of failing.
                    if (beetle.Job != null)
                    {
                        return TaskResult.Success;
                    }
                    return TaskResult.Running;
                }
            }
            // Reached only when all 13 candidates are rejected.
            return TaskResult.Failure;
        }
        /// <summary>
        /// A tile qualifies only if it is walkable, reachable by the beetle and holds no Cocoon
        /// character, so this job never targets a tile that already has a cocoon.
        /// </summary>
        private bool IsGoodCocoonLocation(Beetle beetle, Vector3 pos)
        {
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(pos);
            if (GnomanEmpire.Instance.Map.IsWalkable(pos)){
                if (beetle.CanReach(pos,false)) {
					foreach (Character character in cell.Characters) {
	                    if (character is Cocoon) {
	                        return false;
	                    }
					}
                    return true;
                }
            }
            return false;
        }

    }
}
