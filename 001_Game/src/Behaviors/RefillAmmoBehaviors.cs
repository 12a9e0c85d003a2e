/*
 * Builds behavior-tree nodes that keep an ammo container worn on the Back slot stocked with ammo
 * the character's uniform prefers. RefillAmmo and RefillAmmoIfEmpty put checks of the worn
 * container ahead of the shared LookForAmmo and GetAmmo nodes. The first refills whenever a
 * container has an open slot or its stored ammo is not the uniform's best; the second starts only
 * when the character is retreating to refill or a container with room is empty, then checks again
 * and may pick out more ammo. LookForAmmo chooses ammo for a held weapon, stores it in
 * CurrentNeedGoal and claims it; GetAmmo paths there, fills and clears the goal.
 */
using System.Collections.Generic;
using Game.BehaviorTree;
using GameLibrary;

namespace Game.Behaviors
{
    public sealed class RefillAmmo : Sequence<Character>
    {
        public RefillAmmo()
        {
            // Any ammo container on the Back slot with an open slot triggers a refill at once; a
            // container without one does so only when the uniform does not rank its first stored
            // item as the best ammo.
            AddNode(new Condition<Character>((c, dt) => 
            {
                ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                List<Item> ammoBeltItems = c.Body.EquippedItemsInSlot(GameLibrary.EquipmentType.Back);
                foreach (Item item in ammoBeltItems)
                {
                    if (itemSettings.IsAmmoContainer(item.ItemID))
                    {
                        StorageContainer container = item as StorageContainer;
                        if (container.HasOpenSlot())
                        {
                            return TaskResult.Success;
                        }

                        // The first contained resource stands for the whole contents when judging
                        // whether the ammo is the best.
                        Item containedItem = container.ContainedResources[0];
                        SquadPosition squadPos = c.SquadPosition();
                        Uniform uniform = squadPos == null ? null : squadPos.Uniform;
                        if (uniform == null)
                        {
                            uniform = c.Mind.Profession.Uniform;
                        }
                        // With no uniform the ammo can't be judged, so this container does not
                        // trigger a refill and the loop moves on.
                        if (uniform != null 
                            && !uniform.IsBestAmmo(c, containedItem.ItemID, containedItem.MaterialID))
                        {
                            return TaskResult.Success;
                        }
                    }
                }

                return TaskResult.Failure;
            }));

            AddNode(new LookForAmmo());
            AddNode(new GetAmmo());
        }
    }

    public sealed class RefillAmmoIfEmpty : Sequence<Character>
    {
        public RefillAmmoIfEmpty()
        {
            AddNode(new Condition<Character>((c, dt) => 
            {
                if (c.IsRetreatingToRefillAmmo())
                {
                    //Don't need to check otherwise, retreating to retrieve ammo
                    return TaskResult.Success;
                }

                ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                List<Item> ammoBeltItems = c.Body.EquippedItemsInSlot(GameLibrary.EquipmentType.Back);
                foreach (Item item in ammoBeltItems)
                {
                    if (itemSettings.IsAmmoContainer(item.ItemID))
                    {
                        StorageContainer container = item as StorageContainer;
                        // Containers without an open slot are skipped; only one with room and zero
                        // contained resources counts as empty.
                        if (!container.HasOpenSlot())
                        {
                            continue;
                        }

                        if (container.ContainedResources.Count == 0)
                        {
                            return TaskResult.Success;
                        }
                    }
                }

                return TaskResult.Failure;
            }));

            AddNode(new LookForAmmo());
            AddNode(new GetAmmo());
            // After one trip, repeats RefillAmmo's test, so the trailing LookForAmmo only runs
            // when there is still room or the stored ammo is not the best.
            AddNode(new Condition<Character>((c, dt) =>
            {
                ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                List<Item> ammoBeltItems = c.Body.EquippedItemsInSlot(GameLibrary.EquipmentType.Back);
                foreach (Item item in ammoBeltItems)
                {
                    if (itemSettings.IsAmmoContainer(item.ItemID))
                    {
                        StorageContainer container = item as StorageContainer;
                        if (container.HasOpenSlot())
                        {
                            return TaskResult.Success;
                        }

                        Item containedItem = container.ContainedResources[0];

                        SquadPosition squadPos = c.SquadPosition();
                        Uniform uniform = squadPos == null ? null : squadPos.Uniform;
                        if (uniform == null)
                        {
                            uniform = c.Mind.Profession.Uniform;
                        }
                        if (uniform != null
                            && !uniform.IsBestAmmo(c, containedItem.ItemID, containedItem.MaterialID))
                        {
                            return TaskResult.Success;
                        }
                    }
                }

                return TaskResult.Failure;
            }));
            // The sequence ends once this next goal is chosen and claimed; no GetAmmo follows it
            // here.
            AddNode(new LookForAmmo());
        }
    }

    public sealed class LookForAmmo : Selector<Character>
    {
        public LookForAmmo()
        {
            // Succeeds when the goal is an Item whose ID equals the ammo item ID of some weapon
            // held in the hand slots, so an ammo goal already set is kept.
            AddNode(new Condition<Character>((c, dt) =>
            {
                if (c.CurrentNeedGoal != null)
                {
                    Item neededItem = c.CurrentNeedGoal as Item;
                    if (neededItem != null)
                    {
                        for (EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot)
                        {
                            List<Item> equippedItems = c.Body.HeldItemsInSlot(slot);
                            foreach (Item equippedItem in equippedItems)
                            {
                                ItemDef def = GnomanEmpire.Instance.GameDefs.ItemDef(equippedItem.ItemID);
                                if (def.WeaponDef.AmmoItemID == neededItem.ItemID)
                                {
                                    return TaskResult.Success;
                                }
                            }
                        }
                    }
                }

                return TaskResult.Failure;
            }));

            AddNode(new Action<Character>((c, dt) =>
                {
                    // An empty material means no preference; it is replaced by the material of the
                    // first item in the first ammo container worn on the Back slot.
                    string material = "";
                    StorageContainer ammoBox = null;
                    ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;

                    //First thing we have to do is check our ammo bag, 
                    //and make sure if we have something in there that  
                    //we use the same material.
                    List<Item> ammoBeltItems = c.Body.EquippedItemsInSlot(GameLibrary.EquipmentType.Back);
                    foreach (Item item in ammoBeltItems)
                    {
                        if (itemSettings.IsAmmoContainer(item.ItemID))
                        {
                            ammoBox = item as StorageContainer;
                            if (ammoBox.ContainedResources.Count > 0)
                            {
                                material = ammoBox.ContainedResources[0].MaterialID;
                            }
                            // Only the first ammo container is used, and material becomes
                            // non-empty only when ammoBox was found, which the regrouping below
                            // relies on.
                            break;
                        }
                    }

                    SquadPosition squadPos = c.SquadPosition();
                    Uniform uniform = squadPos == null ? null : squadPos.Uniform;
                    if (uniform == null)
                    {
                        uniform = c.Mind.Profession.Uniform;
                    }

                    for (EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot)
                    {
                        List<Item> equippedItems = c.Body.HeldItemsInSlot(slot);
                        foreach (Item item in equippedItems)
                        {
                            ItemDef def = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
                            if (def.WeaponDef.AmmoItemID == "0")
                            {
                                continue;
                            }

                            // With no uniform no ammo is searched, so the loop runs on to Failure.
                            Item ammoItem = uniform == null ? null : uniform.FindAmmo(c, def.WeaponDef.AmmoItemID, material);
                            if (ammoItem != null)
                            {
                                //If we match scenario with ammo container at all, check if they match.
                                if (material != "")
                                {
                                    if (ammoItem.MaterialID != material)
                                    {
                                        //If they don't match what's in our bag, let's do an issue resolve!
                                        //We need to store the excess ammo somewhere.
                                        List<Item> items = new List<Item>();
                                        foreach (Item containedItem in ammoBox.ContainedResources)
                                        {
                                            items.Add(containedItem);
                                        }

                                        // The first item seeds a new pile spawned at the
                                        // character's position and added to the fortress; each
                                        // remaining item is abandoned, removed and added to that
                                        // same pile. Example: a bag holding 3 items yields one
                                        // pile of all 3.
                                        items[0].Abandon();
                                        ammoBox.RemoveItem(items[0]);
                                        ResourcePile resource = new ResourcePile(c.Position, items[0]);
                                        GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(resource);
                                        GnomanEmpire.Instance.Fortress.AddItem(resource);
                                        for (int i = 1; i < items.Count; ++i)
                                        {
                                            items[i].Abandon();
                                            ammoBox.RemoveItem(items[i]);
                                            resource.AddItem(items[i]);
                                        }
                                    }
                                }
                                // The new ammo becomes the goal even after the bag is emptied, so
                                // GetAmmo fills with the new material.
                                c.CurrentNeedGoal = ammoItem;
                                ammoItem.Claim(c);
                                return TaskResult.Success;
                            }
                        }
                    }
                    return TaskResult.Failure;
                }));
        }
    }

    public sealed class GetAmmo : Sequence<Character>
    {
        public GetAmmo()
        {
            AddNode(new PathToNeedGoal());
            AddNode(new Action<Character>((c, dt) =>
                {
                    Item ammoItem = c.CurrentNeedGoal as Item;
                    // Always returns Success once reached, and clearing the goal makes the next
                    // LookForAmmo check fail so it searches again.
                    c.FillAmmo(ammoItem);
                    c.CurrentNeedGoal = null;
                    return TaskResult.Success;
                }));
        }
    }
}
