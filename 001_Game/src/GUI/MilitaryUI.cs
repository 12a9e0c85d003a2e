using System;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
	/// <summary>
	/// Tabbed military window holding the overview, enemies, squad, formation, squad position and uniform pages.
	/// </summary>
	public sealed class MilitaryUI : TabbedWindow
	{

		public MilitaryUI( Manager manager ) : base( manager )
		{
			// update tab title since this is the military ui only
			Text = "Military";
			MinimumWidth = 300;
			Width = 590;
			Height = 470;
			// non-resizable on purpose since it makes things easier.
			Resizable = false;

			// Centering comes first so that Left and Top hold a usable fallback position for the
			// check below.
			Center(); // Default

			// Since UIs are created at start after being saved/load, do this here
			if ( defaultWidth < MinimumWidth )
			{
				defaultWidth = MinimumWidth;
			}
			if ( defaultHeight < MinimumHeight )
			{
				defaultHeight = MinimumHeight;
			}
			// A saved position closer than 32 pixels to the top or left edge, or one whose window
			// would reach the right or bottom screen edge, falls back to the centered 590x470
			// layout.
			if ( defaultPosition.X < 32 || defaultPosition.Y < 32  // left, top
				|| defaultPosition.X + defaultWidth >= Manager.ScreenWidth
				|| defaultPosition.Y + defaultHeight >= Manager.ScreenHeight)
			{
				defaultWidth = Width;
				defaultHeight = Height;
				defaultPosition.X = Left;
				defaultPosition.Y = Top;
			}

			// build stock UI
			AddPage( "Overview", new MilitaryOverviewUI( Manager ) );
			AddPage( "Enemies", new EnemiesUI( Manager ) );
			AddPage( "Squad", new SquadUI( Manager ) );
			AddPage( "Formation", new FormationUI( Manager ) );
			AddPage( "Squad Position", new SquadPositionUI( Manager ) );
			AddPage( "Uniform", new UniformUI( Manager ) );

			// apply last resize and location
			Width = defaultWidth;
			Height = defaultHeight;
			Left = (int)defaultPosition.X;
			Top = (int)defaultPosition.Y;

			// keep these saved in case the window isn't re-constructed 
			Resize += delegate(Object arg1, ResizeEventArgs arg2)
			{
				defaultWidth = Width;
				defaultHeight = Height;
				defaultPosition.X = Left;
				defaultPosition.Y = Top;
			};
			Move += delegate( Object arg1, MoveEventArgs arg2)
			{
				defaultPosition.X = Left; // width remains the same
				defaultPosition.Y = Top;  // height remains the same
			};
		}

		/// <summary>
		/// These statics are public through the properties below and can be set from outside before
		/// the window is constructed, so they are clamped in the constructor.
		/// </summary>
		private static int defaultWidth = 590;
		private static int defaultHeight = 470;
		private static Vector2 defaultPosition = new Vector2( 12 );

		/// <summary>
		/// Width default, so it opens into the same resolution as what it was user-altered
		/// </summary>
		public static int DefaultWidth { get { return defaultWidth; } set { defaultWidth = value; } }
		/// <summary>
		/// Height default, so it opens into the same resolution as what it was user-altered
		/// </summary>
		public static int DefaultHeight { get { return defaultHeight; } set { defaultHeight = value; } }
		/// <summary>
		/// Position default, because the screen resolution isn't passed around
		/// </summary>
		public static Vector2 DefaultPosition { get { return defaultPosition; } set { defaultPosition = value; } }

		/// <summary>
		/// After the window is closed, the settings apply any UI changes, which can include the
		/// remembered size and position.
		/// </summary>
		public override void Close()
		{
			base.Close();
			GnomanEmpire.Instance.Settings.ApplyUIChanges();
		}
	}
}
