/*
 * Reads one adjective from the text of the node's "Word" child. Other children are skipped, and if
 * there are several Word children the last one wins.
 */
using System.Xml;

namespace GameLibrary
{
	public sealed class AdjectiveDef
	{
		public string Adjective;

		public AdjectiveDef()
		{ }

		public static AdjectiveDef ParseXML(XmlNode xmlNode)
		{
			AdjectiveDef newSettings = new AdjectiveDef();

			foreach(XmlNode child in xmlNode.ChildNodes)
			{
				switch(child.Name)
				{
					case "Word":
						newSettings.Adjective = child.InnerText;
						break;
				}
			}

			return newSettings;
		}
	}
}
