/*
 * Reads workshop tile layouts from XML: a WorkshopTile has a position and a list of
 * WorkshopTilePart layers. Each layer has a default sprite, per-material sprite overrides, camera
 * orientation, material index, fixed tint and offset. Parts start from field defaults, so an
 * element that is left out or fails to parse keeps FrontLeft, index 0, the untinted color and a
 * zero offset. GetTileID resolves a part's sprite for a material the same way
 * SpriteDesc.GetSpriteID does.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary {
    public sealed class WorkshopTilePart {
        public string SpriteID;
        [ContentSerializer( Optional = true, FlattenContent = true, CollectionItemName = "SpriteIDByMaterialID" )]
        public Dictionary<string, string> SpriteIDByMaterialID = new Dictionary<string, string>();
        [ContentSerializer( Optional = true )]
        public CameraOrientation Orientation = CameraOrientation.FrontLeft;
        [ContentSerializer( Optional = true )]
        public int MaterialIndex = 0;
        [ContentSerializer( Optional = true )]
        public Vector4 FixedMaterialColor = SpriteDef.NoTintVector;
        [ContentSerializer( Optional = true )]
        public Vector2 Offset = new Vector2( 0, 0 );

        public WorkshopTilePart() {

        }

        /// <summary>
        /// Iterates the node's children directly. Each recognised element overwrites its field, so
        /// the last of any duplicates wins.
        /// </summary>
        public static WorkshopTilePart ParseXML( XmlNode xmlNode ) {
            WorkshopTilePart result = new WorkshopTilePart();
            foreach( XmlNode childNode in xmlNode ) {
                switch( childNode.Name ) {
                case( "SpriteID" ):
                    result.SpriteID = childNode.InnerText;
                    break;
                case( "SpriteIDByMaterialID" ):
                    ParseXMLHelper.StringStringDictionary( childNode, result.SpriteIDByMaterialID );
                    break;
                case( "Orientation" ):
                    CameraOrientation orientation;
                    // The continue just moves on to the next child node, and the orientation keeps
                    // its default.
                    if ( !Enum.TryParse( childNode.InnerText, out orientation ) ) {
                        continue;
                    }
                    result.Orientation = orientation;
                    break;
                case( "MaterialIndex" ):
                    int materialIndex;
                    // Parsed with the current culture, unlike the float values in Animation.cs,
                    // which use the invariant culture.
                    if ( !int.TryParse( childNode.InnerText, out materialIndex ) ) {
                        continue;
                    }
                    result.MaterialIndex = materialIndex;
                    break;
                case( "FixedMaterialColor" ):
                    Vector4 fixedMaterialColor;
                    if ( !ParseXMLHelper.Vector4( childNode, out fixedMaterialColor ) ) {
                        continue;
                    }
                    result.FixedMaterialColor = fixedMaterialColor;
                    break;
                case( "Offset" ):
                    Vector2 offset;
                    if( ParseXMLHelper.Vector2( childNode, out offset ) ) {
                        result.Offset = offset;
                    }
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Falls back to SpriteID when materialID has no override; a null materialID throws from
        /// the dictionary lookup.
        /// </summary>
        public string GetTileID( string materialID ) {
            string result;
            if( SpriteIDByMaterialID.TryGetValue( materialID, out result ) ) {
                return result;
            }
            return this.SpriteID;
        }
    }

    public sealed class WorkshopTile {
        public Vector2 Position;
        [ContentSerializer( Optional = true, FlattenContent = true, CollectionItemName = "Part" )]
        public WorkshopTilePart[] TileParts;

        public WorkshopTile() {

        }

        /// <summary>
        /// Parts keep document order in TileParts, which is always an array and is empty if there
        /// are no Part children. Position stays zero if it fails to parse.
        /// </summary>
        public static WorkshopTile ParseXML( XmlNode xmlNode ) {
            WorkshopTile workshopTile = new WorkshopTile();
            List<WorkshopTilePart> tileParts = new List<WorkshopTilePart>();
            foreach ( XmlNode childNode in xmlNode ) {
                switch ( childNode.Name ) {
                case( "Position" ):
                    Vector2 position;
                    if ( !ParseXMLHelper.Vector2( childNode, out position ) ) {
                        continue;
                    }
                    workshopTile.Position = position;
                    break;
                case( "Part" ):
                    tileParts.Add( WorkshopTilePart.ParseXML( childNode ) );
                    break;
                }
            }
            workshopTile.TileParts = tileParts.ToArray();
            return workshopTile;
        }
    }
}
