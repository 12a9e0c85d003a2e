using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;

namespace Game
{
    public sealed partial class Body
    {
        /// <summary>
        /// Writes the body in a fixed field order. The loader must read the fields in exactly this
        /// order, so any field added, removed or moved here needs a matching change on the reading
        /// side.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            // A missing owner is written as ID 0. After loading, the owner is looked up again by
            // ID and is left null when no entity matches.
            if (this.c301fac00bbd803970730a371afadaf50 == null)
            {
                writer.Write(0u);
            }
            else
            {
                writer.Write(this.c301fac00bbd803970730a371afadaf50.ID);
            }
            // No count is written before the sections. The reader must already know how many
            // sections to read.
            using (List<BodySection>.Enumerator enumerator = this.cac03aa90f53610a0cd237416d260765e.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection p = enumerator.Current;
                    p.Serialize(writer);
                }
            }
            writer.Write(this.cb5f8004d9dc9455cd7edfba04e1a0a03);
            writer.Write(this.c59de42c118eb08eff9dd89437ce92805.R);
            writer.Write(this.c59de42c118eb08eff9dd89437ce92805.G);
            writer.Write(this.c59de42c118eb08eff9dd89437ce92805.B);
            writer.Write(this.c59de42c118eb08eff9dd89437ce92805.A);
            writer.Write(this.c6657c78afd3f1465b93e490e3a7fde12.R);
            writer.Write(this.c6657c78afd3f1465b93e490e3a7fde12.G);
            writer.Write(this.c6657c78afd3f1465b93e490e3a7fde12.B);
            writer.Write(this.c6657c78afd3f1465b93e490e3a7fde12.A);
            writer.Write(this.c4b7ea14c2cbadfcc4716664ae380a6b2);
            writer.Write(this.cbb5566a5c8f321bc77c9e5950a623939.Count);
            // Only the values are written here, not the keys. Each value writes its own data.
            using (Dictionary<HealthStatusAilment, HealthStatusEffect>.Enumerator enumerator2 = this.cbb5566a5c8f321bc77c9e5950a623939.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    KeyValuePair<HealthStatusAilment, HealthStatusEffect> keyValuePair = enumerator2.Current;
                    keyValuePair.Value.Serialize(writer);
                }
            }
            // These scalars are read back in this same sequence, so their order is part of the
            // format.
            writer.Write(this.cd65dc5c565821905fa71a3b3d2eebdf1);
            writer.Write(this.ca1e33315182933f3194afd5d29fb631e);
            writer.Write(this.c8fa8913513d94f207ace9bf2e86cf7ed);
            writer.Write(this.ce6cfcaee05c6d4eebdce1b0a5f816eb0);
            writer.Write(this.cf12cf88e21e433dfc8f09ec081008f22);
            writer.Write(this.c032306fef4e639b62234bf8f8a40355b);
            writer.Write(this.c6b8412cc4f785b0d02586a742ff973cf);
            writer.Write(this.c1ecf13ebd96b261d0f50c1a3d4bf7135);
            writer.Write(this.c2119c176216712e1226d3594c733cc9f);
            writer.Write(this.c5c4d09efe023a3670f257a110c58173e.Count);
            // Each entry is written as its key cast to int, then its value. The count written
            // above tells the reader how many pairs follow.
            foreach (KeyValuePair<BodyFunction, int> keyValuePair2 in this.c5c4d09efe023a3670f257a110c58173e)
            {
                writer.Write((int)keyValuePair2.Key);
                writer.Write(keyValuePair2.Value);
            }
            writer.Write(this.ce5a32c7e2235917691fb15c69d500cfb.Count);
            foreach (KeyValuePair<BodyFunction, int> keyValuePair3 in this.ce5a32c7e2235917691fb15c69d500cfb)
            {
                writer.Write((int)keyValuePair3.Key);
                writer.Write(keyValuePair3.Value);
            }
            writer.Write(this.c38323ffa44de75c66e0ba7a6169fb583.Count);
            using (Dictionary<BodyFunction, bool>.Enumerator enumerator3 = this.c38323ffa44de75c66e0ba7a6169fb583.GetEnumerator())
            {
                while (enumerator3.MoveNext())
                {
                    KeyValuePair<BodyFunction, bool> keyValuePair4 = enumerator3.Current;
                    writer.Write((int)keyValuePair4.Key);
                    writer.Write(keyValuePair4.Value);
                }
            }
            writer.Write(this.cc7eca5a3b59334de1e362b1851013eac.Count);
            using (Dictionary<BodyFunction, bool>.Enumerator enumerator4 = this.cc7eca5a3b59334de1e362b1851013eac.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    KeyValuePair<BodyFunction, bool> keyValuePair5 = enumerator4.Current;
                    writer.Write((int)keyValuePair5.Key);
                    writer.Write(keyValuePair5.Value);
                }
            }
            // Carried items are stored by entity ID only. OnSerializationComplete turns the IDs
            // back into items once every entity is loaded.
            writer.Write(this.cfe739722d5bbf163ea6dc5df1b69accc.Count);
            using (List<Item>.Enumerator enumerator5 = this.cfe739722d5bbf163ea6dc5df1b69accc.GetEnumerator())
            {
                while (enumerator5.MoveNext())
                {
                    Item onHand = enumerator5.Current;
                    writer.Write(onHand.ID);
                }
            }
            // Weapons are written in full rather than by ID, because each weapon has its own
            // state.
            writer.Write(this.ca771428ebdf1bae39bffcf00e3a20e30.Count);
            using (List<Weapon>.Enumerator enumerator6 = this.ca771428ebdf1bae39bffcf00e3a20e30.GetEnumerator())
            {
                while (enumerator6.MoveNext())
                {
                    Weapon weapon = enumerator6.Current;
                    weapon.Serialize(writer);
                }
            }
            writer.Write(this.cf6bf9b410e91c22ae69da89b7782000a.Count);
            using (List<Item>.Enumerator enumerator7 = this.cf6bf9b410e91c22ae69da89b7782000a.GetEnumerator())
            {
                while (enumerator7.MoveNext())
                {
                    Item equip = enumerator7.Current;
                    writer.Write(equip.ID);
                }
            }
            writer.Write(this.cc9f324d66b0eba67cc9683004c83fdbe.Count);
            using (List<Item>.Enumerator enumerator8 = this.cc9f324d66b0eba67cc9683004c83fdbe.GetEnumerator())
            {
                while (enumerator8.MoveNext())
                {
                    Item piercing = enumerator8.Current;
                    writer.Write(piercing.ID);
                }
            }
            writer.Write(this.c12bf0ab4a94bf7ee26bdde253cf8bb2b.Count);
            using (List<float>.Enumerator enumerator9 = this.c12bf0ab4a94bf7ee26bdde253cf8bb2b.GetEnumerator())
            {
                while (enumerator9.MoveNext())
                {
                    float num1 = enumerator9.Current;
                    writer.Write(num1);
                }
            }
            writer.Write(this.ce0713b9a150d71be2238dd015badef00);
            writer.Write(this.c03802696d8faae44e7719d5122fa5f8d);
            writer.Write(this.c3ce7bc27b05330616a1b42f5cc9ef8ae);
            writer.Write(this.cfde58deb0f3c590efe227d33a377770f);
            writer.Write(this.cb41b1408a1981b62b0133b210b18fc46);
            // No count is written for the equipment slots. The reader must know the slot count
            // from elsewhere. An empty slot is written as ID 0.
            using (Dictionary<EquipmentType, Item>.Enumerator enumerator10 = this.c9e4aa78d070cbd0912c4e2fff8ccca14.GetEnumerator())
            {
                while (enumerator10.MoveNext())
                {
                    KeyValuePair<EquipmentType, Item> item = enumerator10.Current;
                    writer.Write((int)item.Key);
                    if (item.Value == null)
                    {
                        writer.Write(0u);
                    }
                    else
                    {
                        writer.Write(item.Value.ID);
                    }
                }
            }
            writer.Write(this.c4a5fbe10c34637e68e6786c8239146f2);
            writer.Write(this.c53f966b011099ec8d1bb2ee65d1b2631);
        }

        /// <summary>
        /// Runs after all entities are loaded, and links the stored IDs back to live objects. It
        /// nulls each ID list once it is used, so a second call would hit a null list.
        /// </summary>
        public void OnSerializationComplete()
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            this.c301fac00bbd803970730a371afadaf50 = (entityManager.Entity(this.c6cdafc6cbbcfc11739052dcbf04a9e23) as Character);
            // An ID that does not resolve to an Item is skipped without notice. The item list can
            // therefore come back shorter than the list that was saved.
            foreach (uint num1 in this.c259855250b280c24ae7ae3083037fe20)
            {
                GameEntity gameEntity = entityManager.Entity(num1);
                Item item = gameEntity as Item;
                if (item != null)
                {
                    this.cfe739722d5bbf163ea6dc5df1b69accc.Add(item);
                }
            }
            // The temporary ID list is no longer needed once the items are resolved.
            this.c259855250b280c24ae7ae3083037fe20 = null;
            foreach (uint num2 in this.cd30886bb36536796ae4010d7ad5be034)
            {
                GameEntity gameEntity2 = entityManager.Entity(num2);
                Item item2 = gameEntity2 as Item;
                if (item2 != null)
                {
                    // Worn items add their movement and job penalties to running totals. The
                    // totals only come out right if they start from the values that were loaded.
                    this.ccaed2a020e5916d2f4e349a808b11a03 += item2.MovementPenalty();
                    this.c3283914d2f4f8c8803fa9828f5e9f8a7 += item2.JobPenalty();
                    this.cf6bf9b410e91c22ae69da89b7782000a.Add(item2);
                }
            }
            this.cd30886bb36536796ae4010d7ad5be034 = null;
            foreach (uint num3 in this.c1a6f31739e4e12105cc72125cb0be3e7)
            {
                GameEntity gameEntity3 = entityManager.Entity(num3);
                Item item3 = gameEntity3 as Item;
                if (item3 != null)
                {
                    this.cc9f324d66b0eba67cc9683004c83fdbe.Add(item3);
                }
            }
            this.c1a6f31739e4e12105cc72125cb0be3e7 = null;
            // Body sections and weapons finish their own linking before the weapon list is
            // filtered below, because the filter reads each weapon's Item.
            foreach (BodySection p in this.cac03aa90f53610a0cd237416d260765e)
            {
                p.OnSerializationComplete();
            }
            using (List<Weapon>.Enumerator enumerator6 = this.ca771428ebdf1bae39bffcf00e3a20e30.GetEnumerator())
            {
                while (enumerator6.MoveNext())
                    enumerator6.Current.OnSerializationComplete();
            }
            // Removes any weapon that has no item but has at least one attack needing ammo. After
            // a RemoveAt the index is not advanced, because the next weapon has shifted into that
            // slot.
            int num5 = 0;
            while (num5 < this.ca771428ebdf1bae39bffcf00e3a20e30.Count)
            {
                if (this.ca771428ebdf1bae39bffcf00e3a20e30[num5].Item == null)
                {
                    bool flag = false;
                    AttackDef[] attackMoves = this.ca771428ebdf1bae39bffcf00e3a20e30[num5].AttackMoves;
                    for (int index = 0; index < attackMoves.Length; ++index)
                    {
                        AttackDef attackDef = attackMoves[index];
                        if (attackDef.RequiresAmmo)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        this.ca771428ebdf1bae39bffcf00e3a20e30.RemoveAt(num5);
                        continue;
                    }
                }
                ++num5;
            }
            // Each saved slot is set from its ID. If the ID no longer resolves to an Item, the
            // slot stays present but holds null.
            using (List<KeyValuePair<EquipmentType, uint>>.Enumerator enumerator7 = this.c61ca93bbcf1c742021bdffa1a9b396ee.GetEnumerator())
            {
                while (enumerator7.MoveNext())
                {
                    KeyValuePair<EquipmentType, uint> current = enumerator7.Current;
                    GameEntity gameEntity4 = entityManager.Entity(current.Value);
                    this.c9e4aa78d070cbd0912c4e2fff8ccca14[current.Key] = (gameEntity4 as Item);
                }
            }
            this.c61ca93bbcf1c742021bdffa1a9b396ee = null;
        }

        /// <summary>
        /// Clears the owner. After this, the hunger, thirst and similar properties would throw,
        /// because they read the owner's race definition.
        /// </summary>
        public void OnDelete()
        {
            this.c301fac00bbd803970730a371afadaf50 = null;
            foreach (BodySection p in this.cac03aa90f53610a0cd237416d260765e)
            {
                p.OnDelete();
            }
        }

        /// <summary>
        /// Lower values mean hungrier. The body is hungry once the value drops below the race's
        /// hunger level.
        /// </summary>
        public bool IsHungry
        {
            get
            {
                return this.c1ecf13ebd96b261d0f50c1a3d4bf7135 < this.c301fac00bbd803970730a371afadaf50.RaceDef.HungerLevel;
            }
        }

        /// <summary>
        /// Starving is tested against a separate race threshold, with the same direction of
        /// comparison as hunger.
        /// </summary>
        public bool IsStarving
        {
            get
            {
                return this.c1ecf13ebd96b261d0f50c1a3d4bf7135 < this.c301fac00bbd803970730a371afadaf50.RaceDef.StarvationLevel;
            }
        }

        public float ThirstLevel
        {
            get
            {
                return this.c2119c176216712e1226d3594c733cc9f;
            }
        }

        /// <summary>
        /// Like hunger, thirst counts down. Falling below the race's thirst level makes the body
        /// thirsty.
        /// </summary>
        public bool IsThirsty
        {
            get
            {
                return this.c2119c176216712e1226d3594c733cc9f < this.c301fac00bbd803970730a371afadaf50.RaceDef.ThirstLevel;
            }
        }

        public bool IsDyingOfThirst
        {
            get
            {
                return this.c2119c176216712e1226d3594c733cc9f < this.c301fac00bbd803970730a371afadaf50.RaceDef.DyingOfThirstLevel;
            }
        }

        public bool IsSuffocating
        {
            get
            {
                // Breath is compared against a fixed threshold from the shared lookup table. The
                // value is below it while the body suffocates.
                return this.c7d03d3e816fa9b9881a407e01979b4f2 < A.ConstantPool.GetSingle(91788);
            }
        }

        public float LungCapacity
        {
            get
            {
                return this.c7d03d3e816fa9b9881a407e01979b4f2;
            }
        }

        public bool IsPregnant
        {
            get
            {
                // The body counts as pregnant while this value stays above a threshold from the
                // lookup table.
                return this.ce0713b9a150d71be2238dd015badef00 > A.ConstantPool.GetSingle(91792);
            }
        }

        public bool ReadyToMate
        {
            get
            {
                return this.c03802696d8faae44e7719d5122fa5f8d;
            }
            set
            {
                this.c03802696d8faae44e7719d5122fa5f8d = value;
            }
        }

        public bool CanDodge
        {
            get
            {
                // The comparison with the threshold becomes 1 or 0, and that result is checked
                // against a second value from the lookup table. Dodging therefore depends on which
                // side of the threshold the recovery value lies.
                return (!(this.cfde58deb0f3c590efe227d33a377770f <= A.ConstantPool.GetSingle(91796)) ? 1 : 0) == A.ConstantPool.GetInt32(91800);
            }
        }

        public bool CanPickupWeapon
        {
            get
            {
                // This uses the same pattern as CanDodge, but with its own recovery value and its
                // own threshold pair.
                return (!(this.cb41b1408a1981b62b0133b210b18fc46 <= A.ConstantPool.GetSingle(91804)) ? 1 : 0) == A.ConstantPool.GetInt32(91808);
            }
        }

        public bool IsLookingForFood
        {
            get
            {
                return this.c4a5fbe10c34637e68e6786c8239146f2;
            }
        }

        public bool IsLookingForDrink
        {
            get
            {
                return this.c53f966b011099ec8d1bb2ee65d1b2631;
            }
        }
    }
}
