/*
 * Holds one equipment slot's requirement (item ID, material ID, quality, and whether that quality
 * is a minimum) and moves it to and from binary save data. The reading constructor chooses its
 * format from the loading save version. Serialize writes only the newest layout, which that
 * constructor reads back field for field.
 */
using System.IO;
using GameLibrary;
namespace Game
{
	public sealed class EquipmentSlot
	{
		/// <summary>
		/// Slot values of the uniform window as Uniform reads them: no item, any (one-handed) weapon,
		/// the weapon list's header line (never an item), and any material.
		/// </summary>
		public const string ItemIDNone = "Item:None";
		public const string ItemIDWeapon = "Item:WeaponT1";
		public const string ItemIDWeaponGroupHeader = "Item:WeaponGroup";
		public const string MaterialNone = "Material:Any";

		public string mItemID;

		public string mMaterialID;

		public ItemQuality mQuality;

		public bool mAtLeastQuality;

		/// <summary>
		/// Defaults come from the string and constant pools, not from the constants above.
		/// </summary>
		public EquipmentSlot()
		{
			this.mItemID = A.StringPool.GetString(10767);
			this.mMaterialID = A.StringPool.GetString(2103);
			this.mQuality = (ItemQuality)A.ConstantPool.GetInt32(70000);
			this.mAtLeastQuality = (A.ConstantPool.GetInt32(70004) != 0);
		}

		public EquipmentSlot(BinaryReader reader)
		{
			// Older saves stored the item as an integer, which is converted here to a string ID;
			// newer saves store the string itself.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(70008))
			{
				this.mItemID = Item.ConvertItemID(reader.ReadInt32(), A.ConstantPool.GetInt32(70012) != 0);
			}
			else
			{
				this.mItemID = reader.ReadString();
			}
			// Material IDs went through several older encodings, and each version band uses its
			// own converter before the plain string form.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(70016))
			{
				this.mMaterialID = Map.ConvertMaterialID(reader.ReadInt32());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(70020))
			{
				this.mMaterialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(70024))
			{
				this.mMaterialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
			}
			else
			{
				this.mMaterialID = reader.ReadString();
			}
			// Saves before this version carry no quality fields, so pooled defaults fill them and
			// reading stops without consuming any more bytes.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(70028))
			{
				this.mQuality = (ItemQuality)A.ConstantPool.GetInt32(70032);
				this.mAtLeastQuality = (A.ConstantPool.GetInt32(70036) != 0);
				return;
			}
			this.mQuality = (ItemQuality)reader.ReadInt32();
			this.mAtLeastQuality = reader.ReadBoolean();
		}

		/// <summary>
		/// Field order must match the newest branches of the reading constructor: item string,
		/// material string, quality as Int32, then the flag.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write(this.mItemID);
			writer.Write(this.mMaterialID);
			writer.Write((int)this.mQuality);
			writer.Write(this.mAtLeastQuality);
		}
	}
}
