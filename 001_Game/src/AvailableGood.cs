/*
 * Describes one kind of trade good: either a creature given by race and gender, or an item given
 * by item, material and quality. Each good also carries a quantity and a fixed unit value. The
 * item constructor fills in a missing material and a zero value by asking the world's AIDirector,
 * so the game world must exist before it runs. Serialize writes the fields in the same order the
 * BinaryReader constructor reads them for current saves, and that constructor converts older save
 * layouts field by field. IsItem decides which kind a good is, and the Equals overloads and Name
 * branch on it.
 */
namespace Game
{
    public sealed class AvailableGood
    {
        /// <summary>
        /// Creates a creature good. The item ID is set to ITEMID_NONE so IsItem returns false, and
        /// the fixed value stays 0 unless one is given.
        /// </summary>
        public AvailableGood(string raceID, GameLibrary.GenderType gender, int quantity, uint fixedValue = 0)
        {
            this.mRaceID = raceID;
            this.mGender = gender;
            this.mItemID = GameLibrary.ItemDef.ITEMID_NONE;
            this.mMaterialID = Map.NO_MATERIAL;
            this.mQuality = GameLibrary.ItemQuality.Any;
            this.mQuantity = quantity;
            this.mFixedValue = fixedValue;
        }
        /// <summary>
        /// Creates an item good. The race and Neuter gender are placeholders that the item branches
        /// of Equals and Name ignore.
        /// </summary>
        public AvailableGood(string itemID, string materialID, GameLibrary.ItemQuality quality, int quantity, uint fixedValue = 0)
        {
            this.mRaceID = AIDirector.MALE_RACE_ID;
            this.mGender = GameLibrary.GenderType.Neuter;
            this.mItemID = itemID;
            this.mMaterialID = materialID;
            this.mQuality = quality;
            this.mQuantity = quantity;
            this.mFixedValue = fixedValue;

            AIDirector aiDirector = GnomanEmpire.Instance.World.AIDirector;

            // An unspecified material is replaced by the AIDirector's guess for this item, and
            // that guessed material is then used for the value guess below.
            if (this.mMaterialID == Map.NO_MATERIAL)
            {
                this.mMaterialID = aiDirector.GuessMaterial(itemID, Map.NO_MATERIAL);
            }

            // A zero fixed value means none was given, so the guessed value plus 4 is stored: a
            // guess of 10 stores 14. As a result, a caller cannot keep a value of 0 through this
            // constructor.
            if (fixedValue == 0)
            {
                this.mFixedValue = (uint)(aiDirector.GuessValue(itemID, this.mMaterialID, quality) + 4);
            }
        }
        /// <summary>
        /// Copies every field from good except the quantity, giving a good with the same identity
        /// and unit value but a new count.
        /// </summary>
        public AvailableGood(AvailableGood good, int quantity)
        {
            this.mRaceID = good.mRaceID;
            this.mGender = good.mGender;
            this.mItemID = good.mItemID;
            this.mMaterialID = good.mMaterialID;
            this.mQuality = good.mQuality;
            this.mQuantity = quantity;
            this.mFixedValue = good.mFixedValue;
        }
        /// <summary>
        /// Reads the fields in Serialize's order. Each version check picks the layout an older save
        /// used for that field and converts it to the current string form.
        /// </summary>
        public AvailableGood(System.IO.BinaryReader reader)
        {
            if (GnomanEmpire.Instance.LoadingSaveVersion < SaveGame.RACEID_REWRITE_FIXED_VERSION)
            {
                this.mRaceID = AIDirector.ConvertRaceID(reader.ReadInt32());
            }
            else
            {
                this.mRaceID = reader.ReadString();
            }
            this.mGender = (GameLibrary.GenderType)reader.ReadInt32();
            
            if(GnomanEmpire.Instance.LoadingSaveVersion < 78)
            {
                this.mItemID = Item.ConvertItemID(reader.ReadInt32(), false);
            }
            else
            {
                this.mItemID = reader.ReadString();
            }

            // Material IDs have four layouts: an integer before version 72, then two older string
            // formats that each need their own conversion, then the plain string written now.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 72)
            {
                this.mMaterialID = Map.ConvertMaterialID(reader.ReadInt32());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID)
            {
                this.mMaterialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs)
            {
                this.mMaterialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
            }
            else
            {
                this.mMaterialID = reader.ReadString();
            }
            // Saves before version 11 stored no quality, so nothing is read here and Average is
            // assumed.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 11)
            {
                this.mQuality = GameLibrary.ItemQuality.Average;
            }
            else
            {
                this.mQuality = (GameLibrary.ItemQuality)reader.ReadInt32();
            }
            this.mQuantity = reader.ReadInt32();
            this.mFixedValue = reader.ReadUInt32();
        }
        public string RaceID
        {
            get
            {
                return this.mRaceID;
            }
        }
        public GameLibrary.GenderType Gender
        {
            get
            {
                return this.mGender;
            }
        }
        public string ItemID
        {
            get
            {
                return this.mItemID;
            }
        }
        public string MaterialID
        {
            get
            {
                return this.mMaterialID;
            }
        }
        public GameLibrary.ItemQuality Quality
        {
            get
            {
                return this.mQuality;
            }
        }
        /// <summary>
        /// The write order here must match the BinaryReader constructor's read order for the
        /// current save version, or every later field in the save is misread.
        /// </summary>
        public void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(this.mRaceID);
            writer.Write((int)this.mGender);
            writer.Write(this.mItemID);
            writer.Write(this.mMaterialID);
            writer.Write((int)this.mQuality);
            writer.Write(this.mQuantity);
            writer.Write(this.mFixedValue);
        }
        /// <summary>
        /// Only this good's kind picks the comparison. Quantity is never compared, so two stacks of
        /// the same good are equal. Items must also match in fixed value, while creatures compare
        /// only race and gender.
        /// </summary>
        public bool Equals(AvailableGood p)
        {
            if (this.IsItem())
            {
                if (this.mItemID == p.mItemID)
                {
                    if (this.mMaterialID == p.mMaterialID && this.mQuality == p.mQuality)
                    {
                        return this.mFixedValue == p.mFixedValue;
                    }
                }
                return false;
            }
            else
            {
                if (this.mRaceID == p.mRaceID)
                {
                    return this.mGender == p.mGender;
                }
                return false;
            }
        }
        /// <summary>
        /// Matches only items; a creature good returns false whatever the arguments.
        /// </summary>
        public bool Equals(string itemID, string materialID, GameLibrary.ItemQuality quality)
        {
            if (!this.IsItem())
            {
                return false;
            }
            if (this.mItemID == itemID)
            {
                if (this.mMaterialID == materialID)
                {
                    return this.mQuality == quality;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches only creatures; an item good returns false whatever the arguments.
        /// </summary>
        public bool Equals(string raceID, GameLibrary.GenderType gender)
        {
            if (this.IsItem())
            {
                return false;
            }
            if (this.mRaceID == raceID)
            {
                return this.mGender == gender;
            }
            return false;
        }
        /// <summary>
        /// The item ID alone decides the kind, so an item built with ITEMID_NONE would count as a
        /// creature.
        /// </summary>
        public bool IsItem()
        {
            return this.mItemID != GameLibrary.ItemDef.ITEMID_NONE;
        }
        /// <summary>
        /// Items get the quality prefix followed by the item's name for its material; creatures get
        /// a combined gender and race name.
        /// </summary>
        public string Name()
        {
            if (this.IsItem())
            {
                return this.QualityName() + Item.Name(this.mItemID, this.mMaterialID, null);
            }
            return CharacterHistory.GenderPlusName(this.mRaceID, this.mGender);
        }
        /// <summary>
        /// Each prefix ends in a space so it can be joined directly to the item name. Any other
        /// quality, such as Any, gets an empty prefix, so Name shows just the item name.
        /// </summary>
        public string QualityName()
        {
            switch (this.mQuality)
            {
            case GameLibrary.ItemQuality.Average:
                return "Normal ";
            case GameLibrary.ItemQuality.Fine:
                return "Good ";
            case GameLibrary.ItemQuality.Masterful:
                return "Master ";
            case GameLibrary.ItemQuality.Superior:
                return "Grand ";
            case GameLibrary.ItemQuality.Legendary:
                return "Legendary ";
            default:
                return "";
            }
        }
        public uint Value()
        {
            if (this.IsItem())
            {
                return this.mFixedValue;
            }
            return this.mFixedValue;
        }
        private string mRaceID;
        private GameLibrary.GenderType mGender;
        private string mItemID;
        private string mMaterialID;
        private GameLibrary.ItemQuality mQuality;
        /// <summary>
        /// Quantity and value are public fields, so other code may change them after construction.
        /// Both are written by Serialize.
        /// </summary>
        public int mQuantity;
        public uint mFixedValue;
    }
}
