using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;

namespace Game.GUI
{
    //An Overview window for a Workshop
    public sealed class WorkshopOverviewUI : TabbedWindowPanel
    {
        protected Workshop mWorkshop;
        Game.GUI.Controls.ComboBox combobox_assigned_worker;
        List<uint> character_list;


        public WorkshopOverviewUI( Manager manager, Workshop shop )
            : base( manager )
        {
            this.mWorkshop = shop;
        }


        public override void SetupPanel()
        {
            WorkshopDef defWorkshop = GnomanEmpire.Instance.GameDefs.WorkshopDef( mWorkshop.WorkshopID );


            Game.GUI.Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;


            // create Label (below title) for the worker selection
            Game.GUI.Controls.Label worker_label = new Game.GUI.Controls.Label( manager );
            worker_label.Init();
            worker_label.Text = "Worker:";
            worker_label.Left = worker_label.Margins.Left;
            worker_label.Top = worker_label.Margins.Top;
            worker_label.Width = 150;
            this.Add( worker_label );


            // create ComboBox for assigning a worker for this workshop
            this.combobox_assigned_worker = new Game.GUI.Controls.ComboBox( manager );
            this.combobox_assigned_worker.Init();
            this.combobox_assigned_worker.ReadOnly = Convert.ToBoolean( 0 );
            this.combobox_assigned_worker.MaxItems = 15;
            this.combobox_assigned_worker.Margins = new Game.GUI.Controls.Margins( 5, 5, 5, 5 );
            this.combobox_assigned_worker.Top = worker_label.Top;
            this.combobox_assigned_worker.Left = worker_label.Left + worker_label.Width + worker_label.Margins.Right + this.combobox_assigned_worker.Margins.Left;
            // The combobox fills the rest of the row to the right of the label. The Left and Right
            // anchors let it stretch when the panel is resized.
            this.combobox_assigned_worker.Width = this.ClientWidth - this.combobox_assigned_worker.Left - this.combobox_assigned_worker.Margins.Right;
            this.combobox_assigned_worker.Anchor = Game.GUI.Controls.Anchors.Left | Game.GUI.Controls.Anchors.Right;


            // create and populate 'character_list'. We need that to know, which worker 
            // in the combobox has which workerid (which we need to save)
            this.character_list = new List<uint>();


            // fill combobox with valid workers, so that player can decide who gets the job
            this.FillComboboxWithValidWorkers();


            // if this workshop has no assigned character yet, select the first "choose worker" item
            if ( !this.mWorkshop.HasAssignedWorker )
            {
                // Row 0 is the "Don't assign a worker" entry added first by
                // FillComboboxWithValidWorkers.
                this.combobox_assigned_worker.ItemIndex = 0;
            }


            // check if there is a worker assigned to this workshop. If there's a worker assigned, we want it to be pre-selected
            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            // This walks the same key-sorted member order used to fill the list, so the matched
            // key can be found in character_list.
            foreach ( KeyValuePair<uint, Character> character in playerFaction.Members.OrderBy( c => c.Key ) )
            {
                if ( character.Value == this.mWorkshop.Worker )
                {
                    // The offset of 1 skips the "Don't assign a worker" row. If the worker is not
                    // in character_list, IndexOf returns -1 and the result is 0, which selects the
                    // "no worker" row.
                    this.combobox_assigned_worker.ItemIndex = this.character_list.IndexOf( character.Key ) + 1;
                    break;
                }
            }


            // create an EventHandler that calls our eventhandler below for every changed 
            // option (0 - 'no worker', 1 - first or more named worker(s))
            this.combobox_assigned_worker.ItemIndexChanged += new Game.GUI.Controls.EventHandler( this.comboBox_selectionchanged_handler );


            // add the combobox to this window
            this.Add( this.combobox_assigned_worker );



            // create SpinBox control to change priority
            Game.GUI.Controls.SpinBox spinbox_setpriority = new Game.GUI.Controls.SpinBox( this.Manager, Game.GUI.Controls.SpinBoxMode.Up );
            spinbox_setpriority.Init();
            spinbox_setpriority.Top = worker_label.Top + worker_label.Height + worker_label.Margins.Bottom + spinbox_setpriority.Margins.Top;
            spinbox_setpriority.Left = spinbox_setpriority.Margins.Left;
            spinbox_setpriority.Width = 60;
            spinbox_setpriority.Step = 1;
            spinbox_setpriority.Minimum = 1;
            spinbox_setpriority.Maximum = 15;
            spinbox_setpriority.Rounding = 1;
            spinbox_setpriority.ReverseDirection = false;
            // Priority is limited to the range 1 to 15 by the spinbox bounds above. This line runs
            // before the ValueChanged handler is attached, so setting the first value does not
            // write back to the workshop.
            spinbox_setpriority.Value = mWorkshop.Priority;


            spinbox_setpriority.ValueChanged += new Game.GUI.Controls.EventHandler( delegate( object sender, Game.GUI.Controls.EventArgs e )
            {
                // The spinbox value is cast to int when it is stored on the workshop.
                mWorkshop.Priority = (int)spinbox_setpriority.Value;
            } );


            // add to the window
            this.Add( spinbox_setpriority );



            // create label for spinbox control
            Label label_setpriority = new Label( this.Manager );
            label_setpriority.Init();
            label_setpriority.Left = spinbox_setpriority.Left + spinbox_setpriority.Width + spinbox_setpriority.Margins.Right + label_setpriority.Margins.Left;
            label_setpriority.Top = spinbox_setpriority.Top;
            label_setpriority.Width = 300 - label_setpriority.Left;
            label_setpriority.Text = "Workshop Priority";
            this.Add( label_setpriority );



            // create a checkbox, so the player can decide if he wants to stop the workshop temporarly or not
            CheckBox checkbox_suspend = new CheckBox( this.Manager );
            checkbox_suspend.Init();
            checkbox_suspend.Left = checkbox_suspend.Margins.Left;
            checkbox_suspend.Top = spinbox_setpriority.Top + spinbox_setpriority.Height + spinbox_setpriority.Margins.Bottom + checkbox_suspend.Margins.Top;
            checkbox_suspend.Width = 90;
            checkbox_suspend.Text = "Suspend";
            // The current state is set before CheckedChanged is subscribed, so opening the panel
            // does not toggle the workshop.
            checkbox_suspend.Checked = mWorkshop.Suspended;


            checkbox_suspend.CheckedChanged += new Game.GUI.Controls.EventHandler( delegate( object sender, Game.GUI.Controls.EventArgs e )
            {
                mWorkshop.Suspended = checkbox_suspend.Checked;
            } );


            this.Add( checkbox_suspend );


            CheckBox accept_generated_jobs = new CheckBox( this.Manager );
            accept_generated_jobs.Init();
            accept_generated_jobs.Left = accept_generated_jobs.Margins.Left;
            accept_generated_jobs.Top = checkbox_suspend.Top + checkbox_suspend.Height + checkbox_suspend.Margins.Bottom + accept_generated_jobs.Margins.Top;
            accept_generated_jobs.Width = 170;
            accept_generated_jobs.Text = "Allow automatic tasks";
            accept_generated_jobs.ToolTip.Text = "Disabling this does not affect the production of resources,\nonly the way in which they are acquired. Useful \ne.g. for when you want to set your dwarves to auto-mine\nthe area around your fort.";
            // As with Suspend, the current value is loaded before the handler is attached.
            accept_generated_jobs.Checked = mWorkshop.AcceptGeneratedJobs;


            accept_generated_jobs.CheckedChanged += new Game.GUI.Controls.EventHandler( delegate( object sender, Game.GUI.Controls.EventArgs e )
            {
                mWorkshop.AcceptGeneratedJobs = accept_generated_jobs.Checked;
            } );


            this.Add( accept_generated_jobs );


            // display how "working" the workshop is
            Label label_efficiencytext = new Label( this.Manager );
            label_efficiencytext.Init();
            label_efficiencytext.Left = label_efficiencytext.Margins.Left;
            label_efficiencytext.Top = accept_generated_jobs.Top + accept_generated_jobs.Height * 1 + accept_generated_jobs.Margins.Bottom + label_efficiencytext.Margins.Top;
            label_efficiencytext.Width = 100;
            label_efficiencytext.Text = String.Format( "Efficiency: {0}", mWorkshop.Efficiency() );
            this.Add( label_efficiencytext );


            // get tile the new items will be created at
            MapCell newItemTile = GnomanEmpire.Instance.Map.GetCell( mWorkshop.NewItemPos() );


            // create a label and show the amount of space left at the newItemTile
            Label label_spaceleft = new Label( this.Manager );
            label_spaceleft.Init();
            label_spaceleft.Left = label_spaceleft.Margins.Left;
            label_spaceleft.Top = label_efficiencytext.Top + label_efficiencytext.Height + label_efficiencytext.Margins.Bottom + label_spaceleft.Margins.Top;
            label_spaceleft.Width = 250;
            label_spaceleft.Text = String.Format( "New item slots left: {0}/{1}",
                Math.Max( defWorkshop.MaxCapacity - newItemTile.Objects.Count, 0 ), // Show the amount of space left
                defWorkshop.MaxCapacity ); // Out of this much space
            this.Add( label_spaceleft );
        }


        // Fill combobox with all named workers
        private void FillComboboxWithValidWorkers()
        {
            this.combobox_assigned_worker.Items.Clear();


            this.combobox_assigned_worker.Items.Add( "Don't assign a worker" );
            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;


            // Members are sorted by key so that the row order matches character_list and the
            // lookups in SetupPanel and the change handler. Without the sort, the row index would
            // not map back to the right character.
            foreach ( KeyValuePair<uint, Character> character in playerFaction.Members.OrderBy( c => c.Key ) )
            {
                // Every member is added with no filtering, so character_list.Count always equals
                // the number of worker rows. For example, with 3 members the combobox has 4 rows
                // and character_list holds 3 ids.
                this.character_list.Add( character.Key );


                // A member with bedrooms is shown with the count in brackets, as in "Name[2]". A
                // member without bedrooms is shown by name only.
                if ( character.Value.Bedrooms.Count == 0 )
                {
                    this.combobox_assigned_worker.Items.Add( character.Value.Name() );
                }
                else
                {
                    this.combobox_assigned_worker.Items.Add( String.Format( "{0}[{1}]", character.Value.Name(), character.Value.Bedrooms.Count ) );
                }
            }
        }



        /// <summary>
        /// This writes over the existing rows starting at row 1, in the same key order as
        /// FillComboboxWithValidWorkers. Each member is written at its row in character_list;
        /// members not in it, such as those that joined after the list was filled, are skipped.
        /// It adds no rows.
        /// </summary>
        private void RefreshWorkerRows()
        {
            int workerstartindex = 1; // Where to start adding character names in the dropdown box


            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;


            foreach ( KeyValuePair<uint, Character> character in playerFaction.Members.OrderBy( c => c.Key ) )
            {
                int row = this.character_list.IndexOf( character.Key );
                if ( row < 0 )
                {
                    continue;
                }
                workerstartindex = row + 1;

                if ( character.Value.Bedrooms.Count == 0 )
                {
                    this.combobox_assigned_worker.Items[workerstartindex] = character.Value.Name();
                }
                else
                {
                    this.combobox_assigned_worker.Items[workerstartindex] = String.Format( "{0}[{1}]", character.Value.Name(), character.Value.Bedrooms.Count );
                }


                workerstartindex += 1;
            }
        }


        private void comboBox_selectionchanged_handler( object sender, Game.GUI.Controls.EventArgs e )
        {
            // Index 0 is the "Don't assign a worker" row, and any index past the worker rows also
            // clears the worker. So combobox row N maps to character_list[N - 1].
            if ( this.combobox_assigned_worker.ItemIndex <= 0 || this.combobox_assigned_worker.ItemIndex > this.character_list.Count )
            {
                this.mWorkshop.SetWorker( null );
            }
            else
            {
                uint character_id = this.character_list[this.combobox_assigned_worker.ItemIndex - 1];
                Dictionary<uint, Character> members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
                this.mWorkshop.SetWorker( members.ContainsKey( character_id ) ? members[character_id] : null );
            }


            // Assigning a worker can change the text shown for a worker, such as the bedroom count
            // in brackets. The worker rows are rewritten in place so the selected index stays
            // valid, which a full refill would not keep.
            this.RefreshWorkerRows();


            // The combobox text does not follow the rewritten item on its own, so it is copied
            // from the selected row. Row 0 keeps its fixed label and needs no refresh.
            if ( this.combobox_assigned_worker.ItemIndex >= 1 )
            {
                if ( this.combobox_assigned_worker.ItemIndex < this.combobox_assigned_worker.Items.Count )
                {
                    this.combobox_assigned_worker.Text = this.combobox_assigned_worker.Items[this.combobox_assigned_worker.ItemIndex].ToString();
                }
            }
        }
    }
}
