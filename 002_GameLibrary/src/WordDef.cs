/*
 * Parses one word entry from XML: the Word text plus optional Noun, Verb, Adjective and ActionNoun
 * parts, each handled by its own ParseXML. A part with no matching child stays null, which the
 * Optional content attributes also allow, and unknown children are skipped.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary {
    public sealed class WordDef {
        public string Word;
        [ContentSerializer(Optional = true)]
        public NounDef Noun;
        [ContentSerializer(Optional = true)]
        public VerbDef Verb;
        [ContentSerializer(Optional = true)]
        public AdjectiveDef Adjective;
        [ContentSerializer(Optional = true)]
        public ActionNounDef ActionNoun;
        public WordDef() {
        }
        /// <summary>
        /// A repeated child element overwrites the part parsed earlier.
        /// </summary>
        public static WordDef ParseXML( XmlNode xmlNode ) {
            WordDef wordDef = new WordDef();
            foreach( XmlNode childNode in xmlNode.ChildNodes ) {
                switch( childNode.Name ) {
                case( "Word" ):
                    wordDef.Word = childNode.InnerText;
                    break;
                case( "Noun" ):
                    wordDef.Noun = NounDef.ParseXML( childNode );
                    break;
                case( "Verb" ):
                    wordDef.Verb = VerbDef.ParseXML( childNode );
                    break;
                case( "Adjective" ):
                    wordDef.Adjective = AdjectiveDef.ParseXML( childNode );
                    break;
                case( "ActionNoun" ):
                    wordDef.ActionNoun = ActionNounDef.ParseXML( childNode );
                    break;
                }
            }
            return wordDef;
        }
    }
}
