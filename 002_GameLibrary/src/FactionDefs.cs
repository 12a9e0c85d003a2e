/*
 * Defines plain data classes for faction content (factions, squads, race classes, starting skills
 * and items, trade goods, trade price modifiers and construction flags), together with a static
 * ParseXML on each that builds an instance from an XmlNode. Parsing goes top-down: FactionDef
 * reads Squad elements through SquadDef, SquadDef reads Class elements through RaceClassDef, and
 * RaceClassDef hands its children to StartingSkillDef, StartingItemDef, TradeGood and
 * TradeModifier. Every parser walks the node's direct children and switches on the element name.
 * Unknown elements are ignored, and a value that fails to parse keeps the field's initial value.
 * The ContentSerializer attributes use the same element names, so one definition can be read
 * either way.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;

using GameLibrary;
namespace GameLibrary
{
	
	
	/// <summary>
	/// One possible starting item: an item ID and a weight. StartingItemDef holds a list of these.
	/// </summary>
	public sealed class StartingItem
	{
		#region Fields
		
		/// <summary>
		/// Optional in serialized content, so it keeps 400 when the element is absent.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float Weight = 400f;
		
		public string ItemID;
		
		#endregion
		#region Constructors

		public StartingItem()
		{}

		#endregion
		#region Parser Methods

		/// <summary>
		/// Builds a StartingItem from the "ItemID" and "Weight" children. If a child appears twice,
		/// the later one wins, because each match simply overwrites the field.
		/// </summary>
		public static StartingItem ParseXML( XmlNode xmlNode )
		{
			var v_StartingItem = new StartingItem();
			
			// ChildNodes also returns text and comment nodes. Their names ("#text", "#comment")
			// match no case, so they are skipped.
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "ItemID":
					{
						v_StartingItem.ItemID = v_xmlNode.InnerText;
						break;
					}
					case "Weight":
					{
						float t_float;
						// With the invariant culture the decimal separator is always '.', so "2.5"
						// parses to 2.5 on any machine locale. Text that does not parse leaves the
						// 400 default.
						if ( float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out t_float ) ) { v_StartingItem.Weight = t_float; }
						break;
					}
				}
			}

			return v_StartingItem;
		}

		#endregion
	}
	
	/// <summary>
	/// Groups the candidate items for one equipment slot with one material ID. RaceClassDef reads
	/// it from "Equipment" elements.
	/// </summary>
	public sealed class StartingItemDef
	{
		#region Fields
		
		/// <summary>
		/// Flattened, so each StartingItem appears directly inside the parent element with no
		/// wrapper element around the list.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true, FlattenContent = true)]
		public System.Collections.Generic.List<GameLibrary.StartingItem> IDs;
		
		public string MaterialID;
		
		#endregion
		#region Constructors

		public StartingItemDef()
		{}

		#endregion
		#region Parser Methods

		/// <summary>
		/// Reads every "ID" child as a StartingItem, in document order, and the last "MaterialID"
		/// child as the material.
		/// </summary>
		public static StartingItemDef ParseXML( XmlNode xmlNode )
		{
			var v_StartingItemDef = new StartingItemDef();
			// The list is created before the loop, so the result always has a non-null IDs list,
			// which is empty when there are no ID children.
			v_StartingItemDef.IDs = new System.Collections.Generic.List<GameLibrary.StartingItem>();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "ID":
					{
						v_StartingItemDef.IDs.Add( StartingItem.ParseXML( v_xmlNode ) );
						break;
					}
					case "MaterialID":
					{
						v_StartingItemDef.MaterialID = v_xmlNode.InnerText;
						break;
					}
				}
			}

			return v_StartingItemDef;
		}

		#endregion
	}
	
	/// <summary>
	/// A starting skill given by name with Min, Max and Mean integers. Nothing here checks that Min
	/// &lt;= Mean &lt;= Max.
	/// </summary>
	public sealed class StartingSkillDef
	{
		#region Fields
		
		public string Skill;
		
		public int Min;
		
		public int Max;
		
		public int Mean;
		
		#endregion
		#region Constructors

		public StartingSkillDef()
		{}

		#endregion
		#region Parser Methods

		/// <summary>
		/// Reads Skill, Min, Max and Mean. A missing or unparsable number stays 0.
		/// </summary>
		public static StartingSkillDef ParseXML( XmlNode xmlNode )
		{
			var v_StartingSkillDef = new StartingSkillDef();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "Skill":
					{
						v_StartingSkillDef.Skill = v_xmlNode.InnerText;
						break;
					}
					case "Min":
					{
						int t_int;
						// int.TryParse with no culture argument uses the current culture's number
						// format. Text such as "1.5" fails and leaves Min at 0.
						if ( int.TryParse( v_xmlNode.InnerText, out t_int ) ) { v_StartingSkillDef.Min = t_int; }
						break;
					}
					case "Max":
					{
						int t_int;
						if ( int.TryParse( v_xmlNode.InnerText, out t_int ) ) { v_StartingSkillDef.Max = t_int; }
						break;
					}
					case "Mean":
					{
						int t_int;
						if ( int.TryParse( v_xmlNode.InnerText, out t_int ) ) { v_StartingSkillDef.Mean = t_int; }
						break;
					}
				}
			}

			return v_StartingSkillDef;
		}

		#endregion
	}
	
	/// <summary>
	/// A class within a race: the race ID, a name, attributes, starting skills, starting equipment,
	/// template materials, and the goods and price modifiers it trades.
	/// </summary>
	public sealed class RaceClassDef
	{
		#region Fields
		
		/// <summary>
		/// Optional, so it keeps its initializer of 3. SquadDef defaults to 4 instead.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float BaseCombatValue = 3f;
		
		public string RaceID;
		
		public string Name;
		
		/// <summary>
		/// The item names given here ("Attribute", "Skill", "Equipment", "TemplateMaterialID") are
		/// the same element names that ParseXML matches below.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(FlattenContent = true, CollectionItemName = "Attribute")]
		public System.Collections.Generic.List<GameLibrary.AttributeDef> Attributes;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true, FlattenContent = true, CollectionItemName = "Skill")]
		public System.Collections.Generic.List<GameLibrary.StartingSkillDef> Skills;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(FlattenContent = true, CollectionItemName = "Equipment")]
		public System.Collections.Generic.List<GameLibrary.StartingItemDef> StartingItems;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true, FlattenContent = true, CollectionItemName = "TemplateMaterialID")]
		public string[] TemplateMaterialIDs;
		
		/// <summary>
		/// Not flattened, so the goods sit inside a "TradeGoods" wrapper element, each as a
		/// "TradeGood" child.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true, CollectionItemName = "TradeGood")]
		public GameLibrary.TradeGood[] TradeGoods;
		
		/// <summary>
		/// The item name is also "TradeGood", and the parser likewise reads "TradeGood" children
		/// inside the "TradeModifiers" wrapper.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true, CollectionItemName = "TradeGood")]
		public GameLibrary.TradeModifier[] TradeModifiers;
		
		#endregion
		#region Constructors

		public RaceClassDef()
		{}

		#endregion
		#region Parser Methods

		/// <summary>
		/// Lists are allocated up front, and the three array fields are filled after the loop, so
		/// none of the collections is null on return. Elements with the same name may repeat and
		/// are appended in order.
		/// </summary>
		public static RaceClassDef ParseXML( XmlNode xmlNode )
		{
			var v_RaceClassDef = new RaceClassDef();
			v_RaceClassDef.Attributes = new System.Collections.Generic.List<GameLibrary.AttributeDef>();
			v_RaceClassDef.Skills = new System.Collections.Generic.List<GameLibrary.StartingSkillDef>();
			v_RaceClassDef.StartingItems = new System.Collections.Generic.List<GameLibrary.StartingItemDef>();
			// Temporary lists collect values for the array fields, because arrays cannot grow
			// while the children are read.
			var t_TemplateMaterialIDs = new System.Collections.Generic.List<string>();
			var t_TradeGoods = new System.Collections.Generic.List<GameLibrary.TradeGood>();
			var t_TradeModifiers = new System.Collections.Generic.List<GameLibrary.TradeModifier>();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "RaceID":
					{
						v_RaceClassDef.RaceID = v_xmlNode.InnerText;
						break;
					}
					case "Name":
					{
						v_RaceClassDef.Name = v_xmlNode.InnerText;
						break;
					}
					case "BaseCombatValue":
					{
						float t_float;
						// Text that does not parse leaves the default of 3.
						if ( float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out t_float ) ) { v_RaceClassDef.BaseCombatValue = t_float; }
						break;
					}
					case "Attribute":
					{
						v_RaceClassDef.Attributes.Add( AttributeDef.ParseXML( v_xmlNode ) );
						break;
					}
					case "Skill":
					{
						v_RaceClassDef.Skills.Add( StartingSkillDef.ParseXML( v_xmlNode ) );
						break;
					}
					case "Equipment":
					{
						v_RaceClassDef.StartingItems.Add( StartingItemDef.ParseXML( v_xmlNode ) );
						break;
					}
					case "TemplateMaterialID":
					{
						t_TemplateMaterialIDs.Add( v_xmlNode.InnerText );
						break;
					}
					// Only "TradeGood" children of the wrapper are read. Other children of
					// TradeGoods are ignored.
					case "TradeGoods":
					{
						foreach ( XmlNode v_cxmlNode in v_xmlNode.ChildNodes )
						{
							switch ( v_cxmlNode.Name )
							{
								case "TradeGood":
								{
									t_TradeGoods.Add( TradeGood.ParseXML( v_cxmlNode ) );
									break;
								}
							}
						}
						break;
					}
					case "TradeModifiers":
					{
						foreach ( XmlNode v_cxmlNode in v_xmlNode.ChildNodes )
						{
							switch ( v_cxmlNode.Name )
							{
								// Each "TradeGood" child here becomes a TradeModifier, not a
								// TradeGood. The wrapper name decides which parser runs.
								case "TradeGood":
								{
									t_TradeModifiers.Add( TradeModifier.ParseXML( v_cxmlNode ) );
									break;
								}
							}
						}
						break;
					}
				}
			}

			// ToArray runs even when nothing was read, which gives empty arrays rather than null.
			v_RaceClassDef.TemplateMaterialIDs = t_TemplateMaterialIDs.ToArray();
			v_RaceClassDef.TradeGoods = t_TradeGoods.ToArray();
			v_RaceClassDef.TradeModifiers = t_TradeModifiers.ToArray();

			return v_RaceClassDef;
		}

		#endregion
	}
	
	/// <summary>
	/// A squad made of race classes, with a base combat value, a squad type and an AllClasses
	/// switch.
	/// </summary>
	public sealed class SquadDef
	{
		#region Fields
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float BaseCombatValue;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public GameLibrary.SquadType Type;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public bool AllClasses;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(FlattenContent = true, CollectionItemName = "Class")]
		public System.Collections.Generic.List<GameLibrary.RaceClassDef> Classes;
		
		#endregion
		#region Constructors

		/// <summary>
		/// Sets BaseCombatValue to 4 so that a Squad element without that value keeps it.
		/// </summary>
		public SquadDef()
		{
			this.BaseCombatValue = 4f;
			this.AllClasses = false;
		}

		#endregion
		#region Parser Methods

		public static SquadDef ParseXML( XmlNode xmlNode )
		{
			var v_SquadDef = new SquadDef();
			v_SquadDef.Classes = new System.Collections.Generic.List<GameLibrary.RaceClassDef>();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "BaseCombatValue":
					{
						float t_float;
						if ( float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out t_float ) ) { v_SquadDef.BaseCombatValue = t_float; }
						break;
					}
					case "Type":
					{
						GameLibrary.SquadType t_enum;
						// Enum.TryParse with no ignoreCase argument is case-sensitive. On failure
						// Type keeps its default, which is the enum's zero value.
						if ( Enum.TryParse( v_xmlNode.InnerText, out t_enum ) ) { v_SquadDef.Type = t_enum; }
						break;
					}
					case "AllClasses":
					{
						bool t_bool;
						// bool.TryParse accepts "true" or "false" in any letter case. Anything
						// else leaves AllClasses false.
						if ( bool.TryParse( v_xmlNode.InnerText, out t_bool ) ) { v_SquadDef.AllClasses = t_bool; }
						break;
					}
					case "Class":
					{
						v_SquadDef.Classes.Add( RaceClassDef.ParseXML( v_xmlNode ) );
						break;
					}
				}
			}

			return v_SquadDef;
		}

		#endregion
	}
	
	/// <summary>
	/// A good a race class can trade: race, gender, item, material, quality, an optional fixed
	/// value, a Min..Max amount and a Chance. The field initializers supply defaults for the
	/// optional parts.
	/// </summary>
	public sealed class TradeGood
	{
		#region Fields
		
		/// <summary>
		/// Defaults to "Human", and ItemID and MaterialID default to "Specific". These strings are
		/// kept whenever the element is absent.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public string RaceID = "Human";
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public GameLibrary.GenderType Gender;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public string ItemID = "Specific";
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public string MaterialID = "Specific";
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public GameLibrary.ItemQuality Quality = ItemQuality.Average;
		
		/// <summary>
		/// Unsigned, so negative text fails uint.TryParse and FixedValue stays 0.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public uint FixedValue;
		
		public int Min;
		
		public int Max;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float Chance = 75f;
		
		#endregion
		#region Constructors

		public TradeGood()
		{}

		#endregion
		#region Parser Methods

		/// <summary>
		/// Reads each known child and overwrites the matching field. Absent Min and Max stay 0.
		/// </summary>
		public static TradeGood ParseXML( XmlNode xmlNode )
		{
			var v_TradeGood = new TradeGood();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "RaceID":
					{
						v_TradeGood.RaceID = v_xmlNode.InnerText;
						break;
					}
					case "Gender":
					{
						GameLibrary.GenderType t_enum;
						if ( Enum.TryParse( v_xmlNode.InnerText, out t_enum ) ) { v_TradeGood.Gender = t_enum; }
						break;
					}
					case "ItemID":
					{
						v_TradeGood.ItemID = v_xmlNode.InnerText;
						break;
					}
					case "MaterialID":
					{
						v_TradeGood.MaterialID = v_xmlNode.InnerText;
						break;
					}
					case "Quality":
					{
						GameLibrary.ItemQuality t_enum;
						if ( Enum.TryParse( v_xmlNode.InnerText, out t_enum ) ) { v_TradeGood.Quality = t_enum; }
						break;
					}
					case "FixedValue":
					{
						uint t_uint;
						if ( uint.TryParse( v_xmlNode.InnerText, out t_uint ) ) { v_TradeGood.FixedValue = t_uint; }
						break;
					}
					case "Min":
					{
						int t_int;
						if ( int.TryParse( v_xmlNode.InnerText, out t_int ) ) { v_TradeGood.Min = t_int; }
						break;
					}
					case "Max":
					{
						int t_int;
						if ( int.TryParse( v_xmlNode.InnerText, out t_int ) ) { v_TradeGood.Max = t_int; }
						break;
					}
					case "Chance":
					{
						// The default of 75 is kept when Chance is missing or does not parse.
						float t_float;
						if ( float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out t_float ) ) { v_TradeGood.Chance = t_float; }
						break;
					}
				}
			}

			return v_TradeGood;
		}

		#endregion
	}
	
	/// <summary>
	/// Buy and sell multipliers for one item ID. RaceClassDef reads these from "TradeGood" elements
	/// inside "TradeModifiers".
	/// </summary>
	public sealed class TradeModifier
	{
		#region Fields
		
		public string ItemID;
		
		/// <summary>
		/// Both multipliers default to 1, so only the side the XML gives changes.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float BuyModifier = 1f;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float SellModifier = 1f;
		
		#endregion
		#region Constructors

		public TradeModifier()
		{}

		#endregion
		#region Parser Methods

		public static TradeModifier ParseXML( XmlNode xmlNode )
		{
			var v_TradeModifier = new TradeModifier();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "ItemID":
					{
						v_TradeModifier.ItemID = v_xmlNode.InnerText;
						break;
					}
					case "BuyModifier":
					{
						float t_float;
						if ( float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out t_float ) ) { v_TradeModifier.BuyModifier = t_float; }
						break;
					}
					case "SellModifier":
					{
						float t_float;
						if ( float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out t_float ) ) { v_TradeModifier.SellModifier = t_float; }
						break;
					}
				}
			}

			return v_TradeModifier;
		}

		#endregion
	}
	
	/// <summary>
	/// Top-level faction definition: identity, language, squads, and optional timing, wealth,
	/// population and strength values, plus three FloatRange settings.
	/// </summary>
	public sealed class FactionDef
	{
		#region Fields
		
		public string ID;
		
		public GameLibrary.FactionType Type;
		
		/// <summary>
		/// SubType and Description start as empty strings, so they are not null when the element is
		/// absent.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public string SubType = "";
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public string Description = "";
		
		public string LanguageID;
		
		/// <summary>
		/// Flattened, with each squad written as a "Squad" element directly under the faction.
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(FlattenContent = true, CollectionItemName = "Squad")]
		public System.Collections.Generic.List<GameLibrary.SquadDef> Squads;
		
		// Spawn timing and strength of factions that attack on a timer (beetles); optional for the rest.
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float StartingTime;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float SecondsBeforeStartAttacking;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float MinDayForRepeatSpawn;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float WealthModifier;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float WealthModifierDivisor;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float PopulationModifier;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float BaseStrength;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float PopulationSpawnBase;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float PopulationSpawnScale;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public GameLibrary.FloatRange InitialSpawnTime;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public GameLibrary.FloatRange RepeatSpawnTime;
		
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public GameLibrary.FloatRange PopulationSpawnRange;
		
		#endregion
		#region Constructors

		public FactionDef()
		{}

		#endregion
		#region Parser Methods

		/// <summary>
		/// Squad children are appended in order. All other children set a single field, so a
		/// repeated element overwrites the earlier value.
		/// </summary>
		public static FactionDef ParseXML( XmlNode xmlNode )
		{
			var v_FactionDef = new FactionDef();
			// Created before the loop, so Squads is never null on return, even when there are no
			// Squad elements.
			v_FactionDef.Squads = new System.Collections.Generic.List<GameLibrary.SquadDef>();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "ID":
					{
						v_FactionDef.ID = v_xmlNode.InnerText;
						break;
					}
					case "Type":
					{
						GameLibrary.FactionType t_enum;
						if ( Enum.TryParse( v_xmlNode.InnerText, out t_enum ) ) { v_FactionDef.Type = t_enum; }
						break;
					}
					case "SubType":
					{
						v_FactionDef.SubType = v_xmlNode.InnerText;
						break;
					}
					case "Description":
					{
						v_FactionDef.Description = v_xmlNode.InnerText;
						break;
					}
					case "LanguageID":
					{
						v_FactionDef.LanguageID = v_xmlNode.InnerText;
						break;
					}
					case "Squad":
					{
						v_FactionDef.Squads.Add( SquadDef.ParseXML( v_xmlNode ) );
						break;
					}
					case "StartingTime":
					{
						// TryParse writes straight into the field and sets it to 0 when parsing
						// fails. Bad text therefore gives 0, and it also erases a value set by an
						// earlier element with the same name. This applies to every float field
						// below as well.
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.StartingTime );
						break;
					}
					case "SecondsBeforeStartAttacking":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.SecondsBeforeStartAttacking );
						break;
					}
					case "MinDayForRepeatSpawn":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.MinDayForRepeatSpawn );
						break;
					}
					case "WealthModifier":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.WealthModifier );
						break;
					}
					case "WealthModifierDivisor":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.WealthModifierDivisor );
						break;
					}
					case "PopulationModifier":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.PopulationModifier );
						break;
					}
					case "BaseStrength":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.BaseStrength );
						break;
					}
					case "PopulationSpawnBase":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.PopulationSpawnBase );
						break;
					}
					case "PopulationSpawnScale":
					{
						float.TryParse( v_xmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v_FactionDef.PopulationSpawnScale );
						break;
					}
					// The three range fields are replaced by whatever FloatRange.ParseXML returns
					// for that element, and keep their default when the element is absent.
					case "InitialSpawnTime":
					{
						v_FactionDef.InitialSpawnTime = FloatRange.ParseXML( v_xmlNode );
						break;
					}
					case "RepeatSpawnTime":
					{
						v_FactionDef.RepeatSpawnTime = FloatRange.ParseXML( v_xmlNode );
						break;
					}
					case "PopulationSpawnRange":
					{
						v_FactionDef.PopulationSpawnRange = FloatRange.ParseXML( v_xmlNode );
						break;
					}
				}
			}

			return v_FactionDef;
		}

		#endregion
	}
	
	/// <summary>
	/// Wraps a ConstructionProperty flag set, with helpers to test, set and clear single bits.
	/// </summary>
	public sealed class ConstructionProperties
	{
		#region Fields
		
		public GameLibrary.ConstructionProperty Flags;
		
		#endregion
		#region Constructors

		/// <summary>
		/// With no arguments the set starts as DestroyOnDemolish.
		/// </summary>
		public ConstructionProperties()
		{
			this.Flags = ConstructionProperty.DestroyOnDemolish;
		}

		public ConstructionProperties( GameLibrary.ConstructionProperty flags )
		{
			this.Flags = flags;
		}

		#endregion
		#region Parser Methods

		/// <summary>
		/// Only "Flags" children are read. Without one, the constructor default remains.
		/// </summary>
		public static ConstructionProperties ParseXML( XmlNode xmlNode )
		{
			var v_ConstructionProperties = new ConstructionProperties();
			
			foreach ( XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				switch ( v_xmlNode.Name )
				{
					case "Flags":
					{
						// The constructor's default of DestroyOnDemolish is cleared here, so a
						// Flags element yields exactly the flags it lists.
						v_ConstructionProperties.Flags = 0;
						// The comma-separated list is parsed piece by piece. For example "A,B"
						// becomes two pieces. A piece that does not parse is skipped, and an empty
						// element yields the single piece "", which fails, so Flags stays 0.
						var t_str = v_xmlNode.InnerText.Split(',');
						foreach ( var v_str in t_str )
						{
							GameLibrary.ConstructionProperty t_enum;
							// AddFlag ORs each parsed value into the set, so repeated names make
							// no difference.
							if ( Enum.TryParse( v_str, out t_enum ) ) { v_ConstructionProperties.AddFlag( t_enum ); }
						}
						break;
					}
				}
			}

			return v_ConstructionProperties;
		}

		#endregion
		#region Methods
		
		/// <summary>
		/// Returns true when any bit of flag is set in Flags. For a combined mask such as A|B, this
		/// returns true even if only A is present.
		/// </summary>
		public bool HasFlag( ConstructionProperty flag )
		{
			return ((int)Flags & (int)flag) != 0;
		}
		
		/// <summary>
		/// Bitwise OR. Adding a flag that is already set changes nothing.
		/// </summary>
		public void AddFlag( ConstructionProperty flag )
		{
			Flags = Flags | flag;
		}
		
		/// <summary>
		/// AND with the complement clears only the bits in flag and leaves all other bits as they
		/// were.
		/// </summary>
		public void ClearFlag( ConstructionProperty flag )
		{
			Flags = Flags & ~flag;
		}

		#endregion
	}
}
