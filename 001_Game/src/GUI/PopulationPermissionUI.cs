/*
 * Builds a panel with one row per player-faction member, sorted by key. Each row has a button that
 * opens the member's details and a combo box for their profession. The combo box lists the
 * fortress professions. When a member's current profession is not among them, it is listed first
 * as an extra custom entry, which shifts the rest by one. Picking a fortress profession assigns
 * it. OnActivate rebuilds each box's items and selection from the members' current professions.
 */
using Game.GUI.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace Game.GUI
{
	public sealed class PopulationPermissionUI : TabbedWindowPanel
	{
		/// <summary>
		/// Holds the row combo boxes so OnActivate can refresh them; each one's Tag holds its
		/// character. SetupPanel fills this list, so it must run before OnActivate.
		/// </summary>
		private List<ComboBox> dwarvesComboBoxes;
		public PopulationPermissionUI(Manager manager) : base(manager)
		{
		}
		public override void SetupPanel()
		{
			List<Control> controls = new List<Control>();
			// Rows start 32 pixels down, and each row advances the cursor by the combo box height
			// plus its margins.
			int top = 32;
			this.dwarvesComboBoxes = new List<ComboBox>();
			foreach (KeyValuePair<uint, Character> member in from p in GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members
			orderby p.Key
			select p)
			{
				Button button = this.CreateLabelButton(member.Value.Name(), member.Value);
				top += button.Margins.Top;
				button.Top = top;
				controls.Add(button);
				ComboBox cb = new ComboBox(base.Manager);
				cb.Init();
				cb.Margins = new Margins(4, 4, 8, 4);
				cb.Left = button.Left + button.Width + button.Margins.Right + cb.Margins.Left;
				cb.Top = button.Top;
				cb.Width = 128;
				cb.Height = 24;
				// Centres the 32-high button on the 24-high combo box: (24 - 32) / 2 = -4, so the
				// button moves up 4 pixels.
				button.Top += (cb.Height - button.Height) / 2;
				top += cb.Height + cb.Margins.Bottom;
				// A custom profession takes item 0, so each fortress profession appears at its
				// list index plus one.
				bool isCustomProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(member.Value.Mind.Profession);
				if (isCustomProfession)
				{
					cb.Items.Add(member.Value.Mind.Profession.Title);
				}
				foreach (Profession profession in GnomanEmpire.Instance.Fortress.Professions)
				{
					cb.Items.Add(profession.Title);
				}
				if (isCustomProfession)
				{
					cb.ItemIndex = 0;
				}
				else
				{
					cb.ItemIndex = GnomanEmpire.Instance.Fortress.Professions.IndexOf(member.Value.Mind.Profession);
				}
				cb.Tag = member.Value;
				cb.ItemIndexChanged += delegate(object sender, EventArgs e)
				{
					if (cb.ItemIndex == ListBox.InvalidIndex)
					{
						return;
					}
					Character character = (Character)cb.Tag;
					// Recomputed when the selection changes, because the profession may have
					// changed since the row was built.
					bool isCustomProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession);
					int professionIndex = cb.ItemIndex;
					if (isCustomProfession)
					{
						// Picking item 0, the custom title itself, changes nothing. With a custom
						// entry and three professions, picking item 2 assigns Professions[1].
						if (cb.ItemIndex > 0)
						{
							professionIndex = cb.ItemIndex - 1;
							character.Mind.Profession = GnomanEmpire.Instance.Fortress.Professions[professionIndex];
							// Once the custom entry is removed, the profession is in the list, so
							// later picks take the direct-index branch.
							cb.Items.RemoveAt(0);
						}
					}
					else
					{
						character.Mind.Profession = GnomanEmpire.Instance.Fortress.Professions[professionIndex];
					}
				};
				this.dwarvesComboBoxes.Add(cb);
				controls.Add(cb);
			}
			base.AddRange(controls);
		}
		public override void OnActivate()
		{
			using (List<ComboBox>.Enumerator enumerator = this.dwarvesComboBoxes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ComboBox comboBox = enumerator.Current;
					Character character = (Character)comboBox.Tag;
					// Rebuilds the items so that profession changes made elsewhere, or a custom
					// profession, show again on reactivation.
					comboBox.Items.Clear();
					bool isCustomProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession);
					if (isCustomProfession)
					{
						comboBox.Items.Add(character.Mind.Profession.Title);
					}
					foreach (Profession profession in GnomanEmpire.Instance.Fortress.Professions)
					{
						comboBox.Items.Add(profession.Title);
					}
					if (isCustomProfession)
					{
						comboBox.ItemIndex = 0;
					}
					else
					{
						comboBox.ItemIndex = GnomanEmpire.Instance.Fortress.Professions.IndexOf(character.Mind.Profession);
					}
				}
			}
		}
		/// <summary>
		/// Label-style button that shows the target's name and opens its details UI through the Tag
		/// when clicked.
		/// </summary>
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
