namespace Game.GUI.Controls
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A side bar.
    /// </summary>
    public sealed class SideBar : Panel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SideBar"/> class.
        /// </summary>
        /// <param name="manager">A manager.</param>
        public SideBar(Manager manager)
            : base(manager)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        protected internal override void InitSkin()
        {
            base.InitSkin();
            // base.InitSkin runs first, so this assignment replaces whatever skin the base chose.
            // The lookup expects the loaded skin to contain a "sidebar" entry.
            this.Skin = new SkinControl(this.Manager.Skin.Controls["sidebar"]);
        }

        /// <summary>
        /// Draws the control using the specified renderer.
        /// </summary>
        /// <param name="renderer">A renderer.</param>
        /// <param name="rect">A border.</param>
        /// <param name="gameTime">A time passed from a GnomanEmpire.Update()</param>
        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            // Only forwards to the panel's drawing; the look comes entirely from the "sidebar"
            // skin.
            base.DrawControl(renderer, rect, gameTime);
        }
    }
}
