/*
 * Reads the forms of one verb from same-named child elements of an XML node: infinitive, simple
 * present, simple past, past participle and present participle. Missing elements leave their
 * fields null, unknown ones are ignored, and if an element repeats, the last one wins.
 */
using System.Xml;

namespace GameLibrary
{
	public sealed class VerbDef
	{
		public string Verb;

		public string SimplePresent;

		public string SimplePast;

		public string PastParticiple;

		public string PresentParticiple;

		public VerbDef()
		{ }

		public static VerbDef ParseXML(XmlNode xmlNode)
		{
			VerbDef newSettings = new VerbDef();

			foreach(XmlNode child in xmlNode.ChildNodes)
			{
				switch(child.Name)
				{
					// The element is named Infinitive, but its text is stored in the Verb field.
					case "Infinitive":
						newSettings.Verb = child.InnerText;
						break;
					case "SimplePresent":
						newSettings.SimplePresent = child.InnerText;
						break;
					case "SimplePast":
						newSettings.SimplePast = child.InnerText;
						break;
					case "PastParticiple":
						newSettings.PastParticiple = child.InnerText;
						break;
					case "PresentParticiple":
						newSettings.PresentParticiple = child.InnerText;
						break;
				}
			}

			return newSettings;
		}
	}
}
