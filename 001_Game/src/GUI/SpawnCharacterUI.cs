/*
 * A window for picking a faction and then one of that faction's race and class pairs, keeping the
 * pick together with a position given at construction. The faction combo box lists every faction
 * definition, and a parallel key list maps each item index back to its dictionary key. Choosing a
 * faction rebuilds the class list by walking the faction's squads and their classes in order.
 * Choosing a class turns that flat index back into a definition by walking the same order again.
 */
namespace Game.GUI
{
	using GameLibrary;
	using Game.GUI.Controls;
	using Microsoft.Xna.Framework;
	using System;
	using System.Collections.Generic;

	public sealed class SpawnCharacterUI : Controls.Window
	{
		public SpawnCharacterUI(Controls.Manager manager, Vector3 position) : base(manager)
		{
			m_JobPosition = position;
			m_SelectedRace = null;
			this.InitControls();
			GnomanEmpire.Instance.GuiManager.Add(this);
		}

		private void InitControls()
		{
			this.Init();
			this.Text = global::Game.Strings.UI_Character_Spawn_Title;
			this.MinimumHeight = 256;
			this.MinimumWidth = 256;
			this.Width = 320;
			this.Height = 350;
			RaisedPanel raisedPanel = new RaisedPanel(this.Manager);
			raisedPanel.Init();
			raisedPanel.Left = raisedPanel.Margins.Left;
			raisedPanel.Top = raisedPanel.Margins.Top;
			// Fills the client area inside the margins, and the four-way anchor keeps it filling
			// the window when resized.
			raisedPanel.Width = this.ClientWidth - raisedPanel.Left - raisedPanel.Margins.Right;
			raisedPanel.Height = this.ClientHeight - raisedPanel.Top - raisedPanel.Margins.Bottom;
			raisedPanel.AutoScroll = true;
			raisedPanel.Anchor = (Anchors.Left | Anchors.Top | Anchors.Bottom | Anchors.Right);
			this.Add(raisedPanel);
			#region Faction/Race/Class Selection
			Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;
			Controls.Label label = new Controls.Label(this.Manager);
			label.Init();
			label.Left = label.Margins.Left;
			label.Top = label.Top;
			label.Width = 75;
			label.Text = global::Game.Strings.UI_Character_Spawn_Faction;
			raisedPanel.Add(label);
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Dictionary<string, FactionDef> factionDefs = gameDefs.FactionDefs;
			Controls.ComboBox comboBox = new Controls.ComboBox(this.Manager);
			comboBox.Init();
			comboBox.Margins = new Margins(2);
			comboBox.ReadOnly = true;
			comboBox.Width = 120;
			comboBox.MaxItems = 8;
			comboBox.Top = label.Top;
			comboBox.Left = label.Left + label.Width + label.Margins.Right + comboBox.Margins.Left;
			// Filled in the same loop as the combo items, so combo item i always belongs to
			// keys[i].
			var keys = new List<string>();
			foreach (KeyValuePair<string, FactionDef> factionEntry in factionDefs)
			{
				keys.Add(factionEntry.Key);
				comboBox.Items.Add(factionEntry.Value.Type.ToString());
			}
			raisedPanel.Add(comboBox);
			Controls.Label label2 = new Controls.Label(this.Manager);
			label2.Init();
			label2.Left = label2.Margins.Left;
			label2.Top = label.Top + label.Height + label.Margins.Bottom + label2.Margins.Top;
			label2.Width = 75;
			label2.Text = global::Game.Strings.UI_Character_Spawn_Class;
			raisedPanel.Add(label2);
			Controls.ComboBox classCombobox = new Controls.ComboBox(this.Manager);
			classCombobox.Init();
			classCombobox.Margins = new Margins(2);
			classCombobox.ReadOnly = true;
			classCombobox.Width = 184;
			classCombobox.MaxItems = 8;
			classCombobox.Top = label2.Top;
			classCombobox.Left = label2.Left + label2.Width + label2.Margins.Right + classCombobox.Margins.Left;
			raisedPanel.Add(classCombobox);


			comboBox.ItemIndexChanged += delegate (object sender, Controls.EventArgs e)
			{
				// Cleared before the index check, so deselecting a faction leaves the class list
				// empty.
				classCombobox.Items.Clear();
				if (comboBox.ItemIndex == ListBox.InvalidIndex)
                {
					return;
                }
				var fd = factionDefs[keys[comboBox.ItemIndex]];
				foreach (SquadDef sd in fd.Squads)
                {
					foreach (RaceClassDef rcd in sd.Classes)
                    {
						// Each entry reads as the race name followed by the class name, in squad
						// order then class order.
						classCombobox.Items.Add(string.Format("{0} {1}", gameDefs.RaceDef(rcd.RaceID).Name, rcd.Name));
                    }
                }
				// Selects the first class of the newly chosen faction.
				classCombobox.ItemIndex = 0;
			};

			classCombobox.ItemIndexChanged += delegate (object sender, Controls.EventArgs e)
			{
				// Both indices are needed because the class index only makes sense within the
				// selected faction.
				if (classCombobox.ItemIndex == ListBox.InvalidIndex || comboBox.ItemIndex == ListBox.InvalidIndex)
                {
					return;
                }
				m_SelectedRace = GetRaceClassDef(keys[comboBox.ItemIndex], classCombobox.ItemIndex);
			};
			#endregion
			GnomanEmpire.Instance.GuiManager.Add(this);
		}

		/// <summary>
		/// Counts across all squads as one flat list, in the order the class combo was filled. With
		/// squads holding 2 and 3 classes, index 3 gives the second class of the second squad. An
		/// index past the total returns null.
		/// </summary>
		private RaceClassDef GetRaceClassDef(string factionKey, int index)
        {
			Dictionary<string, FactionDef> factionDefs = GnomanEmpire.Instance.GameDefs.FactionDefs;
			FactionDef fd = factionDefs[factionKey];
			int i = 0;
			foreach (SquadDef sd in fd.Squads)
			{
				foreach (RaceClassDef rcd in sd.Classes)
				{
					if (i == index)
						return rcd;
					i += 1;
				}
			}
			return null;
		}

		private Vector3 m_JobPosition;
		/// <summary>
		/// Stays null until a class entry is selected.
		/// </summary>
		private RaceClassDef m_SelectedRace;
	}
}
