namespace Game.GUI.Controls
{
    using Microsoft.Xna.Framework.Content;

    /// <summary>
    /// The SkinReader is a XNA ContentReader which is used by the XNA ContentManager to load and read a SkinXmlDocument
    /// </summary>
    public sealed class SkinReader : ContentTypeReader<SkinXmlDocument>
    {
        /// <summary>
        /// Reads an <see cref="SkinXmlDocument"/> from the supplied input data stream
        /// </summary>
        /// <param name="input">The stream containing our data</param>
        /// <param name="existingInstance">An existing <see cref="SkinXmlDocument"/> that we should read into</param>
        /// <returns>Returns the read <see cref="SkinXmlDocument"/>.</returns>
        protected override SkinXmlDocument Read(ContentReader input, SkinXmlDocument existingInstance)
        {
            // The content manager passes null on a first load; a non-null instance is reloaded in
            // place so holders of the existing document see the new content.
            if (existingInstance == null)
            {
                var doc = new SkinXmlDocument();
                // The asset is stored as one XML string, so the whole document is parsed in a
                // single call.
                doc.LoadXml(input.ReadString());

                return doc;
            }
            else
            {
                // LoadXml replaces all existing nodes, so nothing from the previous skin survives
                // the reload.
                existingInstance.LoadXml(input.ReadString());
                return existingInstance;
            }
        }
    }
}
