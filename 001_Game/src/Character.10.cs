namespace Game
{
    using Game.Behaviors;
    using GameLibrary;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public partial class Character : GameEntity
    {
    }
}
