using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    /// <summary>
    /// BodySectionTileDetails acts at the base to a single section of
    /// a body. It contains information for a single sprite tile
    /// and holds the probability for things such as skin colour or
    /// fur colour.
    /// </summary>
    public sealed class BodySectionTileDetails
    {
        /// <summary>
        /// The sprite ID to use for the main sprite for the tile.
        /// </summary>
        public string SpriteID;
        /// <summary>
        /// The weight for this sprite to appear as the probability for this sprite
        /// being used.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float Weight = 0.0f;

        /// <summary>
        /// Controls if this specific sprite will have a tint applied to it matching the
        /// skin tone of the body.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool UseSkinColor = false;

        /// <summary>
        /// Controls if this specific sprite will have a tint applied to it matching the
        /// fur colour that is applied to the body. Note, this also controls the hair colour.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool UseHairColor = false;

        /// <summary>
        /// The weighted colours for the sprite tile.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Color")]
        public List<WeightedColor> Colors;

        /// <summary>
        /// Initalizes a new instance of the <see cref="BodySectionTileDetails" /> class.
        /// </summary>
        public BodySectionTileDetails()
        {
            // The parameterless constructor sets Weight to 1, overriding the field initializer of
            // 0, so tiles parsed without a Weight element still count in the weighted pick.
            Weight = 1.0f;
            UseSkinColor = false;
            Colors = new List<WeightedColor>();
        }

        /// <summary>
        /// Parses BodySectionTileDetails from an XmlNode.
        /// </summary>
        /// <param name="xmlNode">The root XmlNode of the BodySectionTileDetails.</param>
        /// <returns>The parsed tile details</returns>
        public static BodySectionTileDetails ParseXML(XmlNode xmlNode)
        {
            BodySectionTileDetails details = new BodySectionTileDetails();
            details.Colors = new List<WeightedColor>();

            foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
            {
                switch (childXmlNode.Name)
                {
                    case "SpriteID":
                        details.SpriteID = childXmlNode.InnerText;
                        break;
                    case "Weight":
                        float weight;
                        if (!float.TryParse(childXmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weight)) continue;
                        details.Weight = weight;
                        break;
                    case "UseSkinColor":
                        bool useSkin;
                        if (!bool.TryParse(childXmlNode.InnerText, out useSkin)) continue;
                        details.UseSkinColor = useSkin;
                        break;
                    case "UseHairColor":
                        bool useHair;
                        if (!bool.TryParse(childXmlNode.InnerText, out useHair)) continue;
                        details.UseHairColor = useHair;
                        break;
                    case "Color":
                        details.Colors.Add(WeightedColor.ParseXML(childXmlNode));
                        break;
                }
            }

            return details;
        }

        /// <summary>
        /// Generates a random colour for a specific tile's details using the random number generator
        /// provided based on the probability/weights for the colours appearing on the tile.
        /// </summary>
        /// <param name="rand">The random number generator to use for the random colour generation.</param>
        public Vector4 RandomColor(Random rand)
        {
            // Weighted pick: with weights 1, 3, the colours own the ranges [0,1) and [1,4) of a
            // draw in [0,4), so the second colour is chosen three times as often.
            float totalWeight = 0f;
            foreach (WeightedColor color in Colors)
                totalWeight += color.Weight;

            // Now choose a random weight:
            float rndWeight = (float)rand.NextDouble() * totalWeight;

            float weightSum = 0;
            foreach (WeightedColor color in Colors)
            {
                weightSum += color.Weight;
                if (rndWeight < weightSum)
                    return color.Color;
            }

            // Reached when there are no colours or all weights are zero, since the draw is then 0
            // and 0 < 0 is false. Floating-point rounding near the top of the range can also land
            // here.
            return SpriteDef.NoTintVector;
        }
    }

    /// <summary>
    /// BodySection sets up a series of sprite sheet tiles for use
    /// as a body. All colours and sprites are picked randomly based on
    /// the weights applied to the sprites and colours.
    /// </summary>
    public sealed class BodySectionTileDef
    {
        /// <summary>
        /// The tile details that make up the Tiles.
        /// </summary>
        [ContentSerializer(FlattenContent = true, CollectionItemName = "TileDetails")]
        public List<BodySectionTileDetails> TileDetails = new List<BodySectionTileDetails>();

        /// <summary>
        /// Parses a BodySectionTileDef from an XmlNode.
        /// </summary>
        /// <param name="xmlNode">The root XmlNode of the BodyDef.</param>
        public static BodySectionTileDef ParseXML(XmlNode xmlNode)
        {
            BodySectionTileDef def = new BodySectionTileDef();
            def.TileDetails = new List<BodySectionTileDetails>();

            foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
            {
                switch (childXmlNode.Name)
                {
                    case "TileDetails":
                        def.TileDetails.Add(BodySectionTileDetails.ParseXML(childXmlNode));
                        break;
                }
            }

            return def;
        }

        /// <summary>
        /// Generates a random tile detail from the random number generator provided.
        /// </summary>
        /// <param name="rand">The random number generator to use.</param>
        /// <returns>A randomly generated tile details.</returns>
        public BodySectionTileDetails RandomTileDetails(Random rand)
        {
            // Uses the same weighted pick as RandomColor: a tile with weight w is chosen with
            // probability w divided by the total weight.
            float totalWeight = 0f;
            foreach (BodySectionTileDetails details in TileDetails)
                totalWeight += details.Weight;

            // Now choose a random weight:
            float rndWeight = (float)rand.NextDouble() * totalWeight;

            float weightSum = 0;
            foreach (BodySectionTileDetails tileDetail in TileDetails)
            {
                weightSum += tileDetail.Weight;
                if (rndWeight < weightSum)
                    return tileDetail;
            }

            // Callers must handle null: it is returned when TileDetails is empty or all weights
            // are zero.
            return null;
        }
    }
}
