/*
 * Describes a placeable mechanism: its power, fuel item, pressure-switch flag, build slot, floor
 * requirement, construction ID and the relative cells it connects through. ParseXML starts from
 * the constructor's defaults and overwrites only the fields whose child elements are present and
 * parse, so a missing or malformed value keeps the default. RequiresAir reports whether the
 * mechanism builds in the Floor slot.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class MechanismDef
    {
        public const string MECHANISMID_NONE = "MECHANISMID_NONE";

        /// <summary>
        /// Where the mechanism is placed; Floor is both the enum's zero value and the constructor's
        /// default.
        /// </summary>
        public enum BuildSlot
        {
            Floor,
            Wall,
            Axle
        };

        public string MechanismID;

        [ContentSerializer(Optional = true)]
        public float Power;

        [ContentSerializer(Optional = true)]
        public string FuelItemID;

        [ContentSerializer(Optional = true)]
        public bool PressureSwitch;

        [ContentSerializer(Optional = true)]
        public BuildSlot BuildsIn;

        [ContentSerializer(Optional = true)]
        public bool RequiresFloor;

        public string ConstructionID;

        public Vector3[] ConnectionCells;

        // Paramaterless constructor required for content importing
        public MechanismDef()
        {
            // These defaults apply to ParseXML too, since it begins from this constructor; Power
            // and PressureSwitch are left at 0 and false.
            FuelItemID = "ITEMID_NONE";
            BuildsIn = BuildSlot.Floor;
            RequiresFloor = false;
        }

        // Parses a MechanismDef from the given xml node.
        public static MechanismDef ParseXML(XmlNode xmlNode)
        {
            // Go through the xml node and set these fields
            MechanismDef mechanismDef = new MechanismDef();

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "MechanismID":
                        mechanismDef.MechanismID = node.InnerText;
                        break;
                    case "Power":
                        float power;
                        // Parsing with the invariant culture reads "1.5" as one and a half
                        // whatever the machine's locale.
                        if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out power))
                            mechanismDef.Power = power;
                        break;
                    case "FuelItemID":
                        mechanismDef.FuelItemID = node.InnerText;
                        break;
                    case "PressureSwitch":
                        bool pressureSwitch;
                        if (bool.TryParse(node.InnerText, out pressureSwitch))
                            mechanismDef.PressureSwitch = pressureSwitch;
                        break;
                    case "BuildsIn":
                        BuildSlot buildSlot;
                        // Enum.TryParse here is case-sensitive, so "wall" fails and the slot stays
                        // Floor, while "Wall" succeeds.
                        if (Enum.TryParse<BuildSlot>(node.InnerText, out buildSlot))
                            mechanismDef.BuildsIn = buildSlot;
                        break;
                    case "RequiresFloor":
                        bool requiresFloor;
                        if (bool.TryParse(node.InnerText, out requiresFloor))
                            mechanismDef.RequiresFloor = requiresFloor;
                        break;
                    case "ConstructionID":
                        mechanismDef.ConstructionID = node.InnerText;
                        break;
                    case "Connections":
                        // Connections is a flat, space-separated list of x y z triples, and
                        // RemoveEmptyEntries drops any extra spaces.
                        string[] splitString = node.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // If not a multiple of three, string was in wrong format... so leave it
                        if (splitString.Length % 3 != 0)
                            break;

                        // With "0 1 0 1 0 0" the six tokens give two cells, (0,1,0) and (1,0,0),
                        // and a triple with an unparsable number is skipped while the others are
                        // kept. With five tokens the count check above leaves ConnectionCells
                        // unchanged, which is null if no earlier Connections element set it.
                        List<Vector3> connectionCells = new List<Vector3>();
                        for (int i = 0; i < splitString.Length; i += 3)
                        {
                            float x, y, z;
                            if (float.TryParse(splitString[i], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
                                float.TryParse(splitString[i+1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
                                float.TryParse(splitString[i+2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                            {
                                connectionCells.Add(new Vector3(x, y, z));
                            }
                        }
                        mechanismDef.ConnectionCells = connectionCells.ToArray();
                        break;
                }
            }

            return mechanismDef;
        }

        public bool RequiresAir()
        {
            // True only for the Floor slot; Wall and Axle mechanisms return false.
            return BuildsIn == BuildSlot.Floor;
        }
    }
}
