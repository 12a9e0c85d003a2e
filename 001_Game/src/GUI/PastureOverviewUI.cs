/*
 * Builds one tab of a pasture's window. It holds a name box, livestock and food combo boxes, a
 * panel of derived figures, and controls for priority, suspension and male and female slot limits.
 * Each control writes its edits straight back to the Pasture. Controls are placed one after
 * another, with each Top or Left taken from an earlier control, so SetupPanel has to create them
 * in the order shown. The animal combo drives most refreshes: its first handler changes the
 * pasture's AnimalID and rebuilds the food list, and later handlers reread capacity, size and slot
 * limits from the changed pasture. UpdateFoodMaterial refills the food combo and _foodMaterials
 * together so that a combo index always maps to a material key.
 */
using System.Collections.Generic;
using Game.GUI.Controls;
using Game;
using GameLibrary;


namespace Game.GUI
{
	/// <summary>
	/// Tab panel bound to one Pasture and to the PastureUI hosting it. The combo boxes and both
	/// lists stay null until SetupPanel has run, so no handler or UpdateFoodMaterial call can come
	/// earlier.
	/// </summary>
	public sealed class PastureOverviewUI : TabbedWindowPanel
	{
		private Pasture _pasture;
		private ComboBox _animalID;
		/// <summary>
		/// Runs parallel to _animalID.Items: the race key at each index, holding livestock races
		/// only.
		/// </summary>
		private List<string> _animalIDs;
		private ComboBox _foodMaterial;
		/// <summary>
		/// Runs parallel to _foodMaterial.Items. When a food item is set, entry 0 is
		/// Map.MatStone, the stock's wildcard, for the "any material" row.
		/// </summary>
		private List<string> _foodMaterials;
		/// <summary>
		/// Host window whose title follows the pasture's name.
		/// </summary>
		private PastureUI _window;

		public PastureOverviewUI(Manager manager, Pasture pasture, PastureUI window)
			: base(manager)
		{
			_pasture = pasture;
			_window = window;
		}

		/// <summary>
		/// After base disposal, an explicit dispose drops the host window reference; the Pasture
		/// reference is kept.
		/// </summary>
		protected override void Dispose(bool disposing)
		{	
					
			base.Dispose(disposing);

			if (disposing)
			{		       			
				_window = null;
			}			
		}

		public override void SetupPanel()
		{
			Manager manager = GnomanEmpire.Instance.GuiManager.Manager;		

			// Name
			TextBox name = new TextBox(manager);
			name.Init();
			name.Text = _pasture.Name;
			name.Top = name.Margins.Top;
			name.Left = name.Margins.Left;
			// Each text change renames the pasture and retitles the host window, so the two never
			// drift apart.
			name.TextChanged += (obj, e) =>
			{
				_pasture.Name = name.Text;
				_window.Text = _pasture.Name;
			};			
			Add(name);

			// Type
			Label typeLabel = new Label(manager);
			typeLabel.Init();
			typeLabel.Text = LocalizationManager.GetString("PastureTypeLabel");
			typeLabel.Alignment = Alignment.MiddleLeft;
			// Places the label to the right of the name box, with a gap of the box's right margin
			// plus the label's left margin; later rows use the same pattern.
			typeLabel.Left = name.Left + name.Width + name.Margins.Right + typeLabel.Margins.Left;
			typeLabel.Top = typeLabel.Margins.Top;
			typeLabel.Width = LocalizationManager.GetControlWidth("PastureTypeLabel");
			Add(typeLabel);			

			// Animal ID
			_animalID = new ComboBox(manager);
			_animalID.Init();
			_animalID.ReadOnly = true;
			_animalID.Margins = new Margins(1, 0, 1, 0);			
			_animalID.Top = typeLabel.Top;
			_animalID.Left = typeLabel.Left + typeLabel.Width + typeLabel.Margins.Right + _animalID.Margins.Left;
			// Stretches the combo from its left edge to the panel's right client edge, less its
			// margin.
			_animalID.Width = ClientWidth - _animalID.Left - _animalID.Margins.Right;

			// Food
			Label foodLabel = new Label(Manager);
			foodLabel.Init();
			foodLabel.Text = LocalizationManager.GetString("PastureFoodLabel");
			foodLabel.Alignment = Alignment.MiddleLeft;
			foodLabel.Width = LocalizationManager.GetControlWidth("PastureFoodLabel");
			foodLabel.Top = typeLabel.Top + typeLabel.Height + typeLabel.Margins.Bottom + foodLabel.Margins.Top;
			foodLabel.Left = typeLabel.Left;
			Add(foodLabel);

			// Food material
			_foodMaterial = new ComboBox(Manager);
			_foodMaterial.Init();
			_foodMaterial.ReadOnly = true;
			_foodMaterial.Margins = new Margins(1, 0, 1, 0);
			_foodMaterial.Top = foodLabel.Top;
			_foodMaterial.Left = _animalID.Left;
			_foodMaterial.Width = _animalID.Width;
			_foodMaterial.ReadOnly = true;

			// Get valid food items
			_foodMaterials = new List<string>();
			// Fills the list before the ItemIndexChanged handler below is attached, so the initial
			// selection cannot reach SetFoodMaterial through it.
			UpdateFoodMaterial();
			
			_foodMaterial.ItemIndexChanged += (obj, e) =>
			  {			  	
				// Writes back only when a row is selected, a food item is set (the list is
				// non-empty) and the index lies within _foodMaterials; otherwise the pasture keeps
				// its material.
				if (_foodMaterial.ItemIndex != ListBox.InvalidIndex)
				{
					if (_foodMaterials.Count > 0)
					{
						if (_foodMaterial.ItemIndex < _foodMaterials.Count)
						{
							_pasture.SetFoodMaterial(_foodMaterials[_foodMaterial.ItemIndex]);			
						}
					}
				}
			  };
			Add(_foodMaterial);

			// Select raceID
			var gameDefs = GnomanEmpire.Instance.GameDefs;
			_animalIDs = new List<string>();
							
			// Both lists are appended in the same step, so index i in each refers to the same
			// race, in the order RaceDefs enumerates.
			foreach (KeyValuePair<string, RaceDef> kvp in gameDefs.RaceDefs)
			{
				if(kvp.Value.Livestock)
				{
					// Each row shows the race name followed by that race's FoodCount.
					_animalID.Items.Add(string.Format("{0} ({1})", kvp.Value.Name, FoodCount(kvp.Key)));
					_animalIDs.Add(kvp.Key);
					if (kvp.Key == _pasture.AnimalID)
					{
						// Preselects the pasture's current animal before the change handler
						// exists. If AnimalID is not a livestock race, no row is selected.
						_animalID.ItemIndex = _animalID.Items.Count - 1;
					}
				}
			}

			// This is the first of the _animalID handlers, and C# invokes handlers in subscription
			// order. So AnimalID and the food list are updated before the label and slot handlers
			// below read the pasture.
			_animalID.ItemIndexChanged += (obj, e) =>
			{
				if (_animalIDs.Count > 0)
				{
					_pasture.AnimalID = _animalIDs[_animalID.ItemIndex];
					UpdateFoodMaterial();
				}
			};
			
			Add(_animalID);			

			// Middle panel
			LoweredPanel middlePanel = new LoweredPanel(Manager);
			middlePanel.Init();
			middlePanel.Left = _foodMaterial.Left;
			// The panel fills the remaining area below the food combo, out to the client's right
			// and bottom edges.
			middlePanel.Top = _foodMaterial.Top + _foodMaterial.Height + _foodMaterial.Margins.Bottom + middlePanel.Margins.Top;
			middlePanel.Width = ClientWidth - middlePanel.Left - middlePanel.Margins.Right;			
			middlePanel.Height = ClientHeight - middlePanel.Top - middlePanel.Margins.Bottom; 
			Add(middlePanel);
		
			// Animal
			Label pasturedAnimals = new Label(Manager);
			pasturedAnimals.Init();
			pasturedAnimals.Top = pasturedAnimals.Margins.Top;
			pasturedAnimals.Left = pasturedAnimals.Margins.Left;
			pasturedAnimals.Width = middlePanel.ClientWidth - pasturedAnimals.Left - pasturedAnimals.Margins.Right;
			pasturedAnimals.Height = GuiData.ControlHeight;
			// Shows the pastured animal count against MaxCapacity; the handler below recomputes it
			// after each animal change.
			pasturedAnimals.Text = string.Format(LocalizationManager.GetString("PasturedAnimalsLabel"), _pasture.PasturedAnimals.Count, _pasture.MaxCapacity());

			_animalID.ItemIndexChanged += (obj, e) =>
			{
				pasturedAnimals.Text = string.Format(LocalizationManager.GetString("PasturedAnimalsLabel"), _pasture.PasturedAnimals.Count, _pasture.MaxCapacity()); 
			};
			middlePanel.Add(pasturedAnimals);
			
			// Total size
			Label totalSpaceLabel = new Label(Manager);
			totalSpaceLabel.Init();
			totalSpaceLabel.Top = pasturedAnimals.Top + pasturedAnimals.Height + pasturedAnimals.Margins.Bottom + totalSpaceLabel.Margins.Top;
			totalSpaceLabel.Left = totalSpaceLabel.Margins.Left;
			totalSpaceLabel.Width = middlePanel.ClientWidth - totalSpaceLabel.Left - totalSpaceLabel.Margins.Right;
			totalSpaceLabel.Height = GuiData.ControlHeight;
			totalSpaceLabel.Text = string.Format(LocalizationManager.GetString("PastureTotalSpace"), _pasture.TotalSpace);			
			middlePanel.Add(totalSpaceLabel);

			// Animal size
			Label animalSizeLabel = new Label(Manager);
			animalSizeLabel.Init();
			animalSizeLabel.Top = totalSpaceLabel.Top + totalSpaceLabel.Height + totalSpaceLabel.Margins.Bottom + animalSizeLabel.Margins.Top;
			animalSizeLabel.Left = animalSizeLabel.Margins.Left;
			animalSizeLabel.Width = middlePanel.ClientWidth - animalSizeLabel.Left - animalSizeLabel.Margins.Right; 
			animalSizeLabel.Height = GuiData.ControlHeight;
			animalSizeLabel.Text = string.Format(LocalizationManager.GetString("PastureAnimalSize"), _pasture.AnimalSize());

			_animalID.ItemIndexChanged += (obj, e) =>
			{
				// Rereads AnimalSize after the first handler has already applied the new AnimalID.
				animalSizeLabel.Text = string.Format(LocalizationManager.GetString("PastureAnimalSize"), _pasture.AnimalSize()); 
			};
			middlePanel.Add(animalSizeLabel);


			// Max food            
			Label maxFoodLabel = new Label(Manager);
			maxFoodLabel.Init();
			maxFoodLabel.Top = animalSizeLabel.Top + animalSizeLabel.Height + animalSizeLabel.Margins.Bottom + maxFoodLabel.Margins.Top;
			maxFoodLabel.Left = maxFoodLabel.Margins.Left;
			maxFoodLabel.Width = middlePanel.ClientWidth - maxFoodLabel.Left - maxFoodLabel.Margins.Right;
			maxFoodLabel.Height = GuiData.ControlHeight; 
			maxFoodLabel.Text = string.Format(LocalizationManager.GetString("PastureMaxFood"), _pasture.TotalFood());

			// Subscribed after the write-back handler, so TotalFood is read once SetFoodMaterial
			// has run.
			_foodMaterial.ItemIndexChanged += (obj, e) =>
			{				
				maxFoodLabel.Text = string.Format(LocalizationManager.GetString("PastureMaxFood"), _pasture.TotalFood()); 
			};			
			middlePanel.Add(maxFoodLabel);

			// Integer priority from 0 to 12 in steps of 1, with the spin direction reversed; it
			// starts a left-hand column below the food label's row.
			var priority = new SpinBox(Manager, SpinBoxMode.Integer);
			priority.Init();
			priority.Top = foodLabel.Top + foodLabel.Height + foodLabel.Margins.Bottom + priority.Margins.Top;
			priority.Left = priority.Margins.Left;
			priority.Width = GuiData.SpinBoxHeight;
			priority.Step = 1;
			priority.Minimum = 0;
			priority.Maximum = 12;
			priority.Rounding = 0;
			priority.ReverseDirection = true;
			priority.Value = _pasture.Priority;			
			priority.ValueChanged += (obj, e) =>
			  {			
				// SpinBox holds a floating value; with Rounding 0 and Step 1 the cast yields the
				// whole number shown.
				_pasture.Priority = (int)priority.Value;	
			  };
			Add(priority);

			Label priorityLabel = new Label(Manager);
			priorityLabel.Init();
			priorityLabel.Left = priority.Left + priority.Width + priority.Margins.Right + priorityLabel.Margins.Left;
			priorityLabel.Top = priority.Top;
			priorityLabel.Width = GuiData.StandardWidth - priorityLabel.Left;
			priorityLabel.Text = LocalizationManager.GetString("PastureAnimalPriorityLabel");
			Add(priorityLabel);

			// Suspend
			var suspend = new CheckBox(Manager);
			suspend.Init();
			suspend.Left = suspend.Margins.Left;
			suspend.Top = priority.Top + priority.Height + priority.Margins.Bottom + suspend.Margins.Top;
			suspend.Width = GuiData.RadioButtonWidth;
			suspend.Text = LocalizationManager.GetString("Suspend");
			suspend.Checked = _pasture.Suspended;			
			suspend.CheckedChanged += (obj, e) =>
			  {			
				_pasture.Suspended = suspend.Checked;
			  };
			Add(suspend);

			// Max males
			var maleSlots = new SpinBox(Manager, SpinBoxMode.Integer);
			maleSlots.Init();
			// Doubling the checkbox height leaves one blank row above the slot controls.
			maleSlots.Top = suspend.Top + (suspend.Height * 2) + suspend.Margins.Bottom + maleSlots.Margins.Top;
			maleSlots.Left = maleSlots.Margins.Left;	
			maleSlots.Width = GuiData.SpinBoxHeight;
			maleSlots.Step = 1;
			// Caps male slots at the pasture's capacity at setup time; the animal handler below
			// re-caps it.
			maleSlots.Maximum = _pasture.MaxCapacity();
			maleSlots.Rounding = 0;
			maleSlots.Value = _pasture.MaxMales;
			maleSlots.ValueChanged += (obj, e) =>
			{
				_pasture.MaxMales = (int)maleSlots.Value;
			};
			Add(maleSlots);

			Label maleLabel = new Label(Manager);
			maleLabel.Init();
			maleLabel.Left = maleSlots.Left + maleSlots.Width + maleSlots.Margins.Right + maleLabel.Margins.Left;
			maleLabel.Top = maleSlots.Top;
			maleLabel.Width = GuiData.StandardWidth - maleLabel.Left;
			maleLabel.Text = LocalizationManager.GetString("MaleSlots");
			Add(maleLabel);


			// Max females
			var femaleSlots = new SpinBox(Manager, SpinBoxMode.Integer);
			femaleSlots.Init();
			femaleSlots.Top = maleLabel.Top + maleLabel.Height + maleLabel.Margins.Bottom + femaleSlots.Margins.Top;
			femaleSlots.Left = femaleSlots.Margins.Left;
			femaleSlots.Width = GuiData.SpinBoxHeight;
			femaleSlots.Step = 1;
			femaleSlots.Maximum = _pasture.MaxCapacity();
			femaleSlots.Rounding = 0;
			femaleSlots.Value = _pasture.MaxFemales;
			femaleSlots.ValueChanged += (obj, e) =>
			{
				_pasture.MaxFemales= (int)femaleSlots.Value;
			};
			Add(femaleSlots);

			Label femaleLabel = new Label(Manager);
			femaleLabel.Init();
			femaleLabel.Left = femaleSlots.Left + femaleSlots.Width + femaleSlots.Margins.Right + femaleLabel.Margins.Left;
			femaleLabel.Top = femaleSlots.Top;
			femaleLabel.Width = GuiData.StandardWidth - femaleLabel.Left;
			femaleLabel.Text = LocalizationManager.GetString("FemaleSlots");
			Add(femaleLabel);


			// Update the slots if we add more animals
			_animalID.ItemIndexChanged += (obj, e) =>
			{
				// Runs last of the animal handlers. It re-caps both spin boxes to the new
				// MaxCapacity and then reloads their values from the pasture.
				maleSlots.Maximum = _pasture.MaxCapacity();
				maleSlots.Value = _pasture.MaxMales;
				femaleSlots.Maximum = _pasture.MaxCapacity();
				femaleSlots.Value = _pasture.MaxFemales;
			};

			Button centerOn = new Button(Manager);
			centerOn.Init();
			centerOn.Margins = new Margins(1, 0, 1, 0);
			centerOn.Left = centerOn.Margins.Left;
			// Doubling the label height leaves one blank row above the button.
			centerOn.Top = femaleLabel.Top + femaleLabel.Height * 2 + femaleLabel.Margins.Bottom + centerOn.Margins.Top;
			centerOn.Text = LocalizationManager.GetString("jumptopasture");
			centerOn.Width = GuiData.StandardWidth;
			centerOn.Click += (obj, e) =>
			  {
			  	GnomanEmpire.Instance.Camera.MoveTo(_pasture.CenterPosition(), GnomanEmpire.Instance.Settings.ScrollSmoothly); // Snap if no smoothing, jarring otherwise
			  };			
			Add(centerOn);				
		}

		/// <summary>
		/// Walks the neutral faction's members and adds 100 for each member of the given race whose
		/// Pasture is null. For example, three members of the race with one in a pasture give 200.
		/// </summary>
		int FoodCount(string raceID)
		{
			int count = 0;
	
			var faction = GnomanEmpire.Instance.World.AIDirector.NeutralFaction;
			foreach (KeyValuePair<uint, Character> character in faction.Members)
			{
				if(character.Value.RaceID == raceID)
				{
					if (character.Value.Pasture == null) // Uncaged
						count += 100;
				}
			}
			return count;
		}

		/// <summary>
		/// Clears both lists and then, only if the pasture has a food item, adds the "any" row and
		/// one row per material in stock. With ITEMID_NONE both stay empty, and the food handler's
		/// Count guard then blocks any write-back.
		/// </summary>
		void UpdateFoodMaterial()
		{
			_foodMaterials.Clear();
			_foodMaterial.Items.Clear();
			
			if (_pasture.FoodItemID != ItemDef.ITEMID_NONE)
			{
				// Items of this food item in stock, grouped by material key.
				var items = GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(_pasture.FoodItemID);
				int total = 0;
				foreach (KeyValuePair<string, List<Item>> kvp in items)
				{
					total += kvp.Value.Count;
				}
				// Row 0 means "any material" and is stored as the troughs' Map.MatStone. Its count is the total
				// across all materials of this item. For example, 4 of one material and 6 of
				// another show as 10.
				_foodMaterials.Add(Map.MatStone); //Any		
				_foodMaterial.Items.Add(string.Format(LocalizationManager.GetString("PastureFoodMaterial1"), Item.GroupName(_pasture.FoodItemID), total));			
				if (_pasture.FoodMaterial == Map.MatStone)
					_foodMaterial.ItemIndex = 0;
				
				if (items != null)
				{
					if (items.Count > 0)
					{
						foreach (KeyValuePair<string, List<Item>> kvp in items)
						{
							_foodMaterials.Add(kvp.Key);
							// Each material row shows the item's name in that material and its
							// stock count.
							_foodMaterial.Items.Add(string.Format("{0} ({1})", Item.Name(_pasture.FoodItemID, kvp.Key, null), kvp.Value.Count));						
							// Selects the row matching the pasture's stored material. A stored
							// MatStone has already selected row 0 and matches no material row
							// here.
							if (kvp.Key == _pasture.FoodMaterial)
							{
								_foodMaterial.ItemIndex = _foodMaterial.Items.Count - 1;
							}
						}
					}
				}
			}
		}		
	}
}
