namespace Game.GUI.Controls
{
    /// <summary>
    /// A named entry of a <see cref="Skin"/>.
    /// </summary>
    public abstract class SkinElement
    {
        public string Name { get; set; }
    }
}
