/*
 * Keeps the top-level controls and, on each Update, reads the input system, finds the control
 * under the pointer and sends it hover, move, button, wheel and key messages. It also moves or
 * resizes a control being dragged. Press and Release share the pressed-control and drag fields, so
 * a mouse-up acts only for the button that started the press. Initialize must run before Update or
 * Draw: it loads the skin, creates the renderer and hooks the window's text input. Draw paints
 * into a render target that EndDraw then places and scales by the input offset; with no target,
 * EndDraw paints straight onto the frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Owns the top-level controls and the skin, turns MonoGame's mouse and keyboard states into
    /// control messages, and draws the GUI into a render target that <see cref="EndDraw"/> lays
    /// over the frame.
    /// </summary>
    public class Manager
    {
        #region Fields

        private Microsoft.Xna.Framework.Game game;
        private GraphicsDeviceManager graphics;
        private string skinName;
        private Skin skin;
        private Renderer renderer;
        private InputSystem input = new InputSystem();
        private List<Control> controls = new List<Control>();
        /// <summary>
        /// Changed only through FocusedControl in this class, so every focus change raises the
        /// focus events.
        /// </summary>
        private Control focusedControl;
        /// <summary>
        /// The control FindControlAt returned on the last Update; when it changes, MouseOut and
        /// MouseOver are sent and the hover timer restarts.
        /// </summary>
        private Control hoveredControl;
        /// <summary>
        /// The control that took the last mouse-down, held until the same button is released; while
        /// it is set no tool tip appears.
        /// </summary>
        private Control pressedControl;
        private MouseButton pressedButton;
        /// <summary>
        /// Milliseconds the pointer has stayed over hoveredControl, compared with ToolTipDelay.
        /// </summary>
        private double hoverTime;
        /// <summary>
        /// Drawn after all controls in DrawControls, so it sits above them.
        /// </summary>
        private ToolTip shownToolTip;

        // The control being dragged, and whether the drag moves or resizes it.
        private Control dragControl;
        /// <summary>
        /// True when the press landed within 8 pixels of a resizable right or bottom edge; with
        /// both false, the drag moves the control instead.
        /// </summary>
        private bool dragResizeX;
        private bool dragResizeY;
        /// <summary>
        /// Pointer and bounds captured at the press; Drag adds the whole pointer offset to these
        /// each frame rather than adding per-frame steps, so no error builds up.
        /// </summary>
        private Point dragStart;
        private Rectangle dragRect;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a manager that will use the skin in the folder <paramref name="skin"/> of
        /// <see cref="SkinDirectory"/>; <see cref="Initialize"/> loads it.
        /// </summary>
        public Manager(Microsoft.Xna.Framework.Game game, GraphicsDeviceManager graphics, string skin)
        {
            this.game = game;
            this.graphics = graphics;
            skinName = skin;
            // An empty folder makes Path.Combine give just the skin name, so the skin folder sits
            // right under the content root.
            SkinDirectory = "";
            ToolTipDelay = 500;
            MenuDelay = 500;
        }

        #endregion

        #region Properties

        public GraphicsDevice GraphicsDevice { get { return graphics.GraphicsDevice; } }

        /// <summary>
        /// Gets or sets the folder of the skins, relative to the content root.
        /// </summary>
        public string SkinDirectory { get; set; }

        /// <summary>
        /// Gets or sets whether <see cref="Draw"/> creates a render target when there is none.
        /// </summary>
        public bool AutoCreateRenderTarget { get; set; }

        public RenderTarget2D RenderTarget { get; set; }
        public Skin Skin { get { return skin; } }
        public InputSystem Input { get { return input; } }
        internal Renderer Renderer { get { return renderer; } }

        public int ScreenWidth { get { return GraphicsDevice.PresentationParameters.BackBufferWidth; } }
        public int ScreenHeight { get { return GraphicsDevice.PresentationParameters.BackBufferHeight; } }
        /// <summary>
        /// Without a render target, layout and drawing fall back to the back buffer size.
        /// </summary>
        public int TargetWidth { get { return RenderTarget != null ? RenderTarget.Width : ScreenWidth; } }
        public int TargetHeight { get { return RenderTarget != null ? RenderTarget.Height : ScreenHeight; } }

        /// <summary>
        /// Gets or sets how long (ms) the pointer rests on a control before its tool tip shows.
        /// </summary>
        public int ToolTipDelay { get; set; }

        /// <summary>
        /// Gets or sets how long (ms) the pointer rests on a menu item before its submenu opens.
        /// </summary>
        public int MenuDelay { get; set; }

        /// <summary>
        /// Gets or sets the window that alone takes the mouse while it is shown.
        /// </summary>
        public Window ModalWindow { get; set; }

        internal Control HoveredControl { get { return hoveredControl; } }
        internal Control PressedControl { get { return pressedControl; } }

        public Control FocusedControl
        {
            get { return focusedControl; }
            set
            {
                // The field is set before either event is raised, so handlers of both events
                // already see the new focus.
                if (focusedControl == value)
                    return;
                Control old = focusedControl;
                focusedControl = value;
                if (old != null)
                    old.RaiseFocusChanged(false);
                if (value != null)
                    value.RaiseFocusChanged(true);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the skin and prepares drawing and text input.
        /// </summary>
        public void Initialize()
        {
            // The skin gets its own content manager, rooted where the game's is.
            var content = new ContentManager(game.Services, game.Content.RootDirectory);
            skin = Skin.Load(content, Path.Combine(SkinDirectory, skinName));
            renderer = new Renderer(this);
            // Typed characters are queued in the input system; Update hands them to the focused
            // control and clears the queue.
            game.Window.TextInput += (sender, e) => input.AddCharacter(e.Character);
        }

        public RenderTarget2D CreateRenderTarget()
        {
            return new RenderTarget2D(GraphicsDevice, ScreenWidth, ScreenHeight, false,
                SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
        }

        public void Add(Control control)
        {
            // A child is detached first so it is not both a child and top-level; adding it twice
            // still keeps one entry.
            if (control.Parent != null)
                control.Parent.RemoveChild(control);
            if (!controls.Contains(control))
                controls.Add(control);
        }

        public void Remove(Control control)
        {
            controls.Remove(control);
            // Removing the modal window ends modality; otherwise FindControlAt would go on
            // skipping the other controls.
            if (ModalWindow == control)
                ModalWindow = null;
        }

        /// <summary>
        /// Gets the top-level control that holds <paramref name="control"/>.
        /// </summary>
        private static Control RootOf(Control control)
        {
            while (control.Parent != null)
                control = control.Parent;
            return control;
        }

        internal void BringToFront(Control control)
        {
            // The whole top-level tree moves, since list order sets drawing and hit order; a root
            // that was never added is left alone.
            Control root = RootOf(control);
            if (controls.Remove(root))
                controls.Add(root);
        }

        internal void SendToBack(Control control)
        {
            Control root = RootOf(control);
            if (controls.Remove(root))
                controls.Insert(0, root);
        }

        /// <summary>
        /// Gets the top-level controls back to front: those that stay on back, the rest, those
        /// that stay on top.
        /// </summary>
        private List<Control> Ordered
        {
            // OrderBy is stable, so list order holds within each group: [A on top, B, C on back]
            // becomes [C, B, A].
            get { return controls.OrderBy(c => c.StayOnBack ? 0 : c.StayOnTop ? 2 : 1).ToList(); }
        }

        private Control FindControlAt(Point point)
        {
            List<Control> ordered = Ordered;
            // Searched front to back, so the front-most hit wins.
            for (int i = ordered.Count - 1; i >= 0; i--)
            {
                // While a modal window is set, only it and stay-on-top controls can be hit.
                if (ModalWindow != null && ordered[i] != ModalWindow && !ordered[i].StayOnTop)
                    continue;
                Control found = ordered[i].FindControlAt(point);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void Update(GameTime gameTime)
        {
            // Input is refreshed first so position, buttons, wheel and keys all come from this
            // frame.
            input.Update();
            Point position = input.Position;
            Control hit = FindControlAt(position);
            MouseState state = input.MouseState;

            // The dragged control follows the pointer whatever control is now under it.
            if (dragControl != null)
                Drag(position);

            if (hit != hoveredControl)
            {
                if (hoveredControl != null)
                    hoveredControl.SendMessage(Message.MouseOut, new MouseEventArgs(state, MouseButton.None, 0, position));
                hoveredControl = hit;
                hoverTime = 0;
                // Any shown tip belongs to the old control, so it is hidden when hover moves.
                HideToolTip();
                if (hit != null)
                    hit.SendMessage(Message.MouseOver, new MouseEventArgs(state, MouseButton.None, 0, position));
            }
            else
            {
                // With ToolTipDelay 500 and 16.7 ms frames, the tip shows after about 30 frames of
                // resting without a press.
                hoverTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                if (hit != null && shownToolTip == null && hoverTime >= ToolTipDelay && pressedControl == null)
                    ShowToolTip(hit.ToolTip);
            }
            if (hit != null && input.Moved)
                hit.SendMessage(Message.MouseMove, new MouseEventArgs(state, MouseButton.None, 0, position));

            // Each button is checked on its own; a release counts only for the button that Press
            // recorded.
            foreach (MouseButton button in new[] { MouseButton.Left, MouseButton.Right, MouseButton.Middle })
            {
                if (input.IsPressed(button))
                    Press(hit, button, position);
                else if (input.IsReleased(button) && pressedControl != null && pressedButton == button)
                    Release(hit, button, position);
            }

            int delta = input.WheelDelta;
            // Wheel turns reach only an enabled control under the pointer.
            if (delta != 0 && hit != null && hit.Enabled)
                hit.SendMessage(Message.MouseWheel, new MouseEventArgs(state, MouseButton.None, delta, position));

            // KeyDown carries the key with a zero character and KeyPress carries the typed
            // character; control characters such as backspace are kept out of KeyPress.
            if (focusedControl != null && focusedControl.Enabled && focusedControl.Visible)
            {
                foreach (Keys key in input.PressedKeys)
                    focusedControl.SendMessage(Message.KeyDown, new KeyEventArgs(key, '\0'));
                foreach (char c in input.Characters)
                    if (!char.IsControl(c))
                        focusedControl.SendMessage(Message.KeyPress, new KeyEventArgs(Keys.None, c));
            }
            // Cleared even with nothing focused, so typed text does not pile up for a later focus.
            input.ClearCharacters();

            // The copy lets a control's Update add or remove top-level controls without breaking
            // the loop.
            foreach (Control control in controls.ToArray())
                control.Update(gameTime);
        }

        private void Press(Control hit, MouseButton button, Point position)
        {
            HideToolTip();
            // Focus goes to the nearest ancestor that can take it; clicking empty space or an
            // unfocusable tree clears focus.
            Control focus = hit;
            while (focus != null && !focus.CanFocus)
                focus = focus.Parent;
            FocusedControl = focus;
            // Focus still changes on a disabled or missing hit, but no press is recorded.
            if (hit == null || !hit.Enabled)
                return;
            // Roots that stay on back keep their place in the order.
            if (!RootOf(hit).StayOnBack)
                BringToFront(hit);
            pressedControl = hit;
            pressedButton = button;
            hit.SendMessage(Message.MouseDown, new MouseEventArgs(input.MouseState, button, 0, position));

            if (button == MouseButton.Left && (hit.Movable || hit.Resizable))
            {
                Rectangle rect = hit.AbsoluteRect;
                // Example: rect.Right 200 and a press at X 193 give 193 >= 192, so the width is
                // resized.
                dragResizeX = hit.Resizable && (hit.ResizeEdge & Anchors.Right) != 0 && position.X >= rect.Right - 8;
                dragResizeY = hit.Resizable && (hit.ResizeEdge & Anchors.Bottom) != 0 && position.Y >= rect.Bottom - 8;
                // A resizable control that is not movable starts no drag when pressed away from
                // its edges.
                if (dragResizeX || dragResizeY || hit.Movable)
                {
                    dragControl = hit;
                    dragStart = position;
                    dragRect = new Rectangle(hit.Left, hit.Top, hit.Width, hit.Height);
                }
            }
        }

        private void Release(Control hit, MouseButton button, Point position)
        {
            Control pressed = pressedControl;
            // Press and drag state are cleared before MouseUp is sent, so its handlers already see
            // no press.
            pressedControl = null;
            dragControl = null;
            var e = new MouseEventArgs(input.MouseState, button, 0, position);
            pressed.SendMessage(Message.MouseUp, e);
            // Click needs the left button released over the same control, which must still be
            // enabled.
            if (hit == pressed && button == MouseButton.Left && pressed.Enabled)
                pressed.SendMessage(Message.Click, e);
        }

        private void Drag(Point position)
        {
            // Example: start X 50, pointer now at 70 and dragRect.Width 100 give a width of 120.
            // Resizing and moving never happen in the same drag.
            int dx = position.X - dragStart.X, dy = position.Y - dragStart.Y;
            if (dragResizeX || dragResizeY)
            {
                if (dragResizeX)
                    dragControl.Width = dragRect.Width + dx;
                if (dragResizeY)
                    dragControl.Height = dragRect.Height + dy;
            }
            else
            {
                dragControl.Left = dragRect.X + dx;
                dragControl.Top = dragRect.Y + dy;
            }
        }

        private void ShowToolTip(ToolTip toolTip)
        {
            // No tip shows for a null tip or empty text; a tip without a skin is initialised on
            // first show.
            if (toolTip == null || string.IsNullOrEmpty(toolTip.Text))
                return;
            if (toolTip.Skin == null)
                toolTip.Init();
            toolTip.Visible = true;
            // The tip is recorded as shown only if it reports itself visible after being set.
            if (toolTip.Visible)
                shownToolTip = toolTip;
        }

        private void HideToolTip()
        {
            if (shownToolTip != null)
                shownToolTip.Visible = false;
            shownToolTip = null;
        }

        /// <summary>
        /// Draws the GUI into the render target; without one, <see cref="EndDraw"/> draws it
        /// straight onto the frame instead.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if (RenderTarget == null && AutoCreateRenderTarget)
                RenderTarget = CreateRenderTarget();
            if (RenderTarget == null)
                return;
            // Cleared transparent so the frame shows through wherever no control is drawn.
            GraphicsDevice.SetRenderTarget(RenderTarget);
            GraphicsDevice.Clear(Color.Transparent);
            DrawControls(gameTime);
            // Resetting to the back buffer lets the game's later drawing go to the frame.
            GraphicsDevice.SetRenderTarget(null);
        }

        private void DrawControls(GameTime gameTime)
        {
            // The clip starts as the whole target.
            var screen = new Rectangle(0, 0, TargetWidth, TargetHeight);
            renderer.Begin(screen);
            foreach (Control control in Ordered)
                control.DrawTree(renderer, screen, gameTime);
            if (shownToolTip != null)
                shownToolTip.DrawTree(renderer, screen, gameTime);
            renderer.End();
        }

        /// <summary>
        /// Lays the GUI over the frame drawn since <see cref="Draw"/>.
        /// </summary>
        public void EndDraw()
        {
            // Without a target the GUI is drawn straight onto the frame with a fresh GameTime, so
            // anything animated by game time sees zero.
            if (RenderTarget == null)
            {
                DrawControls(new GameTime());
                return;
            }
            // Example: offset (10, 20), ratios 0.5 and an 800x600 target give a 400x300 quad at
            // (10, 20).
            InputOffset offset = input.InputOffset;
            renderer.DrawTarget(RenderTarget, new Rectangle(offset.X, offset.Y,
                (int)(TargetWidth * offset.RatioX), (int)(TargetHeight * offset.RatioY)));
        }

        #endregion
    }
}
