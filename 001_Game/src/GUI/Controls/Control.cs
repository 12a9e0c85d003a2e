using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Base of every GUI element: position and size relative to its parent, skin, colours,
    /// child controls, and the events the <see cref="Manager"/> raises from mouse and keyboard.
    /// </summary>
    public class Control : IDisposable
    {
        #region Fields

        private Manager manager;
        private Control parent;
        private int left;
        private int top;
        private int width = 64;
        private int height = 24;
        private int minimumWidth;
        private int minimumHeight;
        private int maximumWidth = 4096;
        private int maximumHeight = 4096;
        private string text = "";
        private bool visible = true;
        private SkinControl skin;
        private ToolTip toolTip;
        private bool disposed;

        /// <summary>
        /// Child controls drawn and hit-tested inside this control, back to front.
        /// </summary>
        internal readonly List<Control> children = new List<Control>();

        #endregion

        #region Constructors

        public Control(Manager manager)
        {
            this.manager = manager;
            Margins = new Margins(4);
            Anchor = Anchors.Left | Anchors.Top;
            Enabled = true;
            CanFocus = true;
            Color = UndefinedColor;
            BackColor = UndefinedColor;
            TextColor = UndefinedColor;
            Alpha = 255;
            ResizeEdge = Anchors.All;
            // Every control carries its hint; the manager shows it when the pointer rests on
            // the control and its text is not empty.
            if (!(this is ToolTip))
                toolTip = new ToolTip(manager);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the colour meaning "use the skin's colour".
        /// </summary>
        public static Color UndefinedColor { get { return new Color(255, 255, 255, 0); } }

        public Manager Manager { get { return manager; } }

        public Control Parent { get { return parent; } internal set { parent = value; } }

        public virtual string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public int Left
        {
            get { return left; }
            set { SetPosition(value, top); }
        }

        public int Top
        {
            get { return top; }
            set { SetPosition(left, value); }
        }

        public int Width
        {
            get { return width; }
            set { SetSize(value, height); }
        }

        public int Height
        {
            get { return height; }
            set { SetSize(width, value); }
        }

        public int MinimumWidth
        {
            get { return minimumWidth; }
            set { minimumWidth = value; SetSize(width, height); }
        }

        public int MinimumHeight
        {
            get { return minimumHeight; }
            set { minimumHeight = value; SetSize(width, height); }
        }

        public int MaximumWidth
        {
            get { return maximumWidth; }
            set { maximumWidth = value; SetSize(width, height); }
        }

        public int MaximumHeight
        {
            get { return maximumHeight; }
            set { maximumHeight = value; SetSize(width, height); }
        }

        /// <summary>
        /// Gets the rectangle of this control in its parent's client space.
        /// </summary>
        public Rectangle ControlRect { get { return new Rectangle(left, top, width, height); } }

        /// <summary>
        /// Gets the rectangle of this control in the GUI's space.
        /// </summary>
        public Rectangle AbsoluteRect
        {
            get
            {
                Point origin = parent != null ? parent.ChildOrigin : Point.Zero;
                return new Rectangle(origin.X + left, origin.Y + top, width, height);
            }
        }

        /// <summary>
        /// Gets where the children's (0, 0) lies in the GUI's space.
        /// </summary>
        internal virtual Point ChildOrigin
        {
            get { return AbsoluteRect.Location; }
        }

        public Margins Margins { get; set; }
        public Anchors Anchor { get; set; }
        public object Tag { get; set; }

        public ToolTip ToolTip
        {
            get { return toolTip; }
            set { toolTip = value; }
        }

        public virtual bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                if (VisibleChanged != null)
                    VisibleChanged(this, new EventArgs());
            }
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets whether a click gives this control the keyboard focus.
        /// </summary>
        public bool CanFocus { get; set; }

        /// <summary>
        /// Gets or sets whether the control lets the mouse through to what lies beneath it.
        /// </summary>
        public bool Passive { get; set; }

        public bool StayOnTop { get; set; }
        public bool StayOnBack { get; set; }
        public bool Movable { get; set; }
        public bool Resizable { get; set; }

        /// <summary>
        /// Gets or sets the edges a <see cref="Resizable"/> control is resized by.
        /// </summary>
        public Anchors ResizeEdge { get; set; }

        public Color Color { get; set; }
        public Color BackColor { get; set; }
        public Color TextColor { get; set; }
        public byte Alpha { get; set; }

        public SkinControl Skin
        {
            get { return skin; }
            set { skin = value; }
        }

        /// <summary>
        /// Gets or sets whether this control has the keyboard focus.
        /// </summary>
        public bool Focused
        {
            get { return manager.FocusedControl == this; }
            set { manager.FocusedControl = value ? this : (manager.FocusedControl == this ? null : manager.FocusedControl); }
        }

        /// <summary>
        /// Gets whether the pointer is over this control.
        /// </summary>
        public bool Hovered { get { return manager.HoveredControl == this; } }

        /// <summary>
        /// Gets whether a mouse button went down on this control and is still held.
        /// </summary>
        public bool Pressed { get { return manager.PressedControl == this; } }

        /// <summary>
        /// Gets the controls hit-tested and anchored as this control's content.
        /// </summary>
        internal virtual List<Control> ClientControls { get { return children; } }

        #endregion

        #region Events

        public event EventHandler Click;
        public event EventHandler VisibleChanged;
        public event ResizeEventHandler Resize;
        public event MoveEventHandler Move;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseOver;
        public event MouseEventHandler MouseOut;
        public event MouseEventHandler MouseWheel;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyPress;
        public event EventHandler FocusGained;
        public event EventHandler FocusLost;

        #endregion

        #region Methods

        /// <summary>
        /// Applies the skin. A control never given it here takes it when first measured or drawn.
        /// </summary>
        public virtual void Init()
        {
            InitSkin();
        }

        /// <summary>
        /// Takes the skin named after this control's class, or after the nearest base class the
        /// skin names.
        /// </summary>
        protected internal virtual void InitSkin()
        {
            if (manager.Skin == null)
                return;
            for (Type type = GetType(); type != null && skin == null; type = type.BaseType)
                skin = manager.Skin.Controls[type.Name];
        }

        /// <summary>
        /// Gets the skin layer named "Control", or the first layer.
        /// </summary>
        internal SkinLayer MainLayer
        {
            get
            {
                if (skin == null)
                    InitSkin();
                return skin == null ? null : (skin.Layers["Control"] ?? skin.Layers[0]);
            }
        }

        private void SetPosition(int newLeft, int newTop)
        {
            if (newLeft == left && newTop == top)
                return;
            int oldLeft = left, oldTop = top;
            left = newLeft;
            top = newTop;
            OnMove(new MoveEventArgs(left, top, oldLeft, oldTop));
        }

        private void SetSize(int newWidth, int newHeight)
        {
            newWidth = Math.Max(minimumWidth, Math.Min(maximumWidth, newWidth));
            newHeight = Math.Max(minimumHeight, Math.Min(maximumHeight, newHeight));
            if (newWidth == width && newHeight == height)
                return;
            int oldWidth = width, oldHeight = height;
            width = newWidth;
            height = newHeight;
            OnResize(new ResizeEventArgs(width, height, oldWidth, oldHeight));
        }

        /// <summary>
        /// Keeps this control's distance to the anchored edges of its parent, whose client area
        /// grew by (dw, dh).
        /// </summary>
        internal void AdjustToParent(int dw, int dh)
        {
            int l = left, t = top, w = width, h = height;
            if ((Anchor & Anchors.Right) != 0)
            {
                if ((Anchor & Anchors.Left) != 0) w += dw;
                else l += dw;
            }
            if ((Anchor & Anchors.Bottom) != 0)
            {
                if ((Anchor & Anchors.Top) != 0) h += dh;
                else t += dh;
            }
            SetPosition(l, t);
            SetSize(w, h);
        }

        /// <summary>
        /// Lays out the content again after it was changed.
        /// </summary>
        public virtual void Refresh()
        {
            foreach (Control control in ClientControls.ToArray())
                control.Refresh();
        }

        /// <summary>
        /// Delivers a message as if the manager had sent it from the input.
        /// </summary>
        public void SendMessage(Message message, EventArgs e)
        {
            switch (message)
            {
                case Message.Click: OnClick(e); break;
                case Message.MouseDown: OnMouseDown(e as MouseEventArgs); break;
                case Message.MouseUp: OnMouseUp(e as MouseEventArgs); break;
                case Message.MouseMove: OnMouseMove(e as MouseEventArgs); break;
                case Message.MouseOver: OnMouseOver(e as MouseEventArgs); break;
                case Message.MouseOut: OnMouseOut(e as MouseEventArgs); break;
                case Message.MouseWheel: OnMouseWheel(e as MouseEventArgs); break;
                case Message.KeyDown: OnKeyDown(e as KeyEventArgs); break;
                case Message.KeyPress: OnKeyPress(e as KeyEventArgs); break;
            }
        }

        /// <summary>
        /// Moves the top-level control that holds this one above its siblings.
        /// </summary>
        public void BringToFront()
        {
            manager.BringToFront(this);
        }

        public void SendToBack()
        {
            manager.SendToBack(this);
        }

        /// <summary>
        /// Finds the deepest control under <paramref name="point"/> that takes the mouse.
        /// </summary>
        internal virtual Control FindControlAt(Point point)
        {
            if (!visible || !AbsoluteRect.Contains(point))
                return null;
            List<Control> list = ClientControls;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                Control found = list[i].FindControlAt(point);
                if (found != null)
                    return found;
            }
            return Passive ? null : this;
        }

        /// <summary>
        /// Draws this control and its children, clipped to <paramref name="clip"/>.
        /// </summary>
        internal void DrawTree(Renderer renderer, Rectangle clip, GameTime gameTime)
        {
            if (!visible)
                return;
            Rectangle rect = AbsoluteRect;
            Rectangle area = Rectangle.Intersect(clip, rect);
            if (area.Width <= 0 || area.Height <= 0)
                return;
            renderer.SetClip(area);
            if (skin == null)
                InitSkin();
            if (skin != null)
                DrawControl(renderer, rect, gameTime);
            DrawChildren(renderer, area, gameTime);
        }

        internal virtual void DrawChildren(Renderer renderer, Rectangle clip, GameTime gameTime)
        {
            foreach (Control control in children.ToArray())
                control.DrawTree(renderer, clip, gameTime);
        }

        /// <summary>
        /// Draws the control itself: its main layer with its text.
        /// </summary>
        protected virtual void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            SkinLayer layer = MainLayer;
            if (layer == null)
                return;
            if (BackColor != UndefinedColor)
                renderer.Draw(renderer.Pixel, rect, BackColor);
            renderer.DrawLayer(this, layer, rect);
        }

        protected internal virtual void Update(GameTime gameTime)
        {
            foreach (Control control in children.ToArray())
                control.Update(gameTime);
        }

        protected virtual void OnResize(ResizeEventArgs e)
        {
            int dw = e.Width - e.OldWidth, dh = e.Height - e.OldHeight;
            foreach (Control control in ClientControls.ToArray())
                control.AdjustToParent(dw, dh);
            if (Resize != null)
                Resize(this, e);
        }

        protected virtual void OnMove(MoveEventArgs e)
        {
            if (Move != null)
                Move(this, e);
        }

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        protected virtual void OnMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null)
                MouseDown(this, e);
        }

        protected virtual void OnMouseUp(MouseEventArgs e)
        {
            if (MouseUp != null)
                MouseUp(this, e);
        }

        protected virtual void OnMouseMove(MouseEventArgs e)
        {
            if (MouseMove != null)
                MouseMove(this, e);
        }

        protected virtual void OnMouseOver(MouseEventArgs e)
        {
            if (MouseOver != null)
                MouseOver(this, e);
        }

        protected virtual void OnMouseOut(MouseEventArgs e)
        {
            if (MouseOut != null)
                MouseOut(this, e);
        }

        protected virtual void OnMouseWheel(MouseEventArgs e)
        {
            if (MouseWheel != null)
                MouseWheel(this, e);
        }

        protected virtual void OnKeyDown(KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
        }

        protected virtual void OnKeyPress(KeyEventArgs e)
        {
            if (KeyPress != null)
                KeyPress(this, e);
        }

        internal void RaiseFocusChanged(bool gained)
        {
            EventHandler handler = gained ? FocusGained : FocusLost;
            if (handler != null)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// Adds a child control outside any client area.
        /// </summary>
        internal void AddChild(Control control)
        {
            if (control.parent != null)
                control.parent.RemoveChild(control);
            else
                manager.Remove(control);
            children.Add(control);
            control.parent = this;
        }

        internal virtual void RemoveChild(Control control)
        {
            if (children.Remove(control))
                control.parent = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            if (disposing)
            {
                foreach (Control control in ClientControls.ToArray())
                    control.Dispose();
                if (parent != null)
                    parent.RemoveChild(this);
                else
                    manager.Remove(this);
                if (Focused)
                    Focused = false;
            }
        }

        #endregion
    }
}
