using Game.GUI.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace Game.GUI
{
	/// <summary>
	/// Lists each player-faction member with a profession combo box; rows are built once in
	/// SetupPanel and their items refilled in OnActivate.
	/// </summary>
	public sealed class PopulationPermissionUI : TabbedWindowPanel
	{
		private List<ComboBox> dwarvesComboBoxes;
		public PopulationPermissionUI(Manager manager) : base(manager)
		{
		}
		public override void SetupPanel()
		{
			List<Control> list = new List<Control>();
			int top = 32;
			this.dwarvesComboBoxes = new List<ComboBox>();
			// Members are sorted by key so rows keep a stable order between openings.
			foreach (KeyValuePair<uint, Character> current in from p in GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members
			orderby p.Key
			select p)
			{
				Button button = this.CreateLabelButton(current.Value.Name(), current.Value);
				top += button.Margins.Top;
				button.Top = top;
				list.Add(button);
				ComboBox cb = new ComboBox(base.Manager);
				cb.Init();
				cb.Margins = new Margins(4, 4, 8, 4);
				cb.Left = button.Left + button.Width + button.Margins.Right + cb.Margins.Left;
				cb.Top = button.Top;
				cb.Width = 128;
				cb.Height = 24;
				// Centres the 32-high button on the 24-high combo row: (24 - 32) / 2 = -4, so it
				// moves up 4.
				button.Top += (cb.Height - button.Height) / 2;
				top += cb.Height + cb.Margins.Bottom;
				// A profession not in the fortress list gets an extra first item, so every
				// fortress index shifts up by one.
				bool hasNoProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(current.Value.Mind.Profession);
				if (hasNoProfession)
				{
					cb.Items.Add(current.Value.Mind.Profession.Title);
				}
				foreach (Profession current2 in GnomanEmpire.Instance.Fortress.Professions)
				{
					cb.Items.Add(current2.Title);
				}
				if (hasNoProfession)
				{
					cb.ItemIndex = 0;
				}
				else
				{
					cb.ItemIndex = GnomanEmpire.Instance.Fortress.Professions.IndexOf(current.Value.Mind.Profession);
				}
				cb.Tag = current.Value;
				cb.ItemIndexChanged += delegate(object sender, EventArgs e)
				{
					// ItemIndex -1 means no selection; nothing is assigned.
					if (cb.ItemIndex == ListBox.InvalidIndex)
					{
						return;
					}
					Character character = (Character)cb.Tag;
					bool hasNoProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession);
					int professionIndex = cb.ItemIndex;
					if (hasNoProfession)
					{
						// Index 0 is the character's own unlisted profession, so picking it
						// changes nothing.
						if (cb.ItemIndex > 0)
						{
							professionIndex = cb.ItemIndex - 1;
							character.Mind.Profession = GnomanEmpire.Instance.Fortress.Professions[professionIndex];
							// Once a fortress profession is chosen the extra item is stale;
							// removing it makes combo indexes match fortress indexes again.
							cb.Items.RemoveAt(0);
						}
					}
					else
					{
						character.Mind.Profession = GnomanEmpire.Instance.Fortress.Professions[professionIndex];
					}
				};
				this.dwarvesComboBoxes.Add(cb);
				list.Add(cb);
			}
			base.AddRange(list);
		}
		/// <summary>
		/// Rebuilds items because the fortress profession list may have changed since the panel was
		/// set up.
		/// </summary>
		public override void OnActivate()
		{
			using (List<ComboBox>.Enumerator enumerator = this.dwarvesComboBoxes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ComboBox current = enumerator.Current;
					Character character = (Character)current.Tag;
					current.Items.Clear();
					bool hasNoProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession);
					if (hasNoProfession)
					{
						current.Items.Add(character.Mind.Profession.Title);
					}
					foreach (Profession current2 in GnomanEmpire.Instance.Fortress.Professions)
					{
						current.Items.Add(current2.Title);
					}
					if (hasNoProfession)
					{
						current.ItemIndex = 0;
					}
					else
					{
						current.ItemIndex = GnomanEmpire.Instance.Fortress.Professions.IndexOf(character.Mind.Profession);
					}
				}
			}
		}
		private Button CreateLabelButton(string text, GameEntity target)
		{
			Button button = new Button(GnomanEmpire.Instance.GuiManager.Manager);
			button.Init();
			button.Text = text;
			button.Height = 32;
			button.Width = 100;
			button.Margins = new Margins(4, 4, 8, 4);
			button.Left = button.Margins.Left;
			button.Tag = target;
			button.Click += delegate(object sender, EventArgs e)
			{
				((GameEntity)button.Tag).ShowDetailsUI();
			};
			return button;
		}
	}
}
