/*
 * Builds the overview tab for a body part item. It shows an optional crafter row and a button that
 * moves the camera to the part. SetupPanel lays controls out top to bottom and tracks the crafter
 * row's bottom edge, so the map button sits below that row when it exists. The crafter link opens
 * the details of the living character when CrafterHistory.Character() returns one. Otherwise it
 * opens a window for the stored history record. A helper also turns a tab key into descriptive
 * text.
 */
using GameLibrary;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
	public sealed class BodyPartOverviewUI : TabbedWindowPanel
	{
		BodyPartItem mBodyPart;

		public BodyPartOverviewUI(Manager manager, BodyPartItem bodyPart)
			: base(manager)
		{
			mBodyPart = bodyPart;
		}

		public override void SetupPanel()
		{
			// Bottom edge of the crafter row. It stays 0 when there is no crafter history, so the
			// map button then starts at the panel's top margin.
			int nameBottom = 0;

			if (mBodyPart.CrafterHistory != null)
			{
				Label nameLabel = new Label(Manager);
				nameLabel.Init();
				nameLabel.Text = "Crafter: ";
				nameLabel.Height = 17;
				nameLabel.Width = 80;
				nameLabel.Top = nameLabel.Margins.Top;
				nameLabel.Left = nameLabel.Margins.Left;
				nameBottom = nameLabel.Top + nameLabel.Height + nameLabel.Margins.Bottom;
				base.Add(nameLabel);

				// Character() can return null, which is handled below by linking to the history
				// record instead of a live character.
				Character creator = mBodyPart.CrafterHistory.Character();
				Button craftedByLink;
				if (creator == null)
				{
					craftedByLink = MakeButton(mBodyPart.CrafterHistory.Name(), mBodyPart.CrafterHistory);
				}
				else
				{
					craftedByLink = MakeButton(mBodyPart.CrafterHistory.Name(), creator);
				}

				craftedByLink.Top = nameLabel.Margins.Top;
				// Puts the link to the right of the label: label left plus its 80 width, the
				// label's right margin, then the link's own left margin.
				craftedByLink.Left = nameLabel.Left + nameLabel.Width + nameLabel.Margins.Right + craftedByLink.Margins.Left;
				base.Add(craftedByLink);
			}

			Button viewOnMap = new Button(Manager);
			viewOnMap.Init();
			viewOnMap.Margins = new Margins(5);
			viewOnMap.Left = viewOnMap.Margins.Left;
			viewOnMap.Top = nameBottom + viewOnMap.Margins.Top;
			viewOnMap.Text = "View on map";
			viewOnMap.Width = 120;
			viewOnMap.Click += this.ViewOnMapButtonClick;
			base.Add(viewOnMap);
		}

		private Button MakeButton(string buttonText, GameEntity gameEntity)
		{
			Button createdByCharLink = new Button(Manager);
			createdByCharLink.Init();
			createdByCharLink.Text = buttonText;
			createdByCharLink.Height = 30;
			createdByCharLink.Width = 66;
			createdByCharLink.Margins = new Margins(5, 15, 5, 15);
			createdByCharLink.Left = createdByCharLink.Margins.Left;
			// The click handler reads the entity back from Tag and casts it, so Tag must keep
			// holding a GameEntity.
			createdByCharLink.Tag = gameEntity;
			createdByCharLink.Click += delegate
			{
				((GameEntity)createdByCharLink.Tag).ShowDetailsUI();
			};

			return createdByCharLink;
		}

		private Button MakeButton(string buttonText, CharacterHistory history)
		{
			Button createdByCharLink = new Button(Manager);
			createdByCharLink.Init();
			createdByCharLink.Text = buttonText;
			createdByCharLink.Height = 30;
			createdByCharLink.Width = 66;
			createdByCharLink.Margins = new Margins(5, 15, 5, 15);
			createdByCharLink.Left = createdByCharLink.Margins.Left;
			createdByCharLink.Tag = history;
			createdByCharLink.Click += delegate
			{
				// The history window is shown through the HUD, and the record is read back from
				// Tag.
				GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewCharacterHistoryUI(this.Manager, (CharacterHistory)createdByCharLink.Tag), true);
			};

			return createdByCharLink;
		}

		/// <summary>
		/// Maps a tab key to text: "Description" builds an article phrase, "Utility" returns the
		/// item's Name(), and any other key comes back unchanged.
		/// </summary>
		private string Description(string tab)
		{
			switch (tab)
			{
				case "Description":
					string itemName = mBodyPart.GenericName();
					// A null result means there is no quality word, so the phrase is just the
					// generic name.
					string quality = ItemDef.CraftedText(mBodyPart.Quality);
					if (quality != null)
					{
						itemName = string.Format("{0} {1}", quality, itemName);
					}
					// The article depends only on the first character. For example, with no
					// quality word and the generic name "arm", 'a' gives "An arm".
					if (LanguageSettings.IsLowerCaseVowel(itemName[0]))
					{
						itemName = "An " + itemName;
					}
					else
					{
						itemName = "A " + itemName;
					}
					return itemName;

				case "Utility":
					return mBodyPart.Name();
			}
			return tab;
		}

		private void ViewOnMapButtonClick(object sender, EventArgs e)
		{
			GnomanEmpire.Instance.Camera.MoveTo(mBodyPart.Position, true);
		}
	}
}
