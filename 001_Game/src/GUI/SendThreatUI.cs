/*
 * Opens a tabbed window holding a single threaten page for a faction, and remembers its size and
 * position across openings in static fields shared by every instance. The constructor first lays
 * the window out and centers it, raises the stored values to the minimum size, and discards any
 * stored rectangle that falls outside the allowed area. It then applies the stored rectangle. The
 * resize and move handlers keep the statics current, and Close applies UI settings changes after
 * the base close.
 */
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
	public sealed class SendThreatUI : TabbedWindow
	{
		/// <summary>
		/// These statics outlive any single window; the public properties let other code read or
		/// replace them.
		/// </summary>
		private static int defaultWidth = A.ConstantPool.GetInt32(63756);

		private static int defaultHeight = A.ConstantPool.GetInt32(63760);

		private static Vector2 defaultPosition = new Vector2(A.ConstantPool.GetSingle(63764));

		public static int DefaultHeight
		{
			get
			{
				return SendThreatUI.defaultHeight;
			}
			set
			{
				SendThreatUI.defaultHeight = value;
			}
		}

		public static Vector2 DefaultPosition
		{
			get
			{
				return SendThreatUI.defaultPosition;
			}
			set
			{
				SendThreatUI.defaultPosition = value;
			}
		}

		public static int DefaultWidth
		{
			get
			{
				return SendThreatUI.defaultWidth;
			}
			set
			{
				SendThreatUI.defaultWidth = value;
			}
		}

		public SendThreatUI(Manager manager, Faction faction) : base(manager)
		{
			this.Init();
			base.MinimumHeight = A.ConstantPool.GetInt32(63728);
			base.MinimumWidth = A.ConstantPool.GetInt32(63732);
			base.Height = A.ConstantPool.GetInt32(63736);
			base.Width = A.ConstantPool.GetInt32(63740);
			this.Resizable = (A.ConstantPool.GetInt32(63744) != 0);
			base.Text = string.Format(A.StringPool.GetString(36071), faction.Name);
			this.AddPage(A.StringPool.GetString(36108), new FactionThreatenUI(base.Manager, faction));
			this.OnActivate();
			this.Center();
			// Stored sizes below the minimum are raised to it before use.
			if (SendThreatUI.defaultWidth < this.MinimumWidth)
			{
				SendThreatUI.defaultWidth = this.MinimumWidth;
			}
			if (SendThreatUI.defaultHeight < this.MinimumHeight)
			{
				SendThreatUI.defaultHeight = this.MinimumHeight;
			}
			// If the stored rectangle starts before the limits or reaches the screen edge, the
			// freshly centered layout replaces it; e.g. screen width 1280, X 1000, width 400 gives
			// 1400 >= 1280, so it resets.
			if (SendThreatUI.defaultPosition.X < A.ConstantPool.GetSingle(63748) || (SendThreatUI.defaultPosition.Y < A.ConstantPool.GetSingle(63752) || SendThreatUI.defaultPosition.X + SendThreatUI.defaultWidth >= (float)base.Manager.ScreenWidth || SendThreatUI.defaultPosition.Y + SendThreatUI.defaultHeight >= (float)base.Manager.ScreenHeight))
			{
				SendThreatUI.defaultWidth = base.Width;
				SendThreatUI.defaultHeight = base.Height;
				SendThreatUI.defaultPosition.X = base.Left;
				SendThreatUI.defaultPosition.Y = base.Top;
			}
			// Applied after validation, so a window always opens within the checked bounds.
			base.Width = SendThreatUI.defaultWidth;
			base.Height = SendThreatUI.defaultHeight;
			base.Left = (int)SendThreatUI.defaultPosition.X;
			base.Top = (int)SendThreatUI.defaultPosition.Y;
			// The handlers are hooked only after the stored values have been applied.
			this.Resize += new ResizeEventHandler(this.OnWindowResize);
			this.Move += new MoveEventHandler(this.OnWindowMove);
		}

		public override void Close()
		{
			base.Close();
			GnomanEmpire.Instance.Settings.ApplyUIChanges();
		}

		private void OnWindowResize(object sender, ResizeEventArgs e)
		{
			// The position is stored alongside the size, so the remembered rectangle stays
			// consistent.
			SendThreatUI.defaultWidth = base.Width;
			SendThreatUI.defaultHeight = base.Height;
			SendThreatUI.defaultPosition.X = base.Left;
			SendThreatUI.defaultPosition.Y = base.Top;
		}

		private void OnWindowMove(object sender, MoveEventArgs e)
		{
			// A move changes only the position, so the stored size is left as it is.
			SendThreatUI.defaultPosition.X = base.Left;
			SendThreatUI.defaultPosition.Y = base.Top;
		}
	}
}
