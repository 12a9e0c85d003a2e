/*
 * Builds the Overview tab of a hospital window, where the player edits that hospital's name,
 * priority and suspended flag, moves the camera to it, and sees a furniture cost summary.
 * SetupPanel creates every control in one pass and places each one below the previous control
 * using that control's height and margins. Event handlers write each change straight back to the
 * hospital. A name change also retitles the owning window, which is why the panel keeps a
 * reference to it until disposal. The cost figures are computed once, during setup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class HospitalOverviewUI : TabbedWindowPanel
	{
		/// <summary>
		/// The hospital whose settings the controls read at setup and write back to through their
		/// event handlers.
		/// </summary>
		private Hospital myHospital;
		/// <summary>
		/// The owning window, whose title is kept equal to the hospital's name.
		/// </summary>
		private HospitalUI myWindow;

		public HospitalOverviewUI(Manager manager, Hospital hospital, HospitalUI window)
			: base(manager)
		{
			myHospital = hospital;
			myWindow = window;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Only the window reference is released here; the hospital reference stays set.
				myWindow = null;
			}
		}

		public override void SetupPanel()
		{
			// This manager comes from the global instance and is used for the name box and the
			// cost label; the other controls use the panel's own Manager.
			var tempManager = GnomanEmpire.Instance.GuiManager.Manager;

			var nameEdit = new TextBox(tempManager);
			nameEdit.Init();
			nameEdit.Text = myHospital.Name;
			nameEdit.Top = nameEdit.Margins.Top;
			nameEdit.Left = nameEdit.Margins.Left;
			nameEdit.Width = 100;
			// Runs on every text change, so each keystroke renames the hospital and retitles the
			// window.
			nameEdit.TextChanged += delegate
			                        {
			                        	myHospital.Name = nameEdit.Text;
			                        	myWindow.Text = myHospital.Name;
			                        };
			Add(nameEdit);

			var priorityBox = new SpinBox(Manager, SpinBoxMode.Int);
			priorityBox.Init();
			// Vertical stacking: previous top plus its height plus its bottom margin, plus this
			// control's top margin.
			priorityBox.Top = nameEdit.Top + nameEdit.Height +
			                  nameEdit.Margins.Bottom + priorityBox.Margins.Top;
			priorityBox.Left = priorityBox.Margins.Left;
			priorityBox.Width = 40;
			priorityBox.Step = 1;
			// Priority is limited to whole values from 1 to 10.
			priorityBox.Minimum = 1;
			priorityBox.Maximum = 10;
			priorityBox.Rounding = 1;
			priorityBox.ReverseDirection = false;
			priorityBox.Value = myHospital.Priority;

			// The spin box value is cast to int before it is stored on the hospital.
			priorityBox.ValueChanged += delegate { myHospital.Priority = (int)priorityBox.Value; };
			Add(priorityBox);

			var priorityLabel = new Label(Manager);
			priorityLabel.Init();
			priorityLabel.Left = priorityBox.Left + priorityBox.Width + priorityBox.Margins.Right +
			                     priorityLabel.Margins.Left;
			priorityLabel.Top = priorityBox.Top;
			// The label always ends at x = 200, whatever its left offset is.
			priorityLabel.Width = 200 - priorityLabel.Left;
			priorityLabel.Text = "Priority";
			Add(priorityLabel);

			var suspendedCheckbox = new CheckBox(Manager);
			suspendedCheckbox.Init();
			suspendedCheckbox.Left = suspendedCheckbox.Margins.Left;
			suspendedCheckbox.Top = priorityBox.Top + priorityBox.Height +
			                        priorityBox.Margins.Bottom + suspendedCheckbox.Margins.Top;
			suspendedCheckbox.Width = 180;
			suspendedCheckbox.Text = "Suspended";
			suspendedCheckbox.Checked = myHospital.Suspended;
			suspendedCheckbox.CheckedChanged += delegate { myHospital.Suspended = suspendedCheckbox.Checked; };
			Add(suspendedCheckbox);

			var focusButton = new Button(Manager);
			focusButton.Init();
			focusButton.Margins = new Margins(15);
			focusButton.Left = focusButton.Margins.Left;
			// Doubling the checkbox height leaves an extra blank gap, one checkbox tall, above the
			// button.
			focusButton.Top = suspendedCheckbox.Top + suspendedCheckbox.Height*2 +
			                suspendedCheckbox.Margins.Bottom + focusButton.Margins.Top;
			focusButton.Text = "Focus";
			focusButton.Width = 110;
			focusButton.Click += delegate { GnomanEmpire.Instance.Camera.MoveTo(myHospital.CenterPosition()); };
			Add(focusButton);

			var costPanel = new LoweredPanel(Manager);
			costPanel.Init();
			// The cost panel starts to the right of the name box and fills the rest of the client
			// area, right and down.
			costPanel.Left = nameEdit.Left + nameEdit.Width + nameEdit.Margins.Right +
			                 costPanel.Margins.Left;
			costPanel.Top = costPanel.Margins.Top;
			costPanel.Width = ClientWidth - costPanel.Left - costPanel.Margins.Right;
			costPanel.Height = ClientHeight - costPanel.Top - costPanel.Margins.Bottom;
			Add(costPanel);

			// Cost is 75 plus 25 for each claimed furniture item; for example, 3 items with 2
			// claimed gives 75 + 2*25 = 125.
			int hospitalCost = 75; //Base cost
			foreach (Construction construction in myHospital.Furniture)
			{
				if (construction.Claimed)
				{
					hospitalCost += 25;
				}
			}

			var constructionCostLabel = new Label(tempManager);
			constructionCostLabel.Init();
			// The count covers all furniture, claimed or not, and the text does not refresh when
			// the furniture changes later.
			constructionCostLabel.Text = string.Format("Furniture cost: {0} Furniture Count: {1}",
			                                           hospitalCost, myHospital.Furniture.Count);
			constructionCostLabel.Left = constructionCostLabel.Margins.Left;
			constructionCostLabel.Top = constructionCostLabel.Margins.Top;
			constructionCostLabel.Width = costPanel.ClientWidth - constructionCostLabel.Left -
			                              constructionCostLabel.Margins.Right;
			constructionCostLabel.Height = 20;
			costPanel.Add(constructionCostLabel);
		}
	}
}
