/*
 * Loads workshop configuration from an XML file. It holds construction-to-workshop ID mappings,
 * floor sprite descriptions, several named workshop IDs, and a list of weighted materials for each
 * core item. AddWorkshopSettings merges another loaded instance into this one, and existing
 * entries win when keys collide. PickWeightedMaterial chooses a material for a core item with a
 * weighted random roll. Both dictionaries must be non-null before merging or picking, which
 * ParseXML ensures.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GameLibrary
{
	public sealed class WorkshopSettings
	{
		public Dictionary<string, string> ConstructionIDToWorkshopID;

		[Microsoft.Xna.Framework.Content.ContentSerializer(CollectionItemName = "SpriteID")]
		public SpriteDesc[] FloorSprite;

		public string SmeltItemID;

		public string ButcherShopID;

		public string TinkerBenchID;

		public string MarketStallID;

		public string SmelterID;

		public string ProspectorID;

		public string TrainingGroundsID;

		[Microsoft.Xna.Framework.Content.ContentSerializer(CollectionItemName = "CoreItemIDToMaterialIDs")]
		public Dictionary<string, List<WeightedMaterial>> CoreItemIDsToMaterialIDs;

		public WorkshopSettings()
		{ }

		/// <summary>
		/// Only the two dictionaries are merged. The other instance's ID fields and FloorSprite are
		/// not copied.
		/// </summary>
		public void AddWorkshopSettings(WorkshopSettings newWorkshopSettings)
		{
			foreach(KeyValuePair<string, string> nameMap in newWorkshopSettings.ConstructionIDToWorkshopID)
			{
				// The first mapping for a key is kept. If both instances map "A", this instance's
				// value stays.
				if(!ConstructionIDToWorkshopID.ContainsKey(nameMap.Key))
				{
					ConstructionIDToWorkshopID.Add(nameMap.Key, nameMap.Value);
				}
			}

			foreach(KeyValuePair<string, List<WeightedMaterial>> materialMap in newWorkshopSettings.CoreItemIDsToMaterialIDs)
			{
				List<WeightedMaterial> existingMaterials;
				if(CoreItemIDsToMaterialIDs.TryGetValue(materialMap.Key, out existingMaterials))
				{
					foreach(WeightedMaterial newMaterial in materialMap.Value)
					{
						bool foundMaterial = false;

						foreach(WeightedMaterial existingMaterial in existingMaterials)
						{
							// Materials are compared by MaterialID only. A new entry with the same
							// ID but a different weight is skipped, and the existing weight is
							// kept.
							if(existingMaterial.MaterialID == newMaterial.MaterialID)
							{
								foundMaterial = true;

								break;
							}
						}

						if(!foundMaterial)
						{
							existingMaterials.Add(newMaterial);
						}
					}

					continue;
				}

				// The list is copied, so later merges into this entry leave the other instance's
				// list unchanged.
				CoreItemIDsToMaterialIDs.Add(materialMap.Key, new List<WeightedMaterial>(materialMap.Value));
			}
		}

		public static WorkshopSettings ParseXML(string path)
		{
			WorkshopSettings newSettings = new WorkshopSettings();
			newSettings.ConstructionIDToWorkshopID = new Dictionary<string, string>();
			newSettings.CoreItemIDsToMaterialIDs = new Dictionary<string, List<WeightedMaterial>>();

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			foreach(XmlNode node in doc.DocumentElement.ChildNodes)
			{
				switch(node.Name)
				{
					case "ConstructionIdToWorkshopId":
						foreach(XmlNode child in node.ChildNodes)
						{
							switch(child.Name)
							{
								case "Idmap":
									ParseXMLHelper.StringStringDictionary(child, newSettings.ConstructionIDToWorkshopID);
									break;
								default:
									break;
							}
						}
						break;
					case "FloorSpriteDesc":
						// Every child node, including XML comment nodes, counts toward the array
						// size and is passed to SpriteDesc.ParseXML, whatever its name.
						newSettings.FloorSprite = new SpriteDesc[node.ChildNodes.Count];
						int index = 0;

						foreach(XmlNode child in node.ChildNodes)
						{
							newSettings.FloorSprite[index++] = SpriteDesc.ParseXML(child);
						}
						break;
					case "SmeltItemID":
						newSettings.SmeltItemID = node.InnerText;
						break;
					case "ButcherShopID":
						newSettings.ButcherShopID = node.InnerText;
						break;
					case "TinkerBenchID":
						newSettings.TinkerBenchID = node.InnerText;
						break;
					case "MarketStallID":
						newSettings.MarketStallID = node.InnerText;
						break;
					case "SmelterID":
						newSettings.SmelterID = node.InnerText;
						break;
					case "ProspectorID":
						newSettings.ProspectorID = node.InnerText;
						break;
					case "TrainingGroundsID":
						newSettings.TrainingGroundsID = node.InnerText;
						break;
					case "IDMaterialMap":
						foreach(XmlNode child in node.ChildNodes)
						{
							switch(child.Name)
							{
								case "Map":
									// Each Map adds one dictionary entry. A repeated CoreItemId in
									// the same file makes Dictionary.Add throw.
									ItemIDsToMaterialIdsMapHelper(child, newSettings.CoreItemIDsToMaterialIDs);
									break;
							}
						}
						break;
					default:
						break;
				}
			}

			return newSettings;
		}

		/// <summary>
		/// First sums the weights and returns materialID at once if the list contains it. Otherwise
		/// it rolls in [0, total) and walks the running sum. For example, with weights 1 and 3 the
		/// total is 4. A roll of 0.5 is below 1 and picks the first material. A roll of 2.7 passes
		/// 1 and falls below 4, so it picks the second.
		/// </summary>
		public string PickWeightedMaterial(string itemID, Random rand, string materialID = "MATERIALID_NONE")
		{
			List<WeightedMaterial> materials;
			if(!CoreItemIDsToMaterialIDs.TryGetValue(itemID, out materials))
			{
				return "MATERIALID_NONE";
			}

			float weights = 0f;

			foreach(WeightedMaterial material in materials)
			{
				// This check runs while summing, so a match returns before any roll, whatever the
				// weights are.
				if(material.MaterialID == materialID)
				{
					return materialID;
				}

				weights += material.Weight;
			}

			float roll = (float)rand.NextDouble() * weights;

			float materialRoll = 0;

			foreach(WeightedMaterial material in materials)
			{
				materialRoll += material.Weight;

				if(roll < materialRoll)
				{
					return material.MaterialID;
				}
			}

			// Reached when the list is empty or every weight is zero, because the roll is 0 and 0
			// < 0 fails.
			return "MATERIALID_NONE";
		}

		private static void ItemIDsToMaterialIdsMapHelper(XmlNode node, Dictionary<string, List<WeightedMaterial>> coreItemIDsToMaterialIDs)
		{
			string coreItemID = null;
			List<WeightedMaterial> materials = new List<WeightedMaterial>();

			foreach(XmlNode child in node.ChildNodes)
			{
				switch(child.Name)
				{
					case "CoreItemId":
						coreItemID = child.InnerText;
						break;
					case "Mats":
						foreach(XmlNode material in child.ChildNodes)
						{
							switch(material.Name)
							{
								case "Material":
									materials.Add(WeightedMaterial.ParseXML(material));
									break;
							}
						}
						break;
				}
			}

			// A Map without a CoreItemId is dropped along with its materials. If CoreItemId
			// repeats within one Map, the last value is used.
			if(coreItemID != null)
			{
				coreItemIDsToMaterialIDs.Add(coreItemID, materials);
			}
		}
	}
}
