/*
 * Moves a job's parts with the job's wheelbarrow. The character first makes sure it carries the
 * wheelbarrow, walking to it and picking it up if not. It then loads parts one per update until
 * the next part does not fit or none is left, and unloads them at the drop-off one per update. The
 * nodes keep no state, and each update runs the tree again; progress lives in what the character
 * holds, the wheelbarrow's contents and the pathfinder, and a Running walk ends the pass until
 * arrival.
 */
namespace Game.Behaviors
{
    using System;
    using Game.BehaviorTree;

    /// <summary>
    /// Runs its three steps in order; if the job has no wheelbarrow the first step fails, and the
    /// whole sequence returns Failure without moving the character.
    /// </summary>
    public sealed class GatherComponentsWithWheelBarrow : Game.BehaviorTree.Sequence<Character>
    {
        public GatherComponentsWithWheelBarrow()
        {
            this.AddNode(new Condition<Character>(HasWheelbarrow));
            this.AddNode(new GatherWheelbarrow());
            this.AddNode(new GatherAllThenDropOffWB());
        }

        private TaskResult HasWheelbarrow(Character character, float dt)
        {
            if (character.Job.Wheelbarrow != null)
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }
    }

    /// <summary>
    /// Success from the carrying check skips the walk and pickup, so a character already holding
    /// the wheelbarrow goes straight to loading.
    /// </summary>
    public sealed class GatherWheelbarrow : Game.BehaviorTree.Selector<Character>
    {
        public GatherWheelbarrow()
        {
            base.AddNode(new Condition<Character>(IsCarryingWheelbarrow));
            base.AddNode(new GetWheelbarrow());
        }

        private TaskResult IsCarryingWheelbarrow(Character character, float dt)
        {
            if ((character.Job.Wheelbarrow != null) && character.HasItem(character.Job.Wheelbarrow))
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }
    }

    /// <summary>
    /// Walk, free hands, pick up: each step runs only after the one before returns Success, so a
    /// Running walk holds off the pickup.
    /// </summary>
    public sealed class GetWheelbarrow : Game.BehaviorTree.Sequence<Character>
    {
        public GetWheelbarrow()
        {
            this.AddNode(new PathToWheelbarrow());
            this.AddNode(new FreeHandsForItem());
            this.AddNode(new BehaviorTree.Action<Character>(PickupWheelbarrow));
        }

        private TaskResult PickupWheelbarrow(Character character, float dt)
        {
            if (character.Job.Wheelbarrow == null)
            {
                return TaskResult.Failure;
            }
            // Only objects lying in the character's own cell are searched; if the wheelbarrow is
            // not there, Failure fails GetWheelbarrow and the wheelbarrow sequence for this
            // update.
            MapCell cell = character.Cell();
            foreach (GameEntity entity in cell.Objects)
            {
                Item item = entity as Item;
                if (item == character.Job.Wheelbarrow)
                {
                    character.PickupItem(character.Job.Wheelbarrow);
                    return TaskResult.Success;
                }
            }
            return TaskResult.Failure;
        }
    }

    public sealed class PathToWheelbarrow : Game.BehaviorTree.Selector<Character>
    {
        public PathToWheelbarrow()
        {
            this.AddNode(new Condition<Character>(IsAtOrPathingToWheelbarrow));
            this.AddNode(new BehaviorTree.Action<Character>(StartPathToWheelbarrow));
        }

        /// <summary>
        /// Running while walking toward a valid wheelbarrow, Success when standing at its
        /// position. Failure lets the selector start a fresh path.
        /// </summary>
        private TaskResult IsAtOrPathingToWheelbarrow(Character character, float dt)
        {
            Item wheelbarrow = character.Job.Wheelbarrow; 
            if (character.Pathfinder.Pathing)
            {
                if ((wheelbarrow != null) && (wheelbarrow.IsValid() && (wheelbarrow.Position == character.DesiredPosition)))
                {
                    return TaskResult.Running;
                }
                // A path that leads elsewhere is replaced while the wheelbarrow is still valid;
                // this dereferences wheelbarrow, so a null wheelbarrow while pathing would throw.
                if (wheelbarrow.IsValid())
                {
                    return TaskResult.Failure;
                }
                // A path toward a wheelbarrow that is no longer valid reports the part missing
                // before failing.
                character.ComponentMissing();
                return TaskResult.Failure;
            }
            if ((wheelbarrow != null) && !wheelbarrow.IsValid())
            {
                return TaskResult.Failure;
            }
            // Example: the path is finished and DesiredPosition equals the wheelbarrow's Position,
            // giving Success; when standing elsewhere this gives Failure and a new path is
            // started.
            if (character.AtEndPosition() && (wheelbarrow != null) && (wheelbarrow.Position == character.DesiredPosition))
            {
                return TaskResult.Success;
            }

            return TaskResult.Failure;
        }

        private TaskResult StartPathToWheelbarrow(Character character, float dt)
        {
            // A true result from PathTo means a walk has begun, so Running keeps the parent
            // sequence waiting; a false result fails the pickup for this update.
            if (character.PathTo(character.Job.Wheelbarrow.Position, true))
            {
                return TaskResult.Running;
            }
            return TaskResult.Failure;
        }
    }

    /// <summary>
    /// Loading is tried first, and drop-off runs only when loading returns Failure. Example:
    /// walking to a part returns Running and drop-off is not tried; a loaded part returns Success,
    /// and the next update tries the next part.
    /// </summary>
    public sealed class GatherAllThenDropOffWB : Game.BehaviorTree.Selector<Character>
    {
        public GatherAllThenDropOffWB()
        {
            this.AddNode(new GetNextComponentWB());
            this.AddNode(new DropOffComponentsWB());
        }
    }
    public sealed class GetNextComponentWB : Game.BehaviorTree.Sequence<Character>
    {
        public GetNextComponentWB()
        {
            this.AddNode(new Condition<Character>(NextComponentFits));
            this.AddNode(new PathToNextComponent());
            this.AddNode(new BehaviorTree.Action<Character>(LoadNextComponent));
        }

        private TaskResult NextComponentFits(Character character, float dt)
        {
            // A part that does not fit ends loading before the walk to it, so the selector moves
            // on to drop-off.
            Item item = character.Job.NextComponent();
            // A null next part passes this check, and LoadNextComponent returns Failure for a null
            // part.
            if (item != null && !character.Job.Wheelbarrow.CanContain(item))
            {
                return TaskResult.Failure;
            }
            return TaskResult.Success;
        }

        private TaskResult LoadNextComponent(Character character, float dt)
        {
            Item item = character.Job.NextComponent();
            if (item == null)
            {
                return TaskResult.Failure;
            }
            if (!item.IsValid())
            {
                System.Console.Write("item dungport sux");
            }
            // Search order is a loose item in this cell, then any storage container in the cell's
            // object list, then a container built into the cell's wall; the first match is loaded
            // and ends the update with Success.
            MapCell cell = character.Cell();
            foreach (GameEntity entity in cell.Objects)
            {
                Item candidate = entity as Item;
                if (candidate == item)
                {
                    AddToWheelbarrow(item, character.Job.Wheelbarrow);
                    return TaskResult.Success;
                }
                StorageContainer container = entity as StorageContainer;
                if (container != null)
                {
                    if (container.ContainedResources.Contains(item))
                    {
                        container.RemoveItem(item);
                        AddToWheelbarrow(item, character.Job.Wheelbarrow);
                        return TaskResult.Success;
                    }
                }
            }
            if (cell.EmbeddedWall is ConstructedContainer) {
                ConstructedContainer embeddedWall = cell.EmbeddedWall as ConstructedContainer;
                if (embeddedWall.Container.ContainedResources.Contains(item))
                {
                    embeddedWall.Container.RemoveItem(item);
                    AddToWheelbarrow(item, character.Job.Wheelbarrow);
                    return TaskResult.Success;
                }
            }
            // Nothing in this cell holds the part, so the character reports it missing and loading
            // fails, which turns the selector to drop-off.
            character.ComponentMissing();
            return TaskResult.Failure;
        }

        /// <summary>
        /// Moves a part from the map into the wheelbarrow: detaches it from its cell, clears its
        /// stockpile flag and any stockpile designation entry on that cell, then adds it.
        /// </summary>
        private void AddToWheelbarrow(Item item, StorageContainer wheelbarrow)
        {
            wheelbarrow.CancelReservation();
            if (!wheelbarrow.CanContain(item))
            {
                // If the wheelbarrow cannot hold the part it stays where it is; NextComponentFits
                // has checked the fit before.
                return;
            }
            item.Cell().RemoveObject(item);
            item.InStockpile = false;
            Stockpile designation = item.Cell().Designation as Stockpile;
            if (designation != null)
            {
                designation.RemoveItem(item);
            }
            wheelbarrow.AddItem(item);
        }
    }

    public sealed class DropOffComponentsWB : Game.BehaviorTree.Sequence<Character>
    {
        public DropOffComponentsWB()
        {
            // Failure here, when the job was dropped while loading, makes the wheelbarrow branch
            // fail as a whole.
            this.AddNode(new Condition<Character>(HasJob));
            this.AddNode(new PathToDropOff());
            this.AddNode(new BehaviorTree.Action<Character>(DropOffNextComponent));
        }

        private TaskResult HasJob(Character character, float dt)
        {
            if (character.Job == null)
            {
                return TaskResult.Failure;
            }
            return TaskResult.Success;
        }

        private TaskResult DropOffNextComponent(Character character, float dt)
        {
            // One part is unloaded per update at the character's position; once nothing is left to
            // drop this returns Failure.
            Item item = character.Job.NextComponentToDrop();
            if (item == null)
            {
                return TaskResult.Failure;
            }
            character.Job.Wheelbarrow.RemoveItem(item);
            item.MoveTo(character.Position, true);
            // When the last part comes out, the wheelbarrow is put down too. Example: three loaded
            // parts take three updates, and the third also drops the wheelbarrow.
            if (character.Job.Wheelbarrow.ContainedResources.Count == 0)
            {
                character.DropItem(character.Job.Wheelbarrow);
            }
            return TaskResult.Success;
        }
    }
}
