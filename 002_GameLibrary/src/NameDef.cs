/*
 * Parses a name list definition from XML: an ID, an order value, minimum and maximum lengths, and
 * the text of every "Name" child gathered into one list. The list is created before the loop, so
 * it is empty rather than null when there are no Name children.
 */
using System.Collections.Generic;
using System.Xml;

namespace GameLibrary
{
	public sealed class NameDef
	{
		public string NameID;

		public int Order;

		public int MinLength;

		public int MaxLength;

		[Microsoft.Xna.Framework.Content.ContentSerializer(FlattenContent = true, CollectionItemName = "Name")]
		public List<string> Names;

		public NameDef()
		{ }

		public static NameDef ParseXML(XmlNode xmlNode)
		{
			NameDef newSettings = new NameDef();
			newSettings.Names = new List<string>();

			int orderTemp;
			int minLengthTemp;
			int maxLengthTemp;

			foreach(XmlNode child in xmlNode.ChildNodes)
			{
				switch(child.Name)
				{
					case "ID":
						newSettings.NameID = child.InnerText;
						break;
					case "Order":
						// If the text is not a valid integer it is skipped, and the field keeps
						// its earlier value. That value is 0 unless an earlier element of the same
						// name set it. Min and Max follow the same rule.
						if(int.TryParse(child.InnerText, out orderTemp))
						{
							newSettings.Order = orderTemp;
						}
						break;
					case "Min":
						if(int.TryParse(child.InnerText, out minLengthTemp))
						{
							newSettings.MinLength = minLengthTemp;
						}
						break;
					case "Max":
						if(int.TryParse(child.InnerText, out maxLengthTemp))
						{
							newSettings.MaxLength = maxLengthTemp;
						}
						break;
					case "Name":
						// Names are kept in document order, and duplicates are not removed.
						newSettings.Names.Add(child.InnerText);
						break;
				}
			}

			return newSettings;
		}
	}
}
