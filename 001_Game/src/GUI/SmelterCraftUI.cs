/*
 * Builds and drives the smelter's crafting window: a list of craftable items whose blueprints are
 * unlocked, an ingredients panel, a quality selector, a craft button and an editable job queue.
 * SetupPanel lays the controls out top to bottom and left to right, placing each one from the
 * bottom or right edge and margins of a control placed before it. It also wires event handlers
 * that read and write the workshop's job queue. Selecting a craftable item refreshes the
 * ingredients panel, skill label, craft button text and quality choice, and pressing craft queues
 * a job on the workshop and appends a display entry. The queue list box mirrors each add, move and
 * cancel so its rows stay index-aligned with mWorkshop.JobQueue, and CompletedSmeltJob trims the
 * list after the workshop's queue shrinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;
using Game.GUI;
using Game.GUI.Controls;
using EventArgs = Game.GUI.Controls.EventArgs;

namespace Game.GUI
{    
    /// <summary>
    /// Smelter-specific crafting panel that adds a quality selector and its own job queue column to
    /// the inherited workshop crafting UI; it uses the inherited fields mWorkshop,
    /// mCraftableItemsPanel, mIngredientsPanel, mCraftButton, mJobQueueBox, mCraftToBox and
    /// mCraftToNumber.
    /// </summary>
    public sealed class SmelterCraftUI : WorkshopCraftUI
    {        
        /// <summary>
        /// Quality choice for the next craft; its ItemIndex is turned into an ItemQuality and an
        /// at-most flag by SelectedQuality and IsAtMostQuality, and it is reset whenever a
        /// different craftable item is selected.
        /// </summary>
        private ComboBox mQualityBox;
        /// <summary>
        /// Unlocked craftable items in the same order as the rows of mCraftableItemsPanel, so a row
        /// index can be used directly as an index here; CreateCraftableItemsPanel replaces this
        /// list with a fresh one each time it runs.
        /// </summary>
        private List<CraftableItem> mUnlockedItems = new List<CraftableItem>();
        
        public SmelterCraftUI(Manager manager, Smelter shop) : base(manager, shop) { }

        /// <summary>
        /// Controls are created in dependency order: CreateSmeltJobQueue must run before anything
        /// that reads mJobQueueBox's position or subscribes to its events, and mCraftButton must
        /// exist before the final selection at the end triggers handlers that write its text.
        /// </summary>
        public override void SetupPanel()
        {
            Manager manager = GnomanEmpire.Instance.GuiManager.Manager;
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(mWorkshop.WorkshopID);
            
            Label itemsLabel = new Label(manager);
            itemsLabel.Text = A.StringPool.GetString(34418);
            itemsLabel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60064);
            itemsLabel.Left = itemsLabel.Margins.Left;
            itemsLabel.Top = itemsLabel.Margins.Top;
			itemsLabel.Width = A.ConstantPool.GetInt32(60068);
            Add(itemsLabel);
            
            mCraftableItemsPanel            = CreateCraftableItemsPanel();
            // Each control's Top is the previous control's bottom plus both controls' margins, so
            // moving or resizing one control shifts everything placed below it.
            mCraftableItemsPanel.Top        = itemsLabel.ControlRect.Bottom + itemsLabel.Margins.Bottom + mCraftableItemsPanel.Margins.Top;
            mCraftableItemsPanel.Left       = mCraftableItemsPanel.Margins.Left;
            Add(mCraftableItemsPanel);
            
	            Label skillLabel = new Label(manager);
	            skillLabel.Text = A.StringPool.GetString(14041);
	            skillLabel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60072);
	            skillLabel.Left = skillLabel.Margins.Left;
	            // Placed from the list's Top plus Height rather than ControlRect.Bottom, with the
	            // list's top margin added again as spacing.
	            skillLabel.Top = mCraftableItemsPanel.Top + mCraftableItemsPanel.Height + mCraftableItemsPanel.Margins.Top + skillLabel.Margins.Top;
				skillLabel.Width = A.ConstantPool.GetInt32(60076);
	            Add(skillLabel);
            
            mQualityBox = new ComboBox(Manager);
            mQualityBox.Init();
            // Combo box items are added in a fixed order, and SelectedQuality relies on that
            // order: lower indexes are read as at-most choices and the rest as minimum-quality
            // choices.
            mQualityBox.ReadOnly = A.ConstantPool.GetInt32(60080) != 0;
            mQualityBox.Margins = new Margins(A.ConstantPool.GetInt32(60084));
            mQualityBox.Left = skillLabel.Left;
            mQualityBox.Top = skillLabel.Top + skillLabel.Height + skillLabel.Margins.Bottom + mQualityBox.Margins.Top;
            mQualityBox.Width = A.ConstantPool.GetInt32(60088);
            mQualityBox.MaxItems = A.ConstantPool.GetInt32(60092);
            mQualityBox.Items.Add(A.StringPool.GetString(34059));
            mQualityBox.Items.Add(A.StringPool.GetString(34449));
            mQualityBox.Items.Add(A.StringPool.GetString(34484));
            mQualityBox.Items.Add(A.StringPool.GetString(34517));
            mQualityBox.Items.Add(A.StringPool.GetString(34542));
            mQualityBox.Items.Add(A.StringPool.GetString(1591));
            mQualityBox.Items.Add(A.StringPool.GetString(1600));
            mQualityBox.Items.Add(A.StringPool.GetString(1615));
            mQualityBox.Items.Add(A.StringPool.GetString(1624));
            mQualityBox.Items.Add(A.StringPool.GetString(1641));
            mQualityBox.Items.Add(A.StringPool.GetString(1660));
            mQualityBox.ItemIndex = A.ConstantPool.GetInt32(60096);
            Add(mQualityBox);
            
            mIngredientsPanel = new CraftItemPanel(manager);
            mIngredientsPanel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60100);
            mIngredientsPanel.Top = mQualityBox.Top + mQualityBox.Height + mQualityBox.Margins.Bottom + mIngredientsPanel.Margins.Top;
            mIngredientsPanel.Left = mIngredientsPanel.Margins.Left;
            mIngredientsPanel.Width = A.ConstantPool.GetInt32(60104);
            Add(mIngredientsPanel);
            
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // Fills the ingredients panel and skill label directly from mUnlockedItems, guarded by
            // a row-count check, because no selection change has fired yet at this point.
            if (mCraftableItemsPanel.ListItemsArray.Count > A.ConstantPool.GetInt32(60108))
            {
                mIngredientsPanel.UpdateComponent(mUnlockedItems[A.ConstantPool.GetInt32(60112)]);
                skillLabel.Text = string.Format(A.StringPool.GetString(1882), gameDefs.SkillDef(mUnlockedItems[A.ConstantPool.GetInt32(60116)].SkillUsed).Name, mUnlockedItems[A.ConstantPool.GetInt32(60120)].RequiredSkillLevel);
            }
            // This runs in addition to the handler CreateCraftableItemsPanel attached earlier, so
            // on a selection change both update the ingredients panel, craft button and quality
            // box, and only this one also rewrites the skill label, which is a local of
            // SetupPanel.
            mCraftableItemsPanel.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                // Returns early on the pooled "no selection" index so that it is never used as an
                // index into mUnlockedItems.
                if (mCraftableItemsPanel.ItemIndex == A.ConstantPool.GetInt32(96352))
                {
                    return;
                }
                // The list shows only unlocked blueprints, so its row index is used as an index
                // into mUnlockedItems, which holds the same items in row order.
                CraftableItem craftableItem = mUnlockedItems[mCraftableItemsPanel.ItemIndex];
                mIngredientsPanel.UpdateComponent(craftableItem);
                skillLabel.Text = string.Format(A.StringPool.GetString(1882), gameDefs.SkillDef(craftableItem.SkillUsed).Name, craftableItem.RequiredSkillLevel);
                mCraftButton.Text = string.Format(A.StringPool.GetString(58651), mCraftableItemsPanel.ListItemsArray[mCraftableItemsPanel.ItemIndex]);
				// Resets the quality choice on every item change, so a quality picked for one item
				// never carries over to the next.
				mQualityBox.ItemIndex = A.ConstantPool.GetInt32(96356);				
            };
                        
            mCraftButton = new Button(manager);
            mCraftButton.Init();
            mCraftButton.Text = A.StringPool.GetString(34573);
            mCraftButton.Margins = new Margins(A.ConstantPool.GetInt32(60124));
            mCraftButton.Width = A.ConstantPool.GetInt32(60128);
            mCraftButton.Left = mCraftButton.Margins.Left;
            // Pinned to the bottom of the client area; the job queue and ingredients panel heights
            // are later stretched down to this button's top.
            mCraftButton.Top = ClientHeight - mCraftButton.Height - mCraftButton.Margins.Vertical;
            mCraftButton.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60132);
            
            // The click handler is attached only when the craftable list had enough rows at setup
            // time; otherwise the button stays visible but does nothing when pressed.
            if (mCraftableItemsPanel.ListItemsArray.Count > A.ConstantPool.GetInt32(60136))
            {
                mCraftButton.Click += delegate(object sender, EventArgs e)
                {
                    // Nothing is queued unless the ingredients panel reports the item can be
                    // crafted, which keeps the workshop queue and the display list from getting
                    // out of step.
                    if (mIngredientsPanel.CanCraft())
                    {
                        List<String> materials = mIngredientsPanel.ComponentMaterials();
                        // The quality and the at-most flag come from the same combo box index,
                        // read at the moment of the click.
                        mWorkshop.CraftItem(mIngredientsPanel.ItemToCraft, materials, SelectedQuality(), IsAtMostQuality());
                        
                        String jobName;
                        // Builds the display name the same way JobName does, without the repeat or
                        // craft-to suffix: the conversion material if one is set, otherwise the
                        // first chosen material, otherwise the item's group name.
                        if (mIngredientsPanel.ItemToCraft.ConversionMaterial == A.StringPool.GetString(2103))
                        {
                            if (materials[A.ConstantPool.GetInt32(60280)] == A.StringPool.GetString(2103))
                            {
                                jobName = Item.GroupName(mIngredientsPanel.ItemToCraft.ItemID);
                            }
                            else
                            {
                                jobName = Item.Name(mIngredientsPanel.ItemToCraft.ItemID, materials[A.ConstantPool.GetInt32(60284)], null);
                            }
                        }
                        else
                        {
                            jobName = Item.Name(mIngredientsPanel.ItemToCraft.ItemID, mIngredientsPanel.ItemToCraft.ConversionMaterial, null);
                        }
                        
                        // Appended after mWorkshop.CraftItem, so the new row sits at the same
                        // index as the job the workshop just appended to its queue.
                        mJobQueueBox.ListItemsArray.Add(jobName);
                        mJobQueueBox.ItemIndex = mJobQueueBox.ListItemsArray.Count - A.ConstantPool.GetInt32(60288);
                    }
                };
            }
            Add(mCraftButton);
                        
            // Puts the queue column right of the craftable list, and this also creates
            // mJobQueueBox, which every control placed below depends on.
            CreateSmeltJobQueue(mCraftableItemsPanel.Left + mCraftableItemsPanel.Width + mCraftableItemsPanel.Margins.Right);
            Label qualityLabel = new Label(Manager);
			qualityLabel.Init();
			qualityLabel.Text = A.StringPool.GetString(14378);
			qualityLabel.Margins = new Margins(A.ConstantPool.GetInt32(60140));
			qualityLabel.Width = A.ConstantPool.GetInt32(60144);
            // The quality label, checkboxes, text box and buttons below form a third column to the
            // right of the job queue, and each is positioned from mJobQueueBox's right edge.
            qualityLabel.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + qualityLabel.Margins.Left;
            qualityLabel.Top = mJobQueueBox.Top + qualityLabel.Margins.Top;
            qualityLabel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60148);
            Add(qualityLabel);
            
            CheckBox repeatBox = new CheckBox(manager);
            repeatBox.Init();
            repeatBox.Text = A.StringPool.GetString(14069);
            repeatBox.ToolTip.Text = A.StringPool.GetString(14082);
            repeatBox.Margins = new Margins(A.ConstantPool.GetInt32(60152));
            repeatBox.Width = A.ConstantPool.GetInt32(60156);
            repeatBox.Left = qualityLabel.Left;
            repeatBox.Top = qualityLabel.Top + qualityLabel.Height + qualityLabel.Margins.Bottom + repeatBox.Margins.Top;
            repeatBox.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60160);
            Add(repeatBox);
            
            mCraftToBox = new CheckBox(manager);
            mCraftToBox.Init();
            mCraftToBox.Text = A.StringPool.GetString(34584);
            mCraftToBox.ToolTip.Text = A.StringPool.GetString(14188);
            mCraftToBox.Margins = new Margins(A.ConstantPool.GetInt32(60164));
            mCraftToBox.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + mCraftToBox.Margins.Left;
            mCraftToBox.Top = repeatBox.Top + repeatBox.Height + repeatBox.Margins.Bottom + mCraftToBox.Margins.Top;
            mCraftToBox.Width = ClientWidth - mCraftToBox.Margins.Right - mCraftToBox.Left;
            mCraftToBox.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60168);
            Add(mCraftToBox);
            
            mCraftToNumber = new TextBox(manager);
            mCraftToNumber.Init();
            mCraftToNumber.Text = A.StringPool.GetString(14332);
            mCraftToNumber.Width = A.ConstantPool.GetInt32(60172);
            mCraftToNumber.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + mCraftToNumber.Margins.Left;
            mCraftToNumber.Top = mCraftToBox.Top + mCraftToBox.Height + mCraftToBox.Margins.Bottom + mCraftToNumber.Margins.Top;
            mCraftToNumber.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60176);
            mCraftToNumber.Enabled = A.ConstantPool.GetInt32(60180) != 0;
            // Edits the craft-to target of the selected job as the user types. For example, if the
            // text becomes "abc" or "-5", TryParse fails and the text reverts to the job's current
            // CraftTo, such as "10". A value that parses but is below the pooled minimum is
            // replaced by the default text and default count.
            mCraftToNumber.TextChanged += delegate(object sender, EventArgs e)
			{
				if (mJobQueueBox.ItemIndex != A.ConstantPool.GetInt32(60328))
				{
					// The list can briefly hold more rows than the workshop queue, until
					// CompletedSmeltJob trims it, so an index past the queue end is ignored.
					if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
					{
						WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
						uint craftTo;
						if (System.UInt32.TryParse(mCraftToNumber.Text, out craftTo))
						{
							if (craftTo < (uint)A.ConstantPool.GetInt32(60332))
							{
								mCraftToNumber.Text = A.StringPool.GetString(14332);
								craftTo = (uint)A.ConstantPool.GetInt32(60336);
							}
							job.CraftTo = craftTo;
						}
						else if (mCraftToNumber.Text != A.StringPool.GetString(2103))
						{
							mCraftToNumber.Text = job.CraftTo.ToString();
						}
						// Rewrites the row text so the craft-to suffix produced by JobName
						// reflects the new target.
						mJobQueueBox.ListItemsArray[mJobQueueBox.ItemIndex] = JobName(job);
					}
				}
			};
            Add(mCraftToNumber);
            
            // Writes the checkbox state straight into the selected job and refreshes its row; the
            // craft-to setting is left untouched, but JobName lets the repeat suffix take
            // precedence over the craft-to suffix.
            repeatBox.Click += delegate(object sender, EventArgs e)
            {
                if (mJobQueueBox.ItemIndex != A.ConstantPool.GetInt32(96360))
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        job.Repeat = repeatBox.Checked;
                        mJobQueueBox.ListItemsArray[mJobQueueBox.ItemIndex] = JobName(job);
                    }
                }
            };
            // Only enables or disables the number field; the job itself is changed in the Click
            // handler below.
            mCraftToBox.CheckedChanged += delegate(object sender, EventArgs e)
            {
                mCraftToNumber.Enabled = mCraftToBox.Checked;
            };
            mCraftToBox.Click += delegate(object sender, EventArgs e)
            {
                if (mJobQueueBox.ItemIndex != A.ConstantPool.GetInt32(96364))
                {
                    if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                    {
                        WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                        // When checked, sets the job's Repeat flag and the repeat checkbox to
                        // pooled values and takes CraftTo from the text field, keeping the old
                        // target if the text does not parse. When unchecked, CraftTo is set to a
                        // pooled value.
                        if (mCraftToBox.Checked)
                        {
                            job.Repeat = A.ConstantPool.GetInt32(96368) != 0;
                            repeatBox.Checked = A.ConstantPool.GetInt32(96372) != 0;
                            uint craftTo;
                            if (System.UInt32.TryParse(mCraftToNumber.Text, out craftTo))
                            {
                                job.CraftTo = craftTo;
                            }
                        }
                        else
                        {
                            job.CraftTo = (uint)A.ConstantPool.GetInt32(96376);
                        }
                        mJobQueueBox.ListItemsArray[mJobQueueBox.ItemIndex] = JobName(job);
                    }
                }
            };
            // Copies the selected job's settings back into the side controls so that later edits
            // start from that job's state; when nothing valid is selected, only the quality label
            // is cleared.
            mJobQueueBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                if (mJobQueueBox.ItemIndex != A.ConstantPool.GetInt32(96380) && mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
                {
                    WorkshopJob job = mWorkshop.JobQueue[mJobQueueBox.ItemIndex];
                    repeatBox.Checked = job.Repeat;
                    qualityLabel.Text = QualityDescription(job);
                    mCraftToBox.Checked = job.CraftTo > (uint)A.ConstantPool.GetInt32(96384);
                    // The number text is refreshed only when CraftTo is above the pooled
                    // threshold, so otherwise the field keeps whatever was typed last.
                    if (job.CraftTo > (uint)A.ConstantPool.GetInt32(96388))
                    {
                        mCraftToNumber.Text = job.CraftTo.ToString();
                    }
                }
                else
                {
                    qualityLabel.Text = A.StringPool.GetString(2103);
                }
            };
            
            Button moveUpButton = new Button(manager);
            moveUpButton.Init();
            moveUpButton.Text = A.StringPool.GetString(14370);
            moveUpButton.Margins = new Margins(A.ConstantPool.GetInt32(60184));
            moveUpButton.Width = A.ConstantPool.GetInt32(60188);
            moveUpButton.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + moveUpButton.Margins.Left;
            moveUpButton.Top = mCraftToNumber.Top + mCraftToNumber.Height + mCraftToNumber.Margins.Bottom + moveUpButton.Margins.Top;
            moveUpButton.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60192);
            // Moves the job in the workshop queue first and then applies the same swap to the
            // display row and the selection, keeping row i matched to JobQueue[i].
            moveUpButton.Click += delegate(object sender, EventArgs e)
			{
				if (mJobQueueBox.ItemIndex > A.ConstantPool.GetInt32(60340))
				{
					mWorkshop.MoveJob(mJobQueueBox.ItemIndex, A.ConstantPool.GetInt32(60344) != 0);
					// Reads the entry before RemoveAt so it can be reinserted one step up.
					Object entry = mJobQueueBox.ListItemsArray[mJobQueueBox.ItemIndex];
					mJobQueueBox.ListItemsArray.RemoveAt(mJobQueueBox.ItemIndex);
					mJobQueueBox.ListItemsArray.Insert(mJobQueueBox.ItemIndex - A.ConstantPool.GetInt32(60348), entry);
					mJobQueueBox.ItemIndex = mJobQueueBox.ItemIndex - A.ConstantPool.GetInt32(60352);
				}
			};
            Add(moveUpButton);
            
            Button moveDownButton = new Button(manager);
            moveDownButton.Init();
            moveDownButton.Text = A.StringPool.GetString(14385);
            moveDownButton.Margins = new Margins(A.ConstantPool.GetInt32(60196));
            moveDownButton.Width = A.ConstantPool.GetInt32(60200);
            moveDownButton.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + moveDownButton.Margins.Left;
            moveDownButton.Top = moveUpButton.Top + moveUpButton.Height + moveUpButton.Margins.Bottom + moveDownButton.Margins.Top;
            moveDownButton.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60204);
            // Besides the queue-bound check, this also requires the row not to be the last
            // displayed one, so there is always a row below to swap with.
            moveDownButton.Click += delegate(object sender, EventArgs e)
			{
				if (mJobQueueBox.ItemIndex != A.ConstantPool.GetInt32(60356))
				{
					if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
					{
						if (mJobQueueBox.ItemIndex < mJobQueueBox.ListItemsArray.Count - A.ConstantPool.GetInt32(60360))
						{
							mWorkshop.MoveJob(mJobQueueBox.ItemIndex, A.ConstantPool.GetInt32(60364) != 0);
							Object entry = mJobQueueBox.ListItemsArray[mJobQueueBox.ItemIndex];
							mJobQueueBox.ListItemsArray.RemoveAt(mJobQueueBox.ItemIndex);
							mJobQueueBox.ListItemsArray.Insert(mJobQueueBox.ItemIndex + A.ConstantPool.GetInt32(60368), entry);
							mJobQueueBox.ItemIndex = mJobQueueBox.ItemIndex + A.ConstantPool.GetInt32(60372);
						}
					}
				}
			};
            Add(moveDownButton);
            
            Button cancelButton = new Button(manager);
            cancelButton.Init();
            cancelButton.Text = A.StringPool.GetString(8956);
            cancelButton.Margins = new Margins(A.ConstantPool.GetInt32(60208));
            cancelButton.Width = A.ConstantPool.GetInt32(60212);
            cancelButton.Left = mJobQueueBox.Left + mJobQueueBox.Width + mJobQueueBox.Margins.Right + cancelButton.Margins.Left;
            cancelButton.Top = moveDownButton.Top + moveDownButton.Height + moveDownButton.Margins.Bottom + cancelButton.Margins.Top;
            cancelButton.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60216);
            // Cancels in the workshop first, then removes the matching row, then clamps the
            // selection with Math.Min so it never points past the new end of the shortened list.
            cancelButton.Click += delegate(object sender, EventArgs e)
			{
				if (mJobQueueBox.ItemIndex != A.ConstantPool.GetInt32(60376))
				{
					if (mJobQueueBox.ItemIndex < mWorkshop.JobQueue.Count)
					{
						mWorkshop.CancelJob(mJobQueueBox.ItemIndex);
						mJobQueueBox.ListItemsArray.RemoveAt(mJobQueueBox.ItemIndex);
						mJobQueueBox.ItemIndex = Math.Min(mJobQueueBox.ItemIndex, mJobQueueBox.ListItemsArray.Count - A.ConstantPool.GetInt32(60380));
					}
				}
			};
            Add(cancelButton);
            
            // Both panels are stretched down to the craft button's top margin, so this must run
            // after mCraftButton has been positioned.
            mJobQueueBox.Height = mCraftButton.Top - mCraftButton.Margins.Top - mJobQueueBox.Top - mJobQueueBox.Margins.Bottom;            
            mIngredientsPanel.Height = mCraftButton.Top - mCraftButton.Margins.Top - mIngredientsPanel.Top - mIngredientsPanel.Margins.Bottom;
            
            // Setting the selection last means the selection handlers find mCraftButton,
            // mQualityBox and mIngredientsPanel already created.
            mCraftableItemsPanel.ItemIndex = A.ConstantPool.GetInt32(60220);
        }        
        
        /// <summary>
        /// Adds the queue's caption and list box at the given left offset and fills one row per
        /// existing workshop job, in queue order, so the rows start out index-aligned with
        /// mWorkshop.JobQueue.
        /// </summary>
        protected void CreateSmeltJobQueue(int left)
        {
			Label queueLabel = new Label(Manager);
			queueLabel.Init();
			queueLabel.Text = A.StringPool.GetString(14422);
			queueLabel.Left = left + queueLabel.Margins.Left;
            queueLabel.Top = queueLabel.Margins.Top;
			queueLabel.Width = A.ConstantPool.GetInt32(60224);
			Add(queueLabel);
            
            mJobQueueBox = new ListBox(Manager);
            mJobQueueBox.Init();
            mJobQueueBox.HideSelection = A.ConstantPool.GetInt32(60228) != 0;
            mJobQueueBox.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60232);
            mJobQueueBox.Top = queueLabel.ControlRect.Bottom + queueLabel.Margins.Bottom + mJobQueueBox.Margins.Top;
            mJobQueueBox.Left = left + mJobQueueBox.Margins.Left;
            mJobQueueBox.Width = A.ConstantPool.GetInt32(60236);
            foreach (WorkshopJob job in mWorkshop.JobQueue)
            {
                mJobQueueBox.ListItemsArray.Add(JobName(job));
            }
            Add(mJobQueueBox);
        }        
        
        /// <summary>
        /// Each unlocked blueprint adds exactly one row, through either the name branch or the
        /// group-name branch, which is what keeps row indexes equal to mUnlockedItems indexes;
        /// items whose blueprints are locked add neither a row nor an entry.
        /// </summary>
        private ListBox CreateCraftableItemsPanel()
        {
            Manager manager = GnomanEmpire.Instance.GuiManager.Manager;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            
            WorkshopDef workshopDef = gameDefs.WorkshopDef(mWorkshop.WorkshopID);
            ListBox listBox = new ListBox(manager);
            listBox.Init();
            listBox.HideSelection = A.ConstantPool.GetInt32(60240) != 0;
            listBox.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(60244);
            listBox.Width = A.ConstantPool.GetInt32(60248);
            listBox.Height = A.ConstantPool.GetInt32(60252);
            
            BlueprintManager blueprints = GnomanEmpire.Instance.Fortress.BlueprintManager;
            mUnlockedItems = new List<CraftableItem>();
            foreach(CraftableItem item in workshopDef.CraftableItems)
            {
                if (blueprints.UnlockedBlueprint(item.BlueprintID))
                {
                    mUnlockedItems.Add(item);
                    ItemDef itemDef = gameDefs.ItemDef(item.ItemID);
                    // Items whose definition has a Name are shown with a quantity prefix when
                    // Quantity is above the pooled threshold and with the converted material's
                    // name if one is set; items without a Name fall back to the definition's
                    // GroupName with no prefix.
                    if (itemDef.Name != null)
                    {
                        String prefix = A.StringPool.GetString(2103);
                        if (item.Quantity > (uint)A.ConstantPool.GetInt32(60260))
                        {
                            prefix = string.Format(A.StringPool.GetString(14441), item.Quantity);
                        }
                        if (item.ConversionMaterial == A.StringPool.GetString(2103))
                        {
                            listBox.ListItemsArray.Add(prefix + Item.GroupName(item.ItemID));
                        }
                        else
                        {
                            listBox.ListItemsArray.Add(prefix + Item.Name(item.ItemID, item.ConversionMaterial, null));
                        }
                    }
                    else
                    {
                        listBox.ListItemsArray.Add(itemDef.GroupName);
                    }
                }
            }
            
            // Handler attached before SetupPanel's own handler, so it runs first when the
            // selection changes; it reads mIngredientsPanel, mCraftButton and mQualityBox, which
            // SetupPanel creates after this list is built.
            listBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                if (listBox.ItemIndex == A.ConstantPool.GetInt32(96392))
                {
                    return;
                }
                mIngredientsPanel.UpdateComponent(mUnlockedItems[listBox.ItemIndex]);
                mCraftButton.Text = string.Format(A.StringPool.GetString(58651), listBox.ListItemsArray[listBox.ItemIndex]);
				mQualityBox.ItemIndex = A.ConstantPool.GetInt32(96396);				
            };
                        
            return listBox;
        }        
        
        /// <summary>
        /// The name is chosen as the conversion material if set, otherwise the material at a pooled
        /// index of MaterialIDs, otherwise the group name. Repeat takes precedence over craft-to,
        /// so a repeating job with CraftTo 5 shows only the repeat suffix.
        /// </summary>
        private String JobName(WorkshopJob job)
        {
            String name;
            if (job.CraftableItem.ConversionMaterial == A.StringPool.GetString(2103))
            {
                if (job.MaterialIDs[A.ConstantPool.GetInt32(60268)] == A.StringPool.GetString(2103))
                {
                    name = Item.GroupName(job.CraftableItem.ItemID);
                }
                else
                {
                    name = Item.Name(job.CraftableItem.ItemID, job.MaterialIDs[A.ConstantPool.GetInt32(60272)], null);
                }
            }
            else
            {
                name = Item.Name(job.CraftableItem.ItemID, job.CraftableItem.ConversionMaterial, null);
            }
            if (job.Repeat)
            {
                name += A.StringPool.GetString(14452);
            }
            else if (job.CraftTo > (uint)A.ConstantPool.GetInt32(60276))
            {
                name += string.Format(A.StringPool.GetString(14471), job.CraftTo);
            }
            return name;
        }
        
        /// <summary>
        /// Drops one row from a pooled position, but only while the list has more rows than the
        /// workshop queue, so calling it twice for one completed job removes only one row.
        /// </summary>
        public void CompletedSmeltJob()
        {
            if (mJobQueueBox.ListItemsArray.Count > mWorkshop.JobQueue.Count)
            {
                mJobQueueBox.ListItemsArray.RemoveAt(A.ConstantPool.GetInt32(60292));
            }
        }        
        
        /// <summary>
        /// Re-selects the pooled default row each time the panel is activated and re-syncs the
        /// number field's enabled state; the null checks let it run before SetupPanel has created
        /// these controls.
        /// </summary>
        public override void OnActivate()
        {
            if (mCraftableItemsPanel != null)
            {
				mCraftableItemsPanel.ItemIndex = A.ConstantPool.GetInt32(60296);
            }			
            if (mCraftToNumber != null && mCraftToBox != null)
            {
                mCraftToNumber.Enabled = mCraftToBox.Checked;
            }
        }        
        /// <summary>
        /// The combo box index splits at a pooled threshold: indexes below it are at-most choices.
        /// Without a combo box, a pooled default is returned.
        /// </summary>
        private bool IsAtMostQuality()
        {
            if (mQualityBox == null)
            {
                return A.ConstantPool.GetInt32(60300) != 0;
            }
            return mQualityBox.ItemIndex < A.ConstantPool.GetInt32(60304);
        }        
        
        /// <summary>
        /// With threshold T and pooled constants K and M, an index i below T maps to quality K - i,
        /// counting down as the index rises, and an index at T or above maps to i - M, counting up.
        /// </summary>
        private ItemQuality SelectedQuality()
        {
            if (mQualityBox == null)
            {
                return (ItemQuality)A.ConstantPool.GetInt32(60308);
            }
            else if (IsAtMostQuality())
            {
                return (ItemQuality)(A.ConstantPool.GetInt32(60312) - mQualityBox.ItemIndex);
            }
            else
            {
                return (ItemQuality)(mQualityBox.ItemIndex - A.ConstantPool.GetInt32(60316));
            }
        }        
        
        /// <summary>
        /// Starts from pooled string 2103 and uses the at-most prefix when the job is capped. Two
        /// capped quality values reuse the combo box's own texts (strings 34059 and 1600); the
        /// first replaces the whole text rather than appending to the prefix.
        /// </summary>
        private String QualityDescription(WorkshopJob job)
        {
            String text = A.StringPool.GetString(2103);
            if (job.AtMostQuality)
            {
                text = A.StringPool.GetString(34601);
            }
            if (job.AtMostQuality && (int)job.Quality == A.ConstantPool.GetInt32(60320))
            {
                text = A.StringPool.GetString(34059);
            }
            else if (job.AtMostQuality && (int)job.Quality == A.ConstantPool.GetInt32(60324))
            {
                text += A.StringPool.GetString(1600);
            }
            else
            {
                text += QualityName(job.Quality);
            }
            return text;
        }        
        
        /// <summary>
        /// Only five ItemQuality members have names here; any other value maps to pooled string
        /// 2103, so those qualities add nothing visible after the prefix in QualityDescription.
        /// </summary>
        private String QualityName(ItemQuality quality)
        {
            switch (quality)
            {
                case ItemQuality.Poor:
                    return A.StringPool.GetString(33928);
                case ItemQuality.Fine:
                    return A.StringPool.GetString(33939);
                case ItemQuality.Superior:
                    return A.StringPool.GetString(33950);
                case ItemQuality.Masterful:
                    return A.StringPool.GetString(33969);
                case ItemQuality.Legendary:
                    return A.StringPool.GetString(33990);
                default:
                    return A.StringPool.GetString(2103);
            }
        }
    }
}
