/*
 * Decides whether the character can take up an item, using a selector that stops at the first node
 * to succeed: carry it as it is, carry it after sheathing, or empty the hands. The item is the
 * CurrentNeedGoal when that is an Item; otherwise it is the job's next component. A Construction
 * goal passes at once, with no carry check.
 */
namespace Game.Behaviors
{
    using System.Linq;
    using BehaviorTree;

    public sealed partial class FreeHandsForItem : Selector<Character>
    {

        public FreeHandsForItem()
        {

            //We're already holding something which we can carry along with this
            AddNode(new Condition<Character>((c, dt ) => {

                Item item = null;
                // A non-null goal that is neither an Item nor a Construction leaves item null, so
                // this node fails without asking the job.
                if(c.CurrentNeedGoal != null)
                {
                    if(c.CurrentNeedGoal is Item)
                    {
                        item = c.CurrentNeedGoal as Item;
                    }
                    else if(c.CurrentNeedGoal is Construction)
                    {
                        return TaskResult.Success;
                    }
                }
                else if(c.Job != null)
                {
                    // The job's next component is used only when there is no goal at all.
                    item = c.Job.NextComponent();
                }

                if(item == null)
                    return TaskResult.Failure;



                // Success here means the hands need no change before taking the item.
                if(c.Body.CanCarry(item))
                    return TaskResult.Success;

                return TaskResult.Failure;

            } ));



            AddNode( new Action<Character>((c, dt)=>
                {
            
                    Item item = null;
                    // Unlike the first node, a non-Item goal falls through to the job's next
                    // component here.
                    if(c.CurrentNeedGoal != null && c.CurrentNeedGoal is Item)
                    {
                        item = c.CurrentNeedGoal as Item;
                    }
                    else if(c.Job != null)
                    {
                        item = c.Job.NextComponent();
                    }

                    //No item to assess
                    if(item == null)
                        return TaskResult.Failure;

                    //Sheath our items so that our hands are "free"
                    if(c.Body.SheathItem())
                    {
                        // Carry is checked again only when sheathing reports success; otherwise
                        // this node fails and the last node gets its turn.
                        if(c.Body.CanCarry(item))
                            return TaskResult.Success;
                    }

                    return TaskResult.Failure;

                }));


            AddNode( new Action<Character>((c, dt) => {


                Item item = null;
                if(c.CurrentNeedGoal != null)
                {
                    if(c.CurrentNeedGoal is Item)
                    {
                        item = c.CurrentNeedGoal as Item;
                    }
                }
                else if(c.Job != null)
                {
                    item = c.Job.NextComponent();
                }

                //No item to assess
                if(item == null)
                    return TaskResult.Failure; 


                Item closestMatch = null;

                //Drop any held items
                int index = 0;

                // Each pass either swaps the goal for a matching item and returns, or tries to
                // drop one held item.
                while(c.Body.HeldItems.Count > 0)
                {


                    Item heavyItem = null;

                    // Only the first pass picks the held item with the largest WeaponSize from its
                    // definition; later passes take whatever is first in HeldItems.
                    if(index == 0)
                    {
                        //Look for the heaviest item
                        heavyItem = c.Body.HeldItems.OrderByDescending(held => GnomanEmpire.Instance.GameDefs.ItemDef(held.ItemID).WeaponSize).First();
                    }
                    else
                    {
                        heavyItem = c.Body.HeldItems[0];
                    }
                    
                    // An item found with the same ItemID, MaterialID and Quality as the held one
                    // is picked up and becomes the new goal, replacing the item being assessed.
                    if(heavyItem != null)
                    {
                        //Try to find the food closer to that item
                        closestMatch =GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(c.Position,heavyItem.ItemID,heavyItem.MaterialID,heavyItem.Quality,false,false,true);
                        //Try to find it near the claimants current position as well
                        if(closestMatch != null)
                        {
                            //Hold the item immediately now
                            c.Body.PickupItem(closestMatch);
                            //Immediately change my desired position
                            c.CurrentNeedGoal = closestMatch;
                            return TaskResult.Success;
                        }
                        else if(c.DropItem(heavyItem))
                        {
                        }


                    }

                    index++;
                }
                        
                // Success here means every held item has been dropped.
                if(c.Body.HeldItems.Count <= 0)
                {
                    return TaskResult.Success;
                }

               
                               
                return TaskResult.Failure;
                }));

        }
    }
}
