/*
 * Models anything that can strike: a natural weapon, an equipped item, a character's own body or a
 * trap, each giving a size, a material ID and a weapon definition. Damage values are products of
 * size, material strength, definition modifiers and an item quality factor. Attack choice filters
 * the definition's moves by squared distance, ammo and skill, then makes a weighted random pick.
 * Two cooldowns control pacing: Attack, Defend and DelayAttack add time, Update counts it down,
 * and CanAttack and CanDefend allow action at zero or below. Serialize and the BinaryReader
 * constructor use the same field order, and the item is resolved later in OnSerializationComplete.
 */
namespace Game
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using GameLibrary;
    using Microsoft.Xna.Framework;

    public sealed class Weapon
    {
        /// <summary>
        /// Fallback name, used only when no item is attached.
        /// </summary>
        string name;
        float size;
        string materialID;
        /// <summary>
        /// Set only by the reading constructor; holds the item's entity ID until
        /// OnSerializationComplete resolves it.
        /// </summary>
        uint itemEntityID;
        WeaponDef weaponDef;
        Item item;
        /// <summary>
        /// Counted down by Update; attacking is allowed once it is zero or below.
        /// </summary>
        float attackCooldown;
        float defendCooldown;

        /// <summary>
        /// Natural weapons have no item, so their quality factor is 1 and projectile damage cannot
        /// be computed for them.
        /// </summary>
        public Weapon(NaturalWeaponDef naturalWeapon)
        {
            name = naturalWeapon.Name;
            size = naturalWeapon.Size;
            materialID = naturalWeapon.MaterialID;
            weaponDef = naturalWeapon.WeaponDef;
            item = null;

            attackCooldown = 0;
            defendCooldown = 0;
        }

        /// <summary>
        /// Size and definition come from the item's definition, while the name is read live from
        /// the item through Name.
        /// </summary>
        public Weapon(Item item)
        {
            name = item.Name();
            var itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
            size = itemDef.WeaponSize;
            materialID = item.MaterialID;
            weaponDef = itemDef.WeaponDef;
            this.item = item;

            attackCooldown = 0;
            defendCooldown = 0;
        }

        public Weapon(Character character)
        {
            // A uniquely named character keeps its name; otherwise the name is put into a pooled
            // format string.
            name = character.HasUniqueName() ? character.Name() : string.Format(A.StringPool.GetString(49950), character.Name());
            size = character.RaceDef.Size;
            // The material is taken from the upper body section, and the definition is the shared
            // ground weapon definition.
            materialID = character.Body.BodySections[(int)BodyPartType.GnomeUpperBody].MaterialID;
            weaponDef = NaturalWeaponDef.GroundWeapon.WeaponDef;
            item = null;

            attackCooldown = 0;
            defendCooldown = 0;
        }

        public Weapon(Trap trap)
        {
            name = trap.Name();
            var trapDef = GnomanEmpire.Instance.GameDefs.TrapDefFromMechanismID(trap.MechanismID);
            size = trapDef.WeaponSize;
            materialID = trap.MaterialID;
            weaponDef = trapDef.WeaponDef;
            item = null;

            attackCooldown = 0;
            defendCooldown = 0;
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them, converting the material ID according to
        /// the save version being loaded. The item itself is not resolved here; only its entity ID
        /// is stored.
        /// </summary>
        public Weapon(BinaryReader reader)
        {
            name = reader.ReadString();
            size = reader.ReadSingle();
            if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID)
                materialID = Map.ConvertMaterialID(reader.ReadInt32());
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs)
                materialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 80U)
                materialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
            else
                materialID = reader.ReadString();
            itemEntityID = reader.ReadUInt32();
            // The definition is read from the stream, not looked up, so the save keeps its own
            // copy until UpdateLegacyWeaponDef replaces it.
            weaponDef = new WeaponDef(reader, GnomanEmpire.Instance.LoadingSaveVersion);
            attackCooldown = reader.ReadSingle();
            // Saves older than version 102 did not store a defend cooldown, so it starts at 0.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 102U)
                defendCooldown = reader.ReadSingle();
            else
                defendCooldown = 0;
        }

        public string Name
        {
            get
            {
                return item != null ? item.Name() : name;
            }
        }

        public string MaterialID
        {
            get
            {
                return materialID;
            }
            set
            {
                materialID = value;
            }
        }

        public Item Item
        {
            get
            {
                return item;
            }
        }

        public WeaponDef WeaponDef
        {
            get
            {
                return weaponDef;
            }
        }

        public AttackDef[] AttackMoves
        {
            get
            {
                return weaponDef.AttackMoves;
            }
        }

        public DefendDef[] DefendMoves
        {
            get
            {
                return weaponDef.DefendMoves;
            }
        }

        /// <summary>
        /// For saves older than version 99 that have an item, replaces the stored definition with
        /// the item's current definition.
        /// </summary>
        void UpdateLegacyWeaponDef()
        {
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 99U || item == null)
                return;
            var itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
            weaponDef = itemDef.WeaponDef;
        }

        /// <summary>
        /// Must run after all entities are loaded, since it looks up the stored entity ID. If the
        /// lookup does not yield an Item, item stays null.
        /// </summary>
        public void OnSerializationComplete()
        {
            var entityManager = GnomanEmpire.Instance.EntityManager;
            item = entityManager.Entity(itemEntityID) as Item;
            // For saves before version 88, a slingshot's first defend move is given these defend
            // types before the legacy definition update runs.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 88U && item != null &&
                item.ItemID == ItemID.Slingshot.ToString())
            {
                weaponDef.DefendMoves[0].DefendTypes =
                    new AttackType[] { AttackType.Swing, AttackType.Swing, AttackType.Thrust };
            }
            UpdateLegacyWeaponDef();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(name);
            writer.Write(size);
            writer.Write(materialID);
            // uint.MaxValue marks "no item" in the stream.
            if (item == null)
                writer.Write(uint.MaxValue);
            else
                writer.Write(item.ID);
            weaponDef.Serialize(writer);
            writer.Write(attackCooldown);
            writer.Write(defendCooldown);
        }

        public float CalculatePhysicalDamage(DamageType damageType, float velocity)
        {
            // Each case multiplies size, material strength, velocity modifier, velocity and
            // quality, plus a material and a definition modifier for the damage type. Example for
            // Pierce: size 2, strength 3, velocity modifier 1, velocity 0.5, pierce modifier 1,
            // point 2, Fine quality 1.2 gives 7.2.
            var materialProperty = GnomanEmpire.Instance.GameDefs.MaterialDef(materialID);
            switch (damageType)
            {
                case DamageType.Pierce:
                    return size * materialProperty.Strength * weaponDef.VelocityModifier * velocity * materialProperty.PierceModifier * weaponDef.Point * QualityModifier();
                case DamageType.Slash:
                    return size * materialProperty.Strength * weaponDef.VelocityModifier * velocity * materialProperty.SlashModifier * weaponDef.Edge * QualityModifier();

                case DamageType.Blunt:
                    return size * materialProperty.Strength * weaponDef.VelocityModifier * velocity * materialProperty.BluntModifier * weaponDef.BluntModifier * QualityModifier();
                default:
                    // Damage types without a case get no material or definition modifier.
                    return size * materialProperty.Strength * weaponDef.VelocityModifier * velocity * QualityModifier();
            }
        }

        public float CalculateProjectileDamage(AmmoDef ammoDef, DamageType damageType)
        {
            // Requires item to be set. Returns 0 if the item is unclaimed, nothing is equipped on
            // the back, or the back item is not a container holding resources.
            var claimedBy = item.ClaimedBy;
            if (claimedBy == null)
                return 0;
            var backItems = claimedBy.Body.EquippedItemsInSlot(EquipmentType.Back);
            if (backItems.Count == 0)
                return 0;
            // Only the first back item and its first contained resource count as ammo.
            var storageContainer = backItems[0] as StorageContainer;
            if (storageContainer == null || storageContainer.ContainedResources.Count == 0)
                return 0;
            var gameDefs = GnomanEmpire.Instance.GameDefs;
            var containedResource = storageContainer.ContainedResources[0];
            var ammoMaterial = gameDefs.MaterialDef(containedResource.MaterialID);
            var weaponMaterial = gameDefs.MaterialDef(materialID);
            var strength = weaponMaterial.Strength;
            // Ammo strength adds to weapon strength unless the ammo material is Air.
            if (ammoMaterial.Type != MaterialType.Air)
                strength += ammoMaterial.Strength;
            switch (damageType)
            {
                case DamageType.Pierce:
                    return ammoDef.WeaponSize * strength * weaponDef.ProjectileModifier * ammoDef.VelocityModifier * weaponMaterial.PierceModifier * ammoDef.Point * QualityModifier();
                case DamageType.Slash:
                    return ammoDef.WeaponSize * strength * weaponDef.ProjectileModifier * ammoDef.VelocityModifier * weaponMaterial.SlashModifier * ammoDef.Edge * QualityModifier();
                case DamageType.Blunt:
                    return ammoDef.WeaponSize * strength * weaponDef.ProjectileModifier * ammoDef.VelocityModifier * weaponMaterial.BluntModifier * ammoDef.BluntModifier * QualityModifier();
                default:
                    // The default case uses weapon strength alone, ignoring the ammo bonus.
                    return ammoDef.WeaponSize * weaponMaterial.Strength * weaponDef.ProjectileModifier * ammoDef.VelocityModifier * QualityModifier();
            }
        }

        float QualityModifier()
        {
            // Weapons without an item use 1; item qualities range from 0.9 (Poor) to 1.5
            // (Masterful).
            if (item == null)
                return 1f;
            switch (item.Quality)
            {
                case ItemQuality.Poor:
                    return 0.9f;
                case ItemQuality.Average:
                    return 1.05f;
                case ItemQuality.Fine:
                    return 1.2f;
                case ItemQuality.Superior:
                    return 1.35f;
                case ItemQuality.Masterful:
                    return 1.5f;
                default:
                    return 1f;
            }
        }

        public void Update(float dt)
        {
            // Cooldowns are only reduced while positive, and a large dt can push them below zero.
            // A later Attack adds onto that negative value; for example, 0.1 minus dt 0.3 gives
            // -0.2, and an AttackTime of 1.0 then leaves 0.8.
            if (attackCooldown > 0)
                attackCooldown -= dt;
            if (defendCooldown <= 0)
                return;
            defendCooldown -= dt;
        }

        public bool CanAttack()
        {
            return attackCooldown <= 0;
        }

        public bool CanDefend()
        {
            // Even with no defend cooldown, a weapon with no defend moves cannot defend.
            if (defendCooldown <= 0)
                return weaponDef.DefendMoves.Length > 0;
            return false;
        }

        public void Attack(AttackDef attackDef)
        {
            attackCooldown += attackDef.AttackTime;
        }

        public void Defend(DefendDef defendDef, float modifier = 1f)
        {
            defendCooldown += defendDef.DefendTime;
            // Defending also postpones the next attack by the move's AttackDelay times the
            // modifier.
            DelayAttack(defendDef.AttackDelay * modifier);
        }

        public void DelayAttack(float delay)
        {
            attackCooldown += delay;
        }

        /// <summary>
        /// AttackRange.X and .Y are compared with a squared distance, so they are squared bounds.
        /// Sharpshooter raises only positive maximums by 10%; for example, 100 becomes 110, about
        /// 4.9% more actual distance.
        /// </summary>
        public bool WithinRange(float distanceSquared, Character character)
        {
            var squadPosition = character.SquadPosition();
            foreach (var attackMove in weaponDef.AttackMoves)
            {
                var maxRange = attackMove.AttackRange.Y;
                if (squadPosition != null && squadPosition.Perk == SquadPositionPerk.Sharpshooter && maxRange > 0)
                    maxRange *= 1.1f;
                if (attackMove.AttackRange.X <= distanceSquared && maxRange >= distanceSquared && (!attackMove.RequiresAmmo || character.Body.HasAmmo(this)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ignores minimum range and skill, and returns 0 when no move is usable.
        /// </summary>
        public float MaxRange(Character character)
        {
            var maxRange = 0f;
            var squadPosition = character.SquadPosition();
            foreach (var attackMove in weaponDef.AttackMoves)
            {
                var range = attackMove.AttackRange.Y;
                if (squadPosition != null && squadPosition.Perk == SquadPositionPerk.Sharpshooter && range > 0)
                    range *= 1.1f;
                if (range > maxRange && (!attackMove.RequiresAmmo || character.Body.HasAmmo(this)))
                    maxRange = range;
            }
            return maxRange;
        }

        /// <summary>
        /// Also requires the character's skill in the weapon's skill to reach each move's minimum.
        /// An empty list makes WeightedRandomAttack return null.
        /// </summary>
        public AttackDef RandomAttackInRange(float distanceSquared, Random rand, Character character)
        {
            var squadPosition = character.SquadPosition();
            var attackDefList = new List<AttackDef>();
            foreach (var attackMove in weaponDef.AttackMoves)
            {
                var maxRange = attackMove.AttackRange.Y;
                if (squadPosition != null && squadPosition.Perk == SquadPositionPerk.Sharpshooter && maxRange > 0)
                    maxRange *= 1.1f;
                if (attackMove.AttackRange.X <= distanceSquared && maxRange >= distanceSquared && (character.SkillLevel(weaponDef.Skill) >= attackMove.MinimumSkillLevel && (!attackMove.RequiresAmmo || character.Body.HasAmmo(this))))
                    attackDefList.Add(attackMove);
            }
            return WeightedRandomAttack(rand, attackDefList);
        }

        public AttackDef BestAttackInRange(float distanceSquared, Random rand, Character character, BodySection sectionHit)
        {
            var squadPosition = character.SquadPosition();
            // Armour on the hit section overrides the body part's material when choosing a
            // targeted move.
            var materialProperty = sectionHit.BodyPart.MaterialProperty;
            if (sectionHit.EquippedItem != null)
                materialProperty = GnomanEmpire.Instance.GameDefs.MaterialDef(sectionHit.EquippedItem.MaterialID);
            var attackDefList = new List<AttackDef>();
            foreach (var targetedAttackMove in weaponDef.TargetedAttackMoves)
            {
                if (targetedAttackMove.TargetedMaterials.Contains(materialProperty.Type))
                {
                    var maxRange = targetedAttackMove.AttackDef.AttackRange.Y;
                    if (squadPosition != null && squadPosition.Perk == SquadPositionPerk.Sharpshooter && maxRange > 0)
                        maxRange *= 1.1f;
                    if (targetedAttackMove.AttackDef.AttackRange.X <= distanceSquared && maxRange >= distanceSquared && (!targetedAttackMove.AttackDef.RequiresAmmo || character.Body.HasAmmo(this)) && character.SkillLevel(weaponDef.Skill) >= targetedAttackMove.AttackDef.MinimumSkillLevel)
                        attackDefList.Add(targetedAttackMove.AttackDef);
                }
            }
            // With no targeted move matching the material, range, ammo and skill, it falls back to
            // any move in range.
            if (attackDefList.Count == 0)
                return RandomAttackInRange(distanceSquared, rand, character);
            return WeightedRandomAttack(rand, attackDefList);
        }

        /// <summary>
        /// Rolls in [0, total weight) and returns the first move whose running weight exceeds the
        /// roll. Example: weights 1 and 3 give a total of 4, and a roll of 2.5 passes 1 but not 4,
        /// so the second move is picked. An empty list or all-zero weights return null.
        /// </summary>
        AttackDef WeightedRandomAttack(Random rand, List<AttackDef> attacks)
        {
            var totalWeight = 0.0f;
            foreach (var attackDef in attacks)
                totalWeight += attackDef.Weight;
            var roll = (float)rand.NextDouble() * totalWeight;
            var cumulativeWeight = 0.0f;
            foreach (var attackDef in attacks)
            {
                cumulativeWeight += attackDef.Weight;
                if (roll < cumulativeWeight)
                    return attackDef;
            }
            return null;
        }
    }
}
