/*
 * Holds a set of allowed item IDs as strings and answers membership, subset and overlap questions
 * against another group. A group starts either empty or from packed uint words, where the private
 * BitArray maps each ID to one bit: word id/32, bit id%32. The constructor turns those bits into
 * enum names once. After that, every check on ItemGroup runs on the string set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed class ItemGroup
    {
        
        private HashSet<string> _allowedItems;

        public ItemGroup()
        {
            _allowedItems = new HashSet<string>();
        }

        /// <summary>
        /// Each bit set in items becomes the ToString name of its ItemID in AllowedItems. For
        /// example, bit 5 of word 1 is ID 37. Bits at or above Any2H are not read.
        /// </summary>
        public ItemGroup(uint[] items)
        {
            BitArray bitArray = new BitArray(items);
            bitArray.GetAllowedItems(out this._allowedItems);
        }

        /// <summary>
        /// Returns the live set, so changes made through it change this group.
        /// </summary>
        public HashSet<string> AllowedItems
        {
            get { return _allowedItems; }
        }

        public bool IsItemAllowed(string id)
        {
            return _allowedItems.Contains(id);            
        }

        /// <summary>
        /// True when every ID in items is in this group, so an empty items group always passes.
        /// </summary>
        public bool AreAllAllowed(ItemGroup items)
        {
            foreach (string id in items._allowedItems)
            {
                if (!_allowedItems.Contains(id))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when at least one ID is shared, so an empty items group gives false.
        /// </summary>
        public bool AreAnyAllowed(ItemGroup items)
        {
            foreach (string id in items._allowedItems)
            {
                if (_allowedItems.Contains(id))
                    return true;
            }
            return false;
        }

        public void AddItem(string id)
        {
            _allowedItems.Add(id);
        }

        public void RemoveItem(string id)
        {
            _allowedItems.Remove(id);
        }




        



        /// <summary>
        /// Fixed-size bitmask over ItemID values, with enough 32-bit words to reach Any2H.
        /// </summary>
        private sealed class BitArray
        {
            uint[] _array;

            public BitArray()
            {
                // One 32-bit word per 32 IDs, for example Any2H 100 gives 100/32+1 = 4
                // words covering IDs 0 to 127.
                int length = ((int)ItemID.Any2H / 32) + 1;
                _array = new uint[length];
                for (uint i = 0; i < _array.Length; i += 1)
                {
                    _array[i] = 0;
                }
            }

          

            /// <summary>
            /// Copies array into the low words. An array longer than the word count is ignored
            /// entirely and leaves every bit clear. A shorter one leaves the upper words clear.
            /// </summary>
            public BitArray(uint[] array)
            {
                int length = ((int)ItemID.Any2H / 32) + 1;
                _array = new uint[length];
                for (uint i = 0; i < _array.Length; i += 1)
                {
                    _array[i] = 0;
                }

                if (array.Length > _array.Length)
                    return;

                for (int i = 0; i < array.Length; i += 1)
                {
                    _array[i] = array[i];
                }
            }

            public uint[] GetArray
            {
                get { return _array; }
            }

            /// <summary>
            /// GetFiringBits sets a single bit, so this is true exactly when that ID's bit is on.
            /// </summary>
            public bool IsItemAllowed(ItemID id)
            {
                uint bits = GetFiringBits(id);

                //Check if all the bits are true
                return (_array[GetArrayOffset(id)] & bits) == bits;
            }

            /// <summary>
            /// Indexes this mask by the other mask's word count, which matches because both
            /// constructors size the array the same way.
            /// </summary>
            public bool AreAllAllowed(BitArray items)
            {                
                for (int i = 0; i < items._array.Length; i += 1)
                {
                    //AND each number. If the foo[i] is true but bar[i] is false, this check will fail                    
                    if ((items._array[i] & _array[i]) != items._array[i])
                        return false;
                }
                return true;
            }

            public bool AreAnyAllowed(BitArray items)
            {
                for (int i = 0; i < items._array.Length; i += 1)
                {
                    //AND each number. If the foo[i] is true and bar[i] is true, this check would fail
                    if ((items._array[i] & _array[i]) != 0)
                        return true;
                }
                return false;
            }


            public void AddItem(ItemID id)
            {
                int index = GetArrayOffset(id);
                _array[index] |= GetFiringBits(id);
            }

            public void RemoveItem(ItemID id)
            {
                int index = GetArrayOffset(id);
                // Clearing with the inverted bit leaves the other 31 IDs in that word untouched.
                _array[index] &= ~GetFiringBits(id);
            }

            private int GetArrayOffset(ItemID id)
            {
                return (int)id / 32;
            }

            private uint GetFiringBits(ItemID id)
            {
                // The % operator binds tighter than <<, so this is 1 << (id % 32). ID 37 gives bit
                // 5, value 32.
                return (uint)(1 << ((int)id) % 32) & 0xFFFFFFFF;
            }

            public void GetAllowedItems(out HashSet<string> allowedItems)
            {
                allowedItems = new HashSet<string>();

                // IDs from 0 up to but not including Any2H are checked, and names come from
                // the enum's ToString.
                for (ItemID i = 0; i < ItemID.Any2H; i += 1)
                {
                    if (IsItemAllowed(i))
                        allowedItems.Add(i.ToString());
                }
            }
        }


    }
}
