namespace Game.GUI.Controls
{
    using System.Xml;

    /// <summary>
    /// The LayoutXmlDocument represents an XML document containing the layout of a Menu
    /// </summary>
    public sealed class LayoutXmlDocument : XmlDocument
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of the LayoutXmlDocument class.
        /// </summary>
        public LayoutXmlDocument()
        {
        }

        #endregion
    }
}
