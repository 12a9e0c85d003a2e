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
		/// Reads item and material IDs from the root's direct children; any field whose element is
		/// missing stays null, and a repeated element keeps the last value.
		/// </summary>
		public static AutomatonSettings ParseXML(string path)
		{
			var temp = new AutomatonSettings();

			XmlDocument xmlDocument = new XmlDocument();

			xmlDocument.Load(path);

			foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "AutomatonItemID":
						temp.AutomatonItemID = childNode.InnerText;
						break;

					case "CoreItemID":
						temp.CoreItemID = childNode.InnerText;
						break;
					case "FuelItemID":
						temp.FuelItemID = childNode.InnerText;
						break;

					case "FuelMaterialID":
						temp.FuelMaterialID = childNode.InnerText;
						break;

					case "RepairWorkshopID":
						temp.RepairWorkshopID = childNode.InnerText;
						break;
				}
			}

			return temp;
		}
	}
}
