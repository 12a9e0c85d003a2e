namespace Game
{
    public sealed partial class Map
    {
        /// <summary>
        /// Item-type layouts of old saves' stock records. StockManager reads NUM records (one per
        /// numeric item type) from a save of the matching age: StorageID_PreN is the layout of the
        /// N item types that stood before the next ones were added; StorageID, the oldest fixed
        /// layout, held the same 37 as StorageID_Pre37.
        /// </summary>
        public enum StorageID { NUM = 37 }
        public enum StorageID_Pre37 { NUM = 37 }
        public enum StorageID_Pre75 { NUM = 75 }
        public enum StorageID_Pre89 { NUM = 89 }
        public enum StorageID_Pre98 { NUM = 98 }
        public enum StorageID_Pre101 { NUM = 101 }
        public enum StorageID_Pre102 { NUM = 102 }
        public enum StorageID_Pre107 { NUM = 107 }
        public enum StorageID_Pre116 { NUM = 116 }
        public enum StorageID_Pre118 { NUM = 118 }
        public enum StorageID_Pre120 { NUM = 120 }
        public enum StorageID_Pre122 { NUM = 122 }
    }
}
