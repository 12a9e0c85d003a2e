/*
 * Builds a transparent panel that shows one faction's details in rows, with sizes set by hand
 * rather than by a layout engine. The first row holds the faction name, as a button, and its type.
 * The second row shows the player's standing and the distance. A third row for the ambassador is
 * added only for factions not hostile to the player. Each control is measured with the skin font
 * and placed beside or below the previous one, and the panel's height is then set to the bottom of
 * the last row.
 */
using System;
using Game.GUI.Controls;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
	public sealed class FactionInfoUI : Panel
	{
		public FactionInfoUI( Manager manager, Faction faction ) : base( manager )
		{
			Init();
			Margins = new Margins( 0, 5, 10, 5 );
			Color = Microsoft.Xna.Framework.Color.Transparent; // default color; should be transparent since this is drawn over a lowered panel below it
			Passive = false;
			CanFocus = false;

			SetupInfo( faction );
		}

		private void SetupInfo( Faction faction )
		{
			// Each control's width is its text measured with this font plus 15 pixels of padding,
			// so controls fit their text.
			SpriteFont font = Skin.Layers[0].Text.Font.Resource;

			Button factionName = new Button( Manager );
			factionName.Init();
			factionName.Text = faction.Name;
			factionName.Height = 25;
			factionName.Width = (int)font.MeasureString( faction.Name ).X + 15;
			factionName.Margins = new Margins( 0, 1, 10, 0 );
			factionName.Left = factionName.Margins.Left;
			factionName.Top = 0;
			// The handler captures the faction, so clicking the name opens that faction's details
			// window.
			factionName.Click += delegate( Object sender, Game.GUI.Controls.EventArgs e )
			{
				faction.ShowDetailsUI();
			};
			Add( factionName );

			Label factionType = new Label( Manager );
			factionType.Init();
			factionType.Text = faction.SubType();
			factionType.ToolTip.Text = faction.FactionDef.Description;
			factionType.Height = 25;
			factionType.Width = (int)font.MeasureString( factionType.Text ).X + 15;
			// A control on the same row starts where the previous one ends: previous left plus
			// width plus right margin, plus this control's own left margin.
			factionType.Left = factionName.Left + factionName.Width + factionName.Margins.Right + factionType.Margins.Left;
			factionType.Top = factionName.Top;
			factionType.Anchor = Anchors.Left;
			Add( factionType );

			Label standing = new Label( Manager );
			standing.Init();
			standing.Text = "Standing: " + faction.FactionRelationString( Faction.PlayerFactionID );
			standing.Height = 25;
			standing.Width = (int)font.MeasureString( standing.Text ).X + 15;
			standing.Margins = new Margins( 15, 0, 0, 0 );
			standing.Left = standing.Margins.Left;
			// The second row starts below the name row's height and bottom margin.
			standing.Top = factionName.Top + factionName.Height + factionName.Margins.Bottom + standing.Margins.Top;
			Add( standing );

			Label distance = new Label( Manager );
			distance.Init();
			// Example: a distance of 3.5 gives a remainder of 0.5 and the text "Distance: 3,50".
			float remainder = faction.Distance - (int)faction.Distance;
			distance.Text = "Distance: " + (int)faction.Distance + "," + (int)(remainder * 100);
			distance.Height = 25;
			distance.Width = (int)font.MeasureString( distance.Text ).X + 15;
			distance.Margins = new Margins( 15, 0, 0, 0 );
			distance.Left = standing.Left + standing.Width + standing.Margins.Right + distance.Margins.Left;
			distance.Top = standing.Top;
			distance.Anchor = Anchors.Left;
			Add( distance );

			// currentTop marks the bottom of the content so far and moves down only when the
			// ambassador row is added.
			int currentTop = standing.Top + standing.Height + standing.Margins.Bottom;
			if ( faction.IsHostile( Faction.PlayerFactionID ) == false )
			{
				Label ambassadorTitle = new Label( Manager );
				ambassadorTitle.Init();
				ambassadorTitle.Text = "Ambassador:";
				ambassadorTitle.Height = 25;
				ambassadorTitle.Width = (int)font.MeasureString( ambassadorTitle.Text ).X + 15;
				ambassadorTitle.Margins = new Margins( 15, 0, 10, 5 );
				ambassadorTitle.Left = ambassadorTitle.Margins.Left;
				ambassadorTitle.Top = currentTop + ambassadorTitle.Margins.Top;
				Add( ambassadorTitle );

				// With no ambassador, a plain "None" label stands in for the clickable name.
				if ( faction.Ambassador == null )
				{
					Label noAmbassador = new Label( Manager );
					noAmbassador.Init();
					noAmbassador.Text = "None";
					noAmbassador.Height = 25;
					noAmbassador.Width = (int)font.MeasureString( ambassadorTitle.Text ).X + 15;
					noAmbassador.Margins = new Margins( 10, 0, 10, 0 );
					noAmbassador.Left = ambassadorTitle.Left + ambassadorTitle.Width + ambassadorTitle.Margins.Right + noAmbassador.Margins.Left;
					noAmbassador.Top = ambassadorTitle.Top;
					Add( noAmbassador );
				}
				else // has me an ambassador
				{
					Button ambassadorName = new Button( Manager );
					ambassadorName.Init();
					ambassadorName.Text = faction.Ambassador.Name();
					ambassadorName.Width = (int)font.MeasureString( ambassadorName.Text ).X + 15;
					ambassadorName.Margins = new Margins( 10, 1, 10, 0 );
					ambassadorName.Left = ambassadorTitle.Left + ambassadorTitle.Width + ambassadorTitle.Margins.Right + ambassadorName.Margins.Left;
					ambassadorName.Top = ambassadorTitle.Top;
					ambassadorName.Click += delegate( Object sender, Game.GUI.Controls.EventArgs e )
					{
						faction.Ambassador.ShowDetailsUI();
					};
					Add( ambassadorName );
				}

				currentTop = ambassadorTitle.Top + ambassadorTitle.Height + ambassadorTitle.Margins.Bottom;
			}
			// Setting the height to the content's bottom lets a caller that stacks these panels
			// place the next one right below.
			Height = currentTop;
		}
	}
}
