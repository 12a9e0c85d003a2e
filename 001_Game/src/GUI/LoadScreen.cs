using Game.GUI.Controls;
using Game.GUI;

namespace Game.GUI
{
    /// <summary>
    /// This is a game screen that the gnomes are stuck in during the loading process.
    /// </summary>
    public abstract class LoadScreen
        : Panel
    {

        #region Constructor

        /// <summary>
        /// Constructs a new loading screen.
        /// </summary>
        /// <param name="manager">A manager who owns this LoadScreen.</param>
        public LoadScreen( Manager manager )
            : base( manager )
        {
            Init();
            // Set after Init so the transparent color is not replaced by anything Init sets,
            // leaving whatever is drawn beneath the panel visible.
            Color = Microsoft.Xna.Framework.Color.Transparent;
		}

        #endregion

        /// <summary>
        /// Allows the screen to run logic.
        /// </summary>
        /// <param name="dt">Game time elapsed since the last call to Update.</param>
        public virtual void Update(float dt)
        {
        }
    }
}
