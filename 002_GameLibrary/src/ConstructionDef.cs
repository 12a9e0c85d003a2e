/*
 * Holds the definition of one construction type, filled either by the XNA content serializer
 * through the field attributes or by hand through ParseXML. ParseXML starts from the constructor's
 * defaults and walks the child elements of one XML node. Single-value elements overwrite a field.
 * Repeated elements are gathered in working lists that become arrays at the end. EffectAmount and
 * HasEffect read the Effects list, and ComponentIndex sums component quantities into a running
 * offset.
 */
namespace GameLibrary
{
	using System.Collections.Generic;
	using System.Globalization;
	using System.Xml;

	using Microsoft.Xna.Framework.Content;

	/// <summary>
	/// The definition of a construction type
	/// </summary>
	public sealed class ConstructionDef
	{
		/// <summary>
		/// Passed as the format argument to ApplicationDef.NONE_NAME to build the default
		/// Description in the constructor.
		/// </summary>
		public const string CONSTRUCTION_NAME = "CONSTRUCTION_NAME";
		public const string AN_CONSTRUCTION_NAME = "AN_CONSTRUCTION_NAME";
		/// <summary>
		/// Default BlueprintID, kept when ParseXML finds no BlueprintID element.
		/// </summary>
		public const string CONSTRUCTIONID_NONE = "CONSTRUCTIONID_NONE";
		
		public string ID;

		/// <summary>
		/// Optional lets the content serializer accept XML that lacks this element, leaving the
		/// field at its default.
		/// </summary>
		[ContentSerializer(Optional=true)]
		public string Prefix;
		public string Name;

		[ContentSerializer(Optional=true)]
		public string Description;
		[ContentSerializer(Optional=true)]
		public string ToolTip;

		[ContentSerializer(Optional=true)]
		public string GroupName;

		[ContentSerializer(Optional=true)]
		public ConstructionProperties Properties;

		/// <summary>
		/// Flattened, so each effect is a sibling Effect element with no wrapper. The constructor
		/// does not create this list, but ParseXML always does, even when empty. EffectAmount needs
		/// it to be non-null.
		/// </summary>
		[ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Effect")]
		public List<ItemEffect> Effects;

		[ContentSerializer(Optional = true)]
		public float Value;

		[ContentSerializer(FlattenContent = true, CollectionItemName = "SpriteID")]
		public SpriteDesc[] SpriteIDs;

		/// <summary>
		/// ParseXML creates this dictionary only when a StateSprite element appears, so it stays
		/// null for constructions without state sprites.
		/// </summary>
		[ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "StateSprite")]
		public Dictionary<string, SpriteDesc[]> StateSprites;

		[ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "AnimFrame")]
		public AnimFrame[] Animation;

		[ContentSerializer(Optional = true)]
		public bool Rotates;

		[ContentSerializer(Optional = true)]
		public bool Destructible;

		[ContentSerializer(Optional = true)]
		public float Thickness;
		
		[ContentSerializer(Optional = true)]
		public bool BuildAdjacent;

		[ContentSerializer(Optional = true)]
		public bool RequiresFloor;

		[ContentSerializer(Optional = true)]
		public bool RequiresSupportWall;
		
		[ContentSerializer(Optional = true)]
		public string BlueprintID;

		[ContentSerializer(FlattenContent = true, CollectionItemName = "Component")]
		public ItemComponent[] Components;

		/// <summary>
		/// Defaults here survive into ParseXML results for any element that is absent or fails to
		/// parse.
		/// </summary>
		public ConstructionDef()
		{
			this.Description = string.Format(ApplicationDef.NONE_NAME, CONSTRUCTION_NAME);
			this.Properties = new ConstructionProperties();
			this.Value = 0f;
			this.Thickness = 0f;
			// Defaults to true, so a definition must set RequiresFloor to false to drop the floor
			// requirement.
			this.RequiresFloor = true;
			this.BlueprintID = CONSTRUCTIONID_NONE;
		}

		/// <summary>
		/// Builds a definition from the children of xmlNode. SpriteIDs, Animation, Components and
		/// Effects are always non-null afterwards, possibly empty.
		/// </summary>
		public static ConstructionDef ParseXML(XmlNode xmlNode)
		{
			ConstructionDef constructionDef = new ConstructionDef();

			constructionDef.Effects = new List<ItemEffect>();

			List<SpriteDesc> workingSprites = new List<SpriteDesc>();

			List<AnimFrame> workingAnimFrames = new List<AnimFrame>();

			List<ItemComponent> workingComponents = new List<ItemComponent>();

			// Elements with unmatched names are ignored. A repeated single-value element such as
			// Name overwrites the earlier one, so the last occurrence wins.
			foreach (XmlNode node in xmlNode.ChildNodes)
			{
				switch (node.Name)
				{
					case Strings.ID:
						{
							constructionDef.ID = node.InnerText;
							break;
						}
					case Strings.PREFIX:
						{
							constructionDef.Prefix = node.InnerText;
							break;
						}
					case Strings.NAME:
						{
							constructionDef.Name = node.InnerText;
							break;
						}
					case Strings.DESCRIPTION:
						{
							constructionDef.Description = node.InnerText;
							break;
						}
					case Strings.TOOLTIP:
						{
							constructionDef.ToolTip = node.InnerText;
							break;
						}
					case Strings.GROUPNAME:
						{
							constructionDef.GroupName = node.InnerText;
							break;
						}
					case Strings.PROPERTIES:
						{
							constructionDef.Properties = ConstructionProperties.ParseXML(node);
							break;
						}
					case Strings.EFFECT:
						{
							constructionDef.Effects.Add(ItemEffect.ParseXML(node));
							break;
						}
					case Strings.VALUE:
						{
							float result;
							// Invariant culture makes "1.5" read as one and a half on every
							// machine locale. Text that does not parse leaves Value at 0.
							if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out result) == true)
							{
								constructionDef.Value = result;
							}
							break;
						}
					case Strings.SPRITEID:
						{
							workingSprites.Add(SpriteDesc.ParseXML(node));
							break;
						}
					case Strings.STATESPRITE:
						{
							// Created on first use so that several StateSprite elements all fill
							// the same dictionary.
							if (constructionDef.StateSprites == null)
							{
								constructionDef.StateSprites = new Dictionary<string, SpriteDesc[]>();
							}
							ParseXMLHelper.StateSprite(node, constructionDef.StateSprites);
							break;
						}
					case Strings.ANIMFRAME:
						{
							workingAnimFrames.Add(AnimFrame.ParseXML(node));
							break;
						}
					case Strings.ROTATES:
						{
							bool result;
							// bool.TryParse accepts "true" or "false" in any letter case. Any
							// other text keeps the current value, for example false for Rotates.
							if (bool.TryParse(node.InnerText, out result) == true)
							{
								constructionDef.Rotates = result;
							}
							break;
						}
					case Strings.DESTRUCTIBLE:
						{
							bool result;
							if (bool.TryParse(node.InnerText, out result) == true)
							{
								constructionDef.Destructible = result;
							}
							break;
						}
					case Strings.THICKNESS:
						{
							float result;
							if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out result) == true)
							{
								constructionDef.Thickness = result;
							}
							break;
						}
					case Strings.BUILDADJACENT:
						{
							bool result;
							if (bool.TryParse(node.InnerText, out result) == true)
							{
								constructionDef.BuildAdjacent = result;
							}
							break;
						}
					case Strings.REQUIRESFLOOR:
						{
							bool result;
							if (bool.TryParse(node.InnerText, out result) == true)
							{
								constructionDef.RequiresFloor = result;
							}
							break;
						}
					case Strings.REQUIRESSUPPORTWALL:
						{
							bool result;
							if (bool.TryParse(node.InnerText, out result) == true)
							{
								constructionDef.RequiresSupportWall = result;
							}
							break;
						}
					case Strings.BLUEPRINTID:
						{
							constructionDef.BlueprintID = node.InnerText;
							break;
						}
					case Strings.COMPONENT:
						{
							workingComponents.Add(ItemComponent.ParseXML(node));
							break;
						}
				}
			}

			// Sprites, frames and components keep the order in which their elements appeared in
			// the XML.
			constructionDef.SpriteIDs = workingSprites.ToArray();
			constructionDef.Animation = workingAnimFrames.ToArray();
			constructionDef.Components = workingComponents.ToArray();

			return constructionDef;
		}

		/// <summary>
		/// Returns the Amount of the first effect whose type matches, so a duplicate effect type
		/// later in the list is never read. Returns 0 when no effect matches.
		/// </summary>
		public float EffectAmount(ItemEffectType effectType)
		{
			foreach (ItemEffect effect in this.Effects)
			{
				if (effect.Effect == effectType)
				{
					return effect.Amount;
				}
			}
			return 0f;
		}

		public bool HasEffect(ItemEffectType effectType)
		{
			// An effect present with Amount 0 reports false, the same as a missing effect.
			return this.EffectAmount(effectType) != 0f;
		}

		/// <summary>
		/// Returns the total quantity of the components before the given component index
		/// </summary>
		public int ComponentIndex(int index)
		{
			// An index at or past the end returns 0 instead of a total.
			if (index >= this.Components.Length)
			{
				return 0;
			}

			int number = 0;
			// Sums the quantities of components 0 to index-1, each cast to int. With quantities 2,
			// 3 and 1, index 2 gives 5 and index 0 gives 0. A negative index skips the loop and
			// also gives 0.
			for (int i = 0; i < index; i++)
			{
				number = number + (int)this.Components[i].Quantity;
			}
			return number;
		}
	}
}
