/*
 * A trade window for one faction with a single tab, FactionTradeUI. Its size and position are kept
 * in static fields, so every instance shares them for the session. The constructor first centres
 * the window at its own size. It then replaces the remembered values with the centred ones when
 * they don't fit on screen, and applies the remembered values. Resize and Move handlers write
 * back, so the next window opens where the last one was left.
 */
namespace Game.GUI
{
    using Game.GUI.Controls;
    using Vector2 = Microsoft.Xna.Framework.Vector2;

    public sealed class SendMerchantUI : TabbedWindow
    {
        /// <summary>
        /// Static and shared across instances; they start from pooled values and are changed by the
        /// constructor and the handlers below.
        /// </summary>
        private static int defaultWidth = A.ConstantPool.GetInt32(7592);
	    private static int defaultHeight = A.ConstantPool.GetInt32(7596);
	    private static Vector2 defaultPosition = new Vector2(A.ConstantPool.GetSingle(7600));
        
        public static int DefaultWidth
        {
            get
            {
                return defaultWidth;
            }
            set
            {
                defaultWidth = value;
            }
        }

        public static int DefaultHeight
        {
            get
            {
                return defaultHeight;
            }
            set
            {
                defaultHeight = value;
            }
        }
        
        public static Vector2 DefaultPosition
        {
            get
            {
                return defaultPosition;
            }
            set
            {
                defaultPosition = value;
            }
        }

        public override void Close()
        {
            base.Close();
            // ApplyUIChanges saves the settings file; the remembered size and position stay in
            // these static fields.
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
        
        public SendMerchantUI(Manager manager, Faction faction) : base(manager)
        {
            base.Init();
            this.MinimumHeight = A.ConstantPool.GetInt32(7564);
            this.MinimumWidth = A.ConstantPool.GetInt32(7568);
            this.Height = A.ConstantPool.GetInt32(7572);
            this.Width = A.ConstantPool.GetInt32(7576);
            this.Resizable = A.ConstantPool.GetInt32(7580) != 0;
            this.Text = string.Format(A.StringPool.GetString(8758), faction.Name);
            this.AddPage(A.StringPool.GetString(8799), new FactionTradeUI(this.Manager, faction));
            base.OnActivate();
            this.Center();
            // Raises a remembered size that is below this window's minimum.
            if (SendMerchantUI.DefaultWidth < this.MinimumWidth)
                SendMerchantUI.DefaultWidth = this.MinimumWidth;
            if (SendMerchantUI.DefaultHeight < this.MinimumHeight)
                SendMerchantUI.DefaultHeight = this.MinimumHeight;
            // A remembered rectangle that starts below the pooled bounds or reaches the screen's
            // right or bottom edge is replaced by the centred one. For example, on a 1280-wide
            // screen, X 1000 with width 400 gives 1400 >= 1280, so it resets.
            if (SendMerchantUI.defaultPosition.X < A.ConstantPool.GetSingle(7584)
                || SendMerchantUI.defaultPosition.Y < A.ConstantPool.GetSingle(7588)
                || SendMerchantUI.defaultPosition.X + SendMerchantUI.DefaultWidth >= this.Manager.ScreenWidth
                || SendMerchantUI.defaultPosition.Y + SendMerchantUI.DefaultHeight >= this.Manager.ScreenHeight)
            {
                SendMerchantUI.DefaultWidth = this.Width;
                SendMerchantUI.DefaultHeight = this.Height;
                SendMerchantUI.defaultPosition.X = this.Left;
                SendMerchantUI.defaultPosition.Y = this.Top;
            }
        this.Width = SendMerchantUI.DefaultWidth;
        this.Height = SendMerchantUI.DefaultHeight;
        this.Left = (int) SendMerchantUI.defaultPosition.X;
        this.Top = (int) SendMerchantUI.defaultPosition.Y;
            this.Resize += (sender, a) => {
                SendMerchantUI.DefaultWidth = this.Width;
                SendMerchantUI.DefaultHeight = this.Height;
                SendMerchantUI.defaultPosition.X = this.Left;
                SendMerchantUI.defaultPosition.Y = this.Top;
            };
            // A move changes only the position, so the size is left as stored.
            this.Move += (sender, a) => {
                SendMerchantUI.defaultPosition.X = this.Left;
                SendMerchantUI.defaultPosition.Y = this.Top;
            };
        }
    }
}
