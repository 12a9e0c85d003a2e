/*
 * Builds the overview tab of a training grounds window: a name box, two column headings, one squad
 * picker per training kind, a combat-log checkbox and a button that moves the camera. SetupPanel
 * lays the controls out top to bottom, passing a running top offset by ref through
 * AddSquadComboBox so each picker row stacks below the one before. Edits in the name box, checkbox
 * and pickers write straight back to the training grounds or its station, and a rename also
 * retitles the owning window. In each picker, item 0 means no squad and item n maps to the
 * fortress squad at n - 1.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;
using GameLibrary;
#endregion

namespace Game.GUI
{
    public sealed class TrainingGroundsOverviewUI : TabbedWindowPanel
    {
        TrainingGrounds m_trainingGrounds;
        /// <summary>
        /// Owning window, kept so a rename can update its title; cleared on disposal.
        /// </summary>
        TrainingGroundsUI m_TrainingGroundsWindow;
        const int kStandardControlWidth = 150;

        public TrainingGroundsOverviewUI(Controls.Manager manager,  TrainingGrounds trainingGrounds, TrainingGroundsUI window) 
            :   base(manager)
        {
            m_trainingGrounds = trainingGrounds;
            m_TrainingGroundsWindow = window;
        }

        /// <summary>
        /// Lets the base dispose its controls first, then drops the window reference so this panel
        /// no longer holds the owning window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                m_TrainingGroundsWindow = null;
            }
        }

        public override void SetupPanel()
        {
            Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

            Controls.TextBox nameTextBox = new Controls.TextBox(manager);
            nameTextBox.Init();
            // The name is the station's, which the save keeps; renaming also retitles the window.
            nameTextBox.Text = m_trainingGrounds.Station.Name;
            nameTextBox.Top = nameTextBox.Margins.Top;
            nameTextBox.Left = nameTextBox.Margins.Left;
            // Fills the client width between the box's own left and right margins, and the
            // three-way anchor keeps it tied to both sides.
            nameTextBox.Width = ClientWidth - nameTextBox.Left - nameTextBox.Margins.Right;
            nameTextBox.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            // Runs on every text change, so the station name and the window title follow each edit
            // rather than waiting for confirmation.
            nameTextBox.TextChanged += delegate(object sender, Controls.EventArgs evt)
            {
                m_trainingGrounds.Station.Name = nameTextBox.Text;
                m_TrainingGroundsWindow.Text = m_trainingGrounds.Station.Name;
            };
            Add(nameTextBox);

            Controls.Label swordsLabel = new Controls.Label(manager);
            swordsLabel.Init();
            swordsLabel.Text = TextLibrary.TrainingGroundsSwords;
            swordsLabel.Margins = new Margins(3, 6, 3, 6);
            swordsLabel.Left = swordsLabel.Margins.Left;
            // Stacks the heading below the name box: its top plus its height, its bottom margin,
            // then this label's own top margin.
            swordsLabel.Top = nameTextBox.Top + nameTextBox.Height + nameTextBox.Margins.Bottom + swordsLabel.Margins.Top;
            swordsLabel.Width = 85;
            Add(swordsLabel);

            Controls.Label shieldsLabel = new Controls.Label(manager);
            shieldsLabel.Init();
            shieldsLabel.Text = TextLibrary.TrainingGroundsShields;
            shieldsLabel.Margins = new Margins(3, 12, 3, 0);
            // Places the second heading to the right of the first on the same row: swords left +
            // 85 width + swords right margin + shields left margin.
            shieldsLabel.Left = swordsLabel.Left + swordsLabel.Width + swordsLabel.Margins.Right + shieldsLabel.Margins.Left;
            shieldsLabel.Top = swordsLabel.Top;
            shieldsLabel.Width = 85;
            Add(shieldsLabel);

            // Running offset just below the heading row; each AddSquadComboBox call moves it down
            // by one row.
            int top = shieldsLabel.Top + shieldsLabel.Height + shieldsLabel.Margins.Bottom;
            // The call order fixes the on-screen order of the three picker rows.
            AddSquadComboBox((int)TrainingGrounds.Weapons.Melee,   ref top);
            AddSquadComboBox((int)TrainingGrounds.Weapons.Shields, ref top);
            AddSquadComboBox((int)TrainingGrounds.Weapons.Archery, ref top);

            Controls.CheckBox logCombatCheckbox = new Controls.CheckBox(Manager);
            logCombatCheckbox.Init();
            logCombatCheckbox.Left = logCombatCheckbox.Margins.Left;
            logCombatCheckbox.Top = top + logCombatCheckbox.Margins.Top;
            logCombatCheckbox.Text = TextLibrary.TrainingGroundsLogCombat;
            logCombatCheckbox.Width = kStandardControlWidth;
            logCombatCheckbox.Checked = m_trainingGrounds.Station.LogCombat;
            logCombatCheckbox.CheckedChanged += delegate(object sender, Controls.EventArgs evt)
            {
                m_trainingGrounds.Station.LogCombat = logCombatCheckbox.Checked;
            };
            Add(logCombatCheckbox);

            Controls.Button goToButton = new Controls.Button(Manager);
            goToButton.Init();
            goToButton.Margins = new Margins(3);
            goToButton.Left = goToButton.Margins.Left;
            // Doubling the checkbox height leaves a blank gap of one checkbox height between it
            // and the button.
            goToButton.Top = logCombatCheckbox.Top + logCombatCheckbox.Height * 2 + logCombatCheckbox.Margins.Bottom + goToButton.Margins.Top;
            goToButton.Text = TextLibrary.ControlGoTo;
            goToButton.Width = kStandardControlWidth;
            goToButton.Click += new Controls.EventHandler(HandleGoToButtonPressed);
            Add(goToButton);
        }

        /// <summary>
        /// Adds one row: a label naming the training kind and, beside it, a read-only combo box of
        /// squads. The row starts at top and top is advanced past the label, so the next call lands
        /// below. The combo sits on the label's row, so its own height does not move top.
        /// </summary>
        private void AddSquadComboBox(int weapon, ref int top)
        {
            Controls.Label squadLabel = new Controls.Label(Manager);
            squadLabel.Init();

            switch (weapon)
            {
                case (int)TrainingGrounds.Weapons.Melee:
                    squadLabel.Text = TextLibrary.TrainingGroundsSwingers;
                    break;
                case (int)TrainingGrounds.Weapons.Shields:
                    squadLabel.Text = TextLibrary.TrainingGroundsDeflectors;
                    break;
                case (int)TrainingGrounds.Weapons.Archery:
                    squadLabel.Text = TextLibrary.TrainingGroundsTargetPractice;
                    break;
            }
            // Reads the label's default top margin, since Margins is replaced on the next line.
            top += squadLabel.Margins.Top;
            squadLabel.Margins = new Margins(3, 6, 3, 6);
            squadLabel.Left = squadLabel.Margins.Left;
            squadLabel.Top = top;
            squadLabel.Width = 170;
            Add(squadLabel);

            top += squadLabel.Height + squadLabel.Margins.Bottom;

            Controls.ComboBox squadComboBox = new Controls.ComboBox(Manager);
            squadComboBox.Init();
            squadComboBox.ReadOnly = true;
            squadComboBox.Margins = new Margins(3, 6, 3, 12);
            squadComboBox.Top = squadLabel.Top;
            // Starts the combo just right of the 170-wide label, separated by the label's right
            // margin and the combo's left margin.
            squadComboBox.Left = squadLabel.Left + squadLabel.Width + squadLabel.Margins.Right + squadComboBox.Margins.Left;
            squadComboBox.Width = ClientWidth - squadComboBox.Left - squadComboBox.Margins.Right;
            squadComboBox.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;

            // index counts squads added so far, matching their item position; selected stays 0
            // (unassigned) when no squad matches.
            int index = 0;
            int selected = 0;

            squadComboBox.Items.Add(TextLibrary.SquadUnassigned);
            foreach (Squad squad in GnomanEmpire.Instance.Fortress.Military.Squads)
            {
                squadComboBox.Items.Add(squad.Name);
                ++index;

                // Example: squads A, B, C with B assigned gives items Unassigned, A, B, C and
                // selected = 2.
                if (squad == m_trainingGrounds.GetAssignedSquad(weapon))
                {
                    selected = index;
                }
            }

            squadComboBox.ItemIndex = selected;
            squadComboBox.ItemIndexChanged += delegate(object sender, Controls.EventArgs evt)
            {
                // Ignores a change to the kInvalidSquad index, leaving the assignment untouched.
                if (squadComboBox.ItemIndex == TrainingGrounds.kInvalidSquad)
                {
                    return;
                }

                if (squadComboBox.ItemIndex == 0)
                {
                    m_trainingGrounds.UnassignSquad(weapon);
                }
                else
                {
                    // Subtracting one undoes the unassigned item at position 0: item 2 picks
                    // Squads[1]. This holds only while the squad list keeps the order it had when
                    // the items were filled.
                    m_trainingGrounds.AssignSquad(GnomanEmpire.Instance.Fortress.Military.Squads[squadComboBox.ItemIndex - 1], weapon);
                }
            };
            Add(squadComboBox);
        }

        private void HandleGoToButtonPressed(object obj, Controls.EventArgs evt)
        {
            // Centres nothing else; only the camera moves, to the training grounds' stored
            // position.
            GnomanEmpire.Instance.Camera.MoveTo(m_trainingGrounds.Position);
        }
    }
}
