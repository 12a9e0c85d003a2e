/*
 * Holds lists of construction IDs grouped by kind, such as doors, containers and torches, plus a
 * default floor ID, a construction-to-floor map and a tunnel sprite. The ContentSerializer
 * attributes describe this layout for the content pipeline. ParseXML builds an instance by hand
 * from an XML file: it creates every collection first, then walks the root's children and fills
 * the matching member.
 */
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using System.Xml;

namespace GameLibrary
{
	public sealed class ConstructionSettings
	{
		[ContentSerializer(CollectionItemName = "ConstructionID")]
		public List<string> Doors;

		[ContentSerializer(CollectionItemName = "ConstructionID")]
		public List<string> ConstructedContainers;

		[ContentSerializer(CollectionItemName = "ConstructionID")]
		public List<string> Torches;

		[ContentSerializer(CollectionItemName = "ConstructionID")]
		public List<string> Fences;

		[ContentSerializer(CollectionItemName = "ConstructionID")]
		public List<string> Wells;

		[ContentSerializer(CollectionItemName = "ConstructionID")]
		public List<string> Troughs;
        
		[ContentSerializer(CollectionItemName = "ConstructionID")]
		public List<string> AlarmBells;

        [ContentSerializer(CollectionItemName = "ConstructionID")]
        public List<string> SkullPikes;

		public string DefaultFloorConstructionID;

        [ContentSerializer(FlattenContent = true, CollectionItemName = "ConstructionFloorPair")]
		public Dictionary<string, string> ConstructionToMatchingFloorID;

        [ContentSerializer(FlattenContent = true, CollectionItemName = "ConvertConstructionIDToNaturalTerrain")]
        public List<string> ConvertToNaturalTerrainIDs;

        [ContentSerializer(CollectionItemName = "SpriteID")]
        public SpriteDesc[] GoblinTunnelSprite;

        public ConstructionSettings()
        {
        }

		/// <summary>
		/// Every list and the dictionary are created before reading, so a section absent from the
		/// file reads as empty rather than null. DefaultFloorConstructionID and GoblinTunnelSprite
		/// get no such default and stay null when absent.
		/// </summary>
		public static ConstructionSettings ParseXML(string path)
		{
			var temp = new ConstructionSettings();

			temp.Doors = new List<string>();
			temp.ConstructedContainers = new List<string>();
			temp.Torches = new List<string>();
			temp.Fences = new List<string>();
			temp.Wells = new List<string>();
			temp.Troughs = new List<string>();
			temp.AlarmBells = new List<string>();
            temp.SkullPikes = new List<string>();
            temp.ConstructionToMatchingFloorID = new Dictionary<string, string>();
            temp.ConvertToNaturalTerrainIDs = new List<string>();

			XmlDocument xmlDocument = new XmlDocument();

			xmlDocument.Load(path);

			foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes)
			{
				switch (childNode.Name)
				{
					// In each list section only children named ConstructionID are kept, so
					// comments or other elements inside are skipped. A section that appears twice
					// appends to the same list, so duplicate IDs are kept.
					case "Doors":
						foreach (XmlNode idNode in childNode.ChildNodes)
							if (idNode.Name == "ConstructionID")
								temp.Doors.Add(idNode.InnerText);
						break;
					case "ConstructedContainers":
						foreach (XmlNode idNode in childNode.ChildNodes)
							if (idNode.Name == "ConstructionID")
								temp.ConstructedContainers.Add(idNode.InnerText);
						break;
					case "Torches":
						foreach (XmlNode idNode in childNode.ChildNodes)
							if (idNode.Name == "ConstructionID")
								temp.Torches.Add(idNode.InnerText);
						break;
					case "Fences":
						foreach (XmlNode idNode in childNode.ChildNodes)
							if (idNode.Name == "ConstructionID")
								temp.Fences.Add(idNode.InnerText);
						break;
					case "Wells":
						foreach (XmlNode idNode in childNode.ChildNodes)
							if (idNode.Name == "ConstructionID")
								temp.Wells.Add(idNode.InnerText);
						break;
					case "Troughs":
						foreach (XmlNode idNode in childNode.ChildNodes)
							if (idNode.Name == "ConstructionID")
								temp.Troughs.Add(idNode.InnerText);
						break;
					case "AlarmBells":
						foreach (XmlNode idNode in childNode.ChildNodes)
							if (idNode.Name == "ConstructionID")
								temp.AlarmBells.Add(idNode.InnerText);
						break;
				    case "SkullPikes":
				        foreach (XmlNode idNode in childNode.ChildNodes)
				            if (idNode.Name == "ConstructionID")
				                temp.SkullPikes.Add(idNode.InnerText);
				        break;

                    case "DefaultFloorConstructionID":
				        temp.DefaultFloorConstructionID = childNode.InnerText;
						break;

				    // Passes the dictionary created above, not a new one, together with this
				    // element.
				    case "ConstructionToMatchingFloorID":
                        ParseXMLHelper.StringStringDictionary(childNode,
                            temp.ConstructionToMatchingFloorID);
						break;

                    // Unlike the list sections above, each ConvertToNaturalTerrainIDs element adds
                    // its whole InnerText as one entry, so several IDs need several such elements.
                    case "ConvertToNaturalTerrainIDs":
                        temp.ConvertToNaturalTerrainIDs.Add(childNode.InnerText);
                        break;

                    // The returned array replaces any earlier one, so if this element repeats only
                    // the last one is kept.
                    case "GoblinTunnelSprite":
                        temp.GoblinTunnelSprite = ParseXMLHelper.SpriteDescArray(childNode);
				        break;
				}
			}

			return temp;
		}



	}
}
