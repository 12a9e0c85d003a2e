namespace Game.Behaviors
{

	using BehaviorTree;
	using Game;
	using GameLibrary;

    public sealed class FindUntroughedFood : Selector<Character>
    {
        #region Constructors (1)

        public FindUntroughedFood()
        {

            //If we don't already have food in our hand
            AddNode( new Condition<Character>((c, dt) => {

                Item item = c.CurrentNeedGoal as Item;

                if(item != null)
                {
                    if(c.RaceDef.AdditionalDiet.ContainsKey(item.ItemID))
                    {
                        //already have food
                        return TaskResult.Success; 
                    }
                }

                return TaskResult.Failure;



                    
                
            }));


            AddNode( new Action<Character>((c, dt) => {

                

                StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;

                foreach (var diet in c.RaceDef.AdditionalDiet)
                {



                    
                    Item closestFood = stockManager.FindClosestItem(c.Position, diet.Key, Map.ANY, ItemQuality.Legendary, false, true, true);
                        //Try to find it near the claimants current position as well
                        if(closestFood != null)
                        {
                            #if DEBUG
                                System.Diagnostics.Debug.WriteLine("I found food, a " + closestFood.Name() + " that I want to eat.");
                            #endif
                            //Immediately change my desired position
                            c.CurrentNeedGoal = closestFood;

                            closestFood.Claim(c);

                            return TaskResult.Success;
                        }

                }
                
                //no food found, bite the bullet and find somehing else to do
                return TaskResult.Failure;


                }));

        }

        #endregion Constructors 
    }
}
