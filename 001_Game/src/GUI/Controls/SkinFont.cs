/*
 * A named sprite font that skin text draws its characters with.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    public class SkinFont : SkinElement
    {
        public SpriteFont Resource { get; set; }
    }
}
