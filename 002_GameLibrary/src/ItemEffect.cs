/*
 * Builds an ItemEffect from the child elements of an XML node, reading an Effect enum name and an
 * optional numeric Amount.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.Globalization;
using System.Xml;

namespace GameLibrary
{
    public sealed class ItemEffect
    {
        public ItemEffectType Effect;
        [ContentSerializer(Optional=true)]
        public float Amount = 0.0f;

        public ItemEffect()
        {
        }

        /// <summary>
        /// Elements other than Effect and Amount are ignored. A value that fails to parse leaves
        /// its field at the default, so a bad Effect keeps the enum's default value and a bad
        /// Amount keeps 0.
        /// </summary>
        public static ItemEffect ParseXML(XmlNode xmlNode)
        {
            ItemEffect itemEffect = new ItemEffect();

            foreach (XmlNode node in xmlNode)
            {
                switch (node.Name)
                {
                    case "Effect":
                        ItemEffectType effect;
                        if (Enum.TryParse<ItemEffectType>(node.InnerText, out effect))
                        {
                            itemEffect.Effect = effect;
                        }
                        break;
                    case "Amount":
                        float amount;
                        // Invariant culture makes "1.5" parse as one and a half whatever the
                        // machine's locale.
                        if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
                        {
                            itemEffect.Amount = amount;
                        }
                        break;
                }
            }

            return itemEffect;
        }
    }
}
