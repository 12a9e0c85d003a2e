/*
 * Builds the guard-station tab, where the player renames a guard station and assigns squads to its
 * three slots (positions 0, 1 and 2), plus a button that moves the camera to the station. Editing
 * the name writes it to the station and to the owning window's title. Each slot's combo box lists
 * an unassigned entry at index 0 and then the fortress squads in list order. Choosing index 0
 * unassigns the slot, and index n assigns squad n-1. Layout flows downward through a running top
 * value that each row advances.
 */
using Game.GUI.Controls;
using System.Runtime.CompilerServices;
namespace Game.GUI
{
	public sealed class GuardStationOverviewUI : TabbedWindowPanel
	{
		private GuardStation station;
		/// <summary>
		/// Owning window, kept so a rename can retitle it; cleared on dispose.
		/// </summary>
		private GuardStationUI window;
		public GuardStationOverviewUI(Manager manager, GuardStation station, GuardStationUI window) : base(manager)
		{
			this.station = station;
			this.window = window;
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				this.window = null;
			}
		}
		public override void SetupPanel()
		{
			Manager manager = GnomanEmpire.Instance.GuiManager.Manager;
			TextBox nameField = new TextBox(manager);
			nameField.Init();
			nameField.Text = this.station.Name;
			nameField.Top = nameField.Margins.Top;
			nameField.Left = nameField.Margins.Left;
			// Stretches the field to the panel's right margin, and the right anchor keeps it
			// stretched when the window resizes.
			nameField.Width = base.ClientWidth - nameField.Left - nameField.Margins.Right;
			nameField.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
			// Every text change renames the station right away and mirrors the new name into the
			// window title.
			nameField.TextChanged += delegate(object sender, EventArgs e)
			{
				this.station.Name = nameField.Text;
				this.window.Text = this.station.Name;
			};
			this.Add(nameField);
			Label squadLabel = new Label(manager);
			squadLabel.Init();
			squadLabel.Text = "#SQUADS_HEADER#";
			squadLabel.Margins = new Margins(4, 8, 0, 4);
			squadLabel.Left = squadLabel.Margins.Left;
			squadLabel.Top = nameField.Top + nameField.Height + nameField.Margins.Bottom + squadLabel.Margins.Top;
			squadLabel.Width = 200;
			this.Add(squadLabel);
			Label positionLabel = new Label(manager);
			positionLabel.Init();
			positionLabel.Text = "#POSTIONS_HEADER#";
			positionLabel.Margins = new Margins(0, 8, 0, 4);
			// Puts the second header to the right of the first: with left 4, width 200, right
			// margin 8 and its own left margin 0, it starts at x = 212.
			positionLabel.Left = squadLabel.Left + squadLabel.Width + squadLabel.Margins.Right + positionLabel.Margins.Left;
			positionLabel.Top = squadLabel.Top;
			positionLabel.Width = 200;
			this.Add(positionLabel);
			// Running vertical cursor below the headers; each pair call advances it by reference,
			// so the rows stack and the View button lands under the last one.
			int top = positionLabel.Top + positionLabel.Height + positionLabel.Margins.Bottom;
			this.CreateLabelSquadComboboxPair(0, ref top);
			this.CreateLabelSquadComboboxPair(1, ref top);
			this.CreateLabelSquadComboboxPair(2, ref top);
			Button button = new Button(base.Manager);
			button.Init();
			button.Margins = new Margins(4);
			button.Left = button.Margins.Left;
			button.Top = top + 8 + button.Margins.Top;
			button.Text = "#VIEW#";
			button.Width = 96;
			button.Click += new EventHandler(this.ViewClick);
			this.Add(button);
		}
		/// <summary>
		/// The position value picks both the label text and the station slot that this combo box
		/// edits.
		/// </summary>
		private void CreateLabelSquadComboboxPair(int position, ref int top)
		{
			Label label = new Label(base.Manager);
			label.Init();
			switch (position)
			{
			case 0:
				label.Text = "#FGR#";
				break;
			case 1:
				label.Text = "#ESR#";
				break;
			case 2:
				label.Text = "#BGR#";
				break;
			}
			top += label.Margins.Top;
			label.Margins = new Margins(4, 4, 8, 4);
			label.Left = label.Margins.Left;
			label.Top = top;
			label.Width = 128;
			this.Add(label);
			// Moves the cursor past the label row; the combo box shares that row, so it adds no
			// height of its own.
			top += label.Height + label.Margins.Bottom;
			ComboBox cb = new ComboBox(base.Manager);
			cb.Init();
			cb.ReadOnly = true;
			cb.Margins = new Margins(4, 4, 8, 4);
			cb.Top = label.Top;
			cb.Left = label.Left + label.Width + label.Margins.Right + cb.Margins.Left;
			cb.Width = base.ClientWidth - cb.Left - cb.Margins.Right;
			cb.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
			// Items are offset by one for the unassigned entry. With squads A and B and B assigned
			// to this slot, index ends at 2 and itemIndex is 2. If no squad matches, itemIndex
			// stays 0 and the slot shows as unassigned.
			int index = 0;
			int itemIndex = 0;
			cb.Items.Add("#SQUAD_UNASSIGNED#");
			foreach (Squad squad in GnomanEmpire.Instance.Fortress.Military.Squads)
			{
				cb.Items.Add(squad.Name);
				index++;
				if (squad == this.station.GetAssignedSquad(position))
				{
					itemIndex = index;
				}
			}
			cb.ItemIndex = itemIndex;
			cb.ItemIndexChanged += delegate(object sender, EventArgs e)
			{
				// A cleared selection changes nothing.
				if (cb.ItemIndex == ListBox.InvalidIndex)
				{
					return;
				}
				if (cb.ItemIndex == 0)
				{
					this.station.UnassignSquad(position);
				}
				else
				{
					// Subtracts one to skip the unassigned entry; the squad list is read again at
					// selection time.
					this.station.AssignSquad(GnomanEmpire.Instance.Fortress.Military.Squads[cb.ItemIndex - 1], position);
				}
			};
			this.Add(cb);
		}
		private void ViewClick(object sender, EventArgs e)
		{
			// Centres the camera on the station's centre position.
			GnomanEmpire.Instance.Camera.MoveTo(this.station.CenterPosition(), true);
		}
	}
}
