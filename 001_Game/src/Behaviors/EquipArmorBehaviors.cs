/*
 * Builds behavior-tree nodes that lead a character to a container for its held weapons' ammo and
 * to pieces of its uniform's armor. Each Selector pairs a check that succeeds when CurrentNeedGoal
 * already holds the right kind of item with an action that finds such an item, stores it in
 * CurrentNeedGoal and claims it for the character. EquipArmor chains LookForArmor ahead of
 * GetArmor, which paths to that goal, unequips items it outranks in the same slot, equips it and
 * clears the goal. CurrentNeedGoal is the state these nodes share, so a searching node has to set
 * it before GetArmor reads it.
 */
using System.Collections.Generic;
using Game.BehaviorTree;
using GameLibrary;

namespace Game.Behaviors
{
    public sealed class LookForAmmoContainer : Selector<Character>
    {
        public LookForAmmoContainer()
        {
            // Succeeds only when the goal is an Item whose ID the item settings mark as an ammo
            // container; a null goal and a goal that is not an Item both fail.
            AddNode(new Condition<Character>((c, dt) => 
            {
                if (c.CurrentNeedGoal != null)
                {
                    Item item = c.CurrentNeedGoal as Item;
                    if (item != null)
                    {
                        if (GnomanEmpire.Instance.GameDefs.ItemSettings.IsAmmoContainer(item.ItemID))
                        {
                            return TaskResult.Success;
                        }
                    }
                }

                return TaskResult.Failure;
            }));

            // Searches held item by held item: each item's ammo item ID maps to a list of
            // container names, and each name is looked up near the character in list order.
            AddNode(new Action<Character>((c, dt) =>
            {
                StockManager manager = GnomanEmpire.Instance.Fortress.StockManager;
                ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

                // Walks every slot from LeftHand to RightHand inclusive, which relies on
                // those enum values lying next to each other.
                for (EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot)
                {
                    List<Item> items = c.Body.HeldItemsInSlot(slot);
                    foreach (Item item in items)
                    {
                        ItemDef itemDef = gameDefs.ItemDef(item.ItemID);
                        // A null list means no container is listed for that ammo, and the item is
                        // skipped.
                        List<string> names = itemSettings.ContainersByAmmoItemID(itemDef.WeaponDef.AmmoItemID);

                        if (names != null)
                        {
                            foreach (string name in names)
                            {
                                // The first name with a nearby match wins, so list order sets the
                                // preference, and no later name, item or slot is tried after a
                                // match.
                                Item equipItem = manager.FindClosestItem(c.Position, name, "", GameLibrary.ItemQuality.Legendary, true, true, true);
                                if (equipItem != null)
                                {
                                    (equipItem as StorageContainer).ClearJobs();
                                    // The goal is set and the item claimed together, so later
                                    // nodes that read CurrentNeedGoal get this container.
                                    c.CurrentNeedGoal = equipItem;
                                    equipItem.Claim(c);
                                    return TaskResult.Success;
                                }
                            }
                        }
                    }
                }
                // Also reached when both hands are empty, because then no slot yields any items.
                return TaskResult.Failure;
            }));
        }
    }

    public sealed class EquipArmor : Sequence<Character>
    {
        /// <summary>
        /// Runs LookForArmor before GetArmor, so an armor goal is confirmed or chosen before the
        /// character walks to it and puts it on.
        /// </summary>
        public EquipArmor()
        {
            AddNode(new LookForArmor());
            AddNode(new GetArmor());
        }

        TaskResult CanEquip(Character c, float dt)
        {
            if (c.Body.HasEmptyEquipSlot())
            {
                return TaskResult.Success;
            }

            return TaskResult.Failure;
        }
    }

    public sealed class LookForArmor : Selector<Character>
    {
        public LookForArmor()
        {
            AddNode(new Condition<Character>((c, dt) =>
                {
                    if (c.CurrentNeedGoal != null)
                    {
                        Item item = c.CurrentNeedGoal as Item;
                        if (item != null)
                        {
                            if (GnomanEmpire.Instance.GameDefs.UniformSettings.IsArmor(item.ItemID))
                            {
                                return TaskResult.Success;
                            }
                        }
                    }

                    return TaskResult.Failure;
                }));

            // The squad position's uniform is used when there is one; otherwise the profession's
            // uniform applies.
            AddNode(new Action<Character>((c, dt) =>
                {
                    SquadPosition squadPos = c.SquadPosition();
                    Uniform uniform = squadPos == null ? null : squadPos.Uniform;
                    if (uniform == null)
                    {
                        uniform = c.Mind.Profession.Uniform;
                    }

                    // Visits slots from Head to Foot in enum order, so lower slots are filled
                    // first and only one item is claimed per pass.
                    for (EquipmentType slot = EquipmentType.Head; slot <= EquipmentType.Foot; ++slot)
                    {
                        // FindItem proposes a candidate for this slot; null means nothing is
                        // offered, and the next slot is tried.
                        Item item = uniform.FindItem(c, slot);
                        if (item != null)
                        {
                            //If slot is empty, or it's better to wear this item than anything in it's current slot,
                            //then swap it out.
                            if (!c.Body.CanEquip(item))
                            {
                                // An item that can't simply be equipped is taken only if it beats
                                // at least one item already in the slot; one better comparison is
                                // enough.
                                bool isBetter = false;
                                List<Item> equippedItems = c.Body.EquippedItemsInSlot(slot);
                                foreach (Item equippedItem in equippedItems)
                                {
                                    if (uniform.IsItemBetter(c, item, equippedItem, slot))
                                    {
                                        isBetter = true;
                                    }
                                }

                                if (!isBetter)
                                {
                                    // Moving on instead of failing means a slot with no upgrade
                                    // does not block the slots after it.
                                    continue;
                                }
                            }

                            c.CurrentNeedGoal = item;
                            item.Claim(c);
                            return TaskResult.Success;
                        }
                    }
                    return TaskResult.Failure;
                }));
        }
    }

    public sealed class GetArmor : Sequence<Character>
    {
        public GetArmor() 
        {
            AddNode(new PathToNeedGoal());
            AddNode(new Action<Character>((c, dt) =>
                {
                    // A null goal or one that is not an Item fails here without equipping
                    // anything.
                    Item item = c.CurrentNeedGoal as Item;
                    if (item == null)
                    {
                        return TaskResult.Failure;
                    }

                    SquadPosition squadPos = c.SquadPosition();
                    Uniform uniform = squadPos == null ? null : squadPos.Uniform;
                    if (uniform == null)
                    {
                        uniform = c.Mind.Profession.Uniform;
                    }

                    // The slot comes from the item's definition, and every item equipped there
                    // that the uniform ranks below the new one is unequipped first.
                    ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
                    List<Item> equippedItems = c.Body.EquippedItemsInSlot(itemDef.EquipSlot);
                    foreach (Item equippedItem in equippedItems)
                    {
                        if (uniform.IsItemBetter(c, item, equippedItem, itemDef.EquipSlot))
                        {
                            c.UnequipItem(equippedItem);
                        }
                    }

                    c.EquipItem(item);
                    // Clearing the goal makes the next LookForArmor check fail, so a fresh search
                    // runs on the following pass.
                    c.CurrentNeedGoal = null;
                    return TaskResult.Success;
                }));
        }
    }
}
