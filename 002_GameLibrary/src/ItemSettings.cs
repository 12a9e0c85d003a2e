/*
 * Loads item configuration from an XML file into one ItemSettings object: lists of item IDs by
 * category, lookup tables that map item, material and body-part IDs to other IDs, and a few single
 * IDs plus a default weapon. ParseXML first creates every list and dictionary, then walks the root
 * element's direct children and dispatches on each element name. Depending on the section, it
 * reads text directly, hands nodes to the nested definition parsers, or passes them to
 * ParseXMLHelper or to two private helpers that build dictionary entries. Elements it does not
 * recognize are skipped. The ContentSerializer attributes name the collection item elements for
 * the XNA content serializer.
 */
namespace GameLibrary
{
  using System.Collections.Generic;
  using System.Xml;
  using Microsoft.Xna.Framework.Content;

  // class ItemSettings
  /// <summary>
	///   <para>Miscellaneous item settings from XML.</para>
	/// </summary>
  public sealed class ItemSettings
  {
    // ItemID collections -------------------------

    [ContentSerializer(CollectionItemName="ItemID")]
    public List<string> TransportContainers;

    /// <summary>
    /// Unlike the plain ID lists around it, each entry here is a full definition built by
    /// WornEquipmentDef.ParseXML.
    /// </summary>
    [ContentSerializer(CollectionItemName="Item")]
    public List<WornEquipmentDef> WornEquipment;

    [ContentSerializer(CollectionItemName="ItemID")]
    public List<string> Furniture;

    [ContentSerializer(CollectionItemName="Tool")]
    public List<ToolSettings> Tools;

    [ContentSerializer(CollectionItemName="ItemID")]
    public List<string> Weapons;

    [ContentSerializer(CollectionItemName="ItemID")]
    public List<string> Armor;

    // item ID conversions ------------------------

    public Dictionary<string, string> ItemIDToPileItemID;

    public Dictionary<string, string> ItemIDToStorageID;

    /// <summary>
    /// Keyed by the enum, so the material names in the file must parse as MaterialType members; see
    /// MaterialTypeToItemIDDictionary for how entries are accepted.
    /// </summary>
    public Dictionary<MaterialType, string> MaterialTypeToItemID;

    public Dictionary<string, string> ItemIDToAmmoID;

    /// <summary>
    /// Each key maps to its own list of container item IDs, which may be empty.
    /// </summary>
    public Dictionary<string, List<string>> AmmoContainersByAmmoItemID;

    public Dictionary<string, string> ItemIDToArtificialLimbBodyPartID;

    /// <summary>
    /// A List keeps the IDs in the order the OrderedMaterialID elements appear in the file.
    /// </summary>
    [ContentSerializer(CollectionItemName="OrderedMaterialID")]
    public List<string> ArtificialLimbMaterialIDs;

    public Dictionary<string, string> BodyPartIDToItemID;

    /// <summary>
    /// Stays null after ParseXML if the file has no CorpseItemID element; LimbItemID and
    /// DefaultWeapon behave the same way.
    /// </summary>
    public string CorpseItemID;

    public string LimbItemID;

    // def ------------------------------------------------

    public WeaponDef DefaultWeapon;

    /// <summary>
    /// The constructor leaves every collection null; ParseXML creates them itself before reading
    /// the file.
    /// </summary>
    public ItemSettings()
    {
    } // ItemSettings()

    // static ParseXML
    public static ItemSettings ParseXML(string path)
    {
      // Every collection is created before reading, so a section missing from the file comes out
      // as an empty list or dictionary rather than null.
      ItemSettings itemSettings = new ItemSettings();

      itemSettings.TransportContainers = new List<string>();
      itemSettings.WornEquipment = new List<WornEquipmentDef>();
      itemSettings.Furniture = new List<string>();
      itemSettings.Tools = new List<ToolSettings>();
      itemSettings.Weapons = new List<string>();
      itemSettings.Armor = new List<string>();
      itemSettings.ItemIDToPileItemID = new Dictionary<string, string>();
      itemSettings.ItemIDToStorageID = new Dictionary<string, string>();
      itemSettings.MaterialTypeToItemID = new Dictionary<MaterialType, string>();
      itemSettings.ItemIDToAmmoID = new Dictionary<string, string>();
      itemSettings.AmmoContainersByAmmoItemID = new Dictionary<string, List<string>>();
      itemSettings.ItemIDToArtificialLimbBodyPartID = new Dictionary<string, string>();
      itemSettings.ArtificialLimbMaterialIDs = new List<string>();
      itemSettings.BodyPartIDToItemID = new Dictionary<string, string>();

      // parse XML

      XmlDocument doc = new XmlDocument();
      // Load throws if the file cannot be read or the XML is malformed; nothing is caught here, so
      // the exception reaches the caller and no partial object is returned.
      doc.Load(path);

      // foreach child
      foreach(XmlNode childNode in doc.DocumentElement.ChildNodes)
      {
        // switch on Name
        switch(childNode.Name)
        {
        // Each list section keeps only children with the expected element name, so comment and
        // whitespace nodes (named like "#comment") are skipped. A section that appears twice
        // appends to the same list.
        case "TransportContainers":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "ItemID"
            if(childChildNode.Name == "ItemID")
            {
              // add to list
              itemSettings.TransportContainers.Add(childChildNode.InnerText);
            }
          }
          break;
        case "WornEquipment":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "Item"
            if(childChildNode.Name == "Item")
            {
              // add to list
              itemSettings.WornEquipment.Add(WornEquipmentDef.ParseXML(childChildNode));
            }
          }
          break;
        case "Furniture":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "ItemID"
            if(childChildNode.Name == "ItemID")
            {
              // add to list
              itemSettings.Furniture.Add(childChildNode.InnerText);
            }
          }
          break;
        case "Tools":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "Tool"
            if(childChildNode.Name == "Tool")
            {
              // add to list
              itemSettings.Tools.Add(ToolSettings.ParseXML(childChildNode));
            }
          }
          break;
        case "Weapons":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "ItemID"
            if(childChildNode.Name == "ItemID")
            {
              // add to list
              itemSettings.Weapons.Add(childChildNode.InnerText);
            }
          }
          break;
        case "Armor":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "ItemID"
            if(childChildNode.Name == "ItemID")
            {
              // add to list
              itemSettings.Armor.Add(childChildNode.InnerText);
            }
          }
          break;
        // Each Item child is passed to ParseXMLHelper.StringStringDictionary together with the
        // target dictionary, which receives the entry.
        case "ItemIDToPileItemID":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "Item"
            if(childChildNode.Name == "Item")
            {
              // add to dict
              ParseXMLHelper.StringStringDictionary(childChildNode, itemSettings.ItemIDToPileItemID);
            }
          }
          break;
        case "ItemIDToStorageID":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "Item"
            if(childChildNode.Name == "Item")
            {
              // add to dict
              ParseXMLHelper.StringStringDictionary(childChildNode, itemSettings.ItemIDToStorageID);
            }
          }
          break;
        // Uses the local helper instead of ParseXMLHelper because the key must be parsed into the
        // MaterialType enum.
        case "MaterialTypeToItemID":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "Item"
            if(childChildNode.Name == "Item")
            {
              // add to dict
              MaterialTypeToItemIDDictionary(childChildNode, itemSettings.MaterialTypeToItemID);
            }
          }
          break;
				case "ItemIDToAmmoID":
					// foreach child
					foreach(XmlNode childChildNode in childNode.ChildNodes)
					{
						// if Name == "Item"
						if(childChildNode.Name == "Item")
						{
							// add to dict
							ParseXMLHelper.StringStringDictionary(childChildNode, itemSettings.ItemIDToAmmoID);
						}
					}
					break;
				case "AmmoContainersByAmmoItemID":
					// foreach child
					foreach(XmlNode childChildNode in childNode.ChildNodes)
					{
						// if Name == "Item"
						if(childChildNode.Name == "Item")
						{
							// Each Item node yields at most one key, whose value is the list of
							// container IDs gathered under it.
							AmmoContainersByAmmoItemIDDictionary(childChildNode, itemSettings.AmmoContainersByAmmoItemID);
						}
					}
					break;
        // ItemIDToArtificialLimbBodyPartID
        case "ItemIDToArtificialLimbBodyPartID":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "Item"
            if(childChildNode.Name == "Item")
            {
              // add to dict
              ParseXMLHelper.StringStringDictionary(childChildNode, itemSettings.ItemIDToArtificialLimbBodyPartID);
            }
          }
          break;
        // ArtificialLimbMaterialIDs
        case "ArtificialLimbMaterialIDs":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "OrderedMaterialID"
            if(childChildNode.Name == "OrderedMaterialID")
            {
              // add
              itemSettings.ArtificialLimbMaterialIDs.Add(childChildNode.InnerText);
            }
          }
          break;
        // BodyPartIDToItemID
        case "BodyPartIDToItemID":
          // foreach child
          foreach(XmlNode childChildNode in childNode.ChildNodes)
          {
            // if Name == "Item"
            if(childChildNode.Name == "Item")
            {
              // add to dict
              ParseXMLHelper.StringStringDictionary(childChildNode, itemSettings.BodyPartIDToItemID);
            }
          }
          break;
        // CorpseItemID
        case "CorpseItemID":
          // InnerText joins the text of all descendants; if the element appears twice, the later
          // value overwrites the earlier one.
          itemSettings.CorpseItemID = childNode.InnerText;
          break;
        case "LimbItemID":
          itemSettings.LimbItemID = childNode.InnerText;
          break;
        case "DefaultWeapon":
          // The whole DefaultWeapon element is handed to WeaponDef.ParseXML, so its inner layout
          // is defined there.
          itemSettings.DefaultWeapon = WeaponDef.ParseXML(childNode);
          break;
        // Unknown names are ignored without error, so a misspelled section simply leaves its
        // collection empty.
        default:
          break;
        }
      }

      return itemSettings;
    } // ParseXML()

    // static MaterialTypeToItemIDDictionary
    private static void MaterialTypeToItemIDDictionary(XmlNode node, Dictionary<MaterialType, string> dict)
    {
      // materialTypeFound = false

      bool materialTypeFound = false;

      // materialType

      MaterialType materialType = MaterialType.Air;

      // itemID

      string itemID = null;

      // foreach child
      foreach(XmlNode child in node)
      {
        // An entry is added only when the node has a MaterialType that parses and an ItemID;
        // otherwise the node is dropped silently. If two ItemID children appear, the last one
        // wins. Dictionary.Add throws ArgumentException if the same MaterialType is given in two
        // Item nodes.
        switch(child.Name)
        {
        // Enum.TryParse without ignoreCase is case-sensitive, and it also accepts numeric text, so
        // "3" yields the enum value 3.
        case "MaterialType":
          // if parse successful
          if(System.Enum.TryParse(child.InnerText, out materialType))
          {
            // materialTypeFound = true
            materialTypeFound = true;
          }
          break;
        case "ItemID":
          // set itemID
          itemID = child.InnerText;
          break;
        }
      }

      // if materialTypeFound and itemID != null
      if(materialTypeFound && itemID != null)
      {
        // add to dict
        dict.Add(materialType, itemID);
      }
    } // MaterialTypeToItemIDDictionary()

    // static AmmoContainersByAmmoItemIDDictionary
    private static void AmmoContainersByAmmoItemIDDictionary(XmlNode node, Dictionary<string, List<string>> dict)
    {
      // itemID

			string itemID = null;

      // ammoContainerItemID

			List<string> ammoContainerItemID = new List<string>();

      // foreach child
      foreach(XmlNode child in node)
      {
        // A key is added only if one is found. A node with a key but no container items still adds
        // an empty list. Dictionary.Add throws on a key repeated across Item nodes.
        switch(child.Name)
        {
        case "MaterialType":
          // set itemID
					itemID = child.InnerText;
          break;
        case "ItemID":
          // add to ammoContainerItemID
          // foreach AmmoItem
          foreach(XmlNode AmmoItemXmlNode in child.ChildNodes)
          {
            // Only Item grandchildren count, appended in document order. If a node has several
            // ItemID children, all of their items go into the same list.
            if(AmmoItemXmlNode.Name == "Item")
            {
              // add to list
              ammoContainerItemID.Add(AmmoItemXmlNode.InnerText);
            }
          }
          break;
        }
      }

      // if itemID != null
			if(itemID != null)
      {
        // add to dict
        dict.Add(itemID, ammoContainerItemID);
      }
    } // AmmoContainersByAmmoItemIDDictionary()
  } // end
} // namespace
