namespace Game.GUI
{
	using Microsoft.Xna.Framework;
	using Game.GUI.Controls;

	/// <summary>This class defines the stockpile management UI</summary>
	public sealed class StockpileUI: TabbedWindow
	{
		#region Constructors

		public StockpileUI(Manager manager, Stockpile stockpile)
			: base(manager)
		{
			// Setup window size
			this.MinimumHeight = A.ConstantPool.GetInt32(38988);
			this.MinimumWidth = A.ConstantPool.GetInt32(38992);
			this.Height = A.ConstantPool.GetInt32(38996);
			this.Width = A.ConstantPool.GetInt32(39000);
			this.Resizable = A.ConstantPool.GetInt32(39004) != 0;
			this.Center();

			// Update defaults after above checks
			if (StockpileUI.DefaultWidth < this.MinimumWidth)
			{
				StockpileUI.DefaultWidth = this.MinimumWidth;
			}

			if (StockpileUI.DefaultHeight < this.MinimumHeight)
			{
				StockpileUI.DefaultHeight = this.MinimumHeight;
			}

			/* If our default position is off-screen (because it was saved in settings 
			 * at a custom screen resolution) then default it to our own default, as 
			 * setup above. */
			if ((StockpileUI.DefaultPosition.X < A.ConstantPool.GetSingle(39008))
				|| (StockpileUI.DefaultPosition.Y < A.ConstantPool.GetSingle(39012))
				|| (StockpileUI.DefaultPosition.X + StockpileUI.DefaultWidth) >= this.Manager.ScreenWidth
				|| (StockpileUI.DefaultPosition.Y + StockpileUI.DefaultHeight) >= this.Manager.ScreenHeight)
			{
				StockpileUI.DefaultWidth = this.Width;
				StockpileUI.DefaultHeight = this.Height;
				StockpileUI.defaultPosition.X = this.Left;
				StockpileUI.defaultPosition.Y = this.Top;
			}

			// Set up header text
			this.Text = stockpile.Name;

			// Add our various tabs
			this.AddPage("Overview", new StockpileOverviewUI(manager, stockpile, this));
			this.AddPage("Contents", new StockpileContentsUI(manager, stockpile));
			this.AddPage("Transfers", new StockpileTransferUI(manager, stockpile));

			// Resize and move to the saved values
			this.Width = StockpileUI.DefaultWidth;
			this.Height = StockpileUI.DefaultHeight;
			this.Left = (int)StockpileUI.DefaultPosition.X;
			this.Top = (int)StockpileUI.DefaultPosition.Y;

			// Register our default size and position events
			this.Resize += (object sender, ResizeEventArgs e) =>
			{
				StockpileUI.DefaultWidth = this.Width;
				StockpileUI.DefaultHeight = this.Height;
				StockpileUI.defaultPosition.X = this.Left;
				StockpileUI.defaultPosition.Y = this.Top;
			};

			// Moving only changes position, so size is left as it was.
			this.Move += (object sender, MoveEventArgs e) =>
			{
				StockpileUI.defaultPosition.X = this.Left;
				StockpileUI.defaultPosition.Y = this.Top;
			};
		}

		#endregion

		#region Properties

		public static int DefaultWidth
		{
			get { return StockpileUI.defaultWidth; }
			set { StockpileUI.defaultWidth = value; }
		}

		public static int DefaultHeight
		{
			get { return StockpileUI.defaultHeight; }
			set { StockpileUI.defaultHeight = value; }
		}

		public static Vector2 DefaultPosition
		{
			get { return StockpileUI.defaultPosition; }
			set { StockpileUI.defaultPosition = value; }
		}

		#endregion

		#region Methods

		/// <summary>This method handles cleaning up this form when the window is closed</summary>
		public override void Close()
		{
			base.Close();
			// Settings are applied on close so the remembered size and position are kept.
			GnomanEmpire.Instance.Settings.ApplyUIChanges();
		}

		#endregion

		#region Fields

		/// <summary>
		/// These statics are shared by every stockpile window, so all of them open with the last
		/// used size and place.
		/// </summary>
		private static int defaultWidth = A.ConstantPool.GetInt32(39016);
		private static int defaultHeight = A.ConstantPool.GetInt32(39020);
		private static Vector2 defaultPosition = new Vector2(A.ConstantPool.GetSingle(39024));

		#endregion
	}
}
