/*
 * Builds a LanguageDef from an XML element by copying the LanguageID, MaleNameID and FemaleNameID
 * child texts as they are. A missing child leaves its field null, and a repeated one keeps the
 * last value.
 */
using System.Xml;

namespace GameLibrary {
    public sealed class LanguageDef {
        public string LanguageID;
        public string MaleNameID;
        public string FemaleNameID;

        public LanguageDef() {

        }

        public static LanguageDef ParseXML( XmlNode xmlNode ) {
            LanguageDef languageDef = new LanguageDef();
            foreach ( XmlNode childNode in xmlNode.ChildNodes ) {
                switch ( childNode.Name ) {
                    case ("LanguageID"):
                        languageDef.LanguageID = childNode.InnerText;
                        break;
                    case( "MaleNameID"):
                        languageDef.MaleNameID = childNode.InnerText;
                        break;
                    case( "FemaleNameID" ):
                        languageDef.FemaleNameID = childNode.InnerText;
                        break;
                }
            }
            return languageDef;
        }
    }
}
