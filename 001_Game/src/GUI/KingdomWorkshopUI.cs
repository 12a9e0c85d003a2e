using Game.GUI.Controls;
using System;
using System.Collections.Generic;

namespace Game.GUI 
{
    /// <summary>
    /// Tab panel listing the fortress's workshops, filtered by a type combo box. The combo box
    /// items and workshopTypes share indexes, so entry i of one always describes entry i of the
    /// other.
    /// </summary>
    public sealed class KingdomWorkshopUI : TabbedWindowPanel 
    {
        // Holds a list of identifiers for the workshops. The first identifier is always 
        // KingdomUI.ALL meaning "all workshops". After that, one identifier is listed
        // for each type of workshop.
        List<string> workshopTypes;

        // Holds a list of buttons for the right panel. These are the workshops shown in the
        // list and can be clicked on to drill down into a single workshop.
        List<Button> workshopButtons;

        // Holds a reference to the drop-down list that allows the user to select which types
        // of workshop are shown.
        ComboBox workshops;

        /// <summary>
        /// Create a new, empty KingdomWorkshopUI
        /// </summary>
        /// <param name="manager">the GUI manager</param>
        public KingdomWorkshopUI(Controls.Manager manager) : base(manager) 
        {
        }

        /// <summary>
        /// Sets up all the panels in the inherited window.
        /// </summary>
        public override void SetupPanel() 
        {
            // Get a reference to the fortress
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            Map map = GnomanEmpire.Instance.Map;

            // Discover all the workshops in the fortress
            List<Workshop> workshopAll = fortress.Workshops;

            // We will bundle the workshops by type of workshop, so create a 
            // dictionary and a list for the combo box
            SortedDictionary<string, List<Workshop>> immobileTypes = new SortedDictionary<string,List<Workshop>>();
            workshopTypes = new List<string>();

            // Don't forget to add an option to view every workshop
            workshopTypes.Add(KingdomUI.ALL);

            // Now, sort the workshops by type and also record the types for the drop-down list
            foreach (Workshop workshop in workshopAll) 
            {
                // Is the type already recorded? if so, bundle the workshop with the type
                List<Workshop> typeList;
                // WorkshopID is the grouping key. Only the first workshop of a type reaches the
                // code below, so each type lands once in workshopTypes even when several workshops
                // share it.
                if (immobileTypes.TryGetValue(workshop.WorkshopID, out typeList)) 
                {
                    typeList.Add(workshop);
                    continue;
                }

                // Otherwise, the workshop is the first of its type, create a new list for the type
                typeList = new List<Workshop>();
                typeList.Add(workshop);

                // Record the list in the dictionary
                immobileTypes.Add(workshop.WorkshopID, typeList);

                // And make sure we record the new type for the drop-down list
                workshopTypes.Add(workshop.WorkshopID);
            }

            // Create and set up the drop-down list of workshop types
            workshops = new ComboBox(Manager);
            workshops.Init();
            workshops.Margins = new Margins(4, -2, 4, 4);
            workshops.Top = workshops.Margins.Top;
            workshops.Left = workshops.Margins.Left;
            workshops.Width = 184;
            Add(workshops);

            // Fill the drop-down list with the workshop types and their counts
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // Items are added in workshopTypes order, which keeps combo box index i pointing at
            // workshopTypes[i] for the selection handler.
            foreach (string workshopType in workshopTypes)
            {
                if (workshopType == KingdomUI.ALL)
                {
                    workshops.Items.Add(String.Format("All ({0})", workshopAll.Count));
                }
                else
                {
                    // immobileTypes holds every non-ALL entry of workshopTypes, so this lookup
                    // cannot miss. Each count is the size of that type's list, e.g. three forges
                    // show as "Name (3)".
                    workshops.Items.Add(String.Format("{0} ({1})", gameDefs.WorkshopDef(workshopType).Name, immobileTypes[workshopType].Count));
                }
            }

            // Create the left panel, using a lowered panel
            LoweredPanel left = new LoweredPanel(Manager);
            left.Init();
            left.Anchor = Controls.Anchors.Top | Controls.Anchors.Left | Controls.Anchors.Bottom;
            // Stacks the left panel under the combo box, with both margins between them.
            left.Top = workshops.Top + workshops.Height + workshops.Margins.Bottom + left.Margins.Top;
            left.Left = left.Margins.Left;
            left.Width = 200;
            // Fills the rest of the client height, less the bottom margin.
            left.Height = ClientHeight - left.Top - left.Margins.Bottom;
            left.Passive = false;
            left.CanFocus = false;
            Add(left);

            // Create a label in the panel for the count of idle workshops
            Label entitiesLabel = new Label(Manager);
            entitiesLabel.Init();
            entitiesLabel.Margins = new Margins(1, 1, 1, 4);
            // Placeholder text; the selection handler overwrites it with the idle count once an
            // item is chosen.
            entitiesLabel.Text = String.Format("Workers: {0}", 0000);
            entitiesLabel.Left = entitiesLabel.Margins.Left;
            entitiesLabel.Top = entitiesLabel.Margins.Top;
            entitiesLabel.Width = left.ClientWidth - entitiesLabel.Margins.Horizontal;
            left.Add(entitiesLabel);

            // Create a label in the panel for the count of cluttered workshops
            Label cluttersLabel = new Label(Manager);
            cluttersLabel.Init();
            cluttersLabel.Margins = new Margins(1, 1, 1, 4);
            // Placeholder; the selection handler replaces it with "Cluttered: n".
            cluttersLabel.Text = "Factions: " + 0;
            cluttersLabel.Left = entitiesLabel.Margins.Left;
            cluttersLabel.Top = entitiesLabel.Top + entitiesLabel.Height + entitiesLabel.Margins.Bottom + cluttersLabel.Margins.Top;
            cluttersLabel.Width = left.ClientWidth - cluttersLabel.Margins.Horizontal;
            left.Add(cluttersLabel);

            // Create the middle panel, using a lowered panel
            LoweredPanel middle = new LoweredPanel(Manager);
            middle.Init();
            middle.Anchor = Controls.Anchors.Top | Controls.Anchors.Left | Controls.Anchors.Right | Controls.Anchors.Bottom;
            middle.Top = workshops.Top;
            // Puts the middle panel to the right of the combo box, level with its top. The combo
            // box is 184 wide, so the middle panel's left edge is 188 plus the right and left
            // margins.
            middle.Left = workshops.Left + workshops.Width + workshops.Margins.Right + middle.Margins.Left;
            middle.Width = ClientWidth - middle.Left - middle.Margins.Right;
            middle.Height = Height - middle.Top - middle.Margins.Bottom;
            middle.AutoScroll = true;
            middle.HorizontalScrollBarEnabled = false;
            middle.VerticalScrollBarShow = true;
            middle.Passive = false;
            middle.CanFocus = false;
            middle.ScrollTo(0, 0);
            Add(middle);

            // Create the list of buttons for the middle panel, matching whatever the combo box
            // shows.
            workshopButtons = new List<Button>();

            // Connect method ItemIndexChanged as an event callback for the 'workshops' combo box
            workshops.ItemIndexChanged += delegate(object sender, Controls.EventArgs e) 
            {
                // Nothing is selected, so there is nothing to show
                if (workshops.ItemIndex == ListBox.InvalidIndex) 
                {
                    // An index of -1 would throw when used to index workshopTypes below.
                    return;
                }

                // Get the workshop type the user chooses based on the combo box's item index.
                string workshopTypeSelect = workshopTypes[workshops.ItemIndex];

                // Buttons from the previous selection are dropped first, so switching filters
                // never stacks a second list under the first.
                foreach (Button button in workshopButtons) 
                {
                    button.Dispose();
                    middle.Remove(button);
                }
                workshopButtons.Clear();

                // Now we know the workshop type by index, look up the 
                // list of workshops of that type.
                List<Workshop> workshopSelectedList = workshopAll;
                if (workshopTypeSelect != KingdomUI.ALL) 
                {
                    // ALL reuses the full fortress list; any other entry uses its type's bucket.
                    workshopSelectedList = immobileTypes[workshopTypeSelect];
                }

                // This variable keeps track of the number of idle workshops.
                var entitiesOK = 0;

                // This variable keeps track of the number of cluttered workshops.
                var cluttersBad = 0;

                // This variable keeps track of the Y location of where to add the
                // next button on the middle panel, in local space
                int workshopY = 6;

                // Now, create controls for each workshop
                foreach (Workshop workshop in workshopSelectedList) 
                {
                    // Create an anonymous delegate for this workshop so we can
                    // show the details of this workshop when the button
                    // is clicked.
                    Controls.EventHandler workshopClick = delegate(object button, Controls.EventArgs argv) 
                    {
                        ((Workshop)((Button)button).Tag).ShowDetailsUI();
                    };

                    // Get a text description of the workshop based on its state.
                    String description = workshop.Name();
                    // Cluttered takes precedence, so a cluttered workshop is never also counted as
                    // idle. Each workshop adds to at most one of the two counts.
                    if (workshop.IsCluttered())
                    {
                        // if the workshop is cluttered increase the number.
                        cluttersBad += 1;
                        description += " [Cluttered]";
                    }
                    else if (workshop.IsIdle())
                    {
                        // if the workshop is idle increase the number.
                        entitiesOK += 1;
                        description += " [Idle]";
                    }

                    // Create a new button for the middle panel representing this workshop
                    Button workshopButton = new Button(Manager);
                    workshopButton.Init();
                    workshopButton.Margins = new Margins(2, 2, 2, 2);
                    workshopButton.Anchor = Controls.Anchors.Top | Controls.Anchors.Left | Controls.Anchors.Right;
                    workshopButton.Text = description;
                    workshopButton.Width = middle.ClientWidth - workshopButton.Margins.Horizontal;
                    workshopButton.Height = 24;
                    workshopButton.Left = workshopButton.Margins.Left;
                    // The click handler reads the workshop back from Tag, so one delegate shape
                    // can serve every button.
                    workshopButton.Tag = workshop;
                    workshopButton.Click += workshopClick;

                    // Position this button in the panel and move the next button farther
                    // down the panel
                    workshopY += workshopButton.Margins.Top;
                    // The Y position advances by margin top + 24 + margin bottom for each button.
                    // With margins of 2 and a start of 6, buttons sit at 8, 36, 64, and so on.
                    workshopButton.Top = workshopY;
                    workshopY += (workshopButton.Height + workshopButton.Margins.Bottom);

                    // Add the button to the panel
                    middle.Add(workshopButton);

                    // Record it for destruction later.
                    workshopButtons.Add(workshopButton);
                }

                // Update the label for the count of idle workshops
                entitiesLabel.Text = String.Format("Workers: {0}", entitiesOK);

                // Update the label for the count of cluttered workshops
                cluttersLabel.Text = String.Format("Cluttered: {0}", cluttersBad);
            };

            // Setting index 0 (ALL) after the handler is attached fills the list on first setup.
            // If it ran before the handler was wired, the panel would start empty.
            workshops.ItemIndex = 0;
        }

        /// <summary>
        /// Called when the UI is made active. This assumes it was added to the GUI
        /// Manager and then hidden.
        /// 
        /// Use this to reset the selection to the first combo box item.
        /// </summary>
        public override void OnActivate() {
            base.OnActivate();
            // Rebuilds the list on each activation, so workshops added or changed since the last
            // view are shown. This assumes SetupPanel has already run, since workshops must not be
            // null.
            workshops.ItemIndex = 0;
        }
    }
}
