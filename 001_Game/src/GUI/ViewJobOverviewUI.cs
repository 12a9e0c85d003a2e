/*
 * A tab panel describing one job. Controls are stacked top to bottom: the job name, an "assigned
 * to" row, the required skill, an auto-queue checkbox and a map button. Each control's Top is the
 * previous control's Top + Height + bottom margin plus its own top margin. The assigned row shows
 * either a button that opens the claiming entity's details or a hint when the job is unclaimed.
 */
#pragma warning disable 108 // new keyword hiding

using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;
using System.Collections.Generic;

namespace Game.GUI
{
    public sealed class ViewJobOverviewUI : TabbedWindowPanel 
    {
        /// <summary>
        /// The job shown; read when the panel is built, and written back only by the auto-queue
        /// checkbox.
        /// </summary>
        private Job mJob;

        public ViewJobOverviewUI(Manager manager, Job job)
            : base(manager)
        {
            mJob = job;
        }

        public override void SetupPanel()
        {
            var jobNameLabel = new global::Game.GUI.Controls.Label(this.Manager);
            jobNameLabel.Init();
            jobNameLabel.Height = 24;
            jobNameLabel.Width = 85;
            jobNameLabel.Top = jobNameLabel.Margins.Top;
            jobNameLabel.Left = jobNameLabel.Margins.Left;
            jobNameLabel.Text = string.Format("{0}", mJob.JobName());
            this.Add(jobNameLabel);

            var lblJobAssignedTo = new global::Game.GUI.Controls.Label(this.Manager);
            lblJobAssignedTo.Init();
            lblJobAssignedTo.Height = 24;
            lblJobAssignedTo.Width = 100;
            // Stacking rule: the second row starts below the name label's bottom edge and margin,
            // plus this label's own top margin.
            lblJobAssignedTo.Top = jobNameLabel.Top + jobNameLabel.Height + jobNameLabel.Margins.Bottom + lblJobAssignedTo.Margins.Top;
            lblJobAssignedTo.Left = lblJobAssignedTo.Margins.Left;
            lblJobAssignedTo.Text = "Job Assigned To:";
            this.Add(lblJobAssignedTo);

            // ClaimedBy is only used when Claimed is set, so an unclaimed job never needs an
            // entity.
            if (mJob.Claimed)
            {
                var assignedGnome = CreateEntityLink(mJob.ClaimedBy);
                assignedGnome.Top = lblJobAssignedTo.Top;
                // Same row as the label: its Left plus its 100 width plus both adjoining margins
                // places the link to its right.
                assignedGnome.Left = lblJobAssignedTo.Left + lblJobAssignedTo.Width + lblJobAssignedTo.Margins.Right + assignedGnome.Margins.Left;
                this.Add(assignedGnome);
            }
            else
            {
                var jobUnClaimedLabel = new global::Game.GUI.Controls.Label(this.Manager);
                jobUnClaimedLabel.Init();
                jobUnClaimedLabel.Height = 24;
                jobUnClaimedLabel.Width = 400;
                jobUnClaimedLabel.Top = lblJobAssignedTo.Top;
                jobUnClaimedLabel.Left = lblJobAssignedTo.Left + lblJobAssignedTo.Width + lblJobAssignedTo.Margins.Right + jobUnClaimedLabel.Margins.Left;
                jobUnClaimedLabel.Text = "Check Y-Menu for Jobless Gnome";
                this.Add(jobUnClaimedLabel);
            }
            var gameEntityManager = GnomanEmpire.Instance.EntityManager;
            var txtJobRequiredSkill = new global::Game.GUI.Controls.Label(this.Manager);
            txtJobRequiredSkill.Init();
            txtJobRequiredSkill.Height = 24;
            txtJobRequiredSkill.Width = 130;
            txtJobRequiredSkill.Top = lblJobAssignedTo.Top + lblJobAssignedTo.Height + lblJobAssignedTo.Margins.Bottom + txtJobRequiredSkill.Margins.Top;
            txtJobRequiredSkill.Left = txtJobRequiredSkill.Margins.Left;
            // The skill name comes from the game definitions looked up by the job's SkillUsed,
            // shown with the minimum level the job requires.
            txtJobRequiredSkill.Text = string.Format("Job Requires {0} Level >= {1}", GnomanEmpire.Instance.GameDefs.SkillDef(mJob.SkillUsed).Name, mJob.RequiredSkillLevel);
            this.Add(txtJobRequiredSkill);

            var cbAutoCheckbox = new global::Game.GUI.Controls.CheckBox(this.Manager);
            cbAutoCheckbox.Init();
            cbAutoCheckbox.Text = "Automatically Queue Matching Craft Job";
            cbAutoCheckbox.ToolTip.Text = @"By Default Checked.  A Matching Craft Job is generated and queued
if the missing component is a Crafted Component.";
            cbAutoCheckbox.Margins = new Margins(2);
            cbAutoCheckbox.Width = 330;
            cbAutoCheckbox.Left = txtJobRequiredSkill.Margins.Left;
            cbAutoCheckbox.Top = txtJobRequiredSkill.Top + txtJobRequiredSkill.Height + txtJobRequiredSkill.Margins.Bottom + cbAutoCheckbox.Margins.Top;
            cbAutoCheckbox.Anchor = Anchors.Down;
            // Starts from the job's current setting.
            cbAutoCheckbox.Checked = mJob.AutoQueueCraftJobs;
            // Each click copies the checkbox's current state back onto the job, so the job follows
            // the visible box.
            cbAutoCheckbox.Click += (sender, e) => { mJob.AutoQueueCraftJobs = cbAutoCheckbox.Checked; };
            this.Add(cbAutoCheckbox);

            var viewOnMap = new global::Game.GUI.Controls.Button(this.Manager);
            viewOnMap.Init();
            viewOnMap.Margins = new Margins(4, 18, 4, 2);
            viewOnMap.Left = viewOnMap.Margins.Left;
            // Placed under the checkbox using the same stacking rule; its 4/18 margins set its own
            // offset from the left and from the checkbox above.
            viewOnMap.Top = cbAutoCheckbox.Top + cbAutoCheckbox.Height + cbAutoCheckbox.Margins.Bottom + viewOnMap.Margins.Top;
            viewOnMap.Text = "View on Map";
            viewOnMap.Width = 85;
            viewOnMap.Height = 24;
            viewOnMap.Click += (sender, e) => 
                { 
                    // Position is read when the button is clicked, so the camera goes to where the
                    // job is at that moment.
                    var worldPosition = mJob.Position;
                    GnomanEmpire.Instance.Camera.MoveTo(worldPosition);
                };
            this.Add(viewOnMap);
        }

        /// <summary>
        /// Makes a button labelled with the entity's name that opens that entity's details window
        /// when clicked. The caller positions it, relying on the margins set here.
        /// </summary>
        private Button CreateEntityLink(GameEntity entity)
        {
            var button = new global::Game.GUI.Controls.Button(GnomanEmpire.Instance.GuiManager.Manager);
            button.Init();
            button.Text = entity.Name();
            button.Height = 18;
            button.Width = 300;
            button.Margins = new Margins(18, 2, 4, 2);
            button.Tag = entity;
            // The handler reads the entity from Tag, not a captured variable, so changing Tag
            // retargets the link.
            button.Click += (sender, e) => ((GameEntity)button.Tag).ShowDetailsUI();
            return button;
        }
    }
}
