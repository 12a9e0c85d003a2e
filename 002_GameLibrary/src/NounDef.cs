/*
 * Builds a noun's singular and plural forms from the Singular and Plural child elements of an XML
 * node. Unknown children are ignored, and a missing element leaves its field null.
 */
using System.Xml;

namespace GameLibrary
{
	public sealed class NounDef
	{
		public string Singular;

		public string Plural;

		public NounDef()
		{ }

		public static NounDef ParseXML(XmlNode xmlNode)
		{
			NounDef newSettings = new NounDef();

			foreach(XmlNode child in xmlNode.ChildNodes)
			{
				switch(child.Name)
				{
					case "Singular":
						newSettings.Singular = child.InnerText;
						break;
					case "Plural":
						newSettings.Plural = child.InnerText;
						break;
				}
			}

			return newSettings;
		}
	}
}
