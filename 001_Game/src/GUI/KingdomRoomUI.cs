/*
 * Builds a tab page that lists the fortress's rooms by kind and adds up their worth. SetupPanel
 * lays out a kind selector, a narrow panel holding a total label, and a scrolling preview panel.
 * It also attaches a handler to the selector that rebuilds one button per matching room through
 * CreateButtonIcon. CreateButtonIcon stacks the buttons using a running top offset and adds each
 * room's worth to a running total, both shared by reference with the handler. _roomButtons holds
 * the buttons currently shown so that each rebuild can remove them first.
 */
using Game.GUI;
using Game.GUI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Game.GUI
{
	public sealed class KingdomRoomUI : TabbedWindowPanel
	{
		/// <summary>
		/// The buttons currently placed in the preview panel, emptied and refilled each time the
		/// selected kind changes.
		/// </summary>
		private List<Button> _roomButtons;
		private ComboBox RoomKindCombo;
		public KingdomRoomUI( Manager manager )
			: base( manager )
		{
		}

		public override void SetupPanel()
		{
			RoomManager roomManager = GnomanEmpire.Instance.Fortress.RoomManager;
			Map map = GnomanEmpire.Instance.Map;

			this.RoomKindCombo = new ComboBox( this.Manager );
			this.RoomKindCombo.Init();
			this.RoomKindCombo.Margins = new Margins( 4, 4, 8, 8 );
			this.RoomKindCombo.Top = this.RoomKindCombo.Margins.Top;
			this.RoomKindCombo.Left = this.RoomKindCombo.Margins.Left;
			this.RoomKindCombo.Width = 300;
			this.Add( this.RoomKindCombo );

			// These counts are read once, so the selector captions show the room numbers as they
			// were when SetupPanel ran.
			int numBedrooms = roomManager.UnclaimedBedrooms.Count + roomManager.ClaimedBedrooms.Count;
			int numCommRooms = 0;
			int numDining = 0;
			int numRec = 0;
			List<CommunityRoom> CommRooms;
			// A room type with no entry in CommunityRooms keeps its count at 0. CommRooms is
			// reused later by the handler's lookups.
			if ( roomManager.CommunityRooms.TryGetValue( RoomType.DiningRoom, out CommRooms ) )
				numDining = CommRooms.Count;
			if ( roomManager.CommunityRooms.TryGetValue( RoomType.RecreationRoom, out CommRooms ) )
				numRec = CommRooms.Count;
			if ( roomManager.CommunityRooms.TryGetValue( RoomType.CommunityRoom, out CommRooms ) )
				numCommRooms = CommRooms.Count;

			// The item order is what the handler relies on: index 0 is all kinds, 1 bedrooms, 2
			// recreation, 3 dining and 4 community. For example, 3 bedrooms and 2 dining rooms
			// give a first entry of 5.
			this.RoomKindCombo.Items.Add( string.Format( Strings.GUI_RoomKind_All, numBedrooms + numCommRooms + numDining + numRec ) );
			this.RoomKindCombo.Items.Add( string.Format( Strings.GUI_RoomKind_PersonalQuarters, roomManager.UnclaimedBedrooms.Count + roomManager.ClaimedBedrooms.Count ) );
			this.RoomKindCombo.Items.Add( string.Format( Strings.GUI_RoomKind_Rec, numRec ) );
			this.RoomKindCombo.Items.Add( string.Format( Strings.GUI_RoomKind_Dining, numDining ) );
			this.RoomKindCombo.Items.Add( string.Format( Strings.GUI_RoomKind_Common, numCommRooms ) );

			GameEntityManager gem = GnomanEmpire.Instance.EntityManager;

			LoweredPanel ListingPanel = new LoweredPanel( Manager );
			ListingPanel.Init();
			ListingPanel.Anchor = Anchors.Top | Anchors.Left | Anchors.Bottom;
			// Places the listing panel directly under the selector, including both margins, and
			// stretches it to the bottom of the client area.
			ListingPanel.Top = this.RoomKindCombo.Top + this.RoomKindCombo.Height + this.RoomKindCombo.Margins.Bottom + ListingPanel.Margins.Top;
			ListingPanel.Left = ListingPanel.Margins.Left;
			ListingPanel.Width = 220;
			ListingPanel.Height = ClientHeight - ListingPanel.Top - ListingPanel.Margins.Bottom;
			ListingPanel.Passive = false;
			ListingPanel.CanFocus = false;
			this.Add( ListingPanel );

			Label labelCursor = new Label( Manager );
			labelCursor.Init();
			labelCursor.Margins = new Margins( 0, 0, 2, 2 );
			// Shows 0 until the handler writes the summed worth.
			labelCursor.Text = string.Format( Strings.ContainingNumberedList, 0 );
			labelCursor.Left = labelCursor.Margins.Left;
			labelCursor.Top = labelCursor.Margins.Top;
			labelCursor.Width = ListingPanel.ClientWidth - labelCursor.Margins.Horizontal;
			ListingPanel.Add( labelCursor );

			LoweredPanel PreviewPanel;
			PreviewPanel = new LoweredPanel(this.Manager);
			PreviewPanel.Init();
			PreviewPanel.Anchor = Anchors.All;
			PreviewPanel.Top = this.RoomKindCombo.Top;
			// Places the preview panel to the right of the selector, level with its top.
			PreviewPanel.Left = this.RoomKindCombo.Left + this.RoomKindCombo.Width + this.RoomKindCombo.Margins.Right + PreviewPanel.Margins.Left;
			PreviewPanel.Width = ClientWidth - PreviewPanel.Left - PreviewPanel.Margins.Right;
			PreviewPanel.Height = Height - PreviewPanel.Top - PreviewPanel.Margins.Bottom;
			PreviewPanel.AutoScroll = true;
			PreviewPanel.HorizontalScrollBarEnabled = false;
			PreviewPanel.VerticalScrollBarShow = true;
			PreviewPanel.Passive = false;
			PreviewPanel.CanFocus = false;
			PreviewPanel.ScrollTo( 0, 0 );
			this.Add( PreviewPanel );

			this._roomButtons = new List<Button>();

			this.RoomKindCombo.ItemIndexChanged += ( sender, e ) =>
				{
					// With no selection the handler returns before clearing anything, so the
					// previous buttons stay shown.
					if ( this.RoomKindCombo.ItemIndex == ListBox.InvalidIndex ) return;

					// Old buttons are disposed and detached from the panel before the list is
					// cleared, so rooms from the previous kind do not remain.
					foreach ( Button item in this._roomButtons )
					{
						item.Dispose();
						PreviewPanel.Remove( item );
					}
					this._roomButtons.Clear();

					// Both values pass by reference through every CreateButtonIcon call, so
					// buttons stack in call order and the worth accumulates across every kind
					// shown.
					uint roomsTotalWorth = 0;
					int labelTop = 0;

					// Index 0 matches every branch below, so "all" lists bedrooms, then
					// recreation, dining and community rooms in that order.
					if ( this.RoomKindCombo.ItemIndex == 0 || this.RoomKindCombo.ItemIndex == 1 )
					{
						foreach ( PersonalQuarters pq in roomManager.UnclaimedBedrooms )
						{
							this.CreateButtonIcon(pq, PreviewPanel, ref labelTop, ref roomsTotalWorth );
						}
						foreach ( PersonalQuarters pq in roomManager.ClaimedBedrooms )
						{
							this.CreateButtonIcon(pq, PreviewPanel, ref labelTop, ref roomsTotalWorth );
						}
					}
					if ( this.RoomKindCombo.ItemIndex == 0 || this.RoomKindCombo.ItemIndex == 2 )
						if ( roomManager.CommunityRooms.TryGetValue( RoomType.RecreationRoom, out CommRooms ) )
							foreach ( CommunityRoom cr in CommRooms )
							{
								this.CreateButtonIcon(cr, PreviewPanel, ref labelTop, ref roomsTotalWorth );
							}
					if ( this.RoomKindCombo.ItemIndex == 0 || this.RoomKindCombo.ItemIndex == 3 )
						if ( roomManager.CommunityRooms.TryGetValue( RoomType.DiningRoom, out CommRooms ) )
							foreach ( CommunityRoom cr in CommRooms )
							{
								this.CreateButtonIcon(cr, PreviewPanel, ref labelTop, ref roomsTotalWorth );
							}
					if ( this.RoomKindCombo.ItemIndex == 0 || this.RoomKindCombo.ItemIndex == 4 )
						if ( roomManager.CommunityRooms.TryGetValue( RoomType.CommunityRoom, out CommRooms ) )
							foreach ( CommunityRoom cr in CommRooms )
							{
								this.CreateButtonIcon(cr, PreviewPanel, ref labelTop, ref roomsTotalWorth );
							}

					labelCursor.Text = string.Format( Strings.ContainingNumberedList, roomsTotalWorth );
				};

			this.RoomKindCombo.ItemIndex = 0;
		}

		private Button CreateButtonIcon( Room room, Panel panel, ref int labelTop, ref uint roomsTotalWorth )
		{
			Button RoomButton = new Button( this.Manager );
			RoomButton.Init();
			RoomButton.Margins = new Margins( 4, 4, 8, 8 );
			RoomButton.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
			RoomButton.Text = room.Name;
			RoomButton.Height = 18;
			// Stacks each button below the previous one. Starting from labelTop 0, the first
			// button's Top is 8 and labelTop becomes 8 + 18 + 8 = 34, so the second button's Top
			// is 42.
			RoomButton.Top = labelTop + RoomButton.Margins.Top;
			RoomButton.Left = RoomButton.Margins.Left;
			RoomButton.Width = panel.ClientWidth - RoomButton.Margins.Horizontal;
			RoomButton.Tag = room;
			// The room is read back from Tag when the button is clicked, and its own UI is opened.
			RoomButton.Click += ( s, e ) => ( (Room)RoomButton.Tag ).ShowUI();
			labelTop = labelTop + RoomButton.Margins.Top + RoomButton.Height + RoomButton.Margins.Bottom;
			panel.Add( RoomButton );
			this._roomButtons.Add( RoomButton );

			// Adds this room's worth to the caller's running total, which the total label shows.
			roomsTotalWorth = roomsTotalWorth + room.TotalWorth();
			return RoomButton;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Selects the all-kinds entry again each time the tab is activated.
			this.RoomKindCombo.ItemIndex = 0;
		}
	}
}
