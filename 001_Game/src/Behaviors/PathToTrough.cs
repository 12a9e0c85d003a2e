namespace Game.Behaviors
{

	using BehaviorTree;
	using Game;

    public sealed class PathToTrough : Selector<Character>
    {
        #region Constructors (1)

        public PathToTrough()
        {
            // An existing path to the right place is kept before a new path is asked for, so
            // pathing is not restarted each tick.
            AddNode(new Condition<Character>(PathingToTrough));
            AddNode(new Action<Character>(PathTo));
        }

        #endregion Constructors 
        #region Methods (2)

        // Public Methods (2) 

        public TaskResult PathingToTrough(Character character, float dt)
        {

            // While moving, running only if the path still leads to the goal; a moved goal fails,
            // and the selector repaths.
            if (character.Pathfinder.Pathing)
            {

                //If we're already on our way ;; check if we're in the right spot still
                if (character.CurrentNeedGoal.Position == character.DesiredPosition)
                    return TaskResult.Running;

                //fall through to so we can fail out properly
            }
            else
            {
                //We think we're done pathing, but if't the right spot, fall out to fail
                //If it's the right spot it'll think we're done trying to pick this up
                if (character.AtEndPosition())
                {
                    // Stopped: success only at the end of a path to the goal's position, otherwise
                    // repathing follows.
                    if (character.CurrentNeedGoal.Position == character.DesiredPosition)
                        return TaskResult.Success;
                }
            }

            //If we're not pathing, and not at the right spot.. something is probably wrong and we're done
            return TaskResult.Failure;
        }

        public TaskResult PathTo(Character character, float dt)
        {
               // Failure here, with no path possible, fails the whole trough sequence.
               if(character.PathTo(character.CurrentNeedGoal.Position))
                    return TaskResult.Running;
            return TaskResult.Failure;
        }

        #endregion Methods 
    }
}
