namespace Game.GUI.Controls
{
    /// <summary>
    /// The look of one kind of control: its layers and the margins of its client area.
    /// </summary>
    public class SkinControl : SkinElement
    {
        public SkinList<SkinLayer> Layers { get; private set; }
        public Margins ClientMargins { get; set; }

        public SkinControl()
        {
            Layers = new SkinList<SkinLayer>();
        }

        /// <summary>
        /// Copies a skin so the copy's layers can be changed without touching the source.
        /// </summary>
        public SkinControl(SkinControl source) : this()
        {
            Name = source.Name;
            ClientMargins = source.ClientMargins;
            foreach (SkinLayer layer in source.Layers)
                Layers.Add(new SkinLayer(layer));
        }
    }
}
