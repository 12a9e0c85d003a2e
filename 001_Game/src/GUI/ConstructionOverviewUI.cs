/*
 * Builds a panel summarising one construction: an optional crafter row, its value, its description
 * with placeholder words filled in, and a View button that moves the camera to it. SetupPanel
 * stacks the controls top to bottom, carrying a running top offset from one label to the next. The
 * crafter button opens the live character's details, or a history window when no character is
 * returned. The stored construction is read during setup and again on later clicks.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// UI displaying info about a construction
	/// </summary>
	public sealed class ConstructionOverviewUI : TabbedWindowPanel
	{
		private Construction construction;
		
		public ConstructionOverviewUI(Manager manager, Construction construction) : base(manager)
		{
			this.construction = construction;
		}

		public override void SetupPanel()
		{
			int top = 0;
			Label label;
			Button button;

			// The crafter row is added only when a history exists; otherwise top stays 0 and the
			// value label starts at the panel's top.
			if (construction.CrafterHistory != null)
			{
				label = new Label(Manager);
				label.Init();

				if (GnomanEmpire.Instance.GameDefs.ConstructionSettings.IsSkullPike(construction.ConstructionID))
				{
					label.Text = "Killed by";
				}
				else
				{
					label.Text = "Crafted by";
				}
				
				label.Height = 16;
				label.Width = 48;
				label.Top = label.Margins.Top;
				label.Left = label.Margins.Left;
				// Running offset: with a top margin of 2, height 16 and bottom margin of 2, top
				// becomes 20.
				top = (label.Top + label.Height + label.Margins.Bottom);
				Add(label);

				Character crafter = construction.CrafterHistory.Character();

				// When Character() returns null, the button opens the history window instead of
				// entity details.
				if (crafter == null)
				{
					button = CreateCharacterButton(construction.CrafterHistory.Name(), construction.CrafterHistory);
				}
				else
				{
					button = CreateCharacterButton(construction.CrafterHistory.Name(), crafter);
				}

				button.Top = label.Margins.Top;
				// Places the button on the label's row, past the label's width and both adjoining
				// margins.
				button.Left = (label.Margins.Left + label.Width + label.Margins.Right + button.Margins.Left);
				Add(button);
			}

			label = new Label(Manager);
			label.Init();
			label.Text = string.Format("Value: {0:0}", construction.Value());
			label.Height = 16;
			label.Width = 48;
			label.Top = (top + label.Margins.Top);
			label.Left = label.Margins.Left;
			top = (label.Top + label.Height + label.Margins.Bottom);
			Add(label);

			GameLibrary.ConstructionDef cDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(construction.ConstructionID);
			string desc = cDef.Description;
			// Each piece goes whole to ReplaceWord, so a placeholder is replaced only when it
			// fills a line; pieces are joined with no separator.
			string[] descSplitted = desc.Split('\n');
			System.Text.StringBuilder lineBuild = new System.Text.StringBuilder();

			if (descSplitted.Length > 0)
			{
				// Only the first piece has its first letter uppercased, e.g. "a wall" becomes "A
				// wall".
				lineBuild.Append(LanguageSettings.UppercaseFirst(ReplaceWord(descSplitted[0])));
			}

			for (int i = 1; i < descSplitted.Length; i++)
			{
				lineBuild.Append(ReplaceWord(descSplitted[i]));
			}
			
			label = new Label(Manager);
			label.Init();
			label.Text = lineBuild.ToString();
			label.Height = 16;
			label.Width = 48;
			label.Top = top + label.Margins.Top;
			label.Left = label.Margins.Left;
			Add(label);

			button = new Button(Manager);
			button.Init();
			button.Margins = new Margins(4);
			button.Left = button.Margins.Left;
			// top is not advanced past the description, so the position is taken from that label
			// directly.
			button.Top = label.Top + label.Height + label.Margins.Bottom + button.Margins.Top;
			button.Text = "View";
			button.Width = 42;
			button.Click += this.HandleButtonClick;
			Add(button);
		}

		private Button CreateCharacterButton(string name, GameEntity entity)
		{
			Button button = new Button(Manager);
			button.Init();
			button.Text = name;
			button.Height = 16;
			button.Width = 128;
			button.Margins = new Margins(4, 4, 4, 4);
			button.Left = button.Margins.Left;
			button.Tag = entity;
					
			button.Click += delegate(object sender, EventArgs e)
			{
				((GameEntity)button.Tag).ShowDetailsUI();
			};

			return button;
		}
		private Button CreateCharacterButton(string name, CharacterHistory history)
		{
			Button button = new Button(Manager);
			button.Init();
			button.Text = name;
			button.Height = 16;
			button.Width = 128;
			button.Margins = new Margins(4, 4, 4, 4);
			button.Left = button.Margins.Left;
			button.Tag = history;

			button.Click += delegate(object sender, EventArgs e)
			{
				GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewCharacterHistoryUI(Manager, (CharacterHistory)button.Tag));
			};

			return button;
		}

		/// <summary>
		/// Matches whole strings only; anything else is returned unchanged.
		/// </summary>
		private string ReplaceWord(string word)
		{
			switch(word)
			{
				case "[MaterialName]":
					// The article depends on the first character of the name: "an" for a lowercase
					// vowel, otherwise "a".
					if (LanguageSettings.IsLowerCaseVowel(construction.Name()[0]))
					{
						return "an " + construction.Name();
					}
					else
					{
						return "a " + construction.Name();
					}
				case "[MaterialNamePlural]":
					return construction.Name();
			}

			return word;
		}
		
		private void HandleButtonClick(object sender, EventArgs e)
		{
			GnomanEmpire.Instance.Camera.MoveTo(construction.Position);
		}
	}
}
