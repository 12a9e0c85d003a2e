/*
 * Builds a trap definition from an XML element by copying its ID, two float values read with the
 * invariant culture, and a nested weapon definition parsed by WeaponDef.ParseXML; unknown children
 * are ignored.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Globalization;
using GameLibrary;

namespace GameLibrary
{
    public sealed class TrapDef
    {
        public const string TRAPID_NONE = "TRAPID_NONE";

        public string TrapID;
        // Temporary attackspeed setting while there is only one weapon def.
        public float AttackSpeed;
        public float WeaponSize;

        public WeaponDef WeaponDef;

        public TrapDef()
        {
        }

        public static TrapDef ParseXML(XmlNode xmlNode)
        {
            TrapDef trapDef = new TrapDef();

            // Fields whose element is missing keep their defaults: null for TrapID and WeaponDef,
            // 0 for the floats.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "TrapID":
                        trapDef.TrapID = node.InnerText;
                        break;
                    case "AttackSpeed":
                        float attackSpeed;
                        // An AttackSpeed or WeaponSize that fails to parse, such as "fast", leaves
                        // the field at 0 rather than throwing.
                        if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out attackSpeed))
                            trapDef.AttackSpeed = attackSpeed;
                        break;
                    case "WeaponSize":
                        float weaponSize;
                        if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weaponSize))
                            trapDef.WeaponSize = weaponSize;
                        break;
                    case "WeaponDef":
                        // The whole WeaponDef element is handed over, and a second such element
                        // would replace the first.
                        trapDef.WeaponDef = WeaponDef.ParseXML(node);
                        break;
                }
            }

            return trapDef;
        }
    }
}
