/*
 * Builds a workshop's crafting tab: a list of unlocked craftable items, an ingredients panel for
 * the chosen item, and a job queue list with controls that edit the selected WorkshopJob.
 * SetupPanel creates every control and wires lambdas that read and write the workshop's JobQueue
 * through the queue list's selected index, so list rows must stay index-aligned with JobQueue.
 * Crafting adds a job to the workshop and a row to the list. Each frame, Update compares the two
 * counts and either rebuilds the list or relabels its rows in place. The craftable list maps its
 * rows back to the workshop definition's CraftableItems array through a dictionary that is filled
 * while the list is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLibrary;
using Game.GUI.Controls;
using System.Xml.Serialization;
using Game.GUI;
using Microsoft.Xna.Framework.Graphics;
using EventHandler = Game.GUI.Controls.EventHandler;

namespace Game.GUI
{
    /// <summary>
    /// Tab panel bound to one Workshop. Controls are built in SetupPanel rather than in the
    /// constructor, so the fields stay null until it runs; OnActivate and Update check for that.
    /// </summary>
    public class WorkshopCraftUI : TabbedWindowPanel
    {
        /// <summary>
        /// Workshop whose definition supplies the craftable list and whose JobQueue the queue list
        /// mirrors row for row.
        /// </summary>
        protected Workshop mWorkshop;

        /// <summary>
        /// Shows the components of the chosen craftable item; its CanCraft, ComponentMaterials and
        /// ItemToCraft drive the craft button.
        /// </summary>
        protected CraftItemPanel mIngredientsPanel;

        /// <summary>
        /// Row i shows the label of mWorkshop.JobQueue[i]. Every handler indexes JobQueue with this
        /// box's ItemIndex, so the list and the queue must keep the same order and count.
        /// </summary>
        protected ListBox mJobQueueBox;

        protected Button mCraftButton;

        /// <summary>
        /// Craftable item names. Row indices are not definition indices and must be translated
        /// through the index dictionary.
        /// </summary>
        protected ListBox mCraftableItemsPanel;

        /// <summary>
        /// Craft-to mode checkbox; the click handlers keep it mutually exclusive with the repeat
        /// checkbox.
        /// </summary>
        protected CheckBox mCraftToBox;

        /// <summary>
        /// Count text that is parsed into the selected job's CraftTo.
        /// </summary>
        protected TextBox mCraftToNumber;

        /// <summary>
        /// Job at the queue box's current selection. The queue selection handler sets it, and it is
        /// null when no valid row is selected. RecreateJobQueue uses it to keep the same job
        /// selected after a rebuild.
        /// </summary>
        protected WorkshopJob mSelectedJob;

        /// <summary>
        ///  The ItemPanel is supposed to be an item
        //   but combined items such as militarygear is not an item.  This hack is to map
        //   the cradftitem to the picked index on the panel.
        /// </summary>
        protected Dictionary<int, int> mCraftItemsPanelIndexToWorkshopCrafablesIndex;

        /// <summary>
        /// Only stores the workshop; SetupPanel, which needs mWorkshop, builds the controls later.
        /// </summary>
        public WorkshopCraftUI(GUI.Controls.Manager manager, Workshop shop)
            : base(manager)
        {
            mWorkshop = shop;
        }

        #region creation

        /// <summary>
        /// Builds the tab top-down: title and craftable list on the left, then the skill label and
        /// ingredients panel below them, the job queue in the middle, and job controls to the right
        /// of the queue. The order matters: the dictionary must exist before
        /// createCraftableItemsPanel fills it, and mJobQueueBox must exist (via CreateJobQueue)
        /// before the right-hand controls position themselves against it.
        /// </summary>
        public override void SetupPanel()
        {
            // Subscribed first, although CreateJobQueue_Resize reads controls that are only
            // assigned later in this method.
            Resize += new ResizeEventHandler(CreateJobQueue_Resize);
            // No queue row is selected yet.
            mSelectedJob = null;

            GUI.Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;


            GUI.Controls.Label title = new Label(manager);
            title.Text = A.StringPool.GetString(14010);//"To Craft...";
            title.Anchor = Anchors.Left | Anchors.Top;
            title.Left = title.Margins.Left;
            title.Top = title.Margins.Top;
            title.Width = ClientWidth / 3;
            Add(title);

            // Must be created before createCraftableItemsPanel runs, because that method adds one
            // entry per row it lists.
            mCraftItemsPanelIndexToWorkshopCrafablesIndex = new Dictionary<int, int>();

            // column 1  craftable items
            mCraftableItemsPanel = createCraftableItemsPanel();
            // Placed directly under the title, stacking the bottom margin of the title and the top
            // margin of the list.
            mCraftableItemsPanel.Top = title.ControlRect.Bottom + title.Margins.Bottom + mCraftableItemsPanel.Margins.Top;
            mCraftableItemsPanel.Left = mCraftableItemsPanel.Margins.Left;
            Add(mCraftableItemsPanel);


            GameDefs gamedefs = GnomanEmpire.Instance.GameDefs;
            // Looked up by the workshop's ID. Its CraftableItems array is what the dictionary
            // values index into, and the lambdas below capture it.
            WorkshopDef workshopDef = gamedefs.WorkshopDef(mWorkshop.WorkshopID);

            Label skillLabel = new Label(manager);
            skillLabel.Text = A.StringPool.GetString(14041);//"Components...";
            skillLabel.Anchor = Anchors.Left | Anchors.Top;
            skillLabel.Left = skillLabel.Margins.Left;
            // Sits under the craftable list, so its Top comes from the list's Top plus Height;
            // that height is ClientHeight / 2, set in createCraftableItemsPanel.
            skillLabel.Top = mCraftableItemsPanel.Top + mCraftableItemsPanel.Height + mCraftableItemsPanel.Margins.Top + skillLabel.Margins.Top;
            skillLabel.Width = ClientWidth / 3;
            Add(skillLabel);

            // column2 item selected ingredients
            mIngredientsPanel = new CraftItemPanel(manager);
            mIngredientsPanel.Anchor = Anchors.Left | Anchors.Top;
            // Stacked under the skill label. Its height is set at the end of SetupPanel, once the
            // craft button's Top is known.
            mIngredientsPanel.Top = skillLabel.Top + skillLabel.Height + skillLabel.Margins.Bottom + mIngredientsPanel.Margins.Top;
            mIngredientsPanel.Left = mIngredientsPanel.Margins.Left;
            mIngredientsPanel.Width = ClientWidth / 3;
            Add(mIngredientsPanel);

            // Guarded because with no unlocked blueprints the list is empty and key 0 is absent
            // from the dictionary.
            if (mCraftableItemsPanel.Items.Count > 0)
            {
                // Row 0 can map to a non-zero definition index when earlier CraftableItems were
                // skipped as locked. For example, if items 0 and 1 are locked and item 2 is the
                // first unlocked, row 0 maps to 2.
                int selectedWorkshopIndex = mCraftItemsPanelIndexToWorkshopCrafablesIndex[0];
                mIngredientsPanel.UpdateComponent(workshopDef.CraftableItems[selectedWorkshopIndex]);

                // The pooled format is filled with the skill's name and the required level.
                skillLabel.Text = String.Format(A.StringPool.GetString(1882), gamedefs.SkillDef(workshopDef.CraftableItems[selectedWorkshopIndex].SkillUsed).Name, workshopDef.CraftableItems[selectedWorkshopIndex].RequiredSkillLevel);
            }

            // Second ItemIndexChanged handler on this list. Besides the ingredients and button
            // text also set in createCraftableItemsPanel, it refreshes the skill label, which
            // exists only as a local in this method.
            mCraftableItemsPanel.ItemIndexChanged += new EventHandler((sender, e) =>
            {
                // A cleared selection gives InvalidIndex, which has no dictionary entry, so the
                // handler exits.
                if (mCraftableItemsPanel.ItemIndex == ListBox.InvalidIndex)
                {
                    return;
                }
                int actualIndex = mCraftItemsPanelIndexToWorkshopCrafablesIndex[mCraftableItemsPanel.ItemIndex];
                CraftableItem craftableItem = workshopDef.CraftableItems[actualIndex];
                mIngredientsPanel.UpdateComponent(craftableItem);

                skillLabel.Text = String.Format(A.StringPool.GetString(1882), gamedefs.SkillDef(craftableItem.SkillUsed).Name, craftableItem.RequiredSkillLevel);

                // mCraftButton is assigned below this lambda. The lambda only runs on later
                // selection changes, and the only one in this method comes at its end, after the
                // button exists.
                mCraftButton.Text = String.Format(A.StringPool.GetString(58394), mCraftableItemsPanel.Items[mCraftableItemsPanel.ItemIndex]);
            });


            // Craft button pinned bottom-left. Its Top is derived from ClientHeight, and the queue
            // list and ingredients panel heights are computed from it at the end of this method.
            mCraftButton = new Button(manager);
            mCraftButton.Init();
            mCraftButton.Text = A.StringPool.GetString(14058);// "Craft";

            mCraftButton.Margins = new Margins(10);
            mCraftButton.Width = 80;
            mCraftButton.Left = mCraftButton.Margins.Left;
            mCraftButton.Top = ClientHeight - mCraftButton.Height - mCraftButton.Margins.Vertical;
            mCraftButton.Anchor = Anchors.Left | Anchors.Bottom;

            // With nothing craftable, no click handler is attached, so the button does nothing.
            if (mCraftableItemsPanel.Items.Count > 0)
            {
                mCraftButton.Click += new EventHandler((sender, e) =>
                {
                    // Nothing is queued unless the ingredients panel reports the item can be
                    // crafted.
                    if (mIngredientsPanel.CanCraft())
                    {
                        int numberOfJobsBeforeAdding = mWorkshop.JobQueue.Count;
                        List<string> mats = mIngredientsPanel.ComponentMaterials();
                        // Queues the job on the workshop with Fine quality and false as the final
                        // argument. A row is appended right here. If CraftItem added one job, the
                        // counts stay equal and Update only relabels rather than rebuilding the
                        // list.
                        mWorkshop.CraftItem(mIngredientsPanel.ItemToCraft, mats,
                            ItemQuality.Fine,
                            false);

                        // The row name uses the same rule as jobQuequeLabel, without the suffixes.
                        // A conversion material other than "none" wins; otherwise the first
                        // component material is used; if that is also "none", the item's group
                        // name is used. RenameJobQueue later replaces it with the full label.
                        string jobName;
                        if (mIngredientsPanel.ItemToCraft.ConversionMaterial == "none")
                        {
                            if (mats[0] == "none")
                            {
                                jobName = Item.GroupName(mIngredientsPanel.ItemToCraft.ItemID);
                            }
                            else
                            {
                                jobName = Item.Name(mIngredientsPanel.ItemToCraft.ItemID, mats[0]);
                            }
                        }
                        else
                        {
                            jobName = Item.Name(mIngredientsPanel.ItemToCraft.ItemID, mIngredientsPanel.ItemToCraft.ConversionMaterial);
                        }
                        mJobQueueBox.Items.Add(jobName);

                        // Selects the new last row, so the job just queued becomes the one the
                        // right-hand controls edit.
                        mJobQueueBox.ItemIndex = mJobQueueBox.Items.Count - 1;
                    }
                });
            }
            Add(mCraftButton);

            // The queue column starts just right of the ingredients panel and its right margin;
            // CreateJobQueue_Resize later moves and widens it.
            CreateJobQueue(mIngredientsPanel.Left + mIngredientsPanel.Width + mIngredientsPanel.Margins.Right);


            // Right-hand controls sit to the right of the queue box, each stacked under the
            // previous one. Each handler acts only on the job at the queue box's selected index,
            // after checking that index is valid and below JobQueue.Count.
            CheckBox craftRepeat = new CheckBox(manager);
            craftRepeat.Init();
            craftRepeat.Text = A.StringPool.GetString(14069);//"Repeat Job";
            craftRepeat.ToolTip.Text = A.StringPool.GetString(14082);
            craftRepeat.Margins = new Margins(10);
            craftRepeat.Width = 200;
            craftRepeat.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + craftRepeat.Margins.Left;
            craftRepeat.Top = mJobQueueBox.Top + craftRepeat.Margins.Top;
            craftRepeat.Anchor = Anchors.Left | Anchors.Bottom;
            Add(craftRepeat);

            // The click handlers below keep repeat and craft-to exclusive: checking one unchecks
            // the other and resets the job's matching field.
            mCraftToBox = new CheckBox(manager);
            mCraftToBox.Init();
            mCraftToBox.Text = A.StringPool.GetString(14171);//"Repeat Until (a total)";
            mCraftToBox.ToolTip.Text = A.StringPool.GetString(14188);
            mCraftToBox.Margins = new Margins(10);
            mCraftToBox.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + mCraftToBox.Margins.Left;
            mCraftToBox.Top = craftRepeat.Top + craftRepeat.Height + craftRepeat.Margins.Bottom + mCraftToBox.Margins.Top;
            // Stretches from its left edge to the panel's right margin.
            mCraftToBox.Width = ClientWidth - mCraftToBox.Margins.Right - mCraftToBox.Left;
            mCraftToBox.Anchor = Anchors.Left | Anchors.Bottom;
            Add(mCraftToBox);

            mCraftToNumber = new TextBox(manager);
            mCraftToNumber.Init();
            // Default count text. The same pooled string is restored, with 20 as its number, when
            // a parsed count is below 1.
            mCraftToNumber.Text = A.StringPool.GetString(14332);//"20";
            mCraftToNumber.Width = 110;
            mCraftToNumber.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + mCraftToNumber.Margins.Left;
            mCraftToNumber.Top = mCraftToBox.Top + mCraftToBox.Height + mCraftToBox.Margins.Bottom + mCraftToNumber.Margins.Top;
            mCraftToNumber.Anchor = Anchors.Left | Anchors.Bottom;
            // Disabled until the craft-to box is checked; its CheckedChanged handler and
            // OnActivate re-enable it.
            mCraftToNumber.Enabled = false;
            // Writes the typed count straight into the selected job and refreshes that job's row
            // label.
            mCraftToNumber.TextChanged += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        uint craftTo;
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        // UInt32.TryParse rejects negative numbers and non-numeric text, so a
                        // parsed craftTo is never negative.
                        if (UInt32.TryParse(mCraftToNumber.Text, out craftTo))
                        {
                            // Zero is the only parsed value below 1. It is replaced by the
                            // default, so typing "0" stores 20 and shows the default text.
                            if (craftTo < 1)
                            {
                                mCraftToNumber.Text = A.StringPool.GetString(14332);//"20";
                                craftTo = 20;
                            }
                            job.CraftTo = craftTo;
                        }
                        else
                        {
                            // Unparsable text reverts to the job's current count. An empty box is
                            // left alone so it can be cleared before a new number is typed; the
                            // job keeps its old CraftTo meanwhile.
                            if (mCraftToNumber.Text != String.Empty)
                            {
                                mCraftToNumber.Text = job.CraftTo.ToString();
                            }
                        }
                        // The row text is rebuilt from the job so the count and repeat suffixes
                        // stay current.
                        mJobQueueBox.Items[mJobQueueBox.ItemIndex] = this.jobQuequeLabel(job);
                    }
                }
            });
            Add(mCraftToNumber);


            // Checking repeat clears any craft-to target and unchecks the craft-to box; unchecking
            // only clears Repeat.
            craftRepeat.Click += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        job.Repeat = craftRepeat.Checked;
                        if (craftRepeat.Checked)
                        {
                            job.CraftTo = 0;
                            mCraftToBox.Checked = false;
                        }
                        mJobQueueBox.Items[mJobQueueBox.ItemIndex] = this.jobQuequeLabel(job);
                    }
                }
            });

            // Keeps the number box enabled only while the craft-to box is checked.
            mCraftToBox.CheckedChanged += new EventHandler((sender, e) =>
            {
                mCraftToNumber.Enabled = mCraftToBox.Checked;
            });
            // On check, repeat is turned off and the target is taken from the number box if it
            // parses; otherwise CraftTo is left unchanged. Unchecking sets CraftTo to 0, which
            // jobQuequeLabel and the selection handler treat as no target.
            mCraftToBox.Click += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        if (mCraftToBox.Checked)
                        {
                            job.Repeat = false;
                            craftRepeat.Checked = false;
                            uint craftTo;
                            if (UInt32.TryParse(mCraftToNumber.Text, out craftTo))
                            {
                                job.CraftTo = craftTo;
                            }
                        }
                        else
                        {
                            job.CraftTo = 0;
                        }
                        mJobQueueBox.Items[mJobQueueBox.ItemIndex] = this.jobQuequeLabel(job);
                    }
                }
            });

            CheckBox autoJob = new CheckBox(manager);
            autoJob.Init();
            autoJob.Text = A.StringPool.GetString(14335);//"Auto Queue Sub-job";
            autoJob.ToolTip.Text = A.StringPool.GetString(1968);
            autoJob.Margins = new Margins(10);
            autoJob.Width = 200;
            autoJob.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + autoJob.Margins.Left;
            autoJob.Top = mCraftToNumber.Top + mCraftToNumber.Height + mCraftToNumber.Margins.Bottom + autoJob.Margins.Top;
            autoJob.Anchor = Anchors.Left | Anchors.Bottom;
            // Only the job's AutoQueue flag changes. The row label does not include it, so no
            // relabel is needed.
            autoJob.Click += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        job.AutoQueue = autoJob.Checked;
                    }
                }
            });
            Add(autoJob);

            Button moveJobUp = new Button(manager);
            moveJobUp.Init();
            moveJobUp.Text = A.StringPool.GetString(14370);
            moveJobUp.Margins = new Margins(10);
            moveJobUp.Width = 110;
            moveJobUp.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + moveJobUp.Margins.Left;
            moveJobUp.Top = autoJob.Top + autoJob.Height + autoJob.Margins.Bottom + moveJobUp.Margins.Top;
            moveJobUp.Anchor = Anchors.Left | Anchors.Bottom;
            moveJobUp.Click += new EventHandler((sender, e) =>
            {

                // Row 0 cannot move up. The workshop reorders its queue first, then the list row
                // is moved to match.
                if (mJobQueueBox.ItemIndex > 0)
                {
                    mWorkshop.MoveJob(mJobQueueBox.ItemIndex, true);

                    // The row object is held, removed and reinserted one place higher, and the
                    // selection follows it. For example, selected row 3 becomes row 2 and
                    // ItemIndex goes from 3 to 2.
                    object tmpValue = mJobQueueBox.Items[mJobQueueBox.ItemIndex];

                    mJobQueueBox.Items.RemoveAt(mJobQueueBox.ItemIndex);
                    mJobQueueBox.Items.Insert(mJobQueueBox.ItemIndex - 1, tmpValue);
                    mJobQueueBox.ItemIndex--;
                }
            });
            Add(moveJobUp);

            Button moveJobDown = new Button(manager);
            moveJobDown.Init();
            moveJobDown.Text = A.StringPool.GetString(14385);
            moveJobDown.Margins = new Margins(10);
            moveJobDown.Width = 110;
            moveJobDown.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + moveJobDown.Margins.Left;
            moveJobDown.Top = moveJobUp.Top + moveJobUp.Height + moveJobUp.Margins.Bottom + moveJobDown.Margins.Top;
            moveJobDown.Anchor = Anchors.Left | Anchors.Bottom;
            moveJobDown.Click += new EventHandler((sender, e) =>
            {

                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        // The last row cannot move down; otherwise the row moves one place lower,
                        // mirroring MoveJob with false.
                        if (mJobQueueBox.ItemIndex < mJobQueueBox.Items.Count - 1)
                        {
                            mWorkshop.MoveJob(mJobQueueBox.ItemIndex, false);

                            object tmpValue = mJobQueueBox.Items[mJobQueueBox.ItemIndex];

                            mJobQueueBox.Items.RemoveAt(mJobQueueBox.ItemIndex);
                            mJobQueueBox.Items.Insert(mJobQueueBox.ItemIndex + 1, tmpValue);
                            mJobQueueBox.ItemIndex++;
                        }
                    }
                }
            });
            Add(moveJobDown);

            Button cancelJob = new Button(manager);
            cancelJob.Init();
            cancelJob.Text = A.StringPool.GetString(8956);
            cancelJob.Margins = new Margins(10);
            cancelJob.Width = 110;
            cancelJob.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + cancelJob.Margins.Left;
            cancelJob.Top = moveJobDown.Top + moveJobDown.Height + moveJobDown.Margins.Bottom + cancelJob.Margins.Top;
            cancelJob.Anchor = Anchors.Left | Anchors.Bottom;
            cancelJob.Click += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        // Cancels in the workshop, then drops the same row and clamps the
                        // selection to the new last row. For example, cancelling row 4 of 5 leaves
                        // 4 rows and selects row 3; cancelling the only row gives Math.Min(0, -1)
                        // = -1.
                        mWorkshop.CancelJob(mJobQueueBox.ItemIndex);

                        mJobQueueBox.Items.RemoveAt(mJobQueueBox.ItemIndex);
                        mJobQueueBox.ItemIndex = Math.Min(mJobQueueBox.ItemIndex, mJobQueueBox.Items.Count - 1);
                    }
                }
            });
            Add(cancelJob);

            // Sub-job and parent-job label/button pairs start hidden. The queue selection handler
            // shows them and sets their Top when the selected job has a child or a parent.
            Label subJobLabel = new Label(manager);
            subJobLabel.Init();
            subJobLabel.Visible = false;
            subJobLabel.Text = A.StringPool.GetString(14404);//"Sub Job";
            subJobLabel.Margins = new Margins(10);
            subJobLabel.Width = 110;
            subJobLabel.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + cancelJob.Margins.Left;
            subJobLabel.Anchor = Anchors.Left | Anchors.Bottom;
            Add(subJobLabel);

            Button subJobButton = new Button(manager);
            subJobButton.Init();
            subJobButton.Visible = false;
            subJobButton.Text = A.StringPool.GetString(14404);//"Sub Job";
            subJobButton.Margins = new Margins(10);
            subJobButton.Width = 110;
            subJobButton.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + cancelJob.Margins.Left;
            subJobButton.Anchor = Anchors.Left | Anchors.Bottom;
            // Opens the child job's workshop details, but only when that entity is a Workshop
            // other than this one.
            subJobButton.Click += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        if (job.HasChildJob)
                        {
                            Workshop selected = GnomanEmpire.Instance.EntityManager.Entity(job.ChildJob.Workshop) as Workshop;
                            if (selected != null)
                            {
                                if (selected != mWorkshop)
                                {
                                    selected.ShowDetailsUI();
                                }
                            }
                        }
                    }
                }
            });
            Add(subJobButton);

            Label parentJobLabel = new Label(manager);
            parentJobLabel.Init();
            parentJobLabel.Visible = false;
            parentJobLabel.Text = A.StringPool.GetString(14415);//"Parent Job";
            parentJobLabel.Margins = new Margins(10);
            parentJobLabel.Width = 110;
            parentJobLabel.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + cancelJob.Margins.Left;
            parentJobLabel.Anchor = Anchors.Left | Anchors.Bottom;
            Add(parentJobLabel);

            Button parentJobButton = new Button(manager);
            parentJobButton.Init();
            parentJobButton.Visible = false;
            parentJobButton.Text = A.StringPool.GetString(14415);//"Parent Job";
            parentJobButton.Margins = new Margins(10);
            parentJobButton.Width = 110;
            parentJobButton.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + cancelJob.Margins.Left;
            parentJobButton.Anchor = Anchors.Left | Anchors.Bottom;
            // Opens the parent workshop's details. If the parent entity is not a Workshop, the
            // parent job's own UI is shown instead, when that job exists.
            parentJobButton.Click += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        if (job.HasParent)
                        {
                            Workshop selected = GnomanEmpire.Instance.EntityManager.Entity(job.ParentWorkshop) as Workshop;
                            if (selected != null)
                            {
                                if (selected != mWorkshop)
                                {
                                    selected.ShowDetailsUI();
                                }
                            }
                            else if (job.ParentJob != null)
                            {
                                job.ParentJob.ShowUI();
                            }
                        }
                    }
                }
            });
            Add(parentJobButton);

            // Syncs the right-hand column to the selected row. It loads Repeat, CraftTo and
            // AutoQueue into the controls and hides the editing controls for jobs with a parent.
            // It then restacks the move buttons and the sub-job and parent-job controls from a
            // running top value.
            mJobQueueBox.ItemIndexChanged += new EventHandler((sender, e) =>
            {
                if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex && mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                {
                    WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                    mSelectedJob = job;
                    craftRepeat.Checked = job.Repeat;
                    // CraftTo of 0 means no target; in that case the number box keeps its last
                    // text.
                    mCraftToBox.Checked = job.CraftTo > 0;
                    if (job.CraftTo > 0)
                    {
                        mCraftToNumber.Text = job.CraftTo.ToString();
                    }

                    autoJob.Checked = job.AutoQueue;
                    // Jobs that have a parent get only the move buttons and the navigation
                    // controls; repeat, craft-to, auto-queue and cancel are hidden.
                    craftRepeat.Visible = !job.HasParent;
                    mCraftToBox.Visible = !job.HasParent;
                    mCraftToNumber.Visible = !job.HasParent;
                    autoJob.Visible = !job.HasParent;
                    cancelJob.Visible = !job.HasParent;

                    if (job.HasParent)
                    {
                        // With the controls above hidden, the move buttons shift up to the top of
                        // the queue box.
                        moveJobUp.Top = mJobQueueBox.Top + moveJobUp.Margins.Top;
                    }
                    else
                    {
                        moveJobUp.Top = autoJob.Top + autoJob.Height + autoJob.Margins.Bottom + moveJobUp.Margins.Top;
                    }
                    moveJobDown.Top = moveJobUp.Top + moveJobUp.Height + moveJobUp.Margins.Bottom + moveJobDown.Margins.Top;
                    // top tracks the next free y position. It starts under cancel, or under
                    // move-down when cancel is hidden, and each shown label or button adds its
                    // height plus bottom margin.
                    int top = cancelJob.Top + cancelJob.Height + cancelJob.Margins.Bottom;
                    if (job.HasParent)
                    {
                        top = moveJobDown.Top + moveJobDown.Height + moveJobDown.Margins.Bottom;
                    }

                    subJobLabel.Visible = job.HasChildJob;
                    subJobButton.Visible = job.HasChildJob;
                    if (job.HasChildJob)
                    {
                        subJobLabel.Text = String.Format(A.StringPool.GetString(58413), job.ChildName());
                        subJobLabel.Top = top + subJobLabel.Margins.Top;
                        top += subJobLabel.Height + subJobLabel.Margins.Bottom;

                        Workshop wshop = GnomanEmpire.Instance.EntityManager.Entity(job.ChildJob.Workshop) as Workshop;
                        // The text is set only when the entity is a workshop, like the parent branch below.
                        if (wshop != null)
                        {
                            subJobButton.Text = wshop.Name();
                        }
                        subJobButton.Top = top + subJobButton.Margins.Top;
                        top += subJobButton.Height + subJobButton.Margins.Bottom;
                    }

                    parentJobLabel.Visible = job.HasParent;
                    parentJobButton.Visible = job.HasParent;
                    if (job.HasParent)
                    {
                        // The pooled format is filled with the parent's name, and the label is
                        // stacked below any sub-job controls.
                        parentJobLabel.Text = String.Format(A.StringPool.GetString(58438), job.ParentName());
                        parentJobLabel.Top = top + parentJobLabel.Margins.Top;
                        top += parentJobLabel.Height + parentJobLabel.Margins.Bottom;

                        Workshop wshop = GnomanEmpire.Instance.EntityManager.Entity(job.ParentWorkshop) as Workshop;
                        if (wshop != null)
                        {
                            parentJobButton.Text = wshop.Name();
                        }
                        else if (job.ParentJob != null)
                        {
                            parentJobButton.Text = job.ParentJob.JobName();
                        }

                        parentJobButton.Top = top + parentJobButton.Margins.Top;
                        top += parentJobButton.Height + parentJobButton.Margins.Bottom;
                    }
                }
                else
                {
                    // With no valid selection, the editing and navigation controls are hidden and
                    // the move buttons return under the number box.
                    mSelectedJob = null;
                    moveJobUp.Top = mCraftToNumber.Top + mCraftToNumber.Height + mCraftToNumber.Margins.Bottom + moveJobUp.Margins.Top;
                    moveJobDown.Top = moveJobUp.Top + moveJobUp.Height + moveJobUp.Margins.Bottom + moveJobDown.Margins.Top;

                    craftRepeat.Visible = false;
                    mCraftToBox.Visible = false;
                    mCraftToNumber.Visible = false;
                    cancelJob.Visible = false;

                    subJobLabel.Visible = false;
                    subJobButton.Visible = false;
                    parentJobLabel.Visible = false;
                    parentJobButton.Visible = false;
                }
            });
            // Both columns end just above the craft button's top margin; this is done last because
            // the button's Top is only known now.
            mJobQueueBox.Height = mCraftButton.Top - mCraftButton.Margins.Top - mJobQueueBox.Top - mJobQueueBox.Margins.Bottom;
            mIngredientsPanel.Height = mCraftButton.Top - mCraftButton.Margins.Top - mIngredientsPanel.Top - mIngredientsPanel.Margins.Bottom;
            // Selects the first craftable row so the ingredients panel and the button text show an
            // item from the start.
            mCraftableItemsPanel.ItemIndex = 0;
        }
        /// <summary>
        /// Adds the queue heading and list starting at x = left and fills one row per job in
        /// JobQueue order, which every index-based handler relies on. The heading follows the
        /// list's width and left edge whenever the list is resized.
        /// </summary>
        protected void CreateJobQueue(int left)
        {
            Label queueLabel = new Label(Manager);
            queueLabel.Init();
            queueLabel.Text = A.StringPool.GetString(14422);// "Job Queue";
            queueLabel.Left = left + queueLabel.Margins.Left;
            queueLabel.Top = queueLabel.Margins.Top;
            queueLabel.Width = ClientWidth / 3;
            Add(queueLabel);

            mJobQueueBox = new ListBox(Manager);
            mJobQueueBox.Init();
            mJobQueueBox.HideSelection = false;
            mJobQueueBox.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            mJobQueueBox.Top = queueLabel.ControlRect.Bottom + queueLabel.Margins.Bottom + mJobQueueBox.Margins.Top;
            mJobQueueBox.Left = left + mJobQueueBox.Margins.Left;
            mJobQueueBox.Width = ClientWidth / 3;
            mJobQueueBox.Resize += new ResizeEventHandler((sender, e) =>
            {
                queueLabel.Width = mJobQueueBox.Width;
                queueLabel.Left = mJobQueueBox.Left;
            });

            foreach (WorkshopJob job in mWorkshop.JobQueue)
            {
                mJobQueueBox.Items.Add(jobQuequeLabel(job));
            }
            Add(mJobQueueBox);
        }
        /// <summary>
        /// Rebuilds every row from JobQueue and reselects the row holding mSelectedJob. If that job
        /// is no longer queued, or the queue is empty, selection falls back to row 0.
        /// </summary>
        protected virtual void RecreateJobQueue()
        {

            int selected = 0;
            mJobQueueBox.Items.Clear();
            for (int x = 0; x < mWorkshop.JobQueue.Count; ++x)
            {
                WorkshopJob job = mWorkshop.JobQueue[x];
                if (job == mSelectedJob)
                {
                    selected = x;
                }
                mJobQueueBox.Items.Add(jobQuequeLabel(job));
            }
            mJobQueueBox.ItemIndex = selected;
        }
        /// <summary>
        /// Relabels rows in place without touching the selection. It is called only when the counts
        /// match, so index x is valid in both the list and the queue.
        /// </summary>
        protected virtual void RenameJobQueue()
        {
            for (int x = 0; x < mWorkshop.JobQueue.Count; ++x)
            {
                WorkshopJob job = mWorkshop.JobQueue[x];
                mJobQueueBox.Items[x] = jobQuequeLabel(job);
            }
        }
        /// <summary>
        /// Lists each craftable item whose blueprint is unlocked and records a
        /// row-to-CraftableItems index mapping in the dictionary. Locked entries are skipped, so
        /// row and definition indices can differ. The dictionary must already exist.
        /// </summary>
        private ListBox createCraftableItemsPanel()
        {
            GameDefs gamedefs = GnomanEmpire.Instance.GameDefs;
            WorkshopDef workshopDef = gamedefs.WorkshopDef(mWorkshop.WorkshopID);

            Game.GUI.Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;
            ListBox craftableItems = new ListBox(manager);
            craftableItems.Init();
            craftableItems.HideSelection = false;
            craftableItems.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            craftableItems.Width = ClientWidth / 3;
            craftableItems.Height = ClientHeight / 2;
            BlueprintManager blueprintManager = GnomanEmpire.Instance.Fortress.BlueprintManager;

            for (int i = 0; i < workshopDef.CraftableItems.Length; ++i)
            {
                CraftableItem craftableItem = workshopDef.CraftableItems[i];
                if (blueprintManager.UnlockedBlueprint(craftableItem.BlueprintID))
                {
                    ItemDef itemDef = gamedefs.ItemDef(craftableItem.ItemID);
                    if (itemDef.Name != null)
                    {
                        string amount = "";
                        // A quantity prefix is added only for batches above one; for example,
                        // Quantity 3 puts the pooled format filled with 3 before the name.
                        if (craftableItem.Quantity > 1)
                        {
                            amount = String.Format(A.StringPool.GetString(14441), craftableItem.Quantity);
                        }
                        // With "none" as the conversion material, the item's group name is listed
                        // instead of a material-specific name.
                        if (craftableItem.ConversionMaterial == "none")
                        {
                            craftableItems.Items.Add(amount + Item.GroupName(craftableItem.ItemID));
                        }
                        else
                        {
                            craftableItems.Items.Add(amount + Item.Name(craftableItem.ItemID, craftableItem.ConversionMaterial));
                        }
                    }
                    else
                    {
                        // Items whose definition has a null Name show the definition's GroupName,
                        // with no quantity prefix.
                        craftableItems.Items.Add(itemDef.GroupName);
                    }
                    // The key is the row just added (Count - 1), and the value is the definition
                    // index i.
                    mCraftItemsPanelIndexToWorkshopCrafablesIndex.Add(craftableItems.Items.Count - 1, i);

                }
            }
            // Keeps the ingredients panel and craft button text on the chosen item.
            // mIngredientsPanel and mCraftButton are assigned later in SetupPanel, before the
            // selection is first set there.
            craftableItems.ItemIndexChanged += new EventHandler((sender, e) =>
            {
                if (craftableItems.ItemIndex == ListBox.InvalidIndex)
                {
                    return;
                }
                int actualIndex = mCraftItemsPanelIndexToWorkshopCrafablesIndex[craftableItems.ItemIndex];
                mIngredientsPanel.UpdateComponent(workshopDef.CraftableItems[actualIndex]);
                mCraftButton.Text = String.Format(A.StringPool.GetString(58394), craftableItems.Items[craftableItems.ItemIndex]);
            });
            return craftableItems;
        }
        #endregion

        /// <summary>
        /// Builds a job's row label. The base name follows the craft-click material rule; a repeat
        /// suffix follows, or else a craft-to suffix with the count when CraftTo is above 0; then
        /// the parent and child suffixes are added. For example, a repeating job with a child gets
        /// name, repeat text, then child text.
        /// </summary>
        private string jobQuequeLabel(WorkshopJob job)
        {

            string itemStr;
            if (job.CraftableItem.ConversionMaterial == "none")
            {
                // Only the first component material names the item, so MaterialIDs must hold at
                // least one entry.
                if (job.MaterialIDs[0] == "none")
                {
                    itemStr = Item.GroupName(job.CraftableItem.ItemID);
                }
                else
                {
                    itemStr = Item.Name(job.CraftableItem.ItemID, job.MaterialIDs[0]);
                }
            }
            else
            {
                itemStr = Item.Name(job.CraftableItem.ItemID, job.CraftableItem.ConversionMaterial);

            }

            if (job.Repeat)
            {
                itemStr += A.StringPool.GetString(14452);//" Repeating";
            }
            else if (job.CraftTo > 0)
            {
                itemStr += String.Format(A.StringPool.GetString(14471), job.CraftTo);
            }
            if (job.HasParent)
            {
                itemStr += String.Format(A.StringPool.GetString(14484), job.ParentName());
            }
            if (job.HasChildJob)
            {
                itemStr += String.Format(A.StringPool.GetString(14505), job.ChildName());
            }
            return itemStr;
        }

        /// <summary>
        /// Drops row 0 when the list has more rows than JobQueue. At most one row is removed per
        /// call; Update's count check rebuilds the list if a mismatch remains.
        /// </summary>
        public void CompletedJob()
        {
            if (mJobQueueBox.Items.Count > mWorkshop.JobQueue.Count)
            {
                mJobQueueBox.Items.RemoveAt(0);
            }
        }

        /// <summary>
        /// Reselects the first craftable row each time the tab activates and restores the number
        /// box's enabled state. The null checks cover activation before SetupPanel has run.
        /// </summary>
        public override void OnActivate()
        {
            if (mCraftableItemsPanel != null)
            {
                mCraftableItemsPanel.ItemIndex = 0;
            }
            if (mCraftToNumber != null && mCraftToBox != null)
            {
                mCraftToNumber.Enabled = mCraftToBox.Checked;
            }
        }
        /// <summary>
        /// Re-splits the width left of the right-hand column: the craftable list gets a quarter,
        /// the ingredients panel matches it, and the queue box takes the rest. For example,
        /// ClientWidth 1000, craft-to width 300, all margins 10 and list left 10 give
        /// totalClientWidth 680 and remaining 670. The list width is then 670 / 4 - 10 = 157, and
        /// the queue starts at 187 with width 493.
        /// </summary>
        private void CreateJobQueue_Resize(object sender, ResizeEventArgs e)
        {
            int totalClientWidth = ClientWidth - mCraftToBox.Margins.Right - mCraftToBox.Width - mJobQueueBox.Margins.Right;
            int totalRemainingWidth = totalClientWidth - mCraftableItemsPanel.Left;
            mCraftableItemsPanel.Width = (totalRemainingWidth / 4) - mCraftableItemsPanel.Margins.Right;
            mIngredientsPanel.Width = mCraftableItemsPanel.Width;
            mJobQueueBox.Left = mCraftableItemsPanel.Left + mCraftableItemsPanel.Width + mCraftableItemsPanel.Margins.Right + mJobQueueBox.Margins.Left;
            mJobQueueBox.Width = totalClientWidth - mJobQueueBox.Left;
        }

        /// <summary>
        /// Per-frame sync with the workshop. A count change rebuilds the whole list and reselects
        /// mSelectedJob; otherwise rows are relabeled so suffixes track job changes made elsewhere.
        /// It is skipped until SetupPanel has built the queue box.
        /// </summary>
        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (mJobQueueBox == null)
            {
                return;
            }
            if (mWorkshop.JobQueue.Count != mJobQueueBox.Items.Count)
            {
                RecreateJobQueue();
            }
            else
            {
                RenameJobQueue();
            }

        }
    }
}
