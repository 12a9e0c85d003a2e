/*
 * Behaviour-tree nodes that bring a character's held and worn items into line with a uniform. The
 * uniform is the squad position's if it has one, else the profession's. ForceEquipItems checks the
 * character's job and whether a uniform exists, then runs OutfitUniform. OutfitUniform first
 * strips items that break the uniform, then tries to fetch weapons, an ammo container and armour.
 * Fetching a weapon takes two steps that share state: LookForWeapon claims an item and stores it
 * in CurrentNeedGoal, and GetWeapon walks to it, picks it up and clears that goal.
 */
using GameLibrary;
using System.Linq;
using Game.BehaviorTree;
using System.Collections.Generic;

namespace Game.Behaviors
{
	/// <summary>
	/// Outfitting is gated: as a Sequence, OutfitUniform only runs when both conditions before it
	/// succeed.
	/// </summary>
	public sealed class ForceEquipItems : Sequence<Character>
	{
		/// <summary>
		/// The job check runs before the uniform check, so a busy character never reaches the
		/// uniform check or its side effect of dropping equipment.
		/// </summary>
		public ForceEquipItems()
		{
			AddNode(new Condition<Character>( HaveNothingImportantTodo ));
			AddNode(new Condition<Character>(HaveTheCorrectEquipment));
            AddNode(new OutfitUniform());
		}

		/// <summary>
		/// A null job counts as idle. Defend, attack and train orders also let outfitting go ahead;
		/// any other job makes this fail.
		/// </summary>
		private TaskResult HaveNothingImportantTodo( Character character, float elapsed )
		{
			if( character.Job == null || character.Job is DefendOrder || character.Job is AttackOrder || character.Job is TrainOrder )
				return TaskResult.Success;

			return TaskResult.Failure;
		}

		/// <summary>
		/// The result reflects only whether a uniform is available, not what is worn. Outside a
		/// squad, a profession without a uniform makes the character drop everything equipped and
		/// then fail. In a squad, success depends only on the squad position having a uniform.
		/// </summary>
		private TaskResult HaveTheCorrectEquipment( Character character, float elapsed )
		{
            SquadPosition squadPosition = character.SquadPosition();

            if (squadPosition == null)
            {
                if (character.Mind.Profession.Uniform != null)
                    return TaskResult.Success;

				character.DropEverythingEquipped();
				return TaskResult.Failure;
			}

            if (squadPosition.Uniform == null)
                return TaskResult.Failure;

            return TaskResult.Success;
		}
	}

    /// <summary>
    /// The Selector tries each step in turn. DropOverEquippedItems always returns Failure, so the
    /// weapon, ammo and armour steps run after it on the same pass.
    /// </summary>
    public sealed class OutfitUniform : Selector<Character>
    {
        /// <summary>
        /// Stripping comes first so later steps judge hands and body slots after wrong items are
        /// gone.
        /// </summary>
        public OutfitUniform()
        {
            AddNode(new DropOverEquippedItems());
            AddNode(new EquipWeapon());
            AddNode(new EquipAmmoContainer());
            AddNode(new EquipArmor());
        }
    }

    /// <summary>
    /// As a Selector, RefillAmmo only runs when outfitting fails, that is, when none of
    /// OutfitUniform's steps succeeds.
    /// </summary>
    public sealed class OutfitUniformAndRefillAmmo : Selector<Character>
    {
        public OutfitUniformAndRefillAmmo()
        {
            AddNode(new OutfitUniform());
            AddNode(new RefillAmmo());
        }
    }

    public sealed class DropOverEquippedItems : Sequence<Character>
    {
        public DropOverEquippedItems()
        {
            AddNode(new Action<Character>( CheckForInvalidItems ));
        }

        /// <summary>
        /// Runs three passes: held slots, worn slots, then the back slot, where ammo containers no
        /// weapon uses are removed. It never equips anything.
        /// </summary>
        private TaskResult CheckForInvalidItems( Character character, float elapsed )
        {
			SquadPosition squadPosition = character.SquadPosition();
			Uniform uniform = squadPosition == null ? null : squadPosition.Uniform;

			if( uniform == null )
				uniform = character.Mind.Profession.Uniform;

			ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            UniformSettings uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;

            // Check all the slots that hold items (hands and quivers) and drop off wrong ones.
			for( EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot )
            {
				// The uniform is never null here: when the squad position has none, the profession
				// uniform is used. The range LeftHand..RightHand relies on the held slots
				// being contiguous in the enum.
				string targetItemID = uniform.EquipmentSlots[(int)slot].mItemID;

				// ITEMID_NONE means the slot must be empty, so the whole slot is dropped rather
				// than item by item.
				if( targetItemID == ItemDef.ITEMID_NONE )
                    character.DropItem( slot );

                else if( (targetItemID != ItemDef.ITEMID_ANY) && (targetItemID != ItemDef.ITEMID_ANY2H) )
                {
					// A specific item ID is required: an item is dropped if its ID differs or if
					// the uniform's own match test rejects it.
					List<Item> existingItems = character.Body.HeldItemsInSlot( slot );

                    foreach( Item item in existingItems )
                    {
						if( item.ItemID != targetItemID )
							character.DropItem( item );

						if( !uniform.DoesItemMatchUniform( item, slot ) )
							character.DropItem( item );
                    }
                }
                else
                {
					// They can have any weapon in this slot. Only drop if it's not a weapon.
					List<Item> existingItems = character.Body.HeldItemsInSlot( slot );

					foreach( Item item in existingItems )
					{
                        // The ANY and ANY2H checks split on handedness. For example, a two-handed
                        // weapon in an ANY slot is dropped, and so is a one-handed weapon in an
                        // ANY2H slot.
                        if( (targetItemID == ItemDef.ITEMID_ANY) && (uniformSettings.Is2HWeapon(item.ItemID)) )
                            character.DropItem( item );
                        if ((targetItemID == ItemDef.ITEMID_ANY2H) && (!uniformSettings.Is2HWeapon(item.ItemID)))
                            character.DropItem( item );

                        // Even when any weapon is allowed, held items that are not weapons are
                        // dropped.
                        if( !uniformSettings.IsWeapon( item.ItemID ) )
							character.DropItem( item );

                        if (!uniform.DoesItemMatchUniform( item, slot ))
                            character.DropItem( item );
					}
				}
            }

            // Now, the same for equipped slots...
            for( EquipmentType slot = EquipmentType.Head; slot <= EquipmentType.Foot; ++slot )
			{
                // Worn slots have no two-handed variant. ITEMID_ANY here applies only the uniform
                // match test, and a specific ID drops mismatched items as above.
                string targetItemID = uniform.EquipmentSlots[(int)slot].mItemID;

                if( targetItemID == ItemDef.ITEMID_NONE )
                    character.UnequipItem( slot );

                else if( targetItemID != ItemDef.ITEMID_ANY )
                {
                    List<Item> existingItems = character.Body.EquippedItemsInSlot( slot );

                    foreach( Item item in existingItems )
                    {
                        if( item.ItemID != targetItemID )
                            character.UnequipItem( item );

                        if( !uniform.DoesItemMatchUniform( item, slot ) )
                            character.UnequipItem( item );
                    }
                }
                else
                {
					List<Item> existingItems = character.Body.EquippedItemsInSlot( slot );

                    foreach( Item item in existingItems )
                    {
                        if( !uniform.DoesItemMatchUniform( item, slot ) )
                            character.UnequipItem( item );
                    }
                }
            }

            // Now, unequip extra ammo containers

            List<Item> equippedItems = character.Body.EquippedItemsInSlot( EquipmentType.Back );

            // A back item stays only if some held weapon's ammo lists it among its valid
            // containers. For example, with both hands empty, unneeded stays true and the
            // container is unequipped.
            foreach( Item item in equippedItems )
            {
                bool unneeded = true;

				for( EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot )
                {
                    bool found = false;

					List<Item> equippedWeapons = character.Body.HeldItemsInSlot( slot );

					foreach( Item weapon in equippedWeapons )
					{
                        ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef( weapon.ItemID );

                        List<string> validItems = itemSettings.ContainersByAmmoItemID( itemDef.WeaponDef.AmmoItemID );

                        // Does a held weapon use this container for its ammo?
						if( (validItems != null) && (validItems.Contains( item.ItemID )) )
						{
                            unneeded = false;
                            found = true;
                            break;
                        }
					}

                    // found carries the inner break out to the hand loop, so scanning stops at the
                    // first weapon that uses this container.
                    if( found )
                        break;
                }

                if( unneeded )
					character.UnequipItem( item );
            }

            // Failure lets the enclosing Selector move on to equipping.
            return TaskResult.Failure;
        }
    }

    public sealed class EquipWeapon : Sequence<Character>
    {
        public EquipWeapon()
        {
            AddNode(new LookForWeapon());
            AddNode(new GetWeapon());
        }

        /// <summary>
        /// Success means a weapon is still wanted. That is the case when a hand can carry more, or
        /// when some held item in a slot with a set ID is not the uniform's best for that slot.
        /// Otherwise it fails.
        /// </summary>
        private TaskResult HaveADesiredWeapon( Character character, float elapsed )
        {
			// If the Character has a free hand we'll always grab something
            if (character.Body.CanCarry())
                return TaskResult.Success;

			SquadPosition squadPosition = character.SquadPosition();
			Uniform uniform = squadPosition == null ? null : squadPosition.Uniform;

			if( uniform == null )
				uniform = character.Mind.Profession.Uniform;

			for( EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot )
            {
				string targetItemID = uniform.EquipmentSlots[(int)slot].mItemID;

				if( (targetItemID != ItemDef.ITEMID_ANY) && (targetItemID != ItemDef.ITEMID_ANY2H) )
				{
					List<Item> items = character.Body.HeldItemsInSlot( slot );

					foreach( Item item in items )
					{
						if( uniform.IsBestItem( character, item, slot ) == false )
							return TaskResult.Success;
					}
				}
				else if( targetItemID != ItemDef.ITEMID_NONE )
				{
					List<Item> items = character.Body.HeldItemsInSlot( slot );

					foreach( Item item in items )
					{
						if( uniform.IsBestItem( character, item, slot ) == false )
							return TaskResult.Success;
					}
				}
			}

            return TaskResult.Failure;
        }
    }

    public sealed class LookForWeapon : Selector<Character>
    {
        public LookForWeapon()
        {
            // An item already claimed as a weapon goal skips the search, so a character in the
            // middle of fetching keeps its target.
            AddNode(new Condition<Character>(OnWeaponNeedGoalAlready));
            AddNode(new Action<Character>(FindAWeapon));
        }

        /// <summary>
        /// Succeeds only when the current need goal is an Item whose ID the uniform settings class
        /// as a weapon.
        /// </summary>
        private TaskResult OnWeaponNeedGoalAlready( Character character, float elapsed )
        {
            if( character.CurrentNeedGoal != null )
            {
                Item item = character.CurrentNeedGoal as Item;

                if( item != null )
                {
                    UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;

                    if( settings.IsWeapon( item.ItemID ) )
                        return TaskResult.Success;
                }
            }

            return TaskResult.Failure;
        }

        /// <summary>
        /// Scans the hands in order and returns at the first hand with a usable candidate, so at
        /// most one item is claimed per call. Missing hands are skipped.
        /// </summary>
        private TaskResult FindAWeapon(Character character, float elapsed)
        {
			SquadPosition squadPosition = character.SquadPosition();
			Uniform uniform = squadPosition == null ? null : squadPosition.Uniform;

			if( uniform == null )
				uniform = character.Mind.Profession.Uniform;

			for( EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot )
            {
				if( character.Body.IsHandMissing( slot ) )
					continue;

				Item item = uniform.FindItem( character, slot );

                if( item != null )
                {
					bool worseThanWhatWeHave = false;

                    List<Item> existingItems = character.Body.HeldItemsInSlot( slot );

                    foreach( Item existing in existingItems )
                    {
                        // One held item that the candidate does not beat is enough to reject it.
                        // An empty hand has no items to compare, so any candidate found passes
                        // this step.
                        if( !uniform.IsItemBetter( character, item, existing, slot ) )
                        {
                            worseThanWhatWeHave = true;
                        }
                    }

                    if( worseThanWhatWeHave )
						continue;

					// Do we have the skill to use it?
					ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef( item.ItemID );

                    // Grip ability must reach NATURAL for two-handed items, and otherwise only
                    // UNNATURAL.
                    float minimumSkill = GameConstants.BODYFUNCTIONLEVEL_UNNATURAL;

					if( itemDef.TwoHanded == true )
						minimumSkill = GameConstants.BODYFUNCTIONLEVEL_NATURAL;

					if( character.Body.AbilityLevel( BodyFunction.Grip ) >= minimumSkill )
					{
						// We found an item we can equip
						character.CurrentNeedGoal = item;
						// The item is claimed for this character and stored as the need goal,
						// which is what GetWeapon walks to and picks up.
						item.Claim( character );
						return TaskResult.Success;
					}
				}
            }

			// We don't have anything to equip and can't find anything
			return TaskResult.Failure;
        }
    }

    public sealed class GetWeapon : Sequence<Character>
    {
        public GetWeapon()
        {
            // The character must first reach the need goal; pickup only runs once pathing
            // succeeds.
            AddNode(new PathToNeedGoal());
            AddNode(new Action<Character>(PickupNeededWeapon));
        }

        /// <summary>
        /// Tries each hand whose slot accepts the goal's ID, either exactly or through ANY or
        /// ANY2H. If the slot names a material other than MATERIALID_NONE, the goal's material must
        /// match it. Held items that the goal beats are dropped, then the goal is picked up; the
        /// first successful pickup ends the loop.
        /// </summary>
        private TaskResult PickupNeededWeapon(Character character, float elapsed)
        {
            Item itemNeedGoal = character.CurrentNeedGoal as Item;

			SquadPosition squadPosition = character.SquadPosition();
			Uniform uniform = squadPosition == null ? null : squadPosition.Uniform;

			if( uniform == null )
				uniform = character.Mind.Profession.Uniform;

			bool pickedUpItem = false;

            for( EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot )
            {
				string targetItemID = uniform.EquipmentSlots[(int)slot].mItemID;
				string targetMaterialID = uniform.EquipmentSlots[(int)slot].mMaterialID;

                if( (itemNeedGoal.ItemID != targetItemID) && (targetItemID != ItemDef.ITEMID_ANY) &&
                   (targetItemID != ItemDef.ITEMID_ANY2H) )
                    continue;

                if( (targetMaterialID != MaterialProperty.MATERIALID_NONE) && (targetMaterialID != itemNeedGoal.MaterialID) )
                    continue;

                // Drop existing items in the slot that are worse than the new one
				List<Item> existingItems = character.Body.HeldItemsInSlot( slot );

                foreach( Item item in existingItems )
                {
					if( uniform.IsItemBetter( character, itemNeedGoal, item, slot ) )
						character.DropItem( item );
				}

                // Equip our new item
                if( character.PickupItem( itemNeedGoal, slot ) )
                {
                    pickedUpItem = true;
                    break;
			    }
            }

		    // If no hand took it, the claim is released, but only while this character still holds
		    // the claim.
		    if( pickedUpItem == false )
		    {
                // Throw the item back
				if( itemNeedGoal.ClaimedBy == character )
					itemNeedGoal.Abandon();
            }

			// The goal is cleared whether or not the pickup worked, so the next pass searches
			// afresh.
			character.CurrentNeedGoal = null;

			// Failure lets OutfitUniform's Selector go on to the ammo and armour steps on the same
			// pass.
			return TaskResult.Failure;
        }
    }

    public sealed class EquipAmmoContainer : Sequence<Character>
    {
        public EquipAmmoContainer()
        {
            // The condition comes first, so no search for a container starts unless a held weapon
            // needs one. The last node, GetArmor, fetches what the search found.
            AddNode(new Condition<Character>(RequiresAmmo));
            AddNode(new LookForAmmoContainer());
            AddNode(new GetArmor());
        }

		/// <summary>
		/// Anything already on the back makes this fail, whatever it is. Otherwise it succeeds as
		/// soon as a held item's ammo has a container list. Empty hands fall through to Failure.
		/// </summary>
		private TaskResult RequiresAmmo( Character character, float elapsed )
		{
			// If we are already wearing a container then we're good

			List<Item> backItems = character.Body.EquippedItemsInSlot( EquipmentType.Back );

			if( backItems.Count > 0 )
				return TaskResult.Failure;

			ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;

			for( EquipmentType slot = EquipmentType.LeftHand; slot <= EquipmentType.RightHand; ++slot )
            {
                List<Item> heldItems = character.Body.HeldItemsInSlot( slot );

                foreach( Item item in heldItems )
                {
                    ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef( item.ItemID );

                    List<string> validItems = itemSettings.ContainersByAmmoItemID( itemDef.WeaponDef.AmmoItemID );

                    // If there is a list of valid item IDs we need to satisfy
                    if( validItems != null )
                        return TaskResult.Success;
                }
            }

            return TaskResult.Failure;
        }
    }
}
