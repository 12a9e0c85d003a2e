/*
 * Builds the Overview tab of a patrol route window: a name box, three squad-role pickers, a loop
 * toggle and a camera button. Each control's event handler writes straight into the shared
 * PatrolRoute, so edits take effect at once with no separate save step. The owning PatrolRouteUI
 * is kept so that a rename can also retitle the window. Controls are stacked top-down, and each
 * control's Top is computed from the previous control's position, height and margins, so the order
 * of steps in SetupPanel matters.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class PatrolRouteOverviewUI : TabbedWindowPanel
    {
        /// <summary>
        /// The route is shared with the caller and changed in place by the event handlers set up
        /// below.
        /// </summary>
        private PatrolRoute m_patrolRoute;

        /// <summary>
        /// Used only to retitle the window when the name changes; cleared in Dispose.
        /// </summary>
        private PatrolRouteUI m_window;

        public PatrolRouteOverviewUI(Game.GUI.Controls.Manager manager, PatrolRoute patrolRoute, PatrolRouteUI window) : base(manager)
        {
            this.m_patrolRoute = patrolRoute;
            this.m_window = window;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                this.m_window = null;
            }
        }

        public override void SetupPanel()
        {
            Game.GUI.Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;
            Game.GUI.Controls.TextBox textBox1 = new Game.GUI.Controls.TextBox(manager);
            textBox1.Init();
            textBox1.Text = this.m_patrolRoute.Name;
            textBox1.Top = textBox1.Margins.Top;
            textBox1.Left = textBox1.Margins.Left;
            // Fills the client width minus the left offset and right margin; the three-side anchor
            // then stretches it as the window is resized.
            textBox1.Width = this.ClientWidth - textBox1.Left - textBox1.Margins.Right;
            textBox1.Anchor = (Anchors.Left | Anchors.Top | Anchors.Right);
            // Each text change writes the name back to the route and mirrors it into the window
            // title.
            textBox1.TextChanged += (sender, e) =>
            {
                this.m_patrolRoute.Name = textBox1.Text;
                this.m_window.Text = this.m_patrolRoute.Name;
            };
            this.Add(textBox1);
            Game.GUI.Controls.Label label1 = new Game.GUI.Controls.Label(manager);
            label1.Init();
            label1.Text = "Route Setup";
            label1.Margins = new Game.GUI.Controls.Margins(5, 0, 1, 0);
            label1.Left = label1.Margins.Left;
            // Places the header below the text box: its top plus its height and bottom margin,
            // plus this label's top margin of 1.
            label1.Top = textBox1.Top + textBox1.Height + textBox1.Margins.Bottom + label1.Margins.Top;
            label1.Width = 130;
            this.Add(label1);
            Game.GUI.Controls.Label label2 = new Game.GUI.Controls.Label(manager);
            label2.Init();
            label2.Text = "Travel Options";
            label2.Margins = new Game.GUI.Controls.Margins(40, 0, 1, 0);
            // Puts the second header to the right of the first: with label1.Left at 5, that is 5 +
            // 130 + 0 + 40 = 175.
            label2.Left = label1.Left + label1.Width + label1.Margins.Right + label2.Margins.Left;
            label2.Top = label1.Top;
            label2.Width = 60;
            this.Add(label2);
            // top is a running cursor that each AddPatrolAssignmentDisplay call moves past its
            // row, so the loop checkbox lands below the last role row.
            int top = label2.Top + label2.Height + label2.Margins.Bottom;
            this.AddPatrolAssignmentDisplay(0, ref top);
            this.AddPatrolAssignmentDisplay(1, ref top);
            this.AddPatrolAssignmentDisplay(2, ref top);

            Game.GUI.Controls.CheckBox checkBox1 = new Game.GUI.Controls.CheckBox(manager);
            checkBox1.Init();
            checkBox1.Text = "Loop";
            checkBox1.ToolTip.Text = "If checked, one squad will travel patrol route over and over until disbanded.";
            checkBox1.Margins = new Game.GUI.Controls.Margins(3, 0, 3, 0);
            checkBox1.Top = top + checkBox1.Margins.Top;
            checkBox1.Left = checkBox1.Margins.Left;
            checkBox1.Checked = this.m_patrolRoute.Loop;
            checkBox1.CheckedChanged += (sender, e) => this.m_patrolRoute.Loop = checkBox1.Checked;
            this.Add(checkBox1);
            Game.GUI.Controls.Button button = new Game.GUI.Controls.Button(this.Manager);
            button.Init();
            button.Margins = new Game.GUI.Controls.Margins(290);
            button.Left = button.Margins.Left;
            // Leaves one extra checkbox height of gap between the checkbox and the button.
            button.Top = checkBox1.Top + checkBox1.Height * 2 + checkBox1.Margins.Bottom + button.Margins.Top;
            button.Text = "Center Camera";
            button.Width = 130;
            // CenterPosition is read at click time, so the camera moves to wherever the route is
            // centred at that moment.
            button.Click += (sender, e) => GnomanEmpire.Instance.Camera.MoveTo(this.m_patrolRoute.CenterPosition(), false);
            this.Add(button);
        }

        /// <summary>
        /// Adds one label and combo box row for role 0, 1 or 2, and moves top down by the label's
        /// height and margins; any other index leaves the label text unset.
        /// </summary>
        private void AddPatrolAssignmentDisplay(int routeIndex, ref int top)
        {
            Game.GUI.Controls.Manager manager = this.Manager;
            Game.GUI.Controls.Label label1 = new Game.GUI.Controls.Label(manager);
            label1.Init();
            switch (routeIndex)
            {
                case 0:
                    label1.Text = "Route-Only Squad";
                    break;

                case 1:
                    label1.Text = "Route Escort";
                    break;

                case 2:
                    label1.Text = "Emergency Response";
                    break;
            }
            // Adds the label's default top margin, which is read before the next line replaces
            // Margins.
            top += label1.Margins.Top;
            label1.Margins = new Game.GUI.Controls.Margins(5, 0, 1, 0);
            label1.Left = label1.Margins.Left;
            label1.Top = top;
            label1.Width = 60;
            this.Add(label1);
            // The combo box shares the label's Top, so only the label's height and bottom margin
            // advance the cursor.
            top += label1.Height + label1.Margins.Bottom;
            Game.GUI.Controls.ComboBox comboBox1 = new Game.GUI.Controls.ComboBox(manager);
            comboBox1.Init();
            comboBox1.ReadOnly = false;
            comboBox1.Margins = new Game.GUI.Controls.Margins(0, 40, 1, 3);
            comboBox1.Top = label1.Top;
            // Starts the combo box right of the label: 5 + 60 + 0 + 0 = 65.
            comboBox1.Left = label1.Left + label1.Width + label1.Margins.Right + comboBox1.Margins.Left;
            comboBox1.Width = this.ClientWidth - comboBox1.Left - comboBox1.Margins.Right;
            comboBox1.Anchor = Anchors.Horizontal;
            // index counts squads added so far; selectedIndex ends as the list position of the squad
            // assigned to this role, or 0 ("None") when no listed squad matches.
            int index = 0;
            int selectedIndex = 0;
            comboBox1.Items.Add("None");
            foreach (Squad squad in GnomanEmpire.Instance.Fortress.Military.Squads)
            {
                comboBox1.Items.Add(squad.Name);
                ++index;
                if (squad == this.m_patrolRoute.GetAssignedSquad(routeIndex))
                {
                    selectedIndex = index;
                }
            }
            comboBox1.ItemIndex = selectedIndex;
            // Index 0 is "None" and unassigns the role, while any other index k maps to Squads[k -
            // 1] because "None" shifts every squad down one place. This mapping holds only while
            // Squads keeps the order it had when the items were added.
            comboBox1.ItemIndexChanged += (sender, e) =>
            {
                // With no selection, the handler neither assigns nor unassigns a squad.
                if (comboBox1.ItemIndex == ListBox.InvalidIndex)
                {
                    return;
                }
                if (0 != comboBox1.ItemIndex)
                {
                    this.m_patrolRoute.AssignSquad(GnomanEmpire.Instance.Fortress.Military.Squads[comboBox1.ItemIndex - 1], routeIndex);
                    return;
                }
                this.m_patrolRoute.UnassignSquad(routeIndex);
            };
            this.Add(comboBox1);
        }
    }
}
