/*
 * Builds a BlueprintDef from an XML element by walking its direct children and copying the ones it
 * recognises (BlueprintID, Name and Difficulty) into a new instance; other children are ignored,
 * and a repeated child overwrites the earlier value.
 */
using System;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class BlueprintDef
    {
        public const string BLUEPRINTID_NONE = "BLUEPRINTID_NONE";

        public string BlueprintID;
        public string Name;
        public int Difficulty;

        public BlueprintDef()
        {
        }

        public static BlueprintDef ParseXML(XmlNode xmlNode)
        {
            BlueprintDef blueprintDef = new BlueprintDef();

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "BlueprintID":
                        blueprintDef.BlueprintID = node.InnerText;
                        break;
                    case "Name":
                        blueprintDef.Name = node.InnerText;
                        break;
                    case "Difficulty":
                        int difficulty;
                        // A Difficulty that does not parse as an integer, such as "easy" or "3.5",
                        // leaves the default 0.
                        if (Int32.TryParse(node.InnerText, out difficulty))
                            blueprintDef.Difficulty = difficulty;
                        break;
                }
            }

            return blueprintDef;
        }
    }
}
