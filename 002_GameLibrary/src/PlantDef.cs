/*
 * Holds one plant type's data and builds it from an XML node. ParseXML walks the node's children
 * and collects sprite and harvested-item entries into temporary lists that become arrays at the
 * end. It creates the state-sprite dictionary only when such entries exist. Numbers and flags are
 * read with TryParse, so bad values leave the defaults in place. HasFruit reports whether a fruit
 * ID other than the sentinel was set.
 */
namespace GameLibrary
{
  using System.Collections.Generic;
  using System.Globalization;
  using System.Xml;
  using Microsoft.Xna.Framework.Content;

	// class PlantDef
	/// <summary>
	///   <para>Compendium of data for a plant type.</para>
	/// </summary>
  public sealed class PlantDef
  {
    /// <summary>
    /// Sentinel used as FruitID's default; HasFruit compares against it to decide whether the plant
    /// bears fruit.
    /// </summary>
    public const string PLANTID_NONE = "PLANTID_NONE";

    // data -------------------------------------------

    public string PlantID;

    [ContentSerializer(FlattenContent = true, CollectionItemName = "SpriteID")]
    public SpriteDesc[] SpriteIDs;

    /// <summary>
    /// Remains null unless at least one StateSprite element is parsed.
    /// </summary>
    [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "StateSprite")]
    public Dictionary<string, SpriteDesc[]> StateSprites;

    // seed -------------------------------------------

    [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "HarvestedItem")]
    public HarvestedItem[] HarvestedItems;

		public string SeedItemID;

    public float GrowTimeMin;

    public float GrowTimeMax;

    [ContentSerializer(Optional = true)]
    public bool Underground;
		
		// fruit -----------------------------------------
		
		[ContentSerializer(Optional = true)]
		public float FruitGrowTimeMin;
		
		[ContentSerializer(Optional = true)]
		public float FruitGrowTimeMax;
		
		[ContentSerializer(Optional = true)]
		public string FruitID = PLANTID_NONE;

    public PlantDef()
    {
    }

		public bool HasFruit()
		{
			// String equality compares by value, so an empty FruitID element still counts as
			// having fruit.
			return(FruitID != PLANTID_NONE);
		}
		
    // static ParseXML
    public static PlantDef ParseXML(XmlNode xmlNode)
    {
      PlantDef result = new PlantDef();
      List<SpriteDesc> spriteDescs = new List<SpriteDesc>();
      List<HarvestedItem> harvestedItems = new List<HarvestedItem>();

      // foreach child
      foreach(XmlNode child in xmlNode.ChildNodes)
      {
        switch(child.Name)
        {
        case "PlantID":
          result.PlantID = child.InnerText;
          break;
        case "SpriteID":
          spriteDescs.Add(SpriteDesc.ParseXML(child));
          break;
        case "StateSprite":
          // Created on the first StateSprite, so plants without state sprites keep a null
          // dictionary.
          if(result.StateSprites == null)
          {
            result.StateSprites = new Dictionary<string, SpriteDesc[]>();
          }
          ParseXMLHelper.StateSprite(child, result.StateSprites);
          break;
        case "HarvestedItem":
          harvestedItems.Add(HarvestedItem.ParseXml(child));
          break;
        case "SeedItemID":
          result.SeedItemID = child.InnerText;
          break;
        case "GrowTimeMin":
          float growTimeMin;
          // An unparsable number leaves the field at its previous value, 0 unless set earlier; no
          // error is raised. Numbers are read with the invariant culture, so a dot is the decimal
          // separator under any locale.
          if(float.TryParse(child.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out growTimeMin))
          {
            result.GrowTimeMin = growTimeMin;
          }
          break;
        case "GrowTimeMax":
          float growTimeMax;
          // AllowThousands together with the invariant culture lets "1,500" parse as 1500, and
          // "2.5" parses as 2.5.
          if(float.TryParse(child.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out growTimeMax))
          {
            result.GrowTimeMax = growTimeMax;
          }
          break;
        case "Underground":
          bool underground;
          // bool.TryParse accepts "true" or "False" in any letter case but rejects "1"; a failure
          // leaves Underground at false unless it was set earlier.
          if(bool.TryParse(child.InnerText, out underground))
          {
            result.Underground = underground;
          }
          break;
				case "FruitID":
					// Overwrites the sentinel with whatever text is given, with no check that it
					// differs from PLANTID_NONE.
					result.FruitID = child.InnerText;
					break;
				case "FruitGrowTimeMin":
					float fruitGrowTimeMin;
					if(float.TryParse(child.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fruitGrowTimeMin))
					{
						result.FruitGrowTimeMin = fruitGrowTimeMin;
					}
					break;
				case "FruitGrowTimeMax":
					float fruitGrowTimeMax;
					if(float.TryParse(child.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fruitGrowTimeMax))
					{
						result.FruitGrowTimeMax = fruitGrowTimeMax;
					}
					break;
        default:
          break;
        }
      }

      // Both arrays are always non-null after parsing, empty if no matching elements were found,
      // and keep document order.
      result.SpriteIDs = spriteDescs.ToArray();
      result.HarvestedItems = harvestedItems.ToArray();

      return result;
    } // ParseXML()

    // class HarvestedItem
    public sealed class HarvestedItem
    {
			public string ItemID;
			public string MaterialID;
			
			public HarvestedItem()
			{
			} // HarvestedItem()
			
      public static HarvestedItem ParseXml(XmlNode xmlNode)
      {
        // Fields whose child element is absent stay null; a repeated element overwrites the
        // earlier value.
        HarvestedItem result = new HarvestedItem();
				
				// foreach child
				foreach(XmlNode child in xmlNode.ChildNodes)
				{
					switch(child.Name)
					{
					case "ItemID":
						result.ItemID = child.InnerText;
						break;
					case "MaterialID":
						result.MaterialID = child.InnerText;
						break;
					}
				}

        return result;
      } // ParseXml()
    } // end
  } // end
} // namespace
