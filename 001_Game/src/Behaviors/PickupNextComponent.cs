/*
 * Gets the job's next part into the character's hands. A part already held needs nothing more;
 * otherwise the character walks to it, frees its hands and takes it from the floor, a storage
 * container in the cell or a container built into the cell's wall. Taking a part also reports it
 * to the job through PickingUpComponent.
 */
namespace Game.Behaviors
{
    using System;
    using Game.BehaviorTree;

    public sealed class PickupNextComponent : Game.BehaviorTree.Selector<Character>
    {
        public PickupNextComponent()
        {
            this.AddNode(new Condition<Character>(IsHoldingNextComponent));
            this.AddNode(new GetNextComponent());
        }

        private TaskResult IsHoldingNextComponent(Character character, float dt)
        {
            // Example: a held next part gives Success and skips the walk; no next part while
            // gathering is incomplete clears the job and returns Success so the sequence goes on;
            // otherwise Failure starts GetNextComponent.
            Item item = character.Job.NextComponent();
            if ((item != null) && character.HasItem(item))
            {
                return TaskResult.Success;
            }
            if ((item == null) && !character.Job.AreComponentsGathered())
            {
                character.Job.Clear();
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }
    }

    /// <summary>
    /// Walk, free hands, take: a Running walk ends the update before the hands are freed or
    /// anything is taken.
    /// </summary>
    public sealed class GetNextComponent : Game.BehaviorTree.Sequence<Character>
    {
        public GetNextComponent()
        {
            this.AddNode(new PathToNextComponent());
            this.AddNode(new FreeHandsForItem());
            this.AddNode(new BehaviorTree.Action<Character>(PickupComponent));

        }

        private TaskResult PickupComponent(Character character, float dt)
        {
            if (character.Job == null)
            {
                return TaskResult.Failure;
            }
            Item item = character.Job.NextComponent();
            if (item == null)
            {
                return TaskResult.Failure;
            }
            if (!item.IsValid())
            {
                System.Console.Write("item dungport sux");
            }
            // Searches in the same order as LoadNextComponent, but the part is held rather than
            // loaded, and the job is told through PickingUpComponent.
            foreach (GameEntity entity in character.Cell().Objects)
            {
                Item candidate = entity as Item;
                if (candidate == item)
                {
                    character.PickupItem(candidate);
                    character.Job.PickingUpComponent(candidate);
                    return TaskResult.Success;
                }
                StorageContainer container = entity as StorageContainer;

                if (container != null)
                {
                    if (container.ContainedResources.Contains(item))
                    {
                        container.RemoveItem(item);
                        character.PickupItem(item);
                        character.Job.PickingUpComponent(item);
                        return TaskResult.Success;
                    }
                }
            }
            if (character.Cell().EmbeddedWall is ConstructedContainer)
            {
                ConstructedContainer embeddedWall = character.Cell().EmbeddedWall as ConstructedContainer;
                if (embeddedWall.Container.ContainedResources.Contains(item))
                {
                    embeddedWall.Container.RemoveItem(item);
                    character.PickupItem(item);
                    character.Job.PickingUpComponent(item);
                    return TaskResult.Success;
                }
            }
            // The part is not found in this cell, so it is reported missing and the sequence fails
            // for this update.
            character.ComponentMissing();
            return TaskResult.Failure;
        }
    }
}
