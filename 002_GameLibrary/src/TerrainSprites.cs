/*
 * Holds a terrain's state sprites, read from the StateSprite children of an XML node through
 * ParseXMLHelper.StateSprite. Other child elements are ignored.
 */
namespace GameLibrary
{
	using System.Collections.Generic;
	using System.Xml;

	using Microsoft.Xna.Framework.Content;

	public sealed class TerrainSprites
	{
		/// <summary>A collection of state sprites</summary>
		[ContentSerializer(Optional=true, FlattenContent=true, CollectionItemName="StateSprite")]
		public Dictionary<string, SpriteDesc[]> StateSprites;

		public TerrainSprites()
		{
		}

		public static TerrainSprites ParseXML(XmlNode node)
		{
			TerrainSprites result = new TerrainSprites();
			// With no child nodes, StateSprites is left null rather than empty.
			if (node.HasChildNodes == false)
			{
				return result;
			}

			result.StateSprites = new Dictionary<string, SpriteDesc[]>();
			foreach (XmlNode item in node.ChildNodes)
			{
				if (item.Name == Strings.STATESPRITE)
				{
					ParseXMLHelper.StateSprite(item, result.StateSprites);
				}
			}

			return result;
		}
	}
}
