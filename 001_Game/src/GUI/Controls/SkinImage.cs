/*
 * A named texture that skin layers draw as their image.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    public class SkinImage : SkinElement
    {
        public Texture2D Resource { get; set; }
    }
}
