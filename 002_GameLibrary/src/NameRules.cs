/*
 * Loads an XML file and fills the Faction, Squad, Item and EnemyName name rules from the root
 * element's children of those names, each parsed by NameRule.ParseXML.
 */
using System.Xml;

namespace GameLibrary {
    public sealed class NameRules {
        public NameRule Faction;
        public NameRule Squad;
        public NameRule Item;
        public NameRule EnemyName;

        public NameRules() {
        }

        public static NameRules ParseXML(string path) {
            NameRules nameRules = new NameRules();
            XmlDocument xmlDocument = new XmlDocument();
            // XmlDocument.Load throws on a missing file or malformed XML. A category whose element
            // is absent stays null, and a repeated element replaces the earlier one.
            xmlDocument.Load( path );
            foreach( XmlNode childNode in xmlDocument.DocumentElement.ChildNodes ) {
                switch( childNode.Name ) {
                case( "Faction" ):
                    nameRules.Faction = NameRule.ParseXML( childNode );
                    break;
                case( "Squad" ):
                    nameRules.Squad = NameRule.ParseXML( childNode );
                    break;
                case( "Item" ):
                    nameRules.Item = NameRule.ParseXML( childNode );
                    break;
                case( "EnemyName" ):
                    nameRules.EnemyName = NameRule.ParseXML( childNode );
                    break;
                }
            }
            return nameRules;
        }
    }
}
