/*
 * Holds one item's definition and builds it in one of two ways: the content serializer fills the
 * attributed fields, or ParseXML walks the child elements of an XML node. The constructor first
 * sets defaults from the constant and string pools, so any element the XML leaves out keeps its
 * default. The Effects list backs EffectAmount and HasEffect. The static quality helpers map an
 * ItemQuality to pooled multipliers or text.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using Protection;


namespace GameLibrary
{
	public sealed class ItemDef
	{
		/// <summary>
		/// ParseXML relies on these defaults being set before it reads any element. Description is
		/// one pooled string formatted with another.
		/// </summary>
		public ItemDef()
		{
			this.Description = string.Format(A.StringPool.GetString(896), A.StringPool.GetString(909));
			this.Thickness = A.ConstantPool.GetSingle(380);
			this.Value = A.ConstantPool.GetSingle(384);
			this.HasQuality = (A.ConstantPool.GetInt32(388) != 0);
			this.WeaponSize = A.ConstantPool.GetSingle(392);
			this.EquipSlot = (EquipmentType)A.ConstantPool.GetInt32(396);
			this.EquippedSpriteID = A.StringPool.GetString(934);
			this.EquippedDetailSpriteID = A.StringPool.GetString(934);
		}

		/// <summary>
		/// Each child element is matched by name, and names with no case fall through the switch
		/// and are ignored. A number or boolean that fails to parse leaves the earlier value in
		/// place. If a scalar element repeats, the last one wins. Floats are parsed with the
		/// invariant culture, so "1.5" reads the same on every machine locale.
		/// </summary>
		public static ItemDef ParseXML(XmlNode xmlNode)
		{
			ItemDef itemDef = new ItemDef();
			// The constructor leaves Effects unset, and EffectAmount's foreach needs a non-null
			// list, so ParseXML creates it here.
			itemDef.Effects = new List<ItemEffect>();
			// Sprite entries are gathered in lists and turned into arrays after the loop. This
			// means SpriteIDs and HeldSpriteIDs are never null after parsing, only possibly empty.
			List<SpriteDesc> spriteIDs = new List<SpriteDesc>();
			List<SpriteDesc> heldSpriteIDs = new List<SpriteDesc>();
			foreach (XmlNode childNode in xmlNode.ChildNodes)
			{
				switch (childNode.Name)
				{
				case "ID":
					itemDef.ID = childNode.InnerText;
					continue;
				case "Prefix":
					itemDef.Prefix = childNode.InnerText;
					continue;
				case "Name":
					itemDef.Name = childNode.InnerText;
					continue;
				case "Description":
					itemDef.Description = childNode.InnerText;
					continue;
				case "ObtainDescription":
					itemDef.ObtainDescription = childNode.InnerText;
					continue;
				case "GroupName":
					itemDef.GroupName = childNode.InnerText;
					continue;
				case "Suffix":
					itemDef.Suffix = childNode.InnerText;
					continue;
				// Each Behavior element appends one effect in document order. The order matters
				// because EffectAmount returns the first match.
				case "Behavior":
					itemDef.Effects.Add(ItemEffect.ParseXML(childNode));
					continue;
				case "Thickness":
				{
					float thickness;
					if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out thickness))
					{
						itemDef.Thickness = thickness;
					}
					continue;
				}
				case "TwoHanded":
				{
					bool twoHanded;
					// bool.TryParse accepts only "true" or "false", in any letter case. Text such
					// as "1" or "yes" fails and keeps the default.
					if (bool.TryParse(childNode.InnerText, out twoHanded))
					{
						itemDef.TwoHanded = twoHanded;
					}
					continue;
				}
				case "BaseValue":
				{
					float baseValue;
					if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out baseValue))
					{
						itemDef.BaseValue = baseValue;
					}
					continue;
				}
				case "Value":
				{
					float value;
					if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					{
						itemDef.Value = value;
					}
					continue;
				}
				case "HasQuality":
				{
					bool hasQuality;
					if (bool.TryParse(childNode.InnerText, out hasQuality))
					{
						itemDef.HasQuality = hasQuality;
					}
					continue;
				}
				case "WeaponSize":
				{
					float weaponSize;
					if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weaponSize))
					{
						itemDef.WeaponSize = weaponSize;
					}
					continue;
				}
				case "CombatRatingModifier":
				{
					float combatRatingModifier;
					if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out combatRatingModifier))
					{
						itemDef.CombatRatingModifier = combatRatingModifier;
					}
					continue;
				}
				case "WeaponDef":
					// A nested WeaponDef element is parsed whole, and a later one replaces an
					// earlier one.
					itemDef.WeaponDef = GameLibrary.WeaponDef.ParseXML(childNode);
					continue;
				case "EquipSlot":
				{
					EquipmentType equipmentType;
					// The text must name an EquipmentType member. Text that matches nothing keeps
					// the pooled default slot.
					if (Enum.TryParse<EquipmentType>(childNode.InnerText, out equipmentType))
					{
						itemDef.EquipSlot = equipmentType;
					}
					continue;
				}
				case "EquippedMovePenalty":
				{
					float equippedMovePenalty;
					if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out equippedMovePenalty))
					{
						itemDef.EquippedMovePenalty = equippedMovePenalty;
					}
					continue;
				}
				case "EquippedJobPenalty":
				{
					float equippedJobPenalty;
					if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out equippedJobPenalty))
					{
						itemDef.EquippedJobPenalty = equippedJobPenalty;
					}
					continue;
				}
				case "SpriteID":
					spriteIDs.Add(SpriteDesc.ParseXML(childNode));
					continue;
				case "StateSprite":
					// The dictionary is created only when the first StateSprite element appears.
					// With no such element, StateSprites stays null, so readers must check for
					// null.
					if (itemDef.StateSprites == null)
					{
						itemDef.StateSprites = new Dictionary<string, SpriteDesc[]>();
					}
					ParseXMLHelper.StateSprite(childNode, itemDef.StateSprites);
					continue;
				case "EquippedSpriteID":
					itemDef.EquippedSpriteID = childNode.InnerText;
					continue;
				case "EquippedDetailSpriteID":
					itemDef.EquippedDetailSpriteID = childNode.InnerText;
					continue;
				case "HeldSpriteID":
					heldSpriteIDs.Add(SpriteDesc.ParseXML(childNode));
					continue;
				}
			}
			itemDef.SpriteIDs = spriteIDs.ToArray();
			itemDef.HeldSpriteIDs = heldSpriteIDs.ToArray();
			return itemDef;
		}

		/// <summary>
		/// Scans Effects in order and returns the Amount of the first effect whose type matches, so
		/// later duplicates are never seen. With no match it returns a pooled fallback constant.
		/// </summary>
		public float EffectAmount(ItemEffectType effectType)
		{
			foreach (ItemEffect itemEffect in this.Effects)
			{
				if (itemEffect.Effect == effectType)
				{
					return itemEffect.Amount;
				}
			}
			return A.ConstantPool.GetSingle(288);
		}

		public bool HasEffect(ItemEffectType effectType)
		{
			// Turns "amount equals a pooled constant" into 1 or 0 and compares that with a pooled
			// integer. The answer therefore depends only on whether the amount equals that
			// constant.
			return (this.EffectAmount(effectType) == A.ConstantPool.GetSingle(292) ? 1 : 0) == A.ConstantPool.GetInt32(296);
		}

		/// <summary>
		/// Each listed quality gets its own pooled multiplier. Any other value takes the default
		/// branch.
		/// </summary>
		public static float ValueModifier(ItemQuality quality)
		{
			switch (quality)
			{
			case ItemQuality.Poor:
				return A.ConstantPool.GetSingle(300);
			case ItemQuality.Average:
				return A.ConstantPool.GetSingle(304);
			case ItemQuality.Fine:
				return A.ConstantPool.GetSingle(308);
			case ItemQuality.Superior:
				return A.ConstantPool.GetSingle(312);
			case ItemQuality.Masterful:
				return A.ConstantPool.GetSingle(316);
			case ItemQuality.Legendary:
				return A.ConstantPool.GetSingle(320);
			default:
				return A.ConstantPool.GetSingle(324);
			}
		}

		public static float EquipmentValueModifier(ItemQuality quality)
		{
			// Average has no case here, unlike in ValueModifier, so it shares the default
			// constant.
			switch (quality)
			{
			case ItemQuality.Poor:
				return A.ConstantPool.GetSingle(328);
			case ItemQuality.Fine:
				return A.ConstantPool.GetSingle(332);
			case ItemQuality.Superior:
				return A.ConstantPool.GetSingle(336);
			case ItemQuality.Masterful:
				return A.ConstantPool.GetSingle(340);
			case ItemQuality.Legendary:
				return A.ConstantPool.GetSingle(344);
			default:
				return A.ConstantPool.GetSingle(348);
			}
		}

		public static float EffectModifier(ItemQuality quality)
		{
			// Follows the same shape as ValueModifier but reads a separate set of pooled
			// constants.
			switch (quality)
			{
			case ItemQuality.Poor:
				return A.ConstantPool.GetSingle(352);
			case ItemQuality.Average:
				return A.ConstantPool.GetSingle(356);
			case ItemQuality.Fine:
				return A.ConstantPool.GetSingle(360);
			case ItemQuality.Superior:
				return A.ConstantPool.GetSingle(364);
			case ItemQuality.Masterful:
				return A.ConstantPool.GetSingle(368);
			case ItemQuality.Legendary:
				return A.ConstantPool.GetSingle(372);
			default:
				return A.ConstantPool.GetSingle(376);
			}
		}

		public static string CraftedText(ItemQuality quality)
		{
			// Returns null for Average and for unlisted qualities, so callers that build text must
			// handle null.
			switch (quality)
			{
			case ItemQuality.Poor:
				return A.StringPool.GetString(743);
			case ItemQuality.Average:
				return null;
			case ItemQuality.Fine:
				return A.StringPool.GetString(772);
			case ItemQuality.Superior:
				return A.StringPool.GetString(801);
			case ItemQuality.Masterful:
				return A.StringPool.GetString(838);
			case ItemQuality.Legendary:
				return A.StringPool.GetString(877);
			default:
				return null;
			}
		}

		[ContentSerializer(Optional = true)]
		public string Prefix;

		[ContentSerializer(Optional = true)]
		public string Name;

		[ContentSerializer(Optional = true)]
		public string Description;

		[ContentSerializer(Optional = true)]
		public string ObtainDescription;

		[ContentSerializer(Optional = true)]
		public string GroupName;

		[ContentSerializer(Optional = true)]
		public string Suffix;

		[ContentSerializer(Optional = true)]
		public float Thickness;

		[ContentSerializer(Optional = true)]
		public bool TwoHanded;

		[ContentSerializer(Optional = true)]
		public float BaseValue;

		[ContentSerializer(Optional = true)]
		public float Value;

		[ContentSerializer(Optional = true)]
		public bool HasQuality;

		[ContentSerializer(Optional = true)]
		public float WeaponSize;

		[ContentSerializer(Optional = true)]
		public float CombatRatingModifier;

		[ContentSerializer(Optional = true)]
		public WeaponDef WeaponDef;

		[ContentSerializer(Optional = true)]
		public EquipmentType EquipSlot;

		[ContentSerializer(Optional = true)]
		public float EquippedMovePenalty;

		[ContentSerializer(Optional = true)]
		public float EquippedJobPenalty;

		[ContentSerializer(Optional = true)]
		public string EquippedSpriteID;

		[ContentSerializer(Optional = true)]
		public string EquippedDetailSpriteID;

		/// <summary>
		/// Flattening writes each dictionary entry as a StateSprite element directly inside the
		/// item.
		/// </summary>
		[ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "StateSprite")]
		public Dictionary<string, SpriteDesc[]> StateSprites;

		public string ID;

		/// <summary>
		/// This array has no Optional flag, unlike HeldSpriteIDs. Its entries appear flattened as
		/// SpriteID elements.
		/// </summary>
		[ContentSerializer(FlattenContent = true, CollectionItemName = "SpriteID")]
		public SpriteDesc[] SpriteIDs;

		[ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "HeldSpriteID")]
		public SpriteDesc[] HeldSpriteIDs;

		[ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Effect")]
		public List<ItemEffect> Effects;

		public const string ITEM_NAME = "ITEM_NAME";

		public const string AN_ITEM_NAME = "AN_ITEM_NAME";

		public const string ITEMID_NONE = "ITEMID_NONE";

		public const string ITEMID_ANY = "ITEMID_ANY";

		public const string ITEMID_ANY2H = "ITEMID_ANY2H";

		public const string ITEMID_ANYMEDICAL = "ITEMID_ANYMEDICAL";
	}
}
