/*
 * Gathers the Rule children of an XML element into a list of SpeechRule objects in document order,
 * ignoring other children.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary {
    public sealed class NameRule {
        [ContentSerializer( FlattenContent = true, CollectionItemName = "Rule" )]
        public List<SpeechRule> Rules;

        public NameRule() {
        }

        public static NameRule ParseXML( XmlNode xmlNode ) {
            NameRule nameRule = new NameRule();
            // The list is created before the loop, so Rules is an empty list rather than null when
            // no Rule child exists.
            nameRule.Rules = new List<SpeechRule>();
            foreach( XmlNode childNode in xmlNode.ChildNodes ) {
                switch( childNode.Name ) {
                case( "Rule" ):
                    nameRule.Rules.Add( SpeechRule.ParseXML( childNode ) );
                    break;
                }
            }
            return nameRule;
        }
    }
}
