/*
 * Links a tool's item ID to the skills it relates to, loaded either by the content serializer or
 * by ParseXML from a single XML node.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class ToolSettings
    {
        public string ItemID;
        [ContentSerializer(FlattenContent=true, CollectionItemName = "Skill")]
        public List<string> RelatedSkills;

        public ToolSettings()
        {
        }

        public static ToolSettings ParseXML(XmlNode xmlNode)
        {
            ToolSettings newToolSettings = new ToolSettings();
            newToolSettings.RelatedSkills = new List<string>();
            // Skill elements sit directly under the tool node, matching the flattened
            // RelatedSkills serialization. Each one appends, so repeated names become duplicate
            // entries, and the list is empty rather than null when none appear.
            foreach (XmlNode xmlChild in xmlNode.ChildNodes)
            {
                switch (xmlChild.Name)
                {
                    case "ItemID":
                        newToolSettings.ItemID = xmlChild.InnerText;
                        break;
                    case "Skill":
                        newToolSettings.RelatedSkills.Add(xmlChild.InnerText);
                        break;
                    default:
                        break;
                }
            }
            return newToolSettings;
        }
    }
}
