/*
 * Shows the fortress's pastures grouped by the animal ID they hold. SetupPanel groups the pastures
 * and builds a combo box, a totals panel and a scrolling button panel. The combo box is filled in
 * the same order as animalIDs, so a selected index maps straight to an ID. Its change handler
 * rebuilds one button per matching pasture and recomputes the capacity and gender totals.
 * OnActivate selects the first entry again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GameLibrary;
using Game.GUI;
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class KingdomPastureUI : TabbedWindowPanel
	{
		public KingdomPastureUI(Manager manager) : base(manager)
		{
		}

		public override void SetupPanel()
		{
			this.animalIDs = null;
			List<Pasture> pastures = GnomanEmpire.Instance.Fortress.PastureManager.Pastures;
			// The sorted dictionary is only used for lookups; the order shown in the combo box
			// comes from animalIDs, which follows the pasture list.
			SortedDictionary<string, List<Pasture>> pasturesByType = new SortedDictionary<string, List<Pasture>>();
			this.animalIDs = new List<string>();
			// Index 0 stands for every pasture, so the real IDs start at index 1.
			this.animalIDs.Add("All Animals");
			foreach (Pasture pasture in pastures)
			{
				List<Pasture> typePastures;
				if (pasturesByType.TryGetValue(pasture.AnimalID, out typePastures))
				{
					typePastures.Add(pasture);
				}
				else
				{
					typePastures = new List<Pasture>();
					typePastures.Add(pasture);
					pasturesByType[pasture.AnimalID] = typePastures;
					// Each distinct ID is appended once, when first seen; pastures holding Cow,
					// Sheep, Cow give animalIDs = [All Animals, Cow, Sheep].
					this.animalIDs.Add(pasture.AnimalID);
				}
			}
			this.animalTypeComboBox = new ComboBox(this.Manager);
			this.animalTypeComboBox.Init();
			this.animalTypeComboBox.Margins = new Margins(4);
            animalTypeComboBox.Top = animalTypeComboBox.Margins.Top;
            animalTypeComboBox.Left = animalTypeComboBox.Margins.Left;
			this.animalTypeComboBox.Width = 200;
			this.Add(this.animalTypeComboBox);
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
			// Items must be added in animalIDs order, because the change handler uses ItemIndex to
			// index animalIDs. "Prisoner" gets a fixed label, and other IDs are named through
			// RaceDef, e.g. two Cow pastures give "<race name>s (2)".
			foreach (string animalID in this.animalIDs)
			{
				if (animalID == "All Animals")
				{
					this.animalTypeComboBox.Items.Add(string.Format("{0} pastures", pastures.Count));
				}
				else if (animalID == "Prisoner")
				{
					this.animalTypeComboBox.Items.Add(string.Format("Prisoners({0})", pasturesByType[animalID].Count));
				}
				else
				{
					this.animalTypeComboBox.Items.Add(string.Format("{0}s ({1})", defs.RaceDef(animalID).Name, pasturesByType[animalID].Count));
				}
			}
			LoweredPanel lowered = new Game.GUI.LoweredPanel(this.Manager);
			lowered.Init();
			lowered.Anchor = Anchors.All;
            // Stacked under the combo box, with both controls' margins between them.
            lowered.Top = this.animalTypeComboBox.Top + this.animalTypeComboBox.Height + this.animalTypeComboBox.Margins.Bottom + lowered.Margins.Top;
            lowered.Left = lowered.Margins.Left;
			lowered.Width = 250;
            lowered.Height = this.ClientHeight - lowered.Top - lowered.Margins.Bottom;
			lowered.Passive = false;
			lowered.CanFocus = false;
			this.Add(lowered);
			Label capacityText = new Label(this.Manager);
			capacityText.Init();
			capacityText.Margins = new Margins(4);
			// Placeholder zeros, replaced once a selection runs the change handler.
			capacityText.Text = string.Format("Capacity: {0}/{1}", 0, 0);
            capacityText.Left = capacityText.Margins.Left;
            capacityText.Top = capacityText.Margins.Top;
            capacityText.Width = lowered.ClientWidth - capacityText.Margins.Horizontal;
			lowered.Add(capacityText);
			Label propMaleText = new Label(this.Manager);
			propMaleText.Init();
			propMaleText.Margins = new Margins(4);
			propMaleText.Text = string.Format("Males: {0}", 0);
            propMaleText.Left = propMaleText.Margins.Left;
            propMaleText.Top = capacityText.Top + capacityText.Height + capacityText.Margins.Bottom + propMaleText.Margins.Top;
            propMaleText.Width = lowered.ClientWidth - propMaleText.Margins.Horizontal;
			lowered.Add(propMaleText);
			Label propFemaleText = new Label(this.Manager);
			propFemaleText.Init();
			propFemaleText.Margins = new Margins(4);
			propFemaleText.Text = string.Format("Females: {0}", 0);
            propFemaleText.Left = propFemaleText.Margins.Left;
            propFemaleText.Top = propMaleText.Top + propMaleText.Height + propMaleText.Margins.Bottom + propFemaleText.Margins.Top;
            propFemaleText.Width = lowered.ClientWidth - capacityText.Margins.Horizontal;
			lowered.Add(propFemaleText);
			LoweredPanel animalOptions = new LoweredPanel(this.Manager);
			animalOptions.Init();
			animalOptions.Anchor = Anchors.All;
			animalOptions.Top = this.animalTypeComboBox.Top;
            // Placed to the right of the combo box, sharing its top edge.
            animalOptions.Left = this.animalTypeComboBox.Left + this.animalTypeComboBox.Width + this.animalTypeComboBox.Margins.Right + animalOptions.Margins.Left;
            animalOptions.Width = this.ClientWidth - animalOptions.Left - animalOptions.Margins.Right;
            animalOptions.Height = this.Height - animalOptions.Top - animalOptions.Margins.Bottom;
			animalOptions.AutoScroll = true;
			animalOptions.HorizontalScrollBarEnabled = false;
			animalOptions.VerticalScrollBarShow = false;
			animalOptions.Passive = false;
			animalOptions.CanFocus = false;
			animalOptions.ScrollTo(0, 0);
			this.Add(animalOptions);
			this.pastureButtons = new List<Button>();
			// The handler captures the local lists and labels built above, so it works on the
			// grouping made when SetupPanel last ran.
			this.animalTypeComboBox.ItemIndexChanged += delegate(object sender, EventArgs e)
			{
				// With no selection there is nothing to show, so the current buttons and totals
				// are left as they are.
				if (this.animalTypeComboBox.ItemIndex == ListBox.InvalidIndex)
				{
					return;
				}
				string animalID = this.animalIDs[this.animalTypeComboBox.ItemIndex];
				// Buttons from the previous selection are disposed and removed before the new set
				// is built, so they don't pile up.
				foreach (Button button in this.pastureButtons)
				{
					button.Dispose();
					animalOptions.Remove(button);
				}
				this.pastureButtons.Clear();
				List<Pasture> pasturesOfType = pastures;
				if (animalID != "All Animals")
				{
					pasturesOfType = pasturesByType[animalID];
				}
				// Each button adds its top margin, takes curY as Top, then adds its height and
				// bottom margin. With 4-pixel margins and height 25, the buttons sit at Top 8, 41,
				// 74.
				int curY = 4;
				int totalPastured = 0;
				int totalCapacity = 0;
				int totalMales = 0;
				int totalFemales = 0;
				foreach (Pasture pasture in pasturesOfType)
				{
					totalPastured += pasture.PasturedAnimals.Count;
					totalCapacity += pasture.MaxCapacity();
					// Animals whose gender is neither male nor female still count toward the
					// pastured total but toward neither gender total.
					foreach (Character pastured in pasture.PasturedAnimals)
					{
						if (pastured.History.Gender == GenderType.Male)
						{
							totalMales++;
						}
						else if (pastured.History.Gender == GenderType.Female)
						{
							totalFemales++;
						}
					}
					Button pastureButton = new Button(Manager);
					pastureButton.Init();
					pastureButton.Margins = new Margins(4);
					pastureButton.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
					pastureButton.Text = pasture.Name;
					pastureButton.Width = animalOptions.ClientWidth - pastureButton.Margins.Horizontal;
					pastureButton.Height = 25;
					pastureButton.Left = pastureButton.Margins.Left;
					// The pasture is kept in Tag so the click handler can open that pasture's own
					// UI.
					pastureButton.Tag = pasture;
					pastureButton.Click += delegate(object _sender, EventArgs _e)
					{
						((Pasture)pastureButton.Tag).ShowUI();
					};
					curY += pastureButton.Margins.Top;
					pastureButton.Top = curY;
					curY += pastureButton.Height + pastureButton.Margins.Bottom;
					animalOptions.Add(pastureButton);
					this.pastureButtons.Add(pastureButton);
				}
				capacityText.Text = string.Format("Capacity: {0}/{1}", totalPastured, totalCapacity);
				propMaleText.Text = string.Format("Males: {0}", totalMales);
				propFemaleText.Text = string.Format("Females: {0}", totalFemales);
			};
			// Selects the all-pastures entry so the panel opens listing every pasture.
			this.animalTypeComboBox.ItemIndex = 0;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Each activation goes back to the all-pastures view.
			animalTypeComboBox.ItemIndex = 0;
		}

		/// <summary>
		/// Kept parallel to the combo box items: entry i is the ID for item i.
		/// </summary>
		private List<string> animalIDs;
		private ComboBox animalTypeComboBox;
		private List<Button> pastureButtons;
	}
}
