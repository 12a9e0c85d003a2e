/*
 * Reads animation and sprite-selection data from XML into plain objects. An AnimFrame holds its
 * display time and the SpriteDesc entries drawn in it, and a WeightedSprite pairs a weight with a
 * SpriteDesc array. Each ParseXML walks the element's children by name and ignores unknown ones.
 * When a child's text fails to parse, the field keeps its default. SpriteDesc can also round-trip
 * through a binary save file, so Serialize and the reader constructor must keep the same field
 * order.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary {
    public sealed class AnimFrame {
        [ContentSerializer( FlattenContent = true, CollectionItemName = "SpriteID" )]
        public SpriteDesc[] SpriteIDs;
        public float Time;

        public AnimFrame() {

        }

        /// <summary>
        /// Collects every SpriteID child in document order. SpriteIDs is always set, to an empty
        /// array if there were none. Time stays 0 when it is missing or is not a number in
        /// invariant-culture form such as "0.25".
        /// </summary>
        public static AnimFrame ParseXML( XmlNode xmlNode ) {
            AnimFrame animFrame = new AnimFrame();
            List<SpriteDesc> spriteIDs = new List<SpriteDesc>();
            foreach ( XmlNode childNode in xmlNode.ChildNodes ) {
                switch ( childNode.Name ) {
                case( "SpriteID" ):
                    spriteIDs.Add( SpriteDesc.ParseXML( childNode ) );
                    break;
                case( "Time" ):
                    float time;
                    if ( float.TryParse( childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out time ) ) {
                        animFrame.Time = time;
                    }
                    break;
                }
            }
            animFrame.SpriteIDs = spriteIDs.ToArray();
            return animFrame;
        }
    }

    public sealed class SpriteDesc {
        public const string SPRITEID_NONE = "SPRITEID_NONE";

        public string SpriteID;
        [ContentSerializer( Optional = true, FlattenContent = true, CollectionItemName = "SpriteIDByMaterialID" )]
        public Dictionary<string, string> SpriteIDByMaterialID = new Dictionary<string, string>();
        [ContentSerializer( Optional = true )]
        public int MaterialIndex;

        public SpriteDesc() {

        }

        /// <summary>
        /// Reads the fields in the order Serialize writes them: sprite ID, entry count, the
        /// entries, then MaterialIndex.
        /// </summary>
        public SpriteDesc( BinaryReader reader, uint saveFileVersion ) {
            this.SpriteID = reader.ReadString();
            int count = reader.ReadInt32();
            this.SpriteIDByMaterialID = new Dictionary<string, string>( count );
            // Saves older than SERIALIZEDSPRITEMATERIAL_VERSION store each key as a Material enum
            // integer, which is turned into its enum name here. The loop steps by two, so a stored
            // count of 4 reads two entries.
            if ( saveFileVersion < SaveFile.SERIALIZEDSPRITEMATERIAL_VERSION ) {
                for ( int index = 0; index < count; index += 2 ) {
                    this.SpriteIDByMaterialID.Add( ((Material)reader.ReadInt32()).ToString(), reader.ReadString() );
                }
            } else {
                // Each entry is a string key then a string value; Dictionary.Add throws if a key
                // repeats.
                for ( int index = 0; index < count; index++ ) {
                    this.SpriteIDByMaterialID.Add( reader.ReadString(), reader.ReadString() );
                }
            }
            this.MaterialIndex = reader.ReadInt32();
        }

        /// <summary>
        /// Always writes the newer layout, with a string key and value per entry, so the data must
        /// be read back with a version at or above SERIALIZEDSPRITEMATERIAL_VERSION.
        /// </summary>
        public void Serialize( BinaryWriter writer ) {
            writer.Write( SpriteID );
            writer.Write( SpriteIDByMaterialID.Count );
            foreach( KeyValuePair<string, string> kvp in SpriteIDByMaterialID ) {
                writer.Write( kvp.Key );
                writer.Write( kvp.Value );
            }
            writer.Write( MaterialIndex );
        }

        /// <summary>
        /// Returns the material-specific sprite when one is mapped, else the default SpriteID. For
        /// example, with {"Stone": "s2"} and SpriteID "s1", "Stone" gives "s2" and "Wood" gives
        /// "s1". A null materialID throws from the dictionary lookup.
        /// </summary>
        public string GetSpriteID( string materialID ) {
            string result;
            if ( SpriteIDByMaterialID.TryGetValue( materialID, out result ) ) {
                return result;
            }
            return SpriteID;
        }

        public static SpriteDesc ParseXML( XmlNode xmlNode ) {
            SpriteDesc result = new SpriteDesc();
            foreach( XmlNode childNode in xmlNode ) {
                switch( childNode.Name ) {
                case( "SpriteID" ):
                    result.SpriteID = childNode.InnerText;
                    break;
                case( "SpriteIDByMaterialID" ):
                    ParseXMLHelper.StringStringDictionary( childNode, result.SpriteIDByMaterialID );
                    break;
                case( "MaterialIndex" ):
                    int materialIndex;
                    if ( int.TryParse( childNode.InnerText, out materialIndex ) ) {
                        result.MaterialIndex = materialIndex;
                    }
                    break;
                }
            }
            return result;
        }
    }

    public sealed class WeightedSprite {
        public float Weight;
        [ContentSerializer( CollectionItemName = "SpriteID" )]
        public SpriteDesc[] Sprites;

        public WeightedSprite() {

        }

        /// <summary>
        /// Unlike AnimFrame, Sprites stays null when no SpriteIDs element is present, and a Weight
        /// that fails to parse leaves 0.
        /// </summary>
        public static WeightedSprite ParseXML( XmlNode xmlNode ) {
            WeightedSprite weightedSprite = new WeightedSprite();
            foreach ( XmlNode childNode in xmlNode.ChildNodes ) {
                switch ( childNode.Name ) {
                case( "Weight"):
                    float weight;
                    // The continue moves to the next child node, which here has the same effect as
                    // break.
                    if ( !float.TryParse( childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weight ) ) {
                        continue;
                    }
                    weightedSprite.Weight = weight;
                    break;
                case( "SpriteIDs" ):
                    weightedSprite.Sprites = ParseXMLHelper.SpriteDescArray( childNode );
                    break;
                }
            }
            return weightedSprite;
        }
    }
}
