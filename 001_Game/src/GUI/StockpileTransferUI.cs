namespace Game.GUI
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Game.GUI.Controls;

	using Microsoft.Xna.Framework;

	using EventArgs = Game.GUI.Controls.EventArgs;

	/// <summary>This user interface is used to view and change a stockpile's input and output relationship</summary>
	public sealed class StockpileTransferUI : TabbedWindowPanel
	{
		#region Constructors

		public StockpileTransferUI(Manager manager, Stockpile stockpile)
			: base(manager)
		{
			this.stockpile = stockpile;
		}

		#endregion

		#region Methods

		public override void SetupPanel()
		{
			Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

			// Get our stockpile data
			int stockpilesCount = GnomanEmpire.Instance.Fortress.StockManager.Stockpiles.Count;

			// Setup our input controls
			Label inputLabel = new Label(Manager);
			inputLabel.Init();
			inputLabel.Margins = new Margins(A.ConstantPool.GetInt32(38824), A.ConstantPool.GetInt32(38828), A.ConstantPool.GetInt32(38832), A.ConstantPool.GetInt32(38836));
			inputLabel.Left = inputLabel.Margins.Left;
			inputLabel.Top = inputLabel.Margins.Top;
			inputLabel.Width = A.ConstantPool.GetInt32(38840);
			inputLabel.Text = "Input:";
			this.Add(inputLabel);

			this.inputCombobox = new ComboBox(Manager);
			this.inputCombobox.Init();
			this.inputCombobox.Left = this.inputCombobox.Margins.Left;
			this.inputCombobox.Top = inputLabel.Top + inputLabel.Height + inputLabel.Margins.Bottom + this.inputCombobox.Margins.Top;
			this.inputCombobox.ReadOnly = A.ConstantPool.GetInt32(38844) != 0;
			this.inputCombobox.Width = A.ConstantPool.GetInt32(38848);
			this.inputCombobox.ToolTip.Text = "Used to import any items from a different stockpile into this one.";
			// The visible item count grows with the number of stockpiles but is clamped between
			// the two archive limits.
			this.inputCombobox.MaxItems = Math.Min(Math.Max(A.ConstantPool.GetInt32(38852), stockpilesCount), A.ConstantPool.GetInt32(38856));
			this.Add(this.inputCombobox);

			// Setup our output controls
			Label outputLabel = new Label(Manager);
			outputLabel.Init();
			outputLabel.Margins = new Margins(A.ConstantPool.GetInt32(38860), A.ConstantPool.GetInt32(38864), A.ConstantPool.GetInt32(38868), A.ConstantPool.GetInt32(38872));
			outputLabel.Left = outputLabel.Margins.Left;
			outputLabel.Top = this.inputCombobox.Top + this.inputCombobox.Height + this.inputCombobox.Margins.Bottom + outputLabel.Margins.Top;
			outputLabel.Width = A.ConstantPool.GetInt32(38876);
			outputLabel.Text = "Output:";
			this.Add(outputLabel);

			this.outputCombobox = new ComboBox(Manager);
			this.outputCombobox.Init();
			this.outputCombobox.Left = this.outputCombobox.Margins.Left;
			this.outputCombobox.Top = outputLabel.Top + outputLabel.Height + outputLabel.Margins.Bottom + this.outputCombobox.Margins.Top;
			this.outputCombobox.Width = A.ConstantPool.GetInt32(38880);
			this.outputCombobox.ToolTip.Text = "Used to export items that are stored in this stockpile when they have sufficient room in the output stockpile";
			this.outputCombobox.MaxItems = Math.Min(Math.Max(A.ConstantPool.GetInt32(38884), stockpilesCount), A.ConstantPool.GetInt32(38888));
			this.Add(this.outputCombobox);

			// Fill the comboboxes with the other stockpiles
			this.PopulateComboBoxes();

			// Register combobox events
			this.inputCombobox.ItemIndexChanged += this.InputCombobox_IndexChanged;
			// Handlers are attached only after the lists are filled, so setting the initial
			// selection does not write back to the stockpile.
			this.outputCombobox.ItemIndexChanged += this.OutputCombobox_IndexChanged;

			// Set up a stockpile reserve list label
			Label reserveLabel = new Label(Manager);
			reserveLabel.Init();
			reserveLabel.Margins = new Margins(A.ConstantPool.GetInt32(38892), A.ConstantPool.GetInt32(38896), A.ConstantPool.GetInt32(38900), A.ConstantPool.GetInt32(38904));
			// The reserve column starts to the right of the comboboxes so the two columns do not
			// overlap.
			reserveLabel.Left = this.inputCombobox.Left + this.inputCombobox.Width + this.inputCombobox.Margins.Right + inputLabel.Margins.Left;
			reserveLabel.Top = inputLabel.Margins.Top;
			reserveLabel.Width = A.ConstantPool.GetInt32(38908);
			reserveLabel.Text = "Reserve Stockpiles:";
			this.Add(reserveLabel);

			/* Set up our reserve list. This is a scroller that has buttons for each reserved stockpile. 
			 * These buttons open that stockpile's UI when pressed. */
			this.reserveListScroller = new LoweredPanel(Manager);
			this.reserveListScroller.Init();
			this.reserveListScroller.Anchor = (Anchors)A.ConstantPool.GetInt32(38912);
			this.reserveListScroller.Left = this.inputCombobox.Left + this.inputCombobox.Width + this.inputCombobox.Margins.Right + this.reserveListScroller.Margins.Left;
			this.reserveListScroller.Top = reserveLabel.Top + reserveLabel.Height + reserveLabel.Margins.Bottom + this.reserveListScroller.Margins.Top;
			// The scroller fills the rest of the client area to the right and below.
			this.reserveListScroller.Width = this.ClientWidth - this.reserveListScroller.Left - this.reserveListScroller.Margins.Right;
			this.reserveListScroller.Height = this.ClientHeight - this.reserveListScroller.Top - this.reserveListScroller.Margins.Bottom;
			this.reserveListScroller.AutoScroll = A.ConstantPool.GetInt32(38916) != 0;
			this.reserveListScroller.HorizontalScrollBarEnabled = A.ConstantPool.GetInt32(38920) != 0;
			this.reserveListScroller.VerticalScrollBarShow = A.ConstantPool.GetInt32(38924) != 0;
			this.reserveListScroller.ScrollTo(A.ConstantPool.GetInt32(38928), A.ConstantPool.GetInt32(38932));
			this.Add(this.reserveListScroller);

			// Fill this with buttons for our own stockpile's reserves
			this.reserveButtons = new List<Button>();
			// The button list must exist before filling, since the fill loop first walks it to
			// clear old buttons.
			this.FillReserveList();
		}

		/// <summary>This method calculates our reserve list and adds buttons for each stockpile in that list.</summary>
		private void FillReserveList()
		{
			// Clear existing reservations
			foreach (Button button in this.reserveButtons)
			{
				// Old buttons are disposed and removed before rebuilding, so repeated calls do not
				// stack duplicate buttons in the scroller.
				button.Dispose();
				this.reserveListScroller.Remove(button);
			}
			this.reserveButtons.Clear();

			// Run through our stockpile's reserve list
			int currentY = A.ConstantPool.GetInt32(38936);
			foreach (Stockpile reservePile in this.stockpile.ReservePiles)
			{
				// Create a button for this stockpile
				Button newButton = new Button(Manager);
				newButton.Init();
				newButton.Margins = new Margins(A.ConstantPool.GetInt32(38940), A.ConstantPool.GetInt32(38944), A.ConstantPool.GetInt32(38948), A.ConstantPool.GetInt32(38952));
				newButton.Text = reservePile.Name;
				newButton.Width = this.reserveListScroller.ClientWidth - newButton.Margins.Horizontal;
				newButton.Height = A.ConstantPool.GetInt32(38956);
				newButton.Left = newButton.Margins.Left;
				newButton.Anchor = (Anchors)A.ConstantPool.GetInt32(38960);
				newButton.Tag = reservePile;
				// The stockpile is read back from the button's tag, so each button opens the pile
				// it was built for.
				newButton.Click += (object sender, EventArgs e) =>
				{
					// Open the reserving stockpile's UI
					Stockpile reserveStockpile = newButton.Tag as Stockpile;
					reserveStockpile.ShowUI();
				};
				// Buttons are stacked by running Y: top margin, then button height plus bottom
				// margin before the next one.
				currentY += newButton.Margins.Top;
				newButton.Top = currentY;
				currentY += newButton.Height + newButton.Margins.Bottom;
				this.reserveListScroller.Add(newButton);

				// Add this to our button list
				this.reserveButtons.Add(newButton);
			}
		}

		/// <summary>This method sets up our combobox items for transfers</summary>
		private void PopulateComboBoxes()
		{
			// Create our dictionary
			this.comboNumIDMapping = new Dictionary<int, uint>();

			// Set up our comboboxes
			this.inputCombobox.Items.Add("None");
			// "None" sits at index zero in both lists, so every stockpile index is offset by one
			// from the start of the mapping.
			this.outputCombobox.Items.Add("None");
			if (this.stockpile.InputPile == null)
			{
				this.inputCombobox.ItemIndex = A.ConstantPool.GetInt32(38964);
			}
			if (this.stockpile.OutputPile == null)
			{
				this.outputCombobox.ItemIndex = A.ConstantPool.GetInt32(38968);
			}

			// Create a list of stockpiles in alphabetic order
			Dictionary<uint, Stockpile> stockpiles = GnomanEmpire.Instance.Fortress.StockManager.Stockpiles;
			// Sorted by name so both lists read alphabetically; the dictionary's own order is not
			// relied on.
			IOrderedEnumerable<KeyValuePair<uint, Stockpile>> orderedStockpiles = stockpiles.OrderBy(pair => pair.Value.Name);

			// Go through each stockpile and create items for it
			foreach (KeyValuePair<uint, Stockpile> kvp in orderedStockpiles)
			{
				// Skip our stockpile
				if (kvp.Value == this.stockpile)
				{
					continue;
				}

				// Grab our combo item
				this.comboNumIDMapping.Add(this.inputCombobox.Items.Count, kvp.Value.ID);
				this.inputCombobox.Items.Add(kvp.Value.Name);
				this.outputCombobox.Items.Add(kvp.Value.Name);

				// Check if this stockpile is our input pile
				if (this.stockpile.InputPile == kvp.Value)
				{
					// The index is taken after the name was added, so it is derived from the
					// current item count; with "None" and two names added the count is three.
					this.inputCombobox.ItemIndex = ((this.inputCombobox.Items.Count) - A.ConstantPool.GetInt32(38972));
				}

				// Check if this stockpile is our output pile
				if (this.stockpile.OutputPile == kvp.Value)
				{
					// The input combobox count is used here too, which works only because both
					// lists are filled in step.
					this.outputCombobox.ItemIndex = ((this.inputCombobox.Items.Count) - A.ConstantPool.GetInt32(38976));
				}
			}
		}

		/// <summary>This method is called when the GUI is activated</summary>
		public override void OnActivate()
		{
			base.OnActivate();
			// The reserve list is rebuilt on each activation, since reservations can change while
			// the window is not active.
			this.FillReserveList();
		}

		/// <summary>This method is called when our input combobox changes</summary>
		private void InputCombobox_IndexChanged(object sender, EventArgs e)
		{
			// Index zero ("None") and anything outside the mapping clear the input pile; mapped
			// indexes run from one up to the mapping's count.
			if ((this.inputCombobox.ItemIndex > A.ConstantPool.GetInt32(38980)) && (this.inputCombobox.ItemIndex <= this.comboNumIDMapping.Count))
			{
				Stockpile changedStockpile = GnomanEmpire.Instance.Fortress.StockManager.Stockpile(this.comboNumIDMapping[this.inputCombobox.ItemIndex]);
				this.stockpile.InputPile = changedStockpile;
			}
			else
			{
				this.stockpile.InputPile = null;
			}
		}

		/// <summary>This method is called when our output combobox changes</summary>
		private void OutputCombobox_IndexChanged(object sender, EventArgs e)
		{
			// Same range rule as the input handler: zero or an unmapped index clears the output
			// pile.
			if ((this.outputCombobox.ItemIndex > A.ConstantPool.GetInt32(38984)) && (this.outputCombobox.ItemIndex <= this.comboNumIDMapping.Count))
			{
				Stockpile changedStockpile = GnomanEmpire.Instance.Fortress.StockManager.Stockpile(this.comboNumIDMapping[this.outputCombobox.ItemIndex]);
				this.stockpile.OutputPile = changedStockpile;
			}
			else
			{
				this.stockpile.OutputPile = null;
			}
		}

		#endregion

		#region Fields

		private Stockpile stockpile;
		private Dictionary<int, uint> comboNumIDMapping;
		private ComboBox inputCombobox;
		private ComboBox outputCombobox;
		private LoweredPanel reserveListScroller;
		private List<Button> reserveButtons;

		#endregion
	}
}
