/*
 * Parses an ordered list of parts of speech from the node's "Part" children. Text that
 * Enum.TryParse cannot match to a PartOfSpeech value is dropped silently. The resulting list can
 * therefore be shorter than the number of Part elements, but it keeps their order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GameLibrary
{
	public sealed class SpeechRule
	{
		[Microsoft.Xna.Framework.Content.ContentSerializer(FlattenContent = true, CollectionItemName = "Part")]
		public List<PartOfSpeech> SpeechParts;

		public SpeechRule()
		{ }

		public static SpeechRule ParseXML(XmlNode xmlNode)
		{
			SpeechRule newSettings = new SpeechRule();
			newSettings.SpeechParts = new List<PartOfSpeech>();

			PartOfSpeech newSpeechPart;

			foreach(XmlNode child in xmlNode.ChildNodes)
			{
				switch(child.Name)
				{
					case "Part":
						if(Enum.TryParse<PartOfSpeech>(child.InnerText, out newSpeechPart))
						{
							newSettings.SpeechParts.Add(newSpeechPart);
						}
						break;
				}
			}

			return newSettings;
		}
	}
}
