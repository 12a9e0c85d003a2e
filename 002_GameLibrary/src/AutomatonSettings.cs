/*
 * Reads automaton-related IDs from an XML file: ParseXML loads the document and copies the text of
 * each recognised child of the root element into the field of the same name.
 */
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class AutomatonSettings
    {
		public string AutomatonItemID;

		public string CoreItemID;
		public string FuelItemID;
		
		public string FuelMaterialID;
		
		public string RepairWorkshopID;

        public AutomatonSettings()
        {
        }

		/// <summary>
		/// Only direct children of the root are read. Unknown elements are ignored, a missing
		/// element leaves its field null, and a repeated one keeps the last text. Load throws if
		/// the file is missing or is not well-formed XML.
		/// </summary>
		public static AutomatonSettings ParseXML(string path)
		{
			var automatonSettings = new AutomatonSettings();

			XmlDocument xmlDocument = new XmlDocument();

			xmlDocument.Load(path);

			foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "AutomatonItemID":
						automatonSettings.AutomatonItemID = childNode.InnerText;
						break;

					case "CoreItemID":
						automatonSettings.CoreItemID = childNode.InnerText;
						break;
					case "FuelItemID":
						automatonSettings.FuelItemID = childNode.InnerText;
						break;

					case "FuelMaterialID":
						automatonSettings.FuelMaterialID = childNode.InnerText;
						break;

					case "RepairWorkshopID":
						automatonSettings.RepairWorkshopID = childNode.InnerText;
						break;
				}
			}

			return automatonSettings;
		}
	}
}
