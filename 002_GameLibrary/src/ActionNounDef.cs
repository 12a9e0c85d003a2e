/*
 * Builds a singular and plural word pair from the Singular and Plural child elements of an XML
 * node. Other children are ignored, and a missing element leaves its field null.
 */
using System.Xml;

namespace GameLibrary
{
	public sealed class ActionNounDef
	{
		public string Singular;

		public string Plural;

		public ActionNounDef()
		{ }

		public static ActionNounDef ParseXML(XmlNode xmlNode)
		{
			ActionNounDef newSettings = new ActionNounDef();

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
