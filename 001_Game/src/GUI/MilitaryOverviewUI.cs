/*
 * Builds a window tab that shows the player's squads and the fortress's guard stations and patrol
 * routes. SetupPanel creates two count labels, a scrolling squad list that UpdateUI fills, a
 * filter combo box, and a station list panel. Choosing a combo item rebuilds the station buttons
 * through AddStationEntry, which carries the running vertical offset and the assigned-squad count
 * by ref. OnActivate reuses the controls and lists that SetupPanel creates, so SetupPanel must run
 * first; it refreshes the counts and the squad list and resets the filter to its first item.
 */
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class MilitaryOverviewUI : TabbedWindowPanel
    {

        public MilitaryOverviewUI(Manager manager) :
            base(manager) 
        {
        }

        public override void SetupPanel()
        {
            // Counts faction members whose Squad is set, for the "Soldiers" label; for example, 5
            // members with 3 in squads gives "Soldiers (3)".
            var members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
            var attackCount = 0;
            foreach (var member in members)
            {
                if (member.Value.Squad != null)
                    ++attackCount;
            }

            var militaryState = GnomanEmpire.Instance.Fortress.Military;

            this.m_squadsTitleLabel = new Label(Manager);
            this.m_squadsTitleLabel.Init();
            this.m_squadsTitleLabel.Margins = new Margins(4, 4, 4, 0);
            this.m_squadsTitleLabel.Height = 20;
            this.m_squadsTitleLabel.Text = string.Format(@"Squads ({0})", militaryState.Squads.Count);
            this.m_squadsTitleLabel.Left = this.m_squadsTitleLabel.Margins.Left;
            this.m_squadsTitleLabel.Top = this.m_squadsTitleLabel.Margins.Top;
            this.m_squadsTitleLabel.Width = 200;
            this.Add(this.m_squadsTitleLabel);
            
            this.m_enemiesTitleLabel = new Label(Manager);
            this.m_enemiesTitleLabel.Init();
            this.m_enemiesTitleLabel.Margins = new Margins(4, 4, 4, 0);
            this.m_enemiesTitleLabel.Text = string.Format(@"Soldiers ({0})", attackCount);
            // Places this label to the right of the squads label, at 4 + 200 + 4 + 4 = 212.
            this.m_enemiesTitleLabel.Left = this.m_squadsTitleLabel.Left + this.m_squadsTitleLabel.Width + this.m_squadsTitleLabel.Margins.Right + this.m_enemiesTitleLabel.Margins.Left;
            this.m_enemiesTitleLabel.Top = this.m_squadsTitleLabel.Margins.Top;
            this.m_enemiesTitleLabel.Width = 300;
            this.m_enemiesTitleLabel.Height = 20;
            this.Add(this.m_enemiesTitleLabel);

            //
            // low panel
            //
            this.m_squadsListPanel = new LoweredPanel(Manager);
            this.m_squadsListPanel.Init();
            this.m_squadsListPanel.AutoScroll = true;
            // Stacks the squad list under the title: the title's top, plus its height of 20, plus
            // its bottom margin, plus the panel's own top margin.
            this.m_squadsListPanel.Top = this.m_squadsTitleLabel.Top + this.m_squadsTitleLabel.Height + this.m_squadsTitleLabel.Margins.Bottom + this.m_squadsListPanel.Margins.Top;
            this.m_squadsListPanel.Left = this.m_squadsListPanel.Margins.Left;
            // Stretches the panel across the client area, leaving its margin on each side.
            this.m_squadsListPanel.Width = this.ClientWidth - this.m_squadsListPanel.Left - this.m_squadsListPanel.Margins.Right;
            this.m_squadsListPanel.Height = 200;
            this.Add(this.m_squadsListPanel);

            // These lists must exist before UpdateUI runs, because UpdateUI walks them to dispose
            // of the previous labels.
            this.m_squadMemberLabels = new List<Label>();
            this.m_squadTypeLabels = new List<Label>();

            this.UpdateUI();

            this.m_battlePlanComboBox = new ComboBox(Manager);
            this.m_battlePlanComboBox.Init();
            this.m_battlePlanComboBox.Margins = new Margins(4, 4, 4, 4);
            this.m_battlePlanComboBox.Left = this.m_battlePlanComboBox.Margins.Left;
            // Puts the combo box below the squad list, separated by both controls' margins.
            this.m_battlePlanComboBox.Top = this.m_battlePlanComboBox.Margins.Top + this.m_squadsListPanel.Top + this.m_squadsListPanel.Height + this.m_squadsListPanel.Margins.Bottom;
            this.m_battlePlanComboBox.Width = 300;
            this.Add(this.m_battlePlanComboBox);


            // The item order is the contract with the handler below: index 0 shows both kinds, 1
            // shows guard stations only and 2 shows patrol routes only.
            this.m_battlePlanComboBox.Items.Add(string.Format(@"All ({0})", militaryState.GuardStations.Count + militaryState.PatrolRoutes.Count));
            this.m_battlePlanComboBox.Items.Add(string.Format(@"Guard stations ({0})", militaryState.GuardStations.Count));
            this.m_battlePlanComboBox.Items.Add(string.Format(@"Patrol routes ({0})", militaryState.PatrolRoutes.Count));

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            this.m_stationsTitleLabel = new Label(Manager);
            this.m_stationsTitleLabel.Init();
            this.m_stationsTitleLabel.Margins = new Margins(4, 4, 4, 4);
            // Shows "0 / 0" until the combo handler writes the real counts.
            this.m_stationsTitleLabel.Text = string.Format(@"{0} / {0}", 0);
            this.m_stationsTitleLabel.Left = this.m_battlePlanComboBox.Left + this.m_battlePlanComboBox.Width + this.m_battlePlanComboBox.Margins.Right + this.m_stationsTitleLabel.Margins.Left;
            this.m_stationsTitleLabel.Top = this.m_battlePlanComboBox.Top;
            this.m_stationsTitleLabel.Width = 100;
            this.Add(this.m_stationsTitleLabel);

            this.m_stationListPanel = new LoweredPanel(Manager);
            this.m_stationListPanel.Init();
            this.m_stationListPanel.Top = this.m_battlePlanComboBox.Top + this.m_battlePlanComboBox.Height + this.m_battlePlanComboBox.Margins.Bottom + this.m_stationListPanel.Margins.Top;
            this.m_stationListPanel.Left = this.m_stationListPanel.Margins.Left;
            this.m_stationListPanel.Width = this.ClientWidth - this.m_stationListPanel.Left - this.m_stationListPanel.Margins.Right;
            // Gives the station list whatever height is left between its top and the bottom of the
            // window.
            this.m_stationListPanel.Height = this.Height - this.m_stationListPanel.Top - this.m_stationListPanel.Margins.Bottom;
            this.m_stationListPanel.AutoScroll = false;
            // Only horizontal scrolling is turned on for this panel, and the vertical bar is
            // hidden.
            this.m_stationListPanel.HorizontalScrollBarEnabled = true;
            this.m_stationListPanel.VerticalScrollBarShow = false;
            this.m_stationListPanel.ScrollTo(0, 0);
            this.Add(this.m_stationListPanel);

            this.m_stationButtonList = new List<Button>();

            this.m_battlePlanComboBox.ItemIndexChanged += new EventHandler(delegate(object s, EventArgs e)
            {
                // If nothing is selected, the handler returns and leaves the current buttons in
                // place.
                if (this.m_battlePlanComboBox.ItemIndex == ListBox.InvalidIndex)
                    return;

                // Disposes of the previous buttons and takes them off the panel before rebuilding;
                // without this, every change of filter would stack another set of buttons.
                foreach (Button button in this.m_stationButtonList)
                {
                    button.Dispose();
                    this.m_stationListPanel.Remove(button);
                }
                this.m_stationButtonList.Clear();

                // Both values are shared by ref with AddStationEntry: top sets where the next
                // button goes, and assignedSquads counts stations that have a squad.
                uint assignedSquads = 0;
                int top = 0;

                if (this.m_battlePlanComboBox.ItemIndex == 0 || this.m_battlePlanComboBox.ItemIndex == 1)
                {
                    foreach (GuardStation station in militaryState.GuardStations)
                    {
                        this.AddStationEntry(station, this.m_stationListPanel, ref top, ref assignedSquads);
                    }
                }

                if (this.m_battlePlanComboBox.ItemIndex == 0 || this.m_battlePlanComboBox.ItemIndex == 2)
                {
                    foreach (PatrolRoute route in militaryState.PatrolRoutes)
                    {
                        this.AddStationEntry(route, this.m_stationListPanel, ref top, ref assignedSquads);
                    }
                }

                // Shows the stations with a squad over the stations listed; for example, 2 of 5
                // listed stations with squads reads "2 / 5".
                this.m_stationsTitleLabel.Text = string.Format(@"{0} / {1}", assignedSquads, this.m_stationButtonList.Count);
            });
            // The handler is attached before this assignment, so the selection change here can
            // fill the station list for the first time.
            this.m_battlePlanComboBox.ItemIndex = 0;
        }

        public override void OnActivate()
        {
            var members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
            var attackCount = 0;
            foreach (var member in members)
            {
                if (member.Value.Squad != null)
                    ++attackCount;
            }

            var militaryState = GnomanEmpire.Instance.Fortress.Military;

            // Recomputes the same soldier and squad counts as SetupPanel, so the labels match the
            // current state each time the tab is activated.
            this.m_enemiesTitleLabel.Text = string.Format(@"Soldiers ({0})", attackCount);
            this.m_squadsTitleLabel.Text = string.Format(@"Squads ({0})", militaryState.Squads.Count);

            this.UpdateUI();

            this.m_battlePlanComboBox.ItemIndex = 0;
        }

        /// <summary>
        /// Rebuilds the squad list from scratch: it discards the old labels, then adds a name row
        /// and a status row for each squad.
        /// </summary>
        private void UpdateUI()
        {
            foreach (Label label in this.m_squadMemberLabels)
            {
                label.Dispose();
                this.m_squadsListPanel.Remove(label);
            }
            foreach (Label label in this.m_squadTypeLabels)
            {
                label.Dispose();
                this.m_squadsListPanel.Remove(label);
            }
            this.m_squadMemberLabels.Clear();
            this.m_squadTypeLabels.Clear();

            // Grows as rows are added. The first name label goes at 4 and moves top to 24; its
            // status label goes at 28 and moves top to 52, so the next squad starts at 56.
            int top = 0;

            List<Squad> squads = GnomanEmpire.Instance.Fortress.Military.Squads;
            foreach (var squad in squads)
            {
                Label label = new Label(Manager);
                label.Init();
                label.Text = squad.Name;
                label.Height = 20;
                label.Margins = new Margins(4, 2, 4, 0);
                top += label.Margins.Top;
                label.Top = top;
                top += label.Height + label.Margins.Bottom;
                label.Left = label.Margins.Left;
                label.Width = 300;
                this.m_squadsListPanel.Add(label);
                this.m_squadMemberLabels.Add(label);

                Label squadTypeLabel = new Label(Manager);
                squadTypeLabel.Init();
                squadTypeLabel.Margins = new Margins(12, 0, 4, 4);
                squadTypeLabel.Height = 20;
                squadTypeLabel.Text = this.GetSquadTypeString(squad);
                top += squadTypeLabel.Margins.Top;
                squadTypeLabel.Top = top;
                top += squadTypeLabel.Height + squadTypeLabel.Margins.Bottom;
                // The status label is lined up with the name label's left edge, so its own left
                // margin of 12 does not change where it sits.
                squadTypeLabel.Left = label.Left;
                squadTypeLabel.Width = 300;
                this.m_squadsListPanel.Add(squadTypeLabel);
                this.m_squadTypeLabels.Add(squadTypeLabel);
            }
        }

        /// <summary>
        /// Returns the first status that applies, in this order: no members, fighting, no station,
        /// guard station, patrol route, then no station again.
        /// </summary>
        private string GetSquadTypeString(Squad squad)
        {
            bool noMembers = true;
            bool fighting = false;
            foreach (Character member in squad.Members)
            {
                // Null slots are skipped, so a squad whose member entries are all null reads as
                // "No members".
                if (member == null) continue;
                noMembers = false;
                // One member with a current target is enough to mark the whole squad as fighting,
                // and that takes priority over its station.
                if (member.CurrentTarget != null)
                {
                    fighting = true;
                }
            }

            if (noMembers)
                return @"No members";
            if (fighting)
                return @"Fighting";

            if (squad.Station == null)
                return @"Assigned to no station";

            if (squad.Station is GuardStation)
                return string.Format(@"{0} (guard station)", squad.Station.Name);

            if (squad.Station is PatrolRoute)
                return string.Format(@"{0} (patrol route)", squad.Station.Name);

            // Reached when the station is some other kind of MilitaryStation.
            return @"Assigned to no station";
        }

        /// <summary>
        /// Adds one full-width button for a station at the current offset, moves the offset past
        /// it, records the button for later removal, and counts the station if a squad is assigned
        /// to it.
        /// </summary>
        private Button AddStationEntry(MilitaryStation station, Panel panel, ref int top, ref uint assignedSquads)
        {
            Button button = new Button(Manager);
            button.Init();
            button.Text = station.Name;
            button.Height = 24;
            button.Margins = new Margins(4, 2, 4, 2);
            button.Left = button.Margins.Left;
            // Makes the button as wide as the panel's client area minus its left and right
            // margins.
            button.Width = panel.ClientWidth - button.Margins.Horizontal;
            button.Tag = station;
            // The click reads the station back from Tag and opens that station's own UI.
            button.Click += new EventHandler(delegate(object s, EventArgs e)
            {
                ((MilitaryStation)button.Tag).ShowUI();
            });
            // With margins 4 and 2 and a height of 24, the first button sits at 4 and the next one
            // at 34.
            top += button.Margins.Top;
            button.Top = top;
            top += button.Height + button.Margins.Bottom;
            panel.Add(button);
            this.m_stationButtonList.Add(button);

            if (station.AssignedSquad != null)
            {
                assignedSquads += 1;
            }

            return button;
        }

        private Label m_squadsTitleLabel;
        /// <summary>
        /// Despite its name, this label shows the count of faction members who belong to a squad.
        /// </summary>
        private Label m_enemiesTitleLabel;

        private LoweredPanel m_squadsListPanel;
        /// <summary>
        /// Squad name labels currently on the squad list panel, kept so that UpdateUI can dispose
        /// of them.
        /// </summary>
        private List<Label> m_squadMemberLabels;
        /// <summary>
        /// Status labels that match the name labels one for one, also disposed of by UpdateUI.
        /// </summary>
        private List<Label> m_squadTypeLabels;

        private ComboBox m_battlePlanComboBox; // guard stations + patrol routes

        private Label m_stationsTitleLabel;

        private LoweredPanel m_stationListPanel;
        /// <summary>
        /// The buttons currently on the station panel; its Count is the right-hand number on the
        /// stations label.
        /// </summary>
        private List<Button> m_stationButtonList;
    }
}
