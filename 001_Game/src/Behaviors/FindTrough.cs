namespace Game.Behaviors
{

	using BehaviorTree;
	using Game;

    public sealed class FindTrough : Selector<Character>
    {
        #region Constructors (1)

        public FindTrough()
        {

            // Keeps the current trough only while it still holds resources; an empty one falls to
            // a new search.
            AddNode(new Condition<Character>((c, dt) => {


                Trough trough = c.CurrentNeedGoal as Trough;

                if(trough != null)
                {

                    if(trough.ContainedResources.Count > 0)
                        return TaskResult.Success;
                }



                return TaskResult.Failure;

            }));

            AddNode(new Action<Character>((c, dt) => {


                Trough trough;
                
                // Requires c.Pasture to be set, which EatFromTrough checks first.
                trough = c.Pasture.FindAvailableTrough(c);
                if(trough != null)
                {
                    c.CurrentNeedGoal = trough;
                         //Once we find the trough let's find out how to path to it
                    return TaskResult.Success;
                }


               //Failed to find a trough, give up at this point
               return TaskResult.Failure;

            }));

        }

        #endregion Constructors 
    }
}
