using System;

namespace Game.Behaviors
{
    /// <summary>
    /// Walks the character to its claimed bed; the condition node reports whether the walk is
    /// already under way, finished or should be abandoned.
    /// </summary>
    public sealed class PathToBed : BehaviorTree.Selector<Character>
    {
        public PathToBed()
        {
            AddNode(new BehaviorTree.Condition<Character>(Condition));
            AddNode(new BehaviorTree.Action<Character>(PathToBedAction));
        }

        private BehaviorTree.TaskResult PathToBedAction(Character entity, float dt)
        {
            if (entity.CurrentNeedGoal == null)
            {
                return BehaviorTree.TaskResult.Failure;
            }

            bool canGetAdjacent = false;
            var construction = entity.CurrentNeedGoal as Construction;
            if (construction != null)
            {
                canGetAdjacent = construction.Properties.HasFlag(GameLibrary.ConstructionProperty.Walkable);
            }
            // Walkable constructions may be reached by standing adjacent; anything else, including
            // non-construction goals, needs the exact cell.
            if (entity.PathTo(entity.CurrentNeedGoal.Position, canGetAdjacent))
            {
                return BehaviorTree.TaskResult.Running;
            }

            return BehaviorTree.TaskResult.Failure;
        }

        private BehaviorTree.TaskResult Condition(Character entity, float dt)
        {
            // If we are going to do anything to the entity/construction we are pathing to, check if we are actually pathing there any more
            // If we are adjacent to the entity/construction, then we are close enough, promote it to a real claim
            if (entity.CurrentNeedGoal == null)
            {
                return BehaviorTree.TaskResult.Failure;
            }

            // While pathing toward the goal, this checks whether the next step enters the goal
            // cell while another character is standing in it.
            if (entity.Pathfinder.Pathing)
            {
                if (entity.CurrentNeedGoal.Position == entity.DesiredPosition)
                {
                    if (!entity.Pathfinder.Adjacent)
                    {
                        if (entity.Pathfinder.NextPos() == entity.CurrentNeedGoal.Position)
                        {
                            MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(entity.CurrentNeedGoal.Position);
                            if (mapCell.Characters.Count > 0)
                            {
                                // Any occupant other than this character means the bed is taken,
                                // so the path and the goal are both dropped.
                                if (mapCell.Characters.Count != 1 || mapCell.Characters[0] != entity)
                                {
                                    entity.Pathfinder.ClearPath();
                                    entity.CurrentNeedGoal = null;
                                    return BehaviorTree.TaskResult.Failure;
                                }
                            }
                        }
                    }
                    return BehaviorTree.TaskResult.Running;
                }

                return BehaviorTree.TaskResult.Failure;
            }
            else
            {
                // When not pathing, the walk has ended at the bed or the action node starts or
                // restarts the path.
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
