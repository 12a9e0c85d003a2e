/*
 * Lists the military squads whose formation carries out attack orders or defends gnomes, as a tree
 * of checkboxes in a scrollable panel. Each checkbox starts checked when its squad already targets
 * the shown character. Toggling a checkbox adds that character to the squad's attack targets or
 * removes it. Moving or resizing the tree refreshes the panel that holds it.
 */
using System;
using GameLibrary;
using Game.GUI.Controls;
using EventArgs = Game.GUI.Controls.EventArgs;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
	/// <summary>
	/// Displays a character's possible attackers.
	/// </summary>
	public sealed class CharacterAttackUI : TabbedWindowPanel
	{
		/// <summary>
		/// The character that every squad checkbox adds to, or removes from, that squad's attack
		/// targets.
		/// </summary>
		private Character target;

		public CharacterAttackUI(Manager manager, Character character)
			: base(manager)
		{
			target = character;
		}

		public override void SetupPanel()
		{
			LoweredPanel panel = new LoweredPanel(Manager);

			panel.Init();
			panel.Anchor = Anchors.Left | Anchors.Top | Anchors.Right
			               | Anchors.Bottom;
			// The panel fills the client area inside its own margins, and the four-way anchor
			// keeps it stretched when the window is resized.
			panel.Left = panel.Margins.Left;
			panel.Top = panel.Margins.Top;
			panel.Width = ClientWidth - panel.Left - panel.Margins.Right;
			panel.Height = Height - panel.Top - panel.Margins.Bottom;
			panel.AutoScroll = true;
			// Only vertical scrolling is offered, because the tree is anchored to the panel's
			// width.
			panel.HorizontalScrollBarEnabled = false;
			Add(panel);

			CheckBoxTree tree = new CheckBoxTree(Manager);
			tree.Top = tree.Margins.Top;
			tree.Left = tree.Margins.Left;
			tree.Width = panel.ClientWidth - tree.Left - tree.Margins.Right;
			tree.Text = "Metal Sword Squads";
			tree.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;

			foreach(Squad squad in GnomanEmpire.Instance.Fortress.Military.Squads)
			{
				// Squads without a formation are skipped, and so are squads whose formation
				// neither carries out attack orders nor defends gnomes.
				if(squad.Formation != null)
				{
					if(squad.Formation.CarryOutAttackOrders
						|| squad.Formation.DefendGnomes)
						tree.AddChild(GenerateCheckBox(squad));
				}
			}

			// Called once, after every squad checkbox has been added, so the tree is evaluated
			// over the full set of children.
			tree.EvaluateState();
			panel.Add(tree);
			// Refreshes the panel whenever the tree changes size or position.
			AddResizeEvent(panel, tree);
		}

		public override void OnActivate()
		{

		}

		private CheckBox GenerateCheckBox(Squad squad)
		{
			CheckBox checkbox = new CheckBox(Manager);

			checkbox.Init();
			checkbox.Text = squad.Name;
			checkbox.Margins = new Margins(2);
			checkbox.Width = Width - ClientMargins.Horizontal;
			// The initial state comes from the squad, so reopening the panel shows the current
			// targets.
			checkbox.Checked = squad.IsAttackTarget(target);
			checkbox.Tag = squad;
			checkbox.CheckedChanged
				+= delegate(object sender, EventArgs e) {
					// The squad is read back from Tag rather than from the captured parameter.
					Squad s2 = checkbox.Tag as Squad;

					// Branches on the checkbox's current state, so checking adds the target and
					// unchecking removes it.
					if(checkbox.Checked)
						s2.AddAttackTarget(target);
					else
						s2.RemoveAttackTarget(target);
				};
			return checkbox;
		}

		private void AddResizeEvent(Control cntr, Control ctrl)
		{
			ctrl.Resize += delegate(object sender, ResizeEventArgs e) {
				cntr.Refresh();
			};
			ctrl.Move += delegate(object sender, MoveEventArgs e) {
				cntr.Refresh();
			};
		}
	}
}
