/*
 * Defines per-race data and the weighted random choice of a race's look. The content serializer
 * attributes can fill these fields, and so can the hand-written ParseXML methods, which walk child
 * elements by name. Nested elements go to GenderDef, AttributeDef, RaceVisual, WeightedColor and
 * ParseXMLHelper. RaceVisual holds a sprite ID, a selection weight and weighted skin and hair
 * color lists. RaceDef holds movement, combat, survival, damage and livestock settings plus its
 * genders, attributes and visuals. Both random pickers use the same cumulative-weight scan: sum
 * the weights, scale a uniform draw by that sum, then return the first entry whose running total
 * exceeds the draw.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    /// <summary>
    /// One selectable appearance for a race: a sprite plus the color lists that tints for it are
    /// drawn from.
    /// </summary>
    public sealed class RaceVisual
    {
        public string SpriteID;
        /// <summary>
        /// Relative chance of this visual being picked by RaceDef.RandomRaceVisualIndex, compared
        /// against the sum over all visuals of the race, not a probability in its own right.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float Weight = 1.0f;

        /// <summary>
        /// Optional; stays 0 when absent from serialized content, and in ParseXML also when the
        /// text fails int.TryParse.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int SkinColorTemplateIndex = 0;
        /// <summary>
        /// Starts with one default WeightedColor so a race that lists no skin colors still gives
        /// the picker an entry; ParseXML restores the same single entry when none are given.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "SkinColor")]
        public List<WeightedColor> SkinColors = new List<WeightedColor>{new WeightedColor()};
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "HairColor")]
        public List<WeightedColor> HairColors = new List<WeightedColor>{new WeightedColor()};

        public RaceVisual() { }

        /// <summary>
        /// Thin wrapper that runs the shared weighted pick over SkinColors; RandomHairColor does
        /// the same over HairColors.
        /// </summary>
        public Vector4 RandomSkinColor(System.Random rand)
        {
            return RandomVisualColor(SkinColors, rand);
        }
        public Vector4 RandomHairColor(System.Random rand)
        {
            return RandomVisualColor(HairColors, rand);
        }        

        /// <summary>
        /// Weighted pick over a color list. For weights 1 and 3 the sum is 4 and the draw falls in
        /// [0,4): a draw of 2.5 passes the first entry (running total 1) and returns the second
        /// (running total 4).
        /// </summary>
        private Vector4 RandomVisualColor(List<WeightedColor> colors, System.Random rand)
        {
            float sum = 0.0f;
            foreach (WeightedColor colorInfo in colors)
                sum += colorInfo.Weight;
            // NextDouble is in [0,1), so scaling by the sum spreads the draw over the whole weight
            // range.
            float randVal = (float)rand.NextDouble() * sum;

            float cumeWeight = 0.0f;
            foreach (WeightedColor colorInfo in colors)
            {
                cumeWeight += colorInfo.Weight;
                // Strict less-than means a zero-weight entry never raises the running total past a
                // draw the earlier entries missed, so it is never chosen.
                if (randVal < cumeWeight)
                    return colorInfo.Color;
            }

            // Reached when the list is empty, when every weight is zero (draw 0 is never below
            // total 0), or when float rounding lifts the draw to equal the total.
            return SpriteDef.NoTintVector;
        }

        /// <summary>
        /// Builds a visual from XML child elements. Element names not in the switch are ignored. A
        /// repeated element overwrites the previous value, or for colors adds another entry.
        /// </summary>
        public static RaceVisual ParseXML(XmlNode xmlNode)
        {
            RaceVisual raceVisual = new RaceVisual();
            // Replaces the constructor's single default colors so that only colors listed in the
            // XML are used.
            raceVisual.SkinColors = new List<WeightedColor>();
            raceVisual.HairColors = new List<WeightedColor>();

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "SpriteID":                               raceVisual.SpriteID = node.InnerText;                                break;
                    // Float parsing uses the invariant culture, so "0.5" reads the same on any
                    // machine. Text that fails to parse leaves the default weight of 1.
                    case "Weight":                           { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceVisual.Weight = v;                  }    break;
                    // int.TryParse here uses the current culture, unlike the float fields.
                    case "SkinColorTemplateIndex":           { int v;    if (int.TryParse(node.InnerText, out v))   raceVisual.SkinColorTemplateIndex = v;  }    break;
                    case "SkinColor":                              raceVisual.SkinColors.Add(WeightedColor.ParseXML(node));             break;
                    case "HairColor":                              raceVisual.HairColors.Add(WeightedColor.ParseXML(node));             break;
                }
            }

            // Restores one default entry per empty list, matching the field initializers, so a
            // visual without color elements behaves like one loaded by the content serializer.
            if (raceVisual.SkinColors.Count == 0)
                raceVisual.SkinColors.Add(new WeightedColor());
            if (raceVisual.HairColors.Count == 0)
                raceVisual.HairColors.Add(new WeightedColor());

            return raceVisual;
        }
    }

    /// <summary>
    /// Full definition of a race as loaded from content. Fields marked Optional keep their
    /// initializer values when absent; the rest have no initializer and stay zero or null unless
    /// set.
    /// </summary>
    public sealed class RaceDef
    {
        public const string RACEID_NONE = "RACEID_NONE";
        public const string RACEID_TOTAL = "RACEID_TOTAL";

        public string ID;
        public string Name;
        /// <summary>
        /// Flattened so each Gender element appears directly under the race rather than inside a
        /// wrapper element.
        /// </summary>
        [ContentSerializer(FlattenContent = true, CollectionItemName = "Gender")]
        public GenderDef[] Genders;
        public string LanguageID;        
        [ContentSerializer(FlattenContent = true, CollectionItemName = "Attribute")]
        public List<AttributeDef> Attributes;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "RaceVisual")]
        public RaceVisual[] RaceVisuals;

        // MOVEMENT RELATED
        public float MoveSpeed;
        public float Size;
        /// <summary>
        /// Optional, so a race that gives no light radius keeps 0.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int CastLightRadius;
        public int SightRadius;
        public int CombatSightRadius;
        [ContentSerializer(Optional = true)]
        public float DodgeTime = 0.4f;

        // ATTACK RELATED
        [ContentSerializer(Optional = true)]
        public float BaseAttackDelay = 0.9f;

        // SURVEIVAL RELATED
        public float ExhaustionTime;
        public float RestTime;
        public float TiredLevel;
        public float PassOutLevel;
        public float HungerRate;
        public float FoodRatio;
        public float HungerLevel;
        public float StarvationLevel;
        public float ThirstRate;
        public float DrinkRatio;
        public float ThirstLevel;
        public float DyingOfThirstLevel;

        // DAMAGE RELATED        
        [ContentSerializer(Optional = true)]
        public float BloodLossRate = 15.0f;        
        /// <summary>
        /// Defaults to ItemDef.ITEMID_ANYMEDICAL when the race names no specific healing item.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string HealingItemID = ItemDef.ITEMID_ANYMEDICAL;

        // ZOMBIE RELATED
        [ContentSerializer(Optional = true)]
        public bool ZombieVirusCarrier;

        // BODY RELATED
        public string BodyID;

        // LIVESTOCK RELATED
        [ContentSerializer(Optional = true)]
        public bool Livestock;
        [ContentSerializer(Optional = true)]
        public int PastureSpace = 6;

        [ContentSerializer(Optional = true)]
        public float GestationTimeMin;
        [ContentSerializer(Optional = true)]
        public float GestationTimeMax;

        /// <summary>
        /// Flattened AdditionalDiet elements; string keys map to float values. ParseXML fills it
        /// through ParseXMLHelper.StringFloatDictionary.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "AdditionalDiet")]
        public Dictionary<string, float> AdditionalDiet = new Dictionary<string, float>();


        /// <summary>
        /// Picks a RaceVisuals index by weight. With weights 2, 1, 1 the sum is 4; a draw of 2.9
        /// passes index 0 (total 2) and returns index 1 (total 3). Needs RaceVisuals to be
        /// non-null. It returns 0 when the draw is never below the total, which happens when the
        /// array is empty or every weight is zero, so any caller that indexes with the result needs
        /// at least one visual.
        /// </summary>
        public int RandomRaceVisualIndex(System.Random rand)
        {
            float sum = 0.0f;
            foreach (RaceVisual raceVisual in RaceVisuals)
                sum += raceVisual.Weight;
            float randVal = (float)rand.NextDouble() * sum;

            float cumeWeight = 0.0f;
            for (int i = 0; i < RaceVisuals.Length; ++i)
            {
                cumeWeight += RaceVisuals[i].Weight;
                if (randVal < cumeWeight)
                    return i;
            }
            return 0;
        }


        public RaceDef() { }


        /// <summary>
        /// Builds a race from XML child elements by name. Unknown elements are ignored. For scalar
        /// elements the last occurrence wins. Values that fail to parse leave the field at its
        /// initializer or zero.
        /// </summary>
        public static RaceDef ParseXML(XmlNode xmlNode)
        {
            RaceDef raceDef = new RaceDef();
            // Fresh collections are created before the loop because the Attribute and
            // AdditionalDiet cases add into them.
            raceDef.Attributes = new List<AttributeDef>();
            raceDef.AdditionalDiet = new Dictionary<string, float>();
            // Genders and visuals are gathered in lists because their count is unknown until the
            // loop ends, then turned into arrays.
            List<GenderDef> genders = new List<GenderDef>();
            List<RaceVisual> raceVisuals = new List<RaceVisual>();

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "ID":                                     raceDef.ID = node.InnerText;                                       break;
                    case "Name":                                   raceDef.Name = node.InnerText;                                     break;
                    case "Gender":                                 genders.Add(  GenderDef.ParseXML(node));                           break;
                    case "LanguageID":                             raceDef.LanguageID = node.InnerText;                               break;                                              
                    case "Attribute":                              raceDef.Attributes.Add(AttributeDef.ParseXML(node));               break;
                    case "RaceVisual":                             raceVisuals.Add(RaceVisual.ParseXML(node));                        break;
                    // Every float field parses with the invariant culture, so a decimal point
                    // reads the same on any machine; ints and bools use the plain TryParse
                    // overloads.
                    case "MoveSpeed":                        { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.MoveSpeed = v;                  }    break;
                    case "Size":                             { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.Size = v;                       }    break;
                    case "CastLightRadius":                  { int v;    if (int.TryParse(node.InnerText, out v))   raceDef.CastLightRadius = v;            }    break;
                    case "SightRadius":                      { int v;    if (int.TryParse(node.InnerText, out v))   raceDef.SightRadius = v;                }    break;
                    case "CombatSightRadius":                { int v;    if (int.TryParse(node.InnerText, out v))   raceDef.CombatSightRadius = v;          }    break;
                    case "DodgeTime":                        { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.DodgeTime = v;                  }    break;
                    case "BaseAttackDelay":                  { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.BaseAttackDelay = v;            }    break;
                    case "ExhaustionTime":                   { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.ExhaustionTime = v;             }    break;
                    case "RestTime":                         { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.RestTime = v;                   }    break;
                    case "TiredLevel":                       { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.TiredLevel = v;                 }    break;
                    case "PassOutLevel":                     { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.PassOutLevel = v;               }    break;
                    case "HungerRate":                       { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.HungerRate = v;                 }    break;
                    case "FoodRatio":                        { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.FoodRatio = v;                  }    break;
                    case "HungerLevel":                      { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.HungerLevel = v;                }    break;
                    case "StarvationLevel":                  { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.StarvationLevel = v;            }    break;
                    case "ThirstRate":                       { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.ThirstRate = v;                 }    break;
                    case "DrinkRatio":                       { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.DrinkRatio = v;                 }    break;
                    case "ThirstLevel":                      { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.ThirstLevel = v;                }    break;
                    case "DyingOfThirstLevel":               { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.DyingOfThirstLevel = v;          }    break;                                              
                    case "BloodLossRate":                    { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.BloodLossRate = v;              }    break;
                    case "HealingItemID":                          raceDef.HealingItemID = node.InnerText;                              break;                                              
                    // bool.TryParse accepts "true" or "false" in any letter case. Text such as "1"
                    // fails and leaves the field false.
                    case "ZombieVirusCarrier":               { bool v;   if (bool.TryParse(node.InnerText, out v)) raceDef.ZombieVirusCarrier = v;           }    break;
                    case "BodyID":                                 raceDef.BodyID = node.InnerText;                                     break;                                              
                    case "Livestock":                        { bool v;   if (bool.TryParse(node.InnerText, out v)) raceDef.Livestock = v;                   }    break;
                    // A PastureSpace that fails to parse keeps the initializer value of 6, not 0.
                    case "PastureSpace":                       { int v;  if (int.TryParse(node.InnerText, out v)) raceDef.PastureSpace = v;                  }    break;
                    case "GestationTimeMin":                 { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.GestationTimeMin = v;            }    break;
                    case "GestationTimeMax":                 { float v;  if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) raceDef.GestationTimeMax = v;            }    break;
                    // Hands the dictionary created above to the helper to add this element's
                    // entries.
                    case "AdditionalDiet":                         ParseXMLHelper.StringFloatDictionary(node, raceDef.AdditionalDiet);  break;
                }
            }

            // A race with no Gender or RaceVisual elements gets empty arrays, not null.
            // RandomRaceVisualIndex still returns 0 for an empty array.
            raceDef.Genders = genders.ToArray();
            raceDef.RaceVisuals = raceVisuals.ToArray();

            return raceDef;
        }

        
    }
}
