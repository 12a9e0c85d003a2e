/*
 * Builds the description tab for one item as a column of controls laid out from top to bottom.
 * SetupPanel keeps a running top offset: each optional block (the crafter row, the go-to button
 * and the limb-removal button) sits below the previous control and then moves the offset down. The
 * text of the item's definition is split into segments, and each segment goes through
 * ReplaceMacro, so macro segments become the item's own name. Click handlers capture the item, so
 * they read its fields at click time.
 */
using System;
using System.Linq;
using System.Text;
using Game.GUI.Controls;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI
{
	public sealed class ItemOverviewUI : TabbedWindowPanel
	{
		private Item item;
		
		public ItemOverviewUI(Manager manager, Item item) : base(manager)
		{
			this.item = item;
		}
		
		public override void SetupPanel()
		{
			// This is the starting offset when no crafter row is shown; otherwise it is replaced
			// by the bottom of the crafter label.
			var top = 15;
			
			if (item.CrafterHistory != null)
			{
				var crafterlbl = new Label(Manager);
				crafterlbl.Init();
				crafterlbl.Text = "Crafted by:";
				crafterlbl.Height = 25;
				crafterlbl.Width = 64;
				crafterlbl.Top = crafterlbl.Margins.Top;
				crafterlbl.Left = crafterlbl.Margins.Left;
				top = crafterlbl.Top + crafterlbl.Height + crafterlbl.Margins.Bottom;
				Add(crafterlbl);
				
				// When Character() yields null, the button falls back to the stored history record
				// and opens a history window instead of a details view.
				var chr = item.CrafterHistory.Character();
				Button craftername;
				if (chr == null)
					craftername = GetEntityNameButton(item.CrafterHistory.Name(), item.CrafterHistory);
				else
					craftername = GetEntityNameButton(item.CrafterHistory.Name(), chr);
				craftername.Top = crafterlbl.Margins.Top;
				// Places the name button to the right of the label on the same row: the label's
				// left margin, the label's width, the label's right margin, then the button's own
				// left margin.
				craftername.Left = crafterlbl.Margins.Left + crafterlbl.Width + crafterlbl.Margins.Right + craftername.Margins.Left;
				Add(craftername);
			}
			
			var valuelabel = new Label(Manager);
			valuelabel.Init();
			valuelabel.Text = string.Format("Value: {0} gold", item.Value());
			valuelabel.Height = 25;
			valuelabel.Width = 128;
			valuelabel.Top = top + valuelabel.Margins.Top;
			valuelabel.Left = valuelabel.Margins.Left;
			Add(valuelabel);
			
			var itemdef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
			// Splitting on '.' and '~' with empty entries removed turns "x~y~z." into "x", "y" and
			// "z". The separators are not put back, so the segments are joined directly.
			var strings = itemdef.Description.Split(new char[] {'.', '~'}, StringSplitOptions.RemoveEmptyEntries);
			var descPlusData = new StringBuilder();
			
			// Only the first segment has its first letter uppercased. The check is needed because
			// an empty description yields no segments.
			if (strings.Length > 0)
				descPlusData.Append(LanguageSettings.UppercaseFirst(ReplaceMacro(strings[0])));
			
			for (int i = 1; i < strings.Length; i++)
				descPlusData.Append(ReplaceMacro(strings[i]));
			
			var descriptionLabel = new MultilineLabel(Manager);
			descriptionLabel.Init();
			descriptionLabel.Height = 64;
			descriptionLabel.Text = descPlusData.ToString();
			descriptionLabel.Alignment = Alignment.TopLeft;
			descriptionLabel.Width = 400;
			descriptionLabel.Top = valuelabel.Top + valuelabel.Height + valuelabel.Margins.Bottom + descriptionLabel.Margins.Top;
			descriptionLabel.Left = descriptionLabel.Margins.Left;
			Add(descriptionLabel);
			
			// Later controls start below the fixed-height description box, however much text it
			// holds.
			top = descriptionLabel.Top + descriptionLabel.Height + descriptionLabel.Margins.Bottom;
			
			// A position equal to -Vector3.One counts as having no place to go, so the go-to
			// button is left out.
			if (item.Position != -Microsoft.Xna.Framework.Vector3.One)
			{
				var go = new Button(Manager);
				go.Init();
				go.Margins = new Margins(8);
				go.Left = go.Margins.Left;
				go.Top = top + go.Margins.Top;
				go.Text = "Go to item";
				go.Width = 128;
				// Reads item.Position when clicked; whether left Shift is held is passed as the
				// second argument to the camera move.
				go.Click += delegate(object sender, Controls.EventArgs e){GnomanEmpire.Instance.Camera.MoveTo(item.Position, Keyboard.GetState().IsKeyDown(Keys.LeftShift));};
				Add(go);
				top = go.Top + go.Height + go.Margins.Bottom;
			}

			// Limb removal is offered only while the item's parent is a character and its ID is
			// classed as an artificial limb.
			if (item.Parent is Character)
			{
				if (GnomanEmpire.Instance.GameDefs.ItemSettings.IsArtificialLimb(item.ItemID))
				{
					var removeArtificial = new Button(Manager);
					removeArtificial.Init();
					removeArtificial.Margins = new Margins(8);
					removeArtificial.Left = removeArtificial.Margins.Left;
					removeArtificial.Top = top + removeArtificial.Margins.Top;
					removeArtificial.Text = "Remove Artificial Limb";
					removeArtificial.Width = 176;
					// Marks the limb for removal on the owner's body instead of removing it here.
					removeArtificial.Click += delegate(object sender,  Controls.EventArgs e){(item.Parent as Character).Body.SetArtificialLimbToBeRemoved(item);};
					Add(removeArtificial);
					top = removeArtificial.Top + removeArtificial.Height + removeArtificial.Margins.Bottom;
				}
			}
		}
		
		private Button GetEntityNameButton(string name, GameEntity entity)
		{
			var crafterName = new Button(Manager);
			crafterName.Init();
			crafterName.Text = name;
			crafterName.Height = 26;
			crafterName.Width = 64;
			crafterName.Margins = new Margins(0, 12, 0, 12);
			crafterName.Left = crafterName.Margins.Left;
			// The entity is stored in Tag and read back in the handler, which opens that entity's
			// details.
			crafterName.Tag = entity;
			crafterName.Click += delegate(object sender, Controls.EventArgs e){(crafterName.Tag as GameEntity).ShowDetailsUI();};
			return crafterName;
		}
		
		private Button GetEntityNameButton(string name, CharacterHistory entity)
		{
			var crafterName = new Button(Manager);
			crafterName.Init();
			crafterName.Text = name;
			crafterName.Height = 26;
			crafterName.Width = 64;
			crafterName.Margins = new Margins(0, 12, 0, 12);
			crafterName.Left = crafterName.Margins.Left;
			crafterName.Tag = entity;
			// Opens a history view for the stored record and passes whether left Shift is held on
			// to ShowWindow.
			crafterName.Click += delegate(object sender, Controls.EventArgs e){GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewCharacterHistoryUI(this.Manager, (crafterName.Tag as CharacterHistory)), Keyboard.GetState().IsKeyDown(Keys.LeftShift));};
			return crafterName;
		}
		
		/// <summary>
		/// Segments that match neither macro constant are returned unchanged.
		/// </summary>
		private string ReplaceMacro(string str)
		{
			switch (str)
			{
				case GameLibrary.ItemDef.AN_ITEM_NAME:
					string itemName = item.GenericName();
					var quality = GameLibrary.ItemDef.CraftedText(item.Quality);
					if (quality != null)
						itemName = string.Format("{0} {1}", quality, itemName);
					
					// The article depends on the first character after any quality prefix. For a
					// generic name "axe" with no quality text, the result is "An axe".
					if (LanguageSettings.IsLowerCaseVowel(itemName[0]))
						itemName = "An " + itemName;
					else
						itemName = "A " + itemName;

					return itemName;

				case GameLibrary.ItemDef.ITEM_NAME:
					// Unlike the first macro, this inserts the item's full name with no article
					// and no quality.
					return item.Name();

				default:
					return str;
			}
		}
	}
}
