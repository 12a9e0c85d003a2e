/*
 * Builds and drives a squad-editing tab: a name combo box whose entries line up index for index
 * with the fortress's Squads list, a row of Add, Random and Remove buttons, and a panel holding a
 * formation picker and five member slots. Picking a squad in the combo box pushes its index into
 * the formation picker and every member slot. The edit handlers change the squad list and the
 * combo items together so that the two indexes stay aligned. Entry 0 cannot be renamed or removed
 * from here.
 */
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
	public sealed partial class SquadUI : TabbedWindowPanel
	{
		public SquadUI(Manager manager) : base(manager)
		{
		}

		public override void SetupPanel()
		{
			// The combo box is editable, so typing in it renames the selected squad through
			// nameBox_OnTextChanged. Its items are filled in Squads order, which lets an item
			// index serve directly as a squad index.
			this.mSquadNameBox = new ComboBox(base.Manager);
			this.mSquadNameBox.Init();
			this.mSquadNameBox.ReadOnly = false;
			this.mSquadNameBox.Left = this.mSquadNameBox.Margins.Left;
			this.mSquadNameBox.Top = this.mSquadNameBox.Margins.Top;
			this.mSquadNameBox.Width = this.ClientWidth - this.mSquadNameBox.Left - this.mSquadNameBox.Margins.Right;
			this.mSquadNameBox.TextChanged += new EventHandler(this.nameBox_OnTextChanged);
			this.mSquadNameBox.ItemIndexChanged += new EventHandler(this.comboBox_OnIndexChanged);
			using (System.Collections.Generic.List<Squad>.Enumerator enumerator = GnomanEmpire.Instance.Fortress.Military.Squads.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Squad squad = enumerator.Current;
					this.mSquadNameBox.Items.Add(squad.Name);
				}
			}
			this.Add(this.mSquadNameBox);
			Button button = new Button(base.Manager);
			button.Init();
			button.Text = "Add";
			button.Left = this.mSquadNameBox.Left;
			button.Top = this.mSquadNameBox.Top + this.mSquadNameBox.Height + this.mSquadNameBox.Margins.Bottom + button.Margins.Top;
			button.Height = this.mSquadNameBox.Height;
			button.Width = 60;
			button.Click += new EventHandler(this.add_OnClick);
			this.Add(button);
			Button button2 = new Button(base.Manager);
			button2.Init();
			button2.Text = "Random";
			// Each button starts after the previous one's width and margins. For example, with
			// margins of 2, Add at left 4 ends at 64, so Random starts at 68.
			button2.Left = button.Left + button.Width + button.Margins.Right + button2.Margins.Left;
			button2.Top = button.Top;
			button2.Height = this.mSquadNameBox.Height;
			button2.Width = 60;
			button2.Click += new EventHandler(this.random_OnClick);
			this.Add(button2);
			Button button3 = new Button(base.Manager);
			button3.Init();
			button3.Text = "Remove";
			button3.Left = button2.Left + button2.Width + button2.Margins.Right + button3.Margins.Left;
			button3.Top = button.Top;
			button3.Height = this.mSquadNameBox.Height;
			button3.Width = 60;
			button3.Click += new EventHandler(this.remove_OnClick);
			this.Add(button3);
			Panel panel = new Panel(base.Manager);
			panel.Init();
			panel.Left = panel.Margins.Left;
			panel.Top = button.Top + button.Height + button.Margins.Bottom + panel.Margins.Top;
			panel.Width = this.ClientWidth - base.ClientMargins.Horizontal - panel.Margins.Horizontal;
			// The panel fills the rest of the window height below the button row.
			panel.Height = this.Height - base.ClientMargins.Bottom - panel.Top;
			panel.Color = Color.Transparent;
			this.Add(panel);
			// top is the running vertical offset inside the panel; each control adds its top
			// margin, height and bottom margin to it.
			int top = 0;
			Label label = new Label(base.Manager);
			label.Init();
			label.Text = "Formation:";
			label.Left = label.Margins.Left;
			top += label.Margins.Top;
			label.Top = top;
			top += label.Height + label.Margins.Bottom;
			label.Width = 80;
			panel.Add(label);
			this.mFormationBox = new FormationSlotUI(base.Manager);
			this.mFormationBox.mFormationBox.Left = label.Left + label.Width + label.Margins.Right + this.mFormationBox.mFormationBox.Margins.Left;
			this.mFormationBox.mFormationBox.Top = label.Top;
			panel.Add(this.mFormationBox.mFormationBox);
			this.mMemberBoxes = new MemberSlotUI[5];
			this.mFormationBox.mPositionLabels = new Label[6];
			for (int i = 0; i < this.mMemberBoxes.Length; i++)
			{
				// memberSlot is declared inside the loop, so each handler below captures its own
				// slot rather than the last one.
				MemberSlotUI memberSlot = new MemberSlotUI(base.Manager);
				this.mMemberBoxes[i] = memberSlot;
				this.mMemberBoxes[i].mPositionBox.Left = this.mMemberBoxes[i].mPositionBox.Margins.Left;
				top += this.mMemberBoxes[i].mPositionBox.Margins.Top;
				this.mMemberBoxes[i].mPositionBox.Top = top;
				top += this.mMemberBoxes[i].mPositionBox.Height + this.mMemberBoxes[i].mPositionBox.Margins.Bottom;
				this.mMemberBoxes[i].mPositionBox.Tag = i;
				this.mMemberBoxes[i].mPositionBox.ItemIndexChanged += delegate(object sender, EventArgs e)
				{
					// Entry 0 of a position box is not a character, so choosing it makes no
					// changes.
					if (memberSlot.mPositionBox.ItemIndex == 0 || memberSlot.mPositionBox.ItemIndex == 0)
					{
						return;
					}
					int slotIndex = (int)memberSlot.mPositionBox.Tag;
					Squad squad = GnomanEmpire.Instance.Fortress.Military.Squads[memberSlot.SquadIndex];
					// Other slots showing the same squad whose member at their position is empty
					// are reset to entry 0, then every slot rebuilds its list.
					for (int j = 0; j < this.mMemberBoxes.Length; j++)
					{
						if (j != slotIndex && memberSlot.SquadIndex == this.mMemberBoxes[j].SquadIndex)
						{
							if (squad.Members[j] == null)
							{
								if (this.mMemberBoxes[j].mPositionBox.ItemIndex != 0)
								{
									this.mMemberBoxes[j].mPositionBox.ItemIndex = 0;
								}
							}
						}
					}
					for (int k = 0; k < this.mMemberBoxes.Length; k++)
					{
						this.mMemberBoxes[k].RepopulateMembers();
					}
					// Items are offset by one from IndexToCharacter because of entry 0. For
					// example, item 3 shows IndexToCharacter[2].
					if (memberSlot.mPositionBox.ItemIndex >= 1 && memberSlot.mPositionBox.ItemIndex < memberSlot.mPositionBox.Items.Count)
					{
						memberSlot.mPositionBox.Text = memberSlot.IndexToCharacter[memberSlot.mPositionBox.ItemIndex - 1].NameAndTitle();
					}
				};
				panel.Add(this.mMemberBoxes[i].mPositionBox);
				this.mFormationBox.mPositionLabels[i] = new Label(base.Manager);
				this.mFormationBox.mPositionLabels[i].Init();
				this.mFormationBox.mPositionLabels[i].Width = this.ClientWidth - this.mFormationBox.mPositionLabels[i].Left - this.mFormationBox.mPositionLabels[i].Margins.Right;
				this.mFormationBox.mPositionLabels[i].Left = this.mMemberBoxes[i].mPositionBox.Left + this.mMemberBoxes[i].mPositionBox.Width + this.mMemberBoxes[i].mPositionBox.Margins.Right + this.mFormationBox.mPositionLabels[i].Margins.Left;
				this.mFormationBox.mPositionLabels[i].Top = this.mMemberBoxes[i].mPositionBox.Top;
				panel.Add(this.mFormationBox.mPositionLabels[i]);
			}
			// Selects the first squad entry once every control exists, because the index handler
			// uses the formation box and all five member slots.
			this.mSquadNameBox.ItemIndex = 0;
		}

		/// <summary>
		/// Refreshes the formation and member choices each time the tab is activated, then returns
		/// the selection to the first squad.
		/// </summary>
		public override void OnActivate()
		{
			this.mFormationBox.PopulateFormations();
			MemberSlotUI[] slots = this.mMemberBoxes;
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].PopulateMembers();
			}
			this.mSquadNameBox.ItemIndex = 0;
		}

		/// <summary>
		/// Shows the chosen squad: its formation and, slot by slot, its members.
		/// </summary>
		private void comboBox_OnIndexChanged(object sender, EventArgs e)
		{
			// InvalidIndex means nothing is selected, for example right after add_OnClick clears
			// the items, so there is no squad to show.
			if (this.mSquadNameBox.ItemIndex == ListBox.InvalidIndex)
			{
				return;
			}
			this.mFormationBox.SelectFormation(this.mSquadNameBox.ItemIndex);
			for (int i = 0; i < this.mMemberBoxes.Length; i++)
			{
				this.mMemberBoxes[i].SelectMember(this.mSquadNameBox.ItemIndex, (uint)i);
			}
		}

		private void nameBox_OnTextChanged(object sender, EventArgs e)
		{
			// Entry 0 is never renamed. Any other squad takes the typed text, and the same text
			// replaces its combo item.
			if (this.mSquadNameBox.ItemIndex == 0)
			{
				return;
			}
			Squad squad = GnomanEmpire.Instance.Fortress.Military.Squads[this.mSquadNameBox.ItemIndex];
			// An empty name is replaced by the "SquadDefaultName" string, so a squad never keeps
			// an empty name.
			string text = (this.mSquadNameBox.Text == "") ? "SquadDefaultName" : this.mSquadNameBox.Text;
			squad.Name = text;
			this.mSquadNameBox.Items[this.mSquadNameBox.ItemIndex] = text;
		}

		private void add_OnClick(object sender, EventArgs e)
		{
			// The item list is cleared and rebuilt from Squads so it stays aligned after the new
			// squad is added. The last item is then selected.
			this.mSquadNameBox.Items.Clear();
			Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
			GnomanEmpire.Instance.Fortress.Military.AddSquad(new Squad(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomSquadName(playerFaction.FactionDef.LanguageID)));
			using (System.Collections.Generic.List<Squad>.Enumerator enumerator = GnomanEmpire.Instance.Fortress.Military.Squads.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Squad squad = enumerator.Current;
					this.mSquadNameBox.Items.Add(squad.Name);
				}
			}
			this.mSquadNameBox.ItemIndex = this.mSquadNameBox.Items.Count - 1;
		}

		private void random_OnClick(object sender, EventArgs e)
		{
			Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
			// Only the box text is set here. The selected squad takes the name when TextChanged
			// reaches nameBox_OnTextChanged.
			this.mSquadNameBox.Text = GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomSquadName(playerFaction.FactionDef.LanguageID);
		}

		private void remove_OnClick(object sender, EventArgs e)
		{
			// Entry 0 cannot be removed. Otherwise the squad and its combo item are removed at the
			// same index to keep them aligned.
			if (this.mSquadNameBox.ItemIndex == 0)
			{
				return;
			}
			GnomanEmpire.Instance.Fortress.Military.RemoveSquad(this.mSquadNameBox.ItemIndex);
			this.mSquadNameBox.Items.RemoveAt(this.mSquadNameBox.ItemIndex);
			// If other entries besides 0 remain, the selection moves to entry 1. For example,
			// removing entry 2 of three leaves two entries, so entry 1 is selected.
			if (this.mSquadNameBox.Items.Count > 1)
			{
				this.mSquadNameBox.ItemIndex = 1;
				return;
			}
			this.mSquadNameBox.ItemIndex = 0;
		}

		/// <summary>
		/// Item i names Squads[i]. Edits and removals must change both at the same index.
		/// </summary>
		private ComboBox mSquadNameBox;

		private FormationSlotUI mFormationBox;

		private MemberSlotUI[] mMemberBoxes;
	}
}
