/*
 * Wraps an XnaInput input manager in a per-frame facade for mouse buttons, keys and named keyboard
 * actions, and converts its numeric results to bools. Update must run once per frame before the
 * mouse and key state is read, because it advances the wrapped manager and refreshes the cached
 * mouse position and delta vectors. Mouse-button queries pass through SwapButton so that left and
 * right follow the Windows swap setting. Named actions are bound with AssignAction and later
 * polled by IsActionFired, both keyed by the enum name of the action.
 */
#region

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using XnaInput;

#endregion

namespace Game
{
    public sealed class InputManager
    {
        #region Fields
        /// <summary>
        /// Single source of all input state; every property and query below reads from or writes to
        /// it.
        /// </summary>
        readonly XnaInput.InputManager im;
        Vector2 mousePosition;
        Vector2 mouseDelta;
        #endregion

        #region Constructors
        public InputManager()
        {
            im = new XnaInput.InputManager();
            // Both cached vectors stay NaN until the first Update, so a read before then yields
            // NaN components rather than zero.
            mousePosition = new Vector2(float.NaN, float.NaN);
            mouseDelta = new Vector2(float.NaN, float.NaN);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads the live pointer X from the wrapped mouse, unlike MousePosition, which returns the
        /// value cached at the last Update.
        /// </summary>
        public float MouseX
        {
            get
            {
                return im.Mouse.X();
            }
            set
            {
                // The cast truncates toward zero, so setting 12.7 moves the pointer to 12 and
                // setting -0.5 moves it to 0.
                im.Mouse.X((int)value);
            }
        }

        public float MouseY
        {
            get
            {
                return im.Mouse.Y();
            }
            set
            {
                im.Mouse.Y((int)value);
            }
        }

        /// <summary>
        /// The getter returns the Update snapshot, while the setter writes through MouseX and
        /// MouseY, so a position that was just set only shows in this getter after the next Update.
        /// </summary>
        public Vector2 MousePosition
        {
            get
            {
                return mousePosition;
            }
            set
            {
                MouseX = value.X;
                MouseY = value.Y;
            }
        }

        public float MouseDeltaX
        {
            get
            {
                return im.Mouse.DeltaX();
            }
        }

        public float MouseDeltaY
        {
            get
            {
                return im.Mouse.DeltaY();
            }
        }

        public Vector2 MouseDelta
        {
            get
            {
                return mouseDelta;
            }
        }

        public float MouseWheelDelta
        {
            get
            {
                return im.Mouse.DeltaScrollWheelValue();
            }
        }
        #endregion

        #region Methods
        public void Update(GameTime gameTime)
        {
            // The wrapped manager is advanced first so that the four copies below hold this
            // frame's values and not the previous frame's.
            im.Update(gameTime);
            mousePosition.X = im.Mouse.X();
            mousePosition.Y = im.Mouse.Y();
            mouseDelta.X = im.Mouse.DeltaX();
            mouseDelta.Y = im.Mouse.DeltaY();
        }

        /// <summary>
        /// When Windows reports swapped buttons, Left and Right are exchanged and any other button
        /// is returned unchanged; otherwise every button passes through as given.
        /// </summary>
        public static MouseButtons SwapButton(MouseButtons button)
        {
            if (System.Windows.Forms.SystemInformation.MouseButtonsSwapped)
            {
                if (button == MouseButtons.Left)
                {
                    return MouseButtons.Right;
                }
                else if (button == MouseButtons.Right)
                {
                    return MouseButtons.Left;
                }
            }

            return button;
        }

        public bool IsPressed(MouseButtons button)
        {
            // The enum cast maps by underlying value, so MouseButtons and MouseHelper.Button must
            // keep matching numbers; the call returns a delegate, which is invoked at once, and
            // its result is compared with 1.
            return im.Mouse.JustPressed((MouseHelper.Button)SwapButton(button))() == 1;
        }

        public bool IsReleased(MouseButtons button)
        {
            return im.Mouse.JustReleased((MouseHelper.Button)SwapButton(button))() == 1;
        }

        public bool IsUp(MouseButtons button)
        {
            return im.Mouse.Up((MouseHelper.Button)SwapButton(button))() == 1;
        }

        public bool IsDown(MouseButtons button)
        {
            return im.Mouse.Down((MouseHelper.Button)SwapButton(button))() == 1;
        }

        public Keys[] GetPressedKeys()
        {
            return im.Keyboard.GetPressedKeys();
        }

        public bool IsPressed(Keys key)
        {
            return im.Keyboard.JustPressed(key);
        }

        public bool IsReleased(Keys key)
        {
            return im.Keyboard.JustReleased(key);
        }

        public bool IsUp(Keys key)
        {
            return im.Keyboard.Up(key);
        }

        public bool IsDown(Keys key)
        {
            return im.Keyboard.Down(key);
        }

        public void AssignAction(KeyboardActions action, Keys key)
        {
            // These six actions are bound to the key-down check, so they fire on every frame the
            // key is held; every other action fires only on the frame the key goes down.
            if (action == KeyboardActions.Pan_Up ||
                action == KeyboardActions.Pan_Down ||
                action == KeyboardActions.Pan_Left ||
                action == KeyboardActions.Pan_Right ||
                action == KeyboardActions.TurnLeft ||
                action == KeyboardActions.TurnRight)
            {
                im.AssignControl(action.ToString(), im.Keyboard.DownDelegate(key));
            }
            else
            {
                im.AssignControl(action.ToString(), im.Keyboard.JustPressedDelegate(key));
            }
        }

        public void AssignAction(KeyboardActions action, Keys held, Keys pressed)
        {
            // These two toggles use TwoKeyDown, and all other two-key actions use the just-pressed
            // variant, which fires once per press.
            if (action == KeyboardActions.ToggleFullScreen ||
                action == KeyboardActions.ToggleFloorView)
            {
                im.AssignControl(action.ToString(), im.Keyboard.TwoKeyDown(held, pressed));
            }
            else
            {
                im.AssignControl(action.ToString(), im.Keyboard.TwoKeyJustPressedDelegate(held, pressed));
            }
        }

        public bool IsActionFired(KeyboardActions action)
        {
            var mgr = GnomanEmpire.Instance.GuiManager;

            // No action fires while the HUD has an active window, so keys typed into that window
            // do not also trigger game actions.
            if (mgr.HUD != null &&
                mgr.HUD.ActiveWindow != null)
            {
                return false;
            }

            return im.ControlState(PlayerIndex.One, action.ToString()) == 1;
        }
        #endregion
    }
}
