/*
 * Builds a workshop window tab for queuing automaton rebuild jobs: the player picks a spare core,
 * sees the recipe's remaining ingredients and manages the workshop's rebuild job queue. SetupPanel
 * creates every control, fills a combo box with cores whose Workshop is null and strips the core
 * component from the recipe shown in the ingredients panel. Two index-parallel pairs are kept in
 * step: mAutomatonCores with mCoreBox.Items, and mJobQueueBox.Items with
 * mWorkshop.RebuildAutomatonJobQueue. Button handlers change the workshop queue first and then
 * patch the list box in place, while Update resyncs the list every frame. SetupPanel must run
 * before OnActivate or any handler, since they read the controls it creates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GameLibrary;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class WorkshopRebuildAutomatonUI : TabbedWindowPanel
    {
        /// <summary>
        /// Workshop whose rebuild queue is shown and edited; set once in the constructor and read
        /// by every other method.
        /// </summary>
        protected Workshop     mWorkshop;

        protected CraftItemPanel mIngredientsPanel;
        protected ListBox        mJobQueueBox;
        protected Button         mCraftButton;
        protected ComboBox       mCoreBox;

        protected Button         mMoveUpButton;

        /// <summary>
        /// Job behind the current queue selection, held by reference so RecreateJobQueue can find
        /// it again after the queue shifts; null when no valid row is selected.
        /// </summary>
        protected WorkshopJob    mSelectedJob;

        /// <summary>
        /// Same order as mCoreBox.Items while non-empty, so one combo index picks both the name and
        /// the core; when empty, the combo holds a single placeholder entry that maps to no core.
        /// </summary>
        protected List<AutomatonCore> mAutomatonCores;

        public WorkshopRebuildAutomatonUI(Manager manager, Workshop shop):
            base(manager)
        {
            mWorkshop           =   shop;
        }

        public override void SetupPanel()
        {
            WorkshopDef def                                 =
                GnomanEmpire.Instance.GameDefs.WorkshopDef(
                    mWorkshop.WorkshopID);

            // Reserves the right edge for the button column, gives half the remaining width to the
            // ingredients panel and the rest to the job queue. With ClientWidth 600, a 100-wide
            // move button and all margins 2, right is 496 and the panel gets (496 - 2) / 2 - 2 =
            // 245. The handler reads controls created further down, so they must exist by the time
            // Resize fires.
            Resize                                          +=
                (sender, e) =>
                {
                    int right                               =
                        ClientWidth - mMoveUpButton.Margins.Right -
                        mMoveUpButton.Width - mJobQueueBox.Margins.Right;

                    mIngredientsPanel.Width                 =
                        (right - mIngredientsPanel.Left) / 2 -
                        mIngredientsPanel.Margins.Right;
                    mCoreBox.Width                          =
                        mIngredientsPanel.Width - mCoreBox.Left -
                        mCoreBox.Margins.Right - 2 - mCoreBox.Margins.Left;

                    mJobQueueBox.Left                       =
                        mIngredientsPanel.Left + mIngredientsPanel.Width +
                        mIngredientsPanel.Margins.Right + mJobQueueBox.Margins.Left - 2;
                    mJobQueueBox.Width                      =
                        right - mJobQueueBox.Left;
                };

            // Cleared so a reused panel does not restore a selection from an earlier setup.
            mSelectedJob                                    =   null;

            Manager manager                                 = 
                GnomanEmpire.Instance.GuiManager.Manager;

            Label label                                     =   new Label(manager);
            label.Text                                      =
                "Rebuild Automaton";
            label.Anchor                                    =
                Anchors.Left |
                Anchors.Top |
                Anchors.Right;
            label.Left                                      =   
                label.Margins.Left;
            label.Top                                       =   
                label.Margins.Top;
            label.Width                                     =   
                300;
            Add(label);

            GameDefs gamedefs                               =
                GnomanEmpire.Instance.GameDefs;

            AutomatonSettings settings                      =   
                gamedefs.AutomatonSettings;

            // find the matching craftable item
            CraftableItem item                              =   
                new CraftableItem();
            // Takes the first entry whose ItemID matches the automaton item; if none matches, item
            // stays a default CraftableItem and the code below reads its SkillUsed and Components
            // as they are.
            foreach(CraftableItem ci in def.CraftableItems)
            {
                if(ci.ItemID == settings.AutomatonItemID)
                {
                    item.Copy(ci);
                    break;
                }
            }

            // Replaces the earlier title text; doubled braces are literal, giving text such as
            // "Skill used { name } requirement { 3 }".
            label.Text                                      =   
                string.Format("Skill used {{ {0} }} requirement {{ {1} }}", 
                    gamedefs.SkillDef(item.SkillUsed).Name,
                    item.RequiredSkillLevel);

            Label automatonLabel                            =   new Label(manager);
            automatonLabel.Init();
            automatonLabel.Margins                          =
                new Margins(5, 5, 5, 5);
            automatonLabel.Top                              =
                label.Top + label.Height +
                label.Margins.Bottom + automatonLabel.Margins.Top;
            automatonLabel.Left                             =
                automatonLabel.Margins.Left;
            automatonLabel.Width                            =   
                60;
            automatonLabel.Text                             =   
                string.Format("Core = {0}:", 4);
            automatonLabel.Alignment                        =   
                Alignment.MiddleLeft;
            Add(automatonLabel);

            // core combobox
            Dictionary<string, List<Item>> stock                                    =
                GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(
                    settings.CoreItemID);

            mAutomatonCores                                 =   
                new List<AutomatonCore>();
            mCoreBox                                        =
                new ComboBox(manager);
            mCoreBox.Init();
            // 1 == 0 evaluates to false.
            mCoreBox.ReadOnly                               =
                1 == 0;
            mCoreBox.Margins                                =
                new Margins(2, 2, 2, 2);
            // ItemsByItemID may give null, which leaves the core list empty and leads to the
            // placeholder below.
            if(!(stock == null))
            {
                foreach(KeyValuePair<string, List<Item>> pair in stock)
                {
                    foreach(Item i in pair.Value)
                    {
                        // Only cores with no workshop assigned are offered; name and core are
                        // appended together so both lists keep the same index.
                        AutomatonCore core                      =   (i as AutomatonCore);
                        if(core.Workshop == null)
                        {
                            mCoreBox.Items.Add(i.Name());
                            mAutomatonCores.Add(i as AutomatonCore);
                        }
                    }
                }
            }
            // Keeps the combo from being empty; index 0 then points at this text, and
            // OnCraftButtonClick checks mAutomatonCores.Count so it is never used as a core.
            if(mAutomatonCores.Count == 0)
            {
                mCoreBox.Items.Add("No Core Available");
            }
            mCoreBox.ItemIndex                              =   0;
            mCoreBox.Left                                   =
                automatonLabel.Left + automatonLabel.Width +
                automatonLabel.Margins.Right + mCoreBox.Margins.Left;
            mCoreBox.Top                                    =   
                automatonLabel.Top;
            // 250 is the ingredients panel's starting width; the Resize handler later recomputes
            // this from the panel's real width.
            mCoreBox.Width                                  =   
                250 - mCoreBox.Left -
                mCoreBox.Margins.Right - 2 - mCoreBox.Margins.Left;
            mCoreBox.Anchor                                 =
                Anchors.Left |
                Anchors.Top;
            Add(mCoreBox);

            // ingredients panel
            mIngredientsPanel                               =   
                new CraftItemPanel(manager);
            mIngredientsPanel.Anchor                        =
                Anchors.Left | 
                Anchors.Top |
                Anchors.Right;
            mIngredientsPanel.Top                           =
                mCoreBox.Top + mCoreBox.Height + 
                mCoreBox.Margins.Bottom + mIngredientsPanel.Margins.Top;
            mIngredientsPanel.Left                          =
                mIngredientsPanel.Margins.Left;
            mIngredientsPanel.Width                         =
                250;
            Add(mIngredientsPanel);

            // fill the item with the components, leaving out the core
            ItemComponent[] components                      =
                new ItemComponent[ item.Components.Length - 1 ];
            int comp_count                                  =   
                0;
            GolemSettings gs                                =
                GnomanEmpire.Instance.GameDefs.GolemSettings;
            for(int i = 0; i < item.Components.Length; ++i)
            {
                if(item.Components[ i ].ItemID != gs.CoreItemID)
                {
                    components[ comp_count++ ]              =
                        item.Components[ i ];
                }
            }
            // Replaces the array on the local item only, so the ingredients panel lists every
            // input except the core, which comes from the combo box instead.
            item.Components                                 =
                components;
            mIngredientsPanel.UpdateComponent(item);

            // craft button
            mCraftButton                                    =   new Button(manager);
            mCraftButton.Init();
            mCraftButton.Text                               =   "Rebuild Automaton";
            mCraftButton.Margins                            =   new Margins(2);
            mCraftButton.Width                              =   
                120;
            mCraftButton.Left                               =
                mCraftButton.Margins.Left;
            // Placed against the client bottom and anchored there; the queue and panel heights at
            // the end of SetupPanel depend on this Top.
            mCraftButton.Top                                =   
                ClientHeight - mCraftButton.Height - mCraftButton.Margins.Vertical;
            mCraftButton.Anchor                             =
                Anchors.Bottom |
                Anchors.Left;

            mCraftButton.Click                              +=  OnCraftButtonClick;
            Add(mCraftButton);

            // The queue column starts just right of the ingredients panel and its margin.
            CreateJobQueue(mIngredientsPanel.Left + mIngredientsPanel.Width +
                mIngredientsPanel.Margins.Right);

            mMoveUpButton                                   =
                new Button(manager);
            mMoveUpButton.Init();
            mMoveUpButton.Text                              =   "Move Up";
            mMoveUpButton.Margins                           =   
                new Margins(2);
            // The button column sits right of the queue and takes all width left to the client
            // edge; the Move Down and Delete buttons copy this width.
            mMoveUpButton.Left                              =
                mJobQueueBox.Left + mJobQueueBox.Width + 
                mJobQueueBox.Margins.Right + mMoveUpButton.Margins.Left;
            mMoveUpButton.Top                               =
                mJobQueueBox.Top + mMoveUpButton.Margins.Top;
            mMoveUpButton.Width                             =
                ClientWidth - mMoveUpButton.Margins.Right - mMoveUpButton.Left;
            mMoveUpButton.Anchor                            =
                Anchors.Top | Anchors.Right;
            mMoveUpButton.Click                             +=  OnMoveUpButtonClick;
            Add(mMoveUpButton);

            Button moveDownButton                           =   
                new Button(manager);
            moveDownButton.Init();
            moveDownButton.Text                             =   "Move Down";
            moveDownButton.Margins                          =   new Margins(2);
            moveDownButton.Width                            =   mMoveUpButton.Width;
            moveDownButton.Left                             =
                mJobQueueBox.Left + mJobQueueBox.Width +
                mJobQueueBox.Margins.Right + moveDownButton.Margins.Left;
            moveDownButton.Top                              =
                mMoveUpButton.Top + mMoveUpButton.Height +
                mMoveUpButton.Margins.Bottom + moveDownButton.Margins.Top;
            moveDownButton.Anchor                           =   
                Anchors.Right | Anchors.Top;

            moveDownButton.Click                            +=  OnMoveDownButtonClick;
            this.Add(moveDownButton);

            Button deleteButton                             =
                new Button(manager);
            deleteButton.Init();
            deleteButton.Text                               =   "Delete";
            deleteButton.Margins                            =   new Margins(2);
            deleteButton.Width                              =
                mMoveUpButton.Width;
            deleteButton.Left                               =
                mJobQueueBox.Left + mJobQueueBox.Width +
                mJobQueueBox.Margins.Right + deleteButton.Margins.Left;
            deleteButton.Top                                =
                moveDownButton.Top + moveDownButton.Height +
                moveDownButton.Margins.Bottom + deleteButton.Margins.Top;
            deleteButton.Anchor                             =
                Anchors.Right | Anchors.Top;

            deleteButton.Click                              += OnDeleteButtonClick;
            Add(deleteButton);

            mJobQueueBox.ItemIndexChanged                   +=  OnJobQueueIndexChanged;

            // Set last because it needs the craft button's final Top; both the queue and the
            // ingredients panel stretch down to just above it.
            mJobQueueBox.Height                             =   
                mCraftButton.Top -
                mCraftButton.Margins.Top -
                mJobQueueBox.Top -
                mJobQueueBox.Margins.Bottom;

            mIngredientsPanel.Height                        =   
                mCraftButton.Top -
                mCraftButton.Margins.Top -
                mIngredientsPanel.Top -
                mIngredientsPanel.Margins.Bottom;

        }

        /// <summary>
        /// Adds a label and list box at the given x and fills the list from the workshop queue in
        /// order, so row i shows queue job i.
        /// </summary>
        protected void CreateJobQueue(int left)
        {
            Label jobLabel                                  =
                new Label(this.Manager);
            jobLabel.Init();
            jobLabel.Text                                   =
                "Job Queue";
            jobLabel.Left                                   =
                left + jobLabel.Margins.Left;
            jobLabel.Top                                    =
                jobLabel.Margins.Top;
            jobLabel.Width                                  =   
                150;
            this.Add(jobLabel);

            mJobQueueBox                                    =
                new ListBox(this.Manager);
            mJobQueueBox.Init();
            mJobQueueBox.HideSelection                      =
                1 == 0;
            mJobQueueBox.Anchor                             =
                Anchors.Left | 
                Anchors.Top |
                Anchors.Right;
            mJobQueueBox.Top                                =
                jobLabel.ControlRect.Bottom + 
                jobLabel.Margins.Bottom +
                mJobQueueBox.Margins.Top;
            mJobQueueBox.Left                               =   
                left + mJobQueueBox.Margins.Left;
            mJobQueueBox.Width                              =
                60;
            // Keeps the captured label lined up with the list whenever the Resize handler in
            // SetupPanel moves or resizes it.
            mJobQueueBox.Resize                             += 
                (sender, e) =>
                {
                    jobLabel.Width                          =
                        mJobQueueBox.Width;
                    jobLabel.Left                           =
                        mJobQueueBox.Left;
                };

            foreach(RebuildAutomotonWorkshopJob job in
                mWorkshop.RebuildAutomatonJobQueue)
            {
                mJobQueueBox.Items.Add(
                    string.Format("Rebuild automaton {{ {0} }}", 
                        job.Core.CrafterHistory.Name()));
            }
            this.Add(mJobQueueBox);
        }

        /// <summary>
        /// Rebuilds every row from the queue and selects the row holding mSelectedJob, found by
        /// reference. If the selected job was at position 2 and the head job finished, it is now at
        /// position 1 and row 1 is selected; if it is gone, index stays 0 and the first row is
        /// selected.
        /// </summary>
        protected void RecreateJobQueue()
        {
            int index                                       =   
                0;

            mJobQueueBox.Items.Clear();
            int job_queue_index                             =   
                0;

            while(job_queue_index < mWorkshop.RebuildAutomatonJobQueue.Count)
            {
                RebuildAutomotonWorkshopJob job             =   
                    mWorkshop.RebuildAutomatonJobQueue[job_queue_index];

                if(job == mSelectedJob)
                {
                    index                                   =   
                        job_queue_index;
                }
                mJobQueueBox.Items.Add(
                    string.Format("Rebuild automaton {{ {0} }}",
                        job.Core.CrafterHistory.Name()));

                ++job_queue_index;
            }
            mJobQueueBox.ItemIndex                          =
                index;

        }

        /// <summary>
        /// Used when counts already match: rewrites each row's text in place, so changes to
        /// CrafterHistory names show up without touching the selection. Relies on the list having
        /// as many rows as the queue, which Update checks first.
        /// </summary>
        protected void RenameJobQueue()
        {
            int job_queue_index                             =   
                0;

            while(job_queue_index < mWorkshop.RebuildAutomatonJobQueue.Count)
            {
                RebuildAutomotonWorkshopJob job             =   
                    mWorkshop.RebuildAutomatonJobQueue[job_queue_index];

                mJobQueueBox.Items[ job_queue_index ]       =   
                    string.Format("Rebuild automaton {{ {0} }}",
                        job.Core.CrafterHistory.Name());

                ++job_queue_index;
            }
        }

        /// <summary>
        /// Needs both CanCraft and a real core: with the placeholder showing, mAutomatonCores is
        /// empty and nothing happens. The combo index addresses mAutomatonCores directly, which is
        /// why the two lists must stay aligned.
        /// </summary>
        private void OnCraftButtonClick(object sender,
            Controls.EventArgs e)
        {
            if(mIngredientsPanel.CanCraft())
            {
                if(mAutomatonCores.Count > 0 && 
                    mCoreBox.ItemIndex != ListBox.InvalidIndex)
                {
                    List<string> materials      =
                        mIngredientsPanel.ComponentMaterials();

                    int core_index              =
                        mCoreBox.ItemIndex;

                    AutomatonCore core          =   
                        mAutomatonCores[ core_index ];

                    mWorkshop.RebuildAutomaton(
                        mIngredientsPanel.ItemToCraft, materials, core);

                    // The new job is appended to the end of the list and selected, matching where
                    // the workshop queue holds it.
                    mJobQueueBox.Items.Add(
                        string.Format("Rebuild automaton {{ {0} }}",
                            core.CrafterHistory.Name()));
                    mJobQueueBox.ItemIndex                      =
                        mJobQueueBox.Items.Count - 1;

                    // Removing the core from both lists at the same index keeps them aligned and
                    // keeps one core from being queued twice.
                    mAutomatonCores.RemoveAt(core_index);
                    mCoreBox.Items.RemoveAt(core_index);

                    // Once the last core is used, the placeholder returns and input is disabled;
                    // OnDeleteButtonClick clears that placeholder when a core comes back.
                    if(mAutomatonCores.Count == 0)
                    {
                        mCoreBox.Items.Add("No Core Available");
                        mCoreBox.Enabled            =   1 == 0;
                        mCraftButton.Enabled        =   1 == 0;
                    }
                    mCoreBox.ItemIndex              =   mCoreBox.ItemIndex;
                }
            }
        }

        /// <summary>
        /// When the list has more rows than the queue, removes the top row, so it treats the head
        /// job as the one that finished; only one row goes per call.
        /// </summary>
        public void CompletedJob()
        {
            if(mJobQueueBox.Items.Count >
                    mWorkshop.RebuildAutomatonJobQueue.Count)
            {
                mJobQueueBox.Items.RemoveAt(0);
            }
        }

        /// <summary>
        /// Enables picking and crafting only while at least one spare core remains.
        /// </summary>
        public override void OnActivate()
        {
            if(mAutomatonCores.Count == 0)
            {
                mCoreBox.Enabled            =   1 == 0;
                mCraftButton.Enabled        =   1 == 0;
            }
            else
            {
                mCoreBox.Enabled            =   0 == 0;
                mCraftButton.Enabled        =   0 == 0;
            }
        }

        /// <summary>
        /// The null check covers frames before SetupPanel has built the queue box. A count mismatch
        /// (queue 3, list 4 after a job finishes or is added elsewhere) forces a full rebuild;
        /// equal counts only refresh the row text.
        /// </summary>
        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(mJobQueueBox == null)
            {
                return;
            }

            if(mWorkshop.RebuildAutomatonJobQueue.Count !=
                mJobQueueBox.Items.Count)
            {
                RecreateJobQueue();
            }
            else
            {
                RenameJobQueue();
            }
        }

        /// <summary>
        /// Only rows below the first can move up. The workshop queue is reordered first (false
        /// selects the upward move), then the list entry is taken out and reinserted one row
        /// higher, and the selection follows it.
        /// </summary>
        private void OnMoveUpButtonClick(object sender,
            Controls.EventArgs e)
        {
            if(mJobQueueBox.ItemIndex > 0)
            {
                mWorkshop.MoveRebuildAutomatonJob(
                    mJobQueueBox.ItemIndex, 1 == 0);

                object queue_entry      =
                    mJobQueueBox.Items[ mJobQueueBox.ItemIndex ];
                mJobQueueBox.Items.RemoveAt(mJobQueueBox.ItemIndex);

                mJobQueueBox.Items.Insert((mJobQueueBox.ItemIndex - 1),
                    queue_entry);

                mJobQueueBox.ItemIndex          =
                    (mJobQueueBox.ItemIndex - 1);
            }
        }

        /// <summary>
        /// Three guards: no selection, a selection past the end of the workshop queue, and the last
        /// row, which has nothing below it.
        /// </summary>
        private void OnMoveDownButtonClick(object sender,
            Controls.EventArgs e)
        {
            if(mJobQueueBox.ItemIndex == ListBox.InvalidIndex)
            {
                return;
            }
            if(mJobQueueBox.ItemIndex >= mWorkshop.RebuildAutomatonJobQueue.Count)
            {
                return;
            }
            if(mJobQueueBox.ItemIndex >= mJobQueueBox.Items.Count - 1)
            {
                return;
            }
            // true selects the downward move; the list entry is then reinserted one row lower so
            // rows keep matching queue positions.
            mWorkshop.MoveRebuildAutomatonJob(
                mJobQueueBox.ItemIndex, 0 == 0);

            object queue_entry  =
                mJobQueueBox.Items[ mJobQueueBox.ItemIndex ];
            mJobQueueBox.Items.RemoveAt(mJobQueueBox.ItemIndex);

            mJobQueueBox.Items.Insert((mJobQueueBox.ItemIndex + 1),
                queue_entry);

            mJobQueueBox.ItemIndex      =
                (mJobQueueBox.ItemIndex + 1);
        }

        /// <summary>
        /// Cancels the selected job and hands its core back to the combo box, so a deleted job's
        /// core can be queued again.
        /// </summary>
        private void OnDeleteButtonClick(object sender,
            Controls.EventArgs e)
        {
            if(mJobQueueBox.ItemIndex == ListBox.InvalidIndex)
            {
                return;
            }

            if(mJobQueueBox.ItemIndex >= mWorkshop.RebuildAutomatonJobQueue.Count)
            {
                return;
            }

            // Read before cancelling, because cancelling changes what sits at this queue index and
            // the core is needed afterwards.
            RebuildAutomotonWorkshopJob job     =
                mWorkshop.RebuildAutomatonJobQueue[ mJobQueueBox.ItemIndex ];

            mWorkshop.CancelRebuildAutomatonJob(mJobQueueBox.ItemIndex);

            mJobQueueBox.Items.RemoveAt(mJobQueueBox.ItemIndex);
            // Min keeps the selection inside the shorter list; if the index is still 2 after
            // deleting the last of three rows, Min(2, 1) gives 1.
            mJobQueueBox.ItemIndex                              =
                Math.Min(mJobQueueBox.ItemIndex,
                    mJobQueueBox.Items.Count - 1);

            // An empty core list means the combo only holds the placeholder, which must go first
            // so the returned core lands at index 0 in both lists.
            if(mAutomatonCores.Count == 0)
            {
                mCoreBox.Items.Clear();
            }
            mCoreBox.Items.Add(job.Core.Name());
            mAutomatonCores.Add(job.Core);

            // Makes sure some core is selected after the add; a valid selection is left as it is.
            if(mCoreBox.ItemIndex == ListBox.InvalidIndex)
            {
                mCoreBox.ItemIndex                  =   0;
            }
            else
            {
                mCoreBox.ItemIndex                  =
                    mCoreBox.ItemIndex;
            }
            // At least one core is available now, so both controls are turned back on.
            mCoreBox.Enabled                        =   0 == 0;
            mCraftButton.Enabled                    =   0 == 0;
        }

        /// <summary>
        /// Maps the selected row to the queue job at the same position; no selection or a row past
        /// the queue end resets mSelectedJob to null.
        /// </summary>
        private void OnJobQueueIndexChanged(object sender,
            Controls.EventArgs e)
        {
            if(mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
            {
                if(mJobQueueBox.ItemIndex < mWorkshop.RebuildAutomatonJobQueue.Count)
                {
                    WorkshopJob job         =
                        mWorkshop.RebuildAutomatonJobQueue[ mJobQueueBox.ItemIndex ];

                    mSelectedJob                        =   job;
                    return;
                }
            }

            mSelectedJob                                =
                null;
        }
    }
}
