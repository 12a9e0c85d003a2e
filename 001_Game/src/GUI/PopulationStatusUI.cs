/*
 * Builds a panel with one row for each member of the player faction, sorted by key: a name button
 * that opens the member's details, and beside it either a button naming the running job, which
 * opens that job's UI, or a label reading "Sleeping" or "Idling". SetupPanel creates the control
 * list and fills it. OnActivate disposes and removes the previous rows, then rebuilds them, so
 * each activation shows current state.
 */
using Game.GUI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.GUI
{
    public sealed class PopulationStatusUI : TabbedWindowPanel
    {
        /// <summary>
        /// Holds every control added by the last build so OnActivate can take them off the panel;
        /// it stays null until SetupPanel runs, so OnActivate depends on SetupPanel having run
        /// first.
        /// </summary>
        private List<Control> controls;

        public PopulationStatusUI(Manager manager)
            : base(manager)
        {
        }

        public override void SetupPanel()
        {
            this.controls = new List<Control>();
            this.LoadPanel();
        }

        private void LoadPanel()
        {
            this.controls.Clear();
            // Running y offset: each row adds its top margin, height and bottom margin. With
            // margins of 1 and height 20, the first row sits at 36 and the second at 58.
            int topLevel = 35;
            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            foreach (var character in playerFaction.Members.OrderBy(l => l.Key))
            {
                Button nameButton = this.AddNameButton(character.Value.Name(), character.Value);

                topLevel += nameButton.Margins.Top;
                nameButton.Top = topLevel;
                topLevel += nameButton.Height + nameButton.Margins.Bottom;
                this.controls.Add(nameButton);
                // A sleeping member who still has a job falls to the else branch and shows
                // "Sleeping", not the job.
                if (character.Value.Job != null && !character.Value.Body.IsSleeping)
                {
                    //Job is running
                    Button jobButton = new Button(Manager);
                    jobButton.Init();
                    jobButton.Text = character.Value.Job.JobActionName();
                    // Puts the job button on the same row, right of the name button, separated by
                    // the name button's right margin plus its own left margin.
                    jobButton.Left = nameButton.Left + nameButton.Width + nameButton.Margins.Right + jobButton.Margins.Left;
                    jobButton.Top = nameButton.Top;
                    jobButton.Height = 20;
                    jobButton.Width = 150;
                    // The Job is captured when the panel is built, so a click opens that job even
                    // if the member has moved on, until the panel is rebuilt.
                    jobButton.Tag = character.Value.Job;
                    jobButton.Click += delegate(Object o, Game.GUI.Controls.EventArgs a)
                    {
                        if (jobButton != null && jobButton.Tag != null)
                        {
                            Job job = (Job)jobButton.Tag;
                            job.ShowUI();
                        }
                    };
                    this.controls.Add(jobButton);
                }
                else
                {
                    //No running job
                    Label jobLabel = new Label(Manager);
                    jobLabel.Init();
                    jobLabel.Text = character.Value.Body.IsSleeping ? "Sleeping" : "Idling";
                    jobLabel.Alignment = Alignment.TopLeft;
                    jobLabel.Left = nameButton.Left + nameButton.Width + nameButton.Margins.Right + jobLabel.Margins.Left;
                    jobLabel.Top = nameButton.Top;
                    jobLabel.Height = 20;
                    jobLabel.Width = 250;
                    this.controls.Add(jobLabel);
                }
            }
            this.AddRange(this.controls);
        }

        public override void OnActivate()
        {
            // Disposes and detaches the old rows before LoadPanel clears the list and rebuilds, so
            // rows are not duplicated.
            foreach (Control control in this.controls)
            {
                control.Dispose();
                this.Remove(control);
            }

            LoadPanel();
        }

        private Button AddNameButton(string text, GameEntity ent)
        {
            Button button = new Button(GnomanEmpire.Instance.GuiManager.Manager);
            button.Init();
            button.Text = text;
            button.Margins = new Margins(1, 1, 1, 1);
            // Left equals the left margin, so the name column starts at x = 1.
            button.Left = button.Margins.Left;
            button.Height = 20;
            button.Width = 150;
            button.Tag = ent;
            button.Click += delegate(Object o, Game.GUI.Controls.EventArgs a)
            {
                if (ent != null)
                {
                    ent.ShowDetailsUI();
                }
            };
            return button;
        }
    }
}
