/*
 * Drives a character that is dying of thirst or already looking for drink toward a drink. The
 * selector tries GetFed first and falls back to FindDrink, which keeps or finds a drink goal,
 * walks to it, frees its hands and drinks. CurrentNeedGoal is the state these nodes share.
 * LookForDrink must succeed before DrinkItem runs, because pathing and drinking both read that
 * goal, and drinking clears it again.
 */
using Game.BehaviorTree;
using Microsoft.Xna.Framework;

namespace Game.Behaviors
{
    public sealed class SatisfyDyingOfThirst: Sequence<Character>
    {
        public SatisfyDyingOfThirst ()
            : base()
        {
            AddNode(new Condition<Character>(IsThirsty));
            
            AddNode(new GetDrinkOrDrinkSelf());
        }
        
        private TaskResult IsThirsty(Character character, float dt)
        {
            // Either flag keeps this branch active, so it runs while the body is looking for drink
            // and not only when it is dying of thirst.
            if (character.Body.IsDyingOfThirst || character.Body.IsLookingForDrink)
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }
    }
    
    public sealed class GetDrinkOrDrinkSelf: Selector<Character>
    {
        public GetDrinkOrDrinkSelf ()
            : base()
        {
            // GetFed is tried first; FindDrink runs only if it fails.
            AddNode(new GetFed());
            
            AddNode(new FindDrink());
        }
    }
    
    public sealed class FindDrink: Sequence<Character> //find drink
    {
        public FindDrink ()
            : base()
        {
            AddNode(new LookForDrink());   
            
            AddNode(new DrinkItem());
        }
    }
    
    public sealed class LookForDrink: Selector<Character> //get drink
    {   
        public LookForDrink()
            : base()
        {
            // An existing drink goal is kept, so no new search is made on each tick while the
            // character walks to it.
            AddNode(new Condition<Character>(HasDrinkGoal));
            
            AddNode(new Action<Character>(FindNewDrink));
        }
        
        private TaskResult HasDrinkGoal(Character character, float dt)
        {
            if (character.CurrentNeedGoal != null && character.EntityHasEffect(character.CurrentNeedGoal, GameLibrary.ItemEffectType.Drink))
            {
                // Any current job is cancelled so the drink goal takes over the character.
                if (character.Job != null)
                {
                    character.CancelJob(null);
                }
                
                return TaskResult.Success;
            }
            
            return TaskResult.Failure;
        }
        
        private TaskResult FindNewDrink(Character character, float dt)
        {
            // When FindEntity reports a drink source, the body is marked as looking for drink and
            // the sequence goes on to DrinkItem.
            if (character.FindEntity(GameLibrary.ItemEffectType.Drink))
            {
                character.Body.LookingForDrink();
                
                return TaskResult.Success;
            }
            
            return TaskResult.Failure;
        }
    }
    
    public sealed class DrinkItem: Sequence<Character>
    {
        public DrinkItem ()
            : base()
        {
            AddNode(new PathToDrink());
            AddNode(new FreeHandsForItem());
            AddNode(new Action<Character>(Drink));
        }
        private TaskResult Drink(Character character, float dt)
        {
            // An Item goal is picked up and drunk, and any other goal is cast to Well and drunk
            // from. The goal is cleared in both cases, so the next thirsty pass searches afresh,
            // and the action reports Success either way.
            Item itemIntendedToDrink = character.CurrentNeedGoal as Item;
            if (itemIntendedToDrink != null)
            {
                character.PickupItem(itemIntendedToDrink);
                character.DrinkItem(itemIntendedToDrink);
                character.CurrentNeedGoal = null;
            }
            else
            {
                Well well = character.CurrentNeedGoal as Well;
                character.DrinkFromWell(well);
                character.CurrentNeedGoal = null;
            }
            
            return TaskResult.Success;
        }
    }
    
    public sealed class PathToDrink: Selector<Character>
    {
        public PathToDrink()
            : base()
        {
            AddNode(new Condition<Character>(PathingToDrink));
            
            AddNode(new Action<Character>(PathTo));
        }
        
        private TaskResult PathTo(Character character, float dt)
        {
            bool adjacent = false;
            Construction con = character.CurrentNeedGoal as Construction;
            // Constructions that treat water are drunk from a neighbouring cell (PathTo's adjacent).
            if (con != null)
                adjacent = con.Properties.HasFlag(GameLibrary.ConstructionProperty.TreatsWater);
            if (character.PathTo(character.CurrentNeedGoal.Position, adjacent))
            {
                // Returns Running while the new path is walked; on later ticks PathingToDrink
                // reports progress instead.
                return TaskResult.Running;
            }
            return TaskResult.Failure;
        }
        
        /// <summary>
        /// Runs while pathing to the goal and succeeds on arrival there; otherwise fails, so the
        /// selector starts a new path.
        /// </summary>
        private TaskResult PathingToDrink(Character character, float dt)
        {
            if (character.Pathfinder.Pathing)
            {
                // Pathing toward some other destination fails, so PathTo re-paths to the drink.
                if (character.CurrentNeedGoal.Position == character.DesiredPosition)
                {
                    return TaskResult.Running;
                }
                return TaskResult.Failure;
            }
            if (character.AtEndPosition())
            {
                if (character.CurrentNeedGoal.Position == character.DesiredPosition)
                {
                    return TaskResult.Success;
                }
            }
            return TaskResult.Failure;
        }
    }
}
