using System.Xml;

namespace GameLibrary
{
    /// <summary>
    /// A definition class for skills, stores information about a producable skill and where it can
    /// be found. Not to be confused with SkillType or CharacterSkillType.
    /// </summary>
    public sealed class SkillDef
    {
        #region Constants

        /// <summary>
        /// Defines the skill that is none, should never be researched.
        /// </summary>
        public const string SKILLID_NONE = "SKILLID_NONE";

        #endregion

        #region Public Variables

        /// <summary>
        /// The ID of the skill.
        /// </summary>
        public string ID;

        /// <summary>
        /// The name of the skill that is displayed
        /// </summary>
        public string Name;

        /// <summary>
        /// The title of the skill that is displayed
        /// </summary>
        public string Title;

        #endregion

        /// <summary>
        /// Parses skill definition from an XmlNode.
        /// </summary>
        /// <param name="xmlNode">The root XmlNode of the skill definition.</param>
        public static SkillDef ParseXML(XmlNode xmlNode)
        {
            SkillDef skillDef = new SkillDef();

            // Unknown child elements are ignored. A field whose element is absent stays null, and
            // if an element repeats, the last one wins.
            foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
            {
                switch (childXmlNode.Name)
                {
                    case "ID":
                        skillDef.ID = childXmlNode.InnerText;
                        break;
                    case "Name":
                        skillDef.Name = childXmlNode.InnerText;
                        break;
                    case "Title":
                        skillDef.Title = childXmlNode.InnerText;
                        break;
                }
            }

            return skillDef;
        }
    }
}
