namespace Game.Behaviors
{

	using BehaviorTree;
	using Game;

    public sealed class EatFromTrough : Sequence<Character>
    {
        #region Constructors (1)

        public EatFromTrough()
        {

            // Later steps call c.Pasture.FindAvailableTrough, so an animal outside a pasture must
            // stop here.
            AddNode(new Condition<Character>((c, dt) => {

                if(c.Pasture == null)
                    return TaskResult.Failure;
                return TaskResult.Success;

            }));

                //If we're hungry
            AddNode(new Condition<Character>((c, dt) => {

                
                if(c.Body.IsHungry)
                    return TaskResult.Success;
                return TaskResult.Failure;

            }));

            //If we're not claimed by anyone else(not being bred)
            AddNode(new Condition<Character>((c, dt) => {

                
                // A claimed animal, for example one being bred, does not leave to eat.
                if(!c.Claimed)
                    return TaskResult.Success;
                return TaskResult.Failure;

            }));


            //Try to find a trough in the pasture 
            //Learn how to path to it
            //Or say hey I can't path to it, I'm done


            AddNode(new FindTrough());
            AddNode(new PathToTrough());

            // Reached only after FindTrough and PathToTrough succeed, so the goal is the trough
            // found; it is cleared so the next meal searches again.
            AddNode(new Action<Character>((c, dt) => {


                c.Body.EatFromTrough(c.CurrentNeedGoal as Trough);
                c.CurrentNeedGoal = null;

               return TaskResult.Success;


            }));

        }

        #endregion Constructors 
    }
}
