using System;
using System.Collections.Generic;
using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Tab page listing the minor and holy factions
	/// </summary>
	public sealed class KingdomDiplomacyUI : TabbedWindowPanel
	{
		public KingdomDiplomacyUI( Manager manager ) : base( manager )
		{
		}

		public override void SetupPanel()
		{
			LoweredPanel innerPanel = new LoweredPanel( Manager );
			innerPanel.Init();
			innerPanel.AutoScroll = true;
			innerPanel.VerticalScrollBarShow = true;
			innerPanel.Top = innerPanel.Margins.Top;
			innerPanel.Left = innerPanel.Margins.Left;
			innerPanel.Width = ClientWidth - innerPanel.Margins.Horizontal;
			innerPanel.Height = ClientHeight - innerPanel.Margins.Vertical;
			innerPanel.Anchor = Anchors.Horizontal | Anchors.Top | Anchors.Bottom;
			Add( innerPanel );

			DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
			int currentTop = 0;
			// The order of the factions here sets their top-to-bottom order in the list.
			foreach ( KeyValuePair<uint, Faction> kvpair in GnomanEmpire.Instance.World.AIDirector.Factions )
			{
				Faction faction = kvpair.Value;
				// Only friendly civilisations (holy lands) and neutral (minor) factions are listed; all other types are skipped.
				if ( faction.FactionDef.Type != GameLibrary.FactionType.FriendlyCiv && 
					faction.FactionDef.Type != GameLibrary.FactionType.Neutral )
					continue;

				// holy factions are left out on easy, when no race is allowed, and up to day 12000
				if ( faction.FactionDef.Type == GameLibrary.FactionType.FriendlyCiv &&
					(difficulty.Difficulty == GameMode.Easy ||
					 faction.IsAnyRaceAllowed() == false ||
					 GnomanEmpire.Instance.Region.Day <= 12000) )
				{
					continue;
				}

				FactionInfoUI factionPanel = new FactionInfoUI( Manager, faction );
				// The width comes from the inner panel's client width, which the always-shown
				// vertical scroll bar already reduces.
				factionPanel.Width = innerPanel.ClientWidth - factionPanel.Margins.Horizontal;
				// Each panel's top and bottom margins are added around it, so the gap between
				// panels is the sum of both margins.
				currentTop += factionPanel.Margins.Top;
				factionPanel.Top = currentTop;
				factionPanel.Left = factionPanel.Margins.Left;
				innerPanel.Add( factionPanel );
				// The next panel starts below this one, which relies on FactionInfoUI having set
				// its own height.
				currentTop += factionPanel.Height + factionPanel.Margins.Bottom;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();
		}
	}
}
