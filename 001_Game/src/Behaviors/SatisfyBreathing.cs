/*
 * Sends a suffocating character with no job toward breathable ground. SatisfyBreathing requires
 * suffocation and no job before running PathToDryLand. PathToDryLand is a selector that first
 * accepts a path already in progress and otherwise asks the character to find dry land.
 */
using System;

using Game.BehaviorTree;

using GameLibrary;

namespace Game.Behaviors
{
    public sealed class SatisfyBreathing : Sequence<Character>
    {
        public SatisfyBreathing()
        {
            AddNode(new Condition<Character>(IsSuffocating));
            AddNode(new Condition<Character>(IsNotWorking));
            AddNode(new PathToDryLand());
        }

        private TaskResult IsSuffocating(Character character, float time)
        {
            if (character.Body.IsSuffocating)
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }

        private TaskResult IsNotWorking(Character character, float time)
        {
            // Any assigned job, even while suffocating, makes this sequence fail.
            if (character.Job == null)
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }
    }

    public sealed class PathToDryLand : Selector<Character>
    {
        public PathToDryLand()
        {
            AddNode(new Condition<Character>(HasPath));
            AddNode(new BehaviorTree.Action<Character>(PathToTile));
        }

        private TaskResult PathToTile(Character character, float time)
        {
            // Success mirrors whether FindDryLand returned true; a false result fails this step.
            if (character.FindDryLand())
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }

        private TaskResult HasPath(Character character, float time)
        {
            // With no path in progress HasPath fails and PathToTile is left to search.
            if (character.Pathfinder.Pathing)
            {
                var map = GnomanEmpire.Instance.Map;
                // The destination is checked at DesiredPosition, not at the character's current
                // cell.
                var cell = map.GetCell(character.DesiredPosition);
                // A path ending somewhere unbreathable or with lava fails, so this selector
                // searches for dry land instead.
                if (!cell.WillSuffocate() && !cell.HasLava())
                {
                    return TaskResult.Success;
                }
                return TaskResult.Failure;
            }

            return TaskResult.Failure;
        }
    }
}
