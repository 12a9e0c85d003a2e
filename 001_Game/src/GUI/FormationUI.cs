/*
 * Builds the panel for editing the fortress military's formations. A combo box lists formation
 * names, the add and remove buttons change the Military formation list, and a perk combo box, the
 * position slots and three check boxes edit the selected formation. The formations combo box's
 * ItemIndex is the shared state: the handlers look up Military.Formations by that index, so the
 * list items must stay in the same order as Formations. Changing the selection repopulates the
 * slots and copies the formation's perk and flags into the controls. SetupPanel and OnActivate
 * each end by selecting index 0.
 */
using System;
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class FormationUI : TabbedWindowPanel {
		private ComboBox formations;
		/// <summary>
		/// Sized to Formation.NumberOfPositions. Slot 0 sits on its own row, and the remaining
		/// slots are laid out two per row.
		/// </summary>
		private PositionSlotUI[] positionSlots;
		public FormationUI(Manager manager)
			: base(manager)
		{
		}
		public override void SetupPanel()
		{
			this.formations = new ComboBox(Manager);
			this.formations.Init();
			this.formations.ReadOnly = false;
			this.formations.Left = this.formations.Margins.Left;
			this.formations.Top = this.formations.Margins.Top;
			this.formations.Width = 127;
			// Renaming writes the typed text into both the selected Formation's Name and the
			// matching list item. It does nothing while no item is selected.
			this.formations.TextChanged += delegate
			{
				if (this.formations.ItemIndex == ListBox.InvalidIndex)
				{
					return;
				}
				Formation formation = GnomanEmpire.Instance.Fortress.Military.Formations[this.formations.ItemIndex];
				// An emptied text box renames the formation to "Formation" rather than leaving the
				// name blank.
				string value = (this.formations.Text == "") ? "Formation" : this.formations.Text;
				formation.Name = value;
				this.formations.Items[this.formations.ItemIndex] = value;
			};
			foreach (Formation formation in GnomanEmpire.Instance.Fortress.Military.Formations)
			{
				this.formations.Items.Add(formation.Name);
			}
			base.Add(this.formations);
			Button button = new Button(Manager);
			button.Init();
			button.Text = Localization.Get("FormationAdd");
			button.Left = this.formations.Left + this.formations.Width + this.formations.Margins.Right + button.Margins.Left;
			button.Top = this.formations.Top;
			button.Height = this.formations.Height;
			button.Width = 60;
			button.Click += delegate
			{
				// The list is cleared and rebuilt from Formations after the add, so list order
				// matches model order. The last entry is then selected.
				this.formations.Items.Clear();
				GnomanEmpire.Instance.Fortress.Military.AddFormation(new Formation("Formation"));
				foreach (Formation formation in GnomanEmpire.Instance.Fortress.Military.Formations)
				{
					this.formations.Items.Add(formation.Name);
				}
				this.formations.ItemIndex = this.formations.Items.Count - 1;
			};
			base.Add(button);
			Button button2 = new Button(Manager);
			button2.Init();
			button2.Text = Localization.Get("FormationRemove");
			button2.Left = button.Left + button.Width + button.Margins.Right + button2.Margins.Left;
			button2.Top = button.Top;
			button2.Height = this.formations.Height;
			button2.Width = 73;
			button2.Click += delegate
			{
				if (this.formations.ItemIndex == ListBox.InvalidIndex)
				{
					return;
				}
				// The model entry is removed before the list item at the same index, so both lists
				// stay aligned. The selection then falls back to the first item, or to
				// InvalidIndex once the list is empty.
				GnomanEmpire.Instance.Fortress.Military.RemoveFormation(this.formations.ItemIndex);
				this.formations.Items.RemoveAt(this.formations.ItemIndex);
				if (this.formations.Items.Count > 0)
				{
					this.formations.ItemIndex = 0;
					return;
				}
				this.formations.ItemIndex = ListBox.InvalidIndex;
			};
			base.Add(button2);
			Label label = new Label(Manager);
			label.Init();
			label.Left = label.Margins.Left;
			label.Top = this.formations.Top + this.formations.Height + this.formations.Margins.Bottom + label.Margins.Top;
			label.Text = Localization.Get("FormationPerk");
			label.Width = 58;
			base.Add(label);
			ComboBox cb = new ComboBox(Manager);
			cb.Init();
			cb.Left = label.Left + label.Width + label.Margins.Right + cb.Margins.Left;
			cb.Top = this.formations.Top + this.formations.Height + this.formations.Margins.Bottom + label.Margins.Top;
			cb.Width = 127;
			// Perks are listed in enum declaration order. The casts between cb.ItemIndex and
			// FormationPerk therefore rely on the enum values running 0, 1, 2 and so on in that
			// order.
			FormationPerk[] perks = (FormationPerk[])Enum.GetValues(typeof(FormationPerk));
			for (int i = 0; i < perks.Length; i++)
			{
				FormationPerk perk = perks[i];
				cb.Items.Add(new ListItem(Formation.PerkName(perk), Formation.PerkDescription(perk)));
			}
			// Captured once here and shared by every handler below.
			Military military = GnomanEmpire.Instance.Fortress.Military;
			cb.ItemIndexChanged += delegate
			{
				Formation formation = null;
				// Any selection outside the range of Formations, including InvalidIndex, leaves
				// the perk unchanged.
				if (this.formations.ItemIndex >= 0 && this.formations.ItemIndex < military.Formations.Count)
				{
					formation = military.Formations[this.formations.ItemIndex];
				}
				if (formation != null)
				{
					formation.Perk = (FormationPerk)cb.ItemIndex;
				}
			};
			base.Add(cb);
			this.positionSlots = new PositionSlotUI[Formation.NumberOfPositions];
			Label label2 = new Label(Manager);
			label2.Init();
			label2.Left = label2.Margins.Left;
			label2.Top = label.Top + label.Height + label.Margins.Bottom + label2.Margins.Top;
			label2.Text = Localization.Get("FormationPositions");
			label2.Width = 94;
			base.Add(label2);
			// Slot 0 shares the Positions label's row and is placed right of the label's width and
			// margin.
			this.positionSlots[0] = new PositionSlotUI(Manager);
			this.positionSlots[0].mPositionBox.Width = 24;
			this.positionSlots[0].mPositionBox.Left = label2.Left + label2.Width + label2.Margins.Right + this.positionSlots[0].mPositionBox.Margins.Left;
			this.positionSlots[0].mPositionBox.Top = label.Top + label.Height + label.Margins.Bottom + this.positionSlots[0].mPositionBox.Margins.Top;
			base.Add(this.positionSlots[0].mPositionBox);
			// The paired rows start just below slot 0.
			int top = this.positionSlots[0].mPositionBox.Top + this.positionSlots[0].mPositionBox.Height + this.positionSlots[0].mPositionBox.Margins.Bottom;
			// Each pass places slot j at x 32 and slot j+1 to its right, then moves top down one
			// row. With 5 slots the loop runs for j = 1 and j = 3, filling slots 1 to 4.
			for (int j = 1; j < this.positionSlots.Length; j += 2)
			{
				this.positionSlots[j] = this.CreatePositionSlot(j, 32, top);
				int next = j + 1;
				// This is the right edge of slot j plus its right margin. CreatePositionSlot then
				// adds the next box's own left margin.
				int left = this.positionSlots[j].mPositionBox.Left + this.positionSlots[j].mPositionBox.Width + this.positionSlots[j].mPositionBox.Margins.Right;
				this.positionSlots[next] = this.CreatePositionSlot(next, left, top);
				top = this.positionSlots[j].mPositionBox.Top + this.positionSlots[j].mPositionBox.Height + this.positionSlots[j].mPositionBox.Margins.Bottom;
			}
			// The check boxes stack below the last slot's box.
			Control control = this.positionSlots[this.positionSlots.Length - 1].mPositionBox;
			CheckBox checkBox = new CheckBox(Manager);
			checkBox.Init();
			checkBox.Left = checkBox.Margins.Left;
			checkBox.Top = control.Top + control.Height + control.Margins.Bottom + checkBox.Margins.Top;
			checkBox.Width = 178;
			checkBox.Text = Localization.Get("FormationAttack");
			checkBox.ToolTip.Text = Localization.Get("FormationAttackTooltip");
			// Clicking stores the check state into the selected formation's attack flag and is
			// ignored when no valid formation is selected. The two check boxes below follow the
			// same pattern for DefendGnomes and AvoidEnemies.
			checkBox.Click += delegate
			{
				Formation formation = null;
				if (this.formations.ItemIndex >= 0 && this.formations.ItemIndex < military.Formations.Count)
				{
					formation = military.Formations[this.formations.ItemIndex];
				}
				if (formation != null)
				{
					formation.CarryOutAttackOrders = checkBox.Checked;
				}
			};
			base.Add(checkBox);
			CheckBox checkBox2 = new CheckBox(Manager);
			checkBox2.Init();
			checkBox2.Left = checkBox2.Margins.Left;
			checkBox2.Top = checkBox.Top + checkBox.Height + checkBox.Margins.Bottom + checkBox2.Margins.Top;
			checkBox2.Width = 178;
			checkBox2.Text = Localization.Get("FormationDefend");
			checkBox2.ToolTip.Text = Localization.Get("FormationDefendTooltip");
			checkBox2.Click += delegate
			{
				Formation formation = null;
				if (this.formations.ItemIndex >= 0 && this.formations.ItemIndex < military.Formations.Count)
				{
					formation = military.Formations[this.formations.ItemIndex];
				}
				if (formation != null)
				{
					formation.DefendGnomes = checkBox2.Checked;
				}
			};
			base.Add(checkBox2);
			CheckBox checkBox3 = new CheckBox(Manager);
			checkBox3.Init();
			checkBox3.Left = checkBox3.Margins.Left;
			checkBox3.Top = checkBox2.Top + checkBox2.Height + checkBox2.Margins.Bottom + checkBox3.Margins.Top;
			checkBox3.Width = 178;
			checkBox3.Text = Localization.Get("FormationHunt");
			checkBox3.ToolTip.Text = Localization.Get("FormationHuntTooltip");
			checkBox3.Click += delegate
			{
				Formation formation = null;
				if (this.formations.ItemIndex >= 0 && this.formations.ItemIndex < military.Formations.Count)
				{
					formation = military.Formations[this.formations.ItemIndex];
				}
				if (formation != null)
				{
					formation.AvoidEnemies = checkBox3.Checked;
				}
			};
			base.Add(checkBox3);
			// This handler is attached last because it writes to cb and the check boxes, which
			// must already exist.
			this.formations.ItemIndexChanged += delegate
			{
				PositionSlotUI[] slots = this.positionSlots;
				for (int k = 0; k < slots.Length; k++)
				{
					// The slots are repopulated on every selection change, even when the new index
					// is not valid.
					slots[k].PopulatePositions();
				}
				if (this.formations.ItemIndex >= 0 && this.formations.ItemIndex < military.Formations.Count)
				{
					Formation formation = military.Formations[this.formations.ItemIndex];
					cb.ItemIndex = (int)formation.Perk;
					checkBox.Checked = formation.CarryOutAttackOrders;
					checkBox2.Checked = formation.DefendGnomes;
					checkBox3.Checked = formation.AvoidEnemies;
				}
			};
			// Selecting the first formation fills the perk box and check boxes with its values
			// once everything is built.
			this.formations.ItemIndex = 0;
		}
		/// <summary>
		/// Stores the new slot into positionSlots[i] itself, offsets the box by its own left and
		/// top margins, adds the box to the panel and returns the slot.
		/// </summary>
		private PositionSlotUI CreatePositionSlot(int i, int left, int top)
		{
			this.positionSlots[i] = new PositionSlotUI(Manager);
			this.positionSlots[i].mPositionBox.Left = left + this.positionSlots[i].mPositionBox.Margins.Left;
			this.positionSlots[i].mPositionBox.Top = top + this.positionSlots[i].mPositionBox.Margins.Top;
			base.Add(this.positionSlots[i].mPositionBox);
			return this.positionSlots[i];
		}
		/// <summary>
		/// Each activation refreshes every slot's positions and then reselects the first formation.
		/// </summary>
		public override void OnActivate()
		{
			PositionSlotUI[] slots = this.positionSlots;
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].PopulatePositions();
			}
			this.formations.ItemIndex = 0;
		}
	}
}
