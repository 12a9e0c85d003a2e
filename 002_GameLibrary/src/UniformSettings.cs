/*
 * Loads uniform settings from an XML file. Each DefaultUniform and MaterialGroup element becomes
 * one entry, parsed by the nested Uniform and MaterialGroup classes. The ItemID children of every
 * Weapon, Shield or Armor element are appended to a flat list per slot, so several such elements
 * merge. Each Any1HWeapon or Any2HWeapon element instead adds its own list of MaterialID values.
 */
namespace GameLibrary
{
	using System.Collections.Generic;
	using System.Xml;

	using Microsoft.Xna.Framework.Content;

	public sealed class UniformSettings
	{
		[ContentSerializer(FlattenContent = true, CollectionItemName = "DefaultUniform")]
		public List<Uniform> DefaultUniforms;

		[ContentSerializer(FlattenContent = true, CollectionItemName = "MaterialGroup")]
		public List<MaterialGroup> MaterialGroups;

		[ContentSerializer(CollectionItemName = "ItemID")]
		public List<string> Weapons;

		[ContentSerializer(CollectionItemName = "ItemID")]
		public List<string> Shield;

		[ContentSerializer(CollectionItemName = "ItemID")]
		public List<string> Armor;

		[ContentSerializer(FlattenContent = true, CollectionItemName = "Any1HWeapon")]
		public List<List<string>> Any1HWeapon;

		[ContentSerializer(FlattenContent = true, CollectionItemName = "Any2HWeapon")]
		public List<List<string>> Any2HWeapon;

		public UniformSettings()
		{
		}

		/// <summary>
		/// Takes a file path, not a node, and all list fields are non-null on return even if the
		/// file names none of them.
		/// </summary>
		public static UniformSettings ParseXML(string path)
		{
			UniformSettings uniformSettings = new UniformSettings();

			uniformSettings.DefaultUniforms = new List<Uniform>();
			uniformSettings.MaterialGroups = new List<MaterialGroup>();

			uniformSettings.Weapons = new List<string>();
			uniformSettings.Shield = new List<string>();
			uniformSettings.Armor = new List<string>();

			uniformSettings.Any1HWeapon = new List<List<string>>();
			uniformSettings.Any2HWeapon = new List<List<string>>();

			XmlDocument doc = new XmlDocument();
			// With no resolver, the document loads without fetching external resources such as
			// referenced DTDs or entities.
			doc.XmlResolver = null;
			doc.Load(path);
			
			// Only direct children of the root element are read. Unmatched names are skipped.
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				switch (node.Name)
				{
					case Strings.DEFAULTUNIFORM:
						{
							uniformSettings.DefaultUniforms.Add(Uniform.ParseXML(node));
							break;
						}
					case Strings.MATERIALGROUP:
						{
							uniformSettings.MaterialGroups.Add(MaterialGroup.ParseXML(node));
							break;
						}
					case Strings.WEAPON:
						{
							// Only ItemID children are kept. Other child elements inside Weapon
							// are ignored, and the same holds for Shield and Armor below.
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.ITEMID)
								{
									uniformSettings.Weapons.Add(n.InnerText);
								}
							}
							break;
						}
					case Strings.SHIELD:
						{
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.ITEMID)
								{
									uniformSettings.Shield.Add(n.InnerText);
								}
							}
							break;
						}
					case Strings.ARMOR:
						{
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.ITEMID)
								{
									uniformSettings.Armor.Add(n.InnerText);
								}
							}
							break;
						}
					case Strings.ANY1HWEAPON:
						{
							// A fresh list per element keeps each Any1HWeapon entry separate. An
							// element with no MaterialID children still adds an empty list.
							List<string> materialIDs = new List<string>();
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.MATERIALID)
								{
									materialIDs.Add(n.InnerText);
								}
							}
							uniformSettings.Any1HWeapon.Add(materialIDs);
							break;
						}
					case Strings.ANY2HWEAPON:
						{
							List<string> materialIDs = new List<string>();
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.MATERIALID)
								{
									materialIDs.Add(n.InnerText);
								}
							}
							uniformSettings.Any2HWeapon.Add(materialIDs);
							break;
						}
				}
			}
			return uniformSettings;
		}

		/// <summary>
		/// One named set of item IDs per body slot. Fields whose elements are absent stay null.
		/// </summary>
		public sealed class Uniform
		{
			public string Name;
			public string HeadItemID;
			public string BodyItemID;
			public string ArmItemID;
			public string LegItemID;
			public string GloveItemID;
			public string FootItemID;
			public string LeftHandItemID;
			public string RightHandItemID;

			public Uniform()
			{
			}

			public static Uniform ParseXML(XmlNode xmlNode)
			{
				Uniform uniform = new Uniform();

				// A repeated slot element overwrites the earlier value, so the last one wins.
				foreach (XmlNode node in xmlNode.ChildNodes)
				{
					switch (node.Name)
					{
						case Strings.NAME:
						{
							uniform.Name = node.InnerText;
							break;
						}
						case Strings.HEADITEMID:
						{
							uniform.HeadItemID = node.InnerText;
							break;
						}
						case Strings.FOOTITEMID:
						{
							uniform.FootItemID = node.InnerText;
							break;
						}
						case Strings.BODYITEMID:
						{
							uniform.BodyItemID = node.InnerText;
							break;
						}
						case Strings.ARMITEMID:
						{
							uniform.ArmItemID = node.InnerText;
							break;
						}
						case Strings.LEGITEMID:
						{
							uniform.LegItemID = node.InnerText;
							break;
						}
						case Strings.GLOVEITEMID:
						{
							uniform.GloveItemID = node.InnerText;
							break;
						}
						case Strings.LEFTITEMID:
						{
							uniform.LeftHandItemID = node.InnerText;
							break;
						}
						case Strings.RIGHTITEMID:
						{
							uniform.RightHandItemID = node.InnerText;
							break;
						}
					}
				}
				return uniform;
			}
		}

		/// <summary>
		/// Pairs a list of material IDs with a list of item IDs. Both lists are always created by
		/// ParseXML.
		/// </summary>
		public sealed class MaterialGroup
		{
			[ContentSerializer(FlattenContent = true, CollectionItemName = "OrderedMaterialID")]
			public List<string> OrderedMaterialIDs;

			[ContentSerializer(FlattenContent = true, CollectionItemName = "ItemID")]
			public List<string> ItemIDs;

			public MaterialGroup()
			{
			}

			public static MaterialGroup ParseXML(XmlNode xmlNode)
			{
				MaterialGroup materialGroup = new MaterialGroup();
				
				materialGroup.OrderedMaterialIDs = new List<string>();
				materialGroup.ItemIDs = new List<string>();

				foreach (XmlNode node in xmlNode.ChildNodes)
				{
					switch (node.Name)
					{
						case Strings.ORDEREDMATERIALID:
							{
								// Material IDs are appended in document order, which this list
								// preserves.
								materialGroup.OrderedMaterialIDs.Add(node.InnerText);
								break;
							}
						case Strings.ITEMID:
							{
								materialGroup.ItemIDs.Add(node.InnerText);
								break;
							}
					}
				}
				return materialGroup;
			}
		}
	}
}
