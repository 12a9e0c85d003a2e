namespace GameLibrary
{
	using System.Collections.Generic;
	using System.Xml;

	using Microsoft.Xna.Framework.Content;

	/// <summary>
	/// Parsed directly from a file path; all lists are created before reading, so none is null even
	/// if the file lacks those sections.
	/// </summary>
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

		public static UniformSettings ParseXML(string path)
		{
			UniformSettings obj = new UniformSettings();

			obj.DefaultUniforms = new List<Uniform>();
			obj.MaterialGroups = new List<MaterialGroup>();

			obj.Weapons = new List<string>();
			obj.Shield = new List<string>();
			obj.Armor = new List<string>();

			obj.Any1HWeapon = new List<List<string>>();
			obj.Any2HWeapon = new List<List<string>>();

			XmlDocument doc = new XmlDocument();
			// A null resolver stops the document from fetching external DTDs or entities while
			// loading.
			doc.XmlResolver = null;
			doc.Load(path);
			
			// Only direct children of the root are read; unknown tags are skipped.
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				switch (node.Name)
				{
					case Strings.DEFAULTUNIFORM:
						{
							obj.DefaultUniforms.Add(Uniform.ParseXML(node));
							break;
						}
					case Strings.MATERIALGROUP:
						{
							obj.MaterialGroups.Add(MaterialGroup.ParseXML(node));
							break;
						}
					// Weapon, Shield and Armor sections may repeat; their ItemID children are
					// appended to one flat list, keeping duplicates.
					case Strings.WEAPON:
						{
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.ITEMID)
								{
									obj.Weapons.Add(n.InnerText);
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
									obj.Shield.Add(n.InnerText);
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
									obj.Armor.Add(n.InnerText);
								}
							}
							break;
						}
					case Strings.ANY1HWEAPON:
						{
							// Each Any1HWeapon section becomes its own inner list of MaterialID
							// values, so the outer list keeps one entry per section, even an empty
							// one.
							List<string> list = new List<string>();
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.MATERIALID)
								{
									list.Add(n.InnerText);
								}
							}
							obj.Any1HWeapon.Add(list);
							break;
						}
					case Strings.ANY2HWEAPON:
						{
							List<string> list = new List<string>();
							foreach (XmlNode n in node.ChildNodes)
							{
								if (n.Name == Strings.MATERIALID)
								{
									list.Add(n.InnerText);
								}
							}
							obj.Any2HWeapon.Add(list);
							break;
						}
				}
			}
			return obj;
		}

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

			/// <summary>
			/// Slots without a tag stay null; a repeated slot tag overwrites the earlier one.
			/// </summary>
			public static Uniform ParseXML(XmlNode xmlNode)
			{
				Uniform obj = new Uniform();

				foreach (XmlNode node in xmlNode.ChildNodes)
				{
					switch (node.Name)
					{
						case Strings.NAME:
						{
							obj.Name = node.InnerText;
							break;
						}
						case Strings.HEADITEMID:
						{
							obj.HeadItemID = node.InnerText;
							break;
						}
						case Strings.FOOTITEMID:
						{
							obj.FootItemID = node.InnerText;
							break;
						}
						case Strings.BODYITEMID:
						{
							obj.BodyItemID = node.InnerText;
							break;
						}
						case Strings.ARMITEMID:
						{
							obj.ArmItemID = node.InnerText;
							break;
						}
						case Strings.LEGITEMID:
						{
							obj.LegItemID = node.InnerText;
							break;
						}
						case Strings.GLOVEITEMID:
						{
							obj.GloveItemID = node.InnerText;
							break;
						}
						case Strings.LEFTITEMID:
						{
							obj.LeftHandItemID = node.InnerText;
							break;
						}
						case Strings.RIGHTITEMID:
						{
							obj.RightHandItemID = node.InnerText;
							break;
						}
					}
				}
				return obj;
			}
		}

		public sealed class MaterialGroup
		{
			[ContentSerializer(FlattenContent = true, CollectionItemName = "OrderedMaterialID")]
			public List<string> OrderedMaterialIDs;

			[ContentSerializer(FlattenContent = true, CollectionItemName = "ItemID")]
			public List<string> ItemIDs;

			public MaterialGroup()
			{
			}

			/// <summary>
			/// OrderedMaterialIDs keeps document order, which is the order the group relies on;
			/// duplicates are kept.
			/// </summary>
			public static MaterialGroup ParseXML(XmlNode xmlNode)
			{
				MaterialGroup obj = new MaterialGroup();
				
				obj.OrderedMaterialIDs = new List<string>();
				obj.ItemIDs = new List<string>();

				foreach (XmlNode node in xmlNode.ChildNodes)
				{
					switch (node.Name)
					{
						case Strings.ORDEREDMATERIALID:
							{
								obj.OrderedMaterialIDs.Add(node.InnerText);
								break;
							}
						case Strings.ITEMID:
							{
								obj.ItemIDs.Add(node.InnerText);
								break;
							}
					}
				}
				return obj;
			}
		}
	}
}
