/*
 * Describes one sprite's source rectangle within the texture at SpritePath, plus its drawing
 * offset and flip effect. It is read either through the content pipeline or from XML by ParseXML.
 * Copy clones a definition field by field, and the static values supply the untinted color used by
 * other sprite data.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary {
    public sealed class SpriteDef {
        public string SpriteID;
        [ContentSerializer( Optional = true )]
        public string SpritePath = "Sprite/GameSprites";
        public Rectangle SourceRectangle;
        [ContentSerializer( Optional = true )]
        public Vector2 Offset = new Vector2( 0, 0 );
        [ContentSerializer( Optional = true )]
        public SpriteEffects SpriteEffect;

        public SpriteDef() {
        }

        /// <summary>
        /// Declared before NoTintColor because static fields initialize in text order, and
        /// NoTintColor reads this value, giving opaque white (255, 255, 255, 255).
        /// </summary>
        public static Vector4 NoTintVector = new Vector4( 255, 255, 255, 255 );
        public static Color NoTintColor = new Color( (int)NoTintVector.X, (int)NoTintVector.Y, (int)NoTintVector.Z, (int)NoTintVector.W );
        /// <summary>
        /// Sprite material index of a layer drawn untinted (-1 names the construction's own
        /// material, 0 up its components).
        /// </summary>
        public const int NoTintMaterialIndex = -2;

        /// <summary>
        /// Copies all five fields. Rectangle and Vector2 are structs, so the copy's rectangle and
        /// offset are independent of the source.
        /// </summary>
        public static SpriteDef Copy( SpriteDef source ) {
            SpriteDef spriteDef = new SpriteDef();
            spriteDef.SpriteID = source.SpriteID;
            spriteDef.SpritePath = source.SpritePath;
            spriteDef.SourceRectangle = source.SourceRectangle;
            spriteDef.Offset = source.Offset;
            spriteDef.SpriteEffect = source.SpriteEffect;
            return spriteDef;
        }

        public static SpriteDef ParseXML( XmlNode xmlNode ) {
            SpriteDef spriteDef = new SpriteDef();
            foreach ( XmlNode childNode in xmlNode.ChildNodes ) {
                switch ( childNode.Name ) {
                case( "SpriteID" ):
                    spriteDef.SpriteID = childNode.InnerText;
                    break;
                case( "SpritePath" ):
                    spriteDef.SpritePath = childNode.InnerText;
                    break;
                case( "SourceRectangle" ):
                    Rectangle sourceRectangle;
                    // A rectangle or offset that fails to parse keeps the earlier value, so
                    // SourceRectangle stays empty and Offset stays zero.
                    if ( !ParseXMLHelper.Rectangle( childNode, out sourceRectangle ) ) {
                        continue;
                    }
                    spriteDef.SourceRectangle = sourceRectangle;
                    break;
                case( "Offset" ):
                    Vector2 offset;
                    if ( !ParseXMLHelper.Vector2( childNode, out offset ) ) {
                        continue;
                    }
                    spriteDef.Offset = offset;
                    break;
                case( "SpriteEffect" ):
                    SpriteEffects spriteEffect;
                    // Enum.TryParse here is case-sensitive and accepts SpriteEffects names or
                    // numbers; an unknown value keeps the default.
                    if ( Enum.TryParse( childNode.InnerText, out spriteEffect ) ) {
                        spriteDef.SpriteEffect = spriteEffect;
                    }
                    break;
                }
            }
            return spriteDef;
        }
    }
}
