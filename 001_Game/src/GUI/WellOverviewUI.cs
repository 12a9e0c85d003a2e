/*
 * Builds a well's overview page. It shows an optional crafter row, then the value, a description
 * with placeholder words replaced, the effect, and a Locate button that moves the camera to the
 * well. Each row's Top is derived from the bottom of the row above. The crafter button opens the
 * crafter's details only when the history resolves to a character.
 */
using System;
using System.Text;
using GameLibrary;
using Game.GUI.Controls;
using EventArgs = Game.GUI.Controls.EventArgs;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
	/// <summary>
	/// Displays information about a well.
	/// </summary>
	public sealed class WellOverviewUI : TabbedWindowPanel
	{
		private Well well;

		public WellOverviewUI(Manager manager, Well well)
			: base(manager)
		{
			this.well = well;
		}

		public override void SetupPanel()
		{
			// Starting Y for the value row when there is no crafter row; otherwise it is replaced
			// by the bottom of the crafter label.
			int prevY = 12;

			if(well.CrafterHistory != null)
			{
				Label label = new Label(Manager);

				label.Init();
				label.Text = "Crafter:";
				label.Height = 24;
				label.Width = 0;
				label.Top = label.Margins.Top;
				label.Left = label.Margins.Left;
				prevY = label.Top + label.Height + label.Margins.Bottom;

				Add(label);

				Character crafter = well.CrafterHistory.Character();
				Button btnCrafterName;

				// A history with no resolvable character gets a button with no click action;
				// otherwise the button opens that character's details.
				if(crafter == null)
					 btnCrafterName = GenerateCharacterButton(
					 	well.CrafterHistory.Name(), well.CrafterHistory);
				else
					 btnCrafterName = GenerateCharacterButton(
					 	well.CrafterHistory.Name(), crafter);
				btnCrafterName.Top = label.Margins.Top;
				// Places the button to the right of the label, on the same row.
				btnCrafterName.Left = label.Margins.Left + label.Width
				                      + label.Margins.Right
				                      + btnCrafterName.Margins.Left;
				Add(btnCrafterName);
			}

			Label valueLabel = new Label(Manager);

			valueLabel.Init();
			valueLabel.Text = "Value: " + well.Value();
			valueLabel.Height = 24;
			valueLabel.Width = 0;
			valueLabel.Top = prevY + valueLabel.Margins.Top;
			valueLabel.Left = valueLabel.Margins.Left;
			Add(valueLabel);

			GameLibrary.ConstructionDef def =
				GnomanEmpire.Instance.GameDefs.ConstructionDef(well.ConstructionID);
			string source = def.Description;
			// Words are split on single spaces and newlines and joined again with single spaces;
			// StringSplitOptions.None keeps empty entries from repeated separators.
			string[] words = source.Split(new[]{' ', '\n'}, StringSplitOptions.None);
			StringBuilder sourceString = new StringBuilder();

			if(words.Length > 1)
				sourceString.Append(LanguageSettings.UppercaseFirst(ParseName(words[0])));
			for(int i = 1; i < words.Length; i++)
				sourceString.Append(' ').Append(ParseName(words[i]));

			Label label2 = new Label(Manager);

			label2.Init();
			label2.Text = sourceString.ToString();
			label2.Height = 24;
			label2.Width = 0;
			label2.Top = valueLabel.Top + valueLabel.Height + valueLabel.Margins.Bottom
			             + label2.Margins.Top;
			label2.Left = label2.Margins.Left;
			Add(label2);

			Label label3 = new Label(Manager);

			label3.Init();
			// Any positive skill-improvement amount reads "Improved skill"; zero or a negative
			// amount reads "Raised stat".
			label3.Text = "Effect: " + (well.EffectAmount(
				GameLibrary.ItemEffectType.SkillImprovedByPercent) > 0
			                    ? "Improved skill"
			                    : "Raised stat");
			label3.Height = 24;
			label3.Width = 0;
			label3.Top = label2.Top + label2.Height + label2.Margins.Bottom
			             + label3.Margins.Top;
			label3.Left = label3.Margins.Left;
			Add(label3);

			Button btn = new Button(Manager);

			btn.Init();
			btn.Margins = new Margins(12);
			btn.Left = btn.Margins.Left;
			// The Locate button sits below the effect row, using its 12-pixel margin.
			btn.Top = label3.Top + label3.Height + label3.Margins.Bottom
			          + btn.Margins.Top;
			btn.Text = "Locate";
			btn.Width = 64;
			btn.Click += delegate(object sender, EventArgs e) {
				GnomanEmpire.Instance.Camera.MoveTo(well.Position, true);
			};
			Add(btn);
		}

		/// <summary>
		/// The entity is stored in Tag and cast back on click to open its details UI.
		/// </summary>
		private Button GenerateCharacterButton(string buttonText, GameEntity character)
		{
			Button btnCrafterName = new Button(Manager);

			btnCrafterName.Init();
			btnCrafterName.Text = buttonText;
			btnCrafterName.Height = 24;
			btnCrafterName.Width = 0;
			btnCrafterName.Margins = new Margins(12, 12, 12, 12);
			btnCrafterName.Left = btnCrafterName.Margins.Left;
			btnCrafterName.Tag = character;
			btnCrafterName.Click
				+= delegate(object sender, EventArgs e) {
					((GameEntity)btnCrafterName.Tag).ShowDetailsUI();
				};
			return btnCrafterName;
		}

		/// <summary>
		/// Same layout as the entity overload, but with no Tag and no Click handler, so the button
		/// only shows the name.
		/// </summary>
		private Button GenerateCharacterButton(string buttonText,
		                                       CharacterHistory crafterHistory)
		{
			Button btnCrafterName = new Button(Manager);

			btnCrafterName.Init();
			btnCrafterName.Text = buttonText;
			btnCrafterName.Height = 24;
			btnCrafterName.Width = 0;
			btnCrafterName.Margins = new Margins(12, 12, 12, 12);
			btnCrafterName.Left = btnCrafterName.Margins.Left;
			return btnCrafterName;
		}

		private string ParseName(string name)
		{
			switch(name)
			{
			// Example: the name "oak well" gives "an oak well" and "stone well" gives "a stone
			// well". The choice follows LanguageSettings.IsLowerCaseVowel on the first character.
			case "A":
				string n = well.Name();
				if(LanguageSettings.IsLowerCaseVowel(n[0]))
					n = "an " + n;
				else
					n = "a " + n;
				return n;
			case "IT":
				return well.Name();
			default:
				return name;
			}
		}
	}
}
