namespace Game.GUI.Controls
{
    using System.Xml;

    /// <summary>
    /// The SkinXmlDocument represents an XML document containing the skin of a menu
    /// </summary>
    public sealed class SkinXmlDocument : XmlDocument
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of the SkinXmlDocument class.
        /// </summary>
        public SkinXmlDocument()
        {
        }

        #endregion
    }
}
