/*
 * A passive, always-on-top tooltip whose Visible setter sizes the control to its text and places
 * it just below the mouse pointer. Showing succeeds only when there is non-empty text and a skin
 * with a "Control" layer; otherwise the control stays hidden. Size and position are recomputed
 * every time it is shown, and drawing uses the same layer for background and text.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.GUI.Controls;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Tooltip control.
    /// </summary>
    public sealed class ToolTip : Control
    {
        #region Constructors

        public ToolTip(Manager manager) : base(manager)
        {
            Text = "";
        }

        #endregion

        #region Properties

        public override bool Visible
        {
            set
            {
                if (value)
                {
                    if (Text != null && Text != "" && Skin != null && Skin.Layers["Control"] != null)
                    {
                        // update dimensions
                        var size = Skin.Layers["Control"].Text.Font.Resource.MeasureString(Text);
                        // Content margins are added around the measured text so the text fits
                        // inside the skin's padding.
                        Width = (int)size.X + Skin.Layers["Control"].ContentMargins.Horizontal;
                        Height = (int)size.Y + Skin.Layers["Control"].ContentMargins.Vertical;

                        // update location
                        Left = Mouse.GetState().X;
                        // The tip sits 26 pixels below the pointer. When it would run off the
                        // bottom, the clamp also subtracts 26, and Max keeps both Left and Top
                        // from going negative.
                        Top = Mouse.GetState().Y + 26;
                        if (Left + Width > Manager.ScreenWidth)
                            Left = MathHelper.Max(Manager.ScreenWidth - Width - Margins.Right, 0);
                        if (Top + Height > Manager.ScreenHeight)
                            Top = MathHelper.Max(Manager.ScreenHeight - Height - Margins.Bottom - 26, 0);
                        
                        base.Visible = value;
                        return;
                    }
                }
                // Reached both when hiding and when showing fails because text or skin is missing.
                base.Visible = false;
            }
        }

        #endregion

        #region Methods

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        public override void Init()
        {
            base.Init();
            // The tip never takes focus, lets input pass through, and stays above other controls.
            CanFocus = false;
            Passive = true;
            StayOnTop = true;
        }
        protected internal override void InitSkin()
        {
            base.InitSkin();
            // Runs after base.InitSkin so the ToolTip skin replaces whatever the base assigned.
            Skin = Manager.Skin.Controls["ToolTip"];
        }
        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            // The layer background is drawn first, then the text is drawn into the same rectangle.
            renderer.DrawLayer(this, Skin.Layers["Control"], rect);
            renderer.DrawString(this, Skin.Layers["Control"],
                Text, rect, false);
        }

        #endregion
    }
}
