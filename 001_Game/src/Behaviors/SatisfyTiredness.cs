/*
 * Defines the sleep behaviours for a character. One sequence checks for tiredness before it looks
 * for a place to sleep. One selector keeps a sleep goal that is already chosen, or else searches
 * for a sleep item. The last sequence walks to the bed and then sleeps.
 */
#region Using Directives

using Game.BehaviorTree;
using GameLibrary;

#endregion

namespace Game.Behaviors
{
  public sealed class SatisfyTiredness : Sequence<Character>
  {
    public SatisfyTiredness()
    {
      AddNode(new Condition<Character>(((character, dt) =>
      {
        bool Tired, Starving, Thirsty;
        Tired = character.Body.IsTired;
        Starving = character.Body.IsStarving;
        Thirsty = character.Body.IsDyingOfThirst;

        // Hunger and thirst take priority: a character that is tired but also starving or dying of
        // thirst fails here, so the search for a sleep place never starts.
        if (Tired && !(Starving || Thirsty))
          return TaskResult.Success;

        return TaskResult.Failure;
      })));

      AddNode(new FindSomePlaceToSleep());
    }
  }
}

namespace Game.Behaviors
{
    public sealed class LookForBed : Selector<Character>
    {
        public LookForBed()
        {
            AddNode(new Condition<Character>((character, dt) =>
            {
                if (character.CurrentNeedGoal == null || !character.EntityHasEffect(character.CurrentNeedGoal, ItemEffectType.Sleep))
                {
                    return TaskResult.Failure;
                }

                // Once the current goal is confirmed as a sleep item, any job is cancelled so the
                // character can go to it.
                if (character.Job != null)
                {
                    character.CancelJob(null);
                }

                return TaskResult.Success;
            }));

            AddNode(new Action<Character>((character, dt) =>
            {
                // This fails only when the position is not walkable and the cell also has no
                // floor; either one alone lets the search go ahead.
                if (!GnomanEmpire.Instance.Map.IsWalkable(character.Position) && !character.Cell().HasFloor())
                {
                    return TaskResult.Failure;
                }

                return !character.FindEntity(ItemEffectType.Sleep) ? TaskResult.Failure : TaskResult.Success;
            }));
        }
    }
}

namespace Game.Behaviors
{
  public sealed class GoToBed : Sequence<Character>
  {
    public GoToBed()
    {
      AddNode(new PathToBed());
      AddNode(new Action<Character>((character, dt) =>
      {
        character.Sleep();
        return TaskResult.Success;
      }));
    }
  }
}
