namespace Game.Behaviors
{

	using BehaviorTree;
	using Game;

    public sealed class EatUnTroughedFood : Sequence<Character>
    {
        #region Constructors (1)

        public EatUnTroughedFood()
        {

                //If we're hungry
            AddNode(new Condition<Character>((c, dt) => {

                
                if(c.Body.IsHungry)
                    return TaskResult.Success;
                return TaskResult.Failure;

            }));

            //If we're not claimed by anyone else(not being bred)
            AddNode(new Condition<Character>((c, dt) => {

                
                if(!c.Claimed)
                    return TaskResult.Success;
                return TaskResult.Failure;

            }));


            //Try to find food in the pasture
            AddNode(new FindUntroughedFood());

            //Try to path to the food item
            AddNode(new PathToFood());


              //eat the food
            AddNode(new Action<Character>((c, dt) => {

                
                // Eats only at the end of the walk to the food (on its cell or next to it, as
                // PathToFood allows); elsewhere the goal is dropped so the next search starts clean.
                if( !c.AtEndPosition())
                {
                    //Not at the location
                    c.CurrentNeedGoal = null;
                    return TaskResult.Failure;
                }

                Item item = c.CurrentNeedGoal as Item;
                if(item == null)
                {
                    c.CurrentNeedGoal = null;
                    return TaskResult.Failure;
                }


                //Remove from the floor/station/what have you
                  if(item.Parent != null)
                  {
                      // Items inside a storage container are taken out before being removed from
                      // the map.
                      StorageContainer container = item.Parent as StorageContainer;
                      if (container != null)
                          container.RemoveItem(item);
                  }

                  // The cell must be read before the item is destroyed, so map and stockpile
                  // removal comes first.
                  c.CurrentNeedGoal = null;
                  item.Cell().RemoveObject(item); //removing the item from the map
                  item.InStockpile = false;
                  //Remove the item from the stockpile if it is in one
                  var stockpile = item.Cell().Designation as Stockpile;
                  if(stockpile != null)
                      stockpile.RemoveItem(item);

                  // Eating happens before Destroy, while the item still has its data.
                  c.Body.EatFood(item);
                  item.Destroy();


                  return TaskResult.Success;
            }));


        }

        #endregion Constructors 
    }
}
