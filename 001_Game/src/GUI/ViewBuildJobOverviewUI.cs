/*
 * Builds the Overview tab for a job as a column of rows laid out top to bottom, where each row's
 * Top comes from the row above plus both controls' margins. SetupPanel reads the job stored by the
 * constructor and shows who ordered it, whether and by whom it is claimed, and the required skill.
 * It also adds a toggle that writes the auto-queue flag straight back to the job and a button that
 * moves the camera to the job. If the job lists required components, adjacent duplicates are
 * grouped, and each group gets a row comparing the needed count with stock.
 */
using Game;
using Game.GUI.Controls;

using Microsoft.Xna.Framework;

using System.Collections.Generic;

namespace Game.GUI
{
  public sealed class ViewBuildJobOverviewUI : TabbedWindowPanel
  {
      /// <summary>
      /// Every row reads this job, and the checkbox and map button handlers act on it later.
      /// </summary>
      private Job JobUsed;

      public ViewBuildJobOverviewUI(Manager manager, Job job)
      : base(manager)
      {
          this.JobUsed = job;
      }

      public override void SetupPanel()
    {
        Label orderedLabel = new Label(this.Manager);
        orderedLabel.Init();
        orderedLabel.Height = 25;
        orderedLabel.Width = 250;
        orderedLabel.Top = orderedLabel.Margins.Top;
        orderedLabel.Left = orderedLabel.Margins.Left;
        orderedLabel.Text = "Ordered by: " + this.JobUsed.JobName();
        this.Add(orderedLabel);

        Label statusLabel = new Label(this.Manager);
        statusLabel.Init();
        statusLabel.Height = 20;
        statusLabel.Width = 200;
        // Each row below follows this rule: previous Top plus previous Height plus previous bottom
        // margin plus its own top margin.
        statusLabel.Top = orderedLabel.Top + orderedLabel.Height + orderedLabel.Margins.Bottom + statusLabel.Margins.Top;
        statusLabel.Left = statusLabel.Margins.Left;
        statusLabel.Text = "Status:";
        this.Add(statusLabel);

        // A claimed job shows a button naming the claimer on the same line as "Status:".
        // Otherwise, plain "Unclaimed" text sits there.
        if (JobUsed.Claimed)
        {
            var claimerButton = CreateClaimerButton(this.JobUsed.ClaimedBy);
            claimerButton.Top = statusLabel.Top;
            claimerButton.Left = statusLabel.Left + statusLabel.Width + statusLabel.Margins.Right + claimerButton.Margins.Left;
            this.Add(claimerButton);
        }
        else
        {
            Label label = new Label(this.Manager);
            label.Init();
            label.Height = 20;
            label.Width = 300;
            label.Top = statusLabel.Top;
            label.Left = statusLabel.Left + statusLabel.Width + statusLabel.Margins.Right + label.Margins.Left;
            label.Text = "Unclaimed";
            this.Add(label);
        }

        Label skillLabel = new Label(this.Manager);
        skillLabel.Init();
        skillLabel.Height = 20;
        skillLabel.Width = 200;
        skillLabel.Top = statusLabel.Top + statusLabel.Height + statusLabel.Margins.Bottom + skillLabel.Margins.Top;
        skillLabel.Left = skillLabel.Margins.Left;
        skillLabel.Text = string.Format("Skill: {0} Lvl: {1}", GnomanEmpire.Instance.GameDefs.SkillDef(this.JobUsed.SkillUsed).Name, this.JobUsed.RequiredSkillLevel);
        this.Add(skillLabel);

        CheckBox checkBox = new CheckBox(this.Manager);
        checkBox.Init();
        checkBox.Text = "Queue crafting";
        checkBox.ToolTip.Text = "Dwarfs will automatically take construction jobs to build the required components\nNOTE: Components must be available on the stockpiles or they will not be crafted";
        checkBox.Margins = new Margins(3);
        checkBox.Width = 200;
        checkBox.Left = skillLabel.Margins.Left;
        checkBox.Top = skillLabel.Top + skillLabel.Height + skillLabel.Margins.Bottom + checkBox.Margins.Top;
        checkBox.Anchor = Anchors.Top | Anchors.Left;
        checkBox.Checked = this.JobUsed.AutoQueueCraftJobs;
        // Each click writes the checkbox state straight into the job, so the flag changes with no
        // separate apply step.
        checkBox.Click += (sender, args) => this.JobUsed.AutoQueueCraftJobs = checkBox.Checked;
        this.Add(checkBox);

        Button mapButton = new Button(this.Manager);
        mapButton.Init();
        mapButton.Margins = new Margins(3);
        mapButton.Left = mapButton.Margins.Left;
        mapButton.Top = checkBox.Top + checkBox.Height + checkBox.Margins.Bottom + mapButton.Margins.Top;
        mapButton.Text = "View on Map";
        mapButton.Width = 250;
        mapButton.Height = 25;
        mapButton.Click += (sender, args) => GnomanEmpire.Instance.Camera.MoveTo(this.JobUsed.Position, true);
        this.Add(mapButton);
        // Without required components, the panel ends at the map button, and no header or
        // component rows are built.
        if (this.JobUsed.RequiredComponents.Count == 0)
            return;

        // The header's top is set below the map button, so it follows the rows above it.
        Label headerLabel = new Label(this.Manager);
        headerLabel.Init();
        headerLabel.Margins = new Margins(5, 3, 5, 3);
        headerLabel.Top = mapButton.Top + mapButton.Height + mapButton.Margins.Bottom + headerLabel.Margins.Top;
        headerLabel.Left = 5 + headerLabel.Margins.Left;
        headerLabel.Text = "Build Componets requirements";
        headerLabel.Width = 300;
        headerLabel.Height = 22;
        this.Add(headerLabel);
        // Running y coordinate for component rows: each row adds its top margin, places itself,
        // and then adds its height and bottom margin.
        int top = headerLabel.Top + headerLabel.Height + headerLabel.Margins.Bottom;
        StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
        int index = 0;
        while (index < this.JobUsed.RequiredComponents.Count)
        {
            // Only adjacent entries with the same item and material are grouped. For example, [A,
            // A, B, A] gives rows with counts 2, 1 and 1, so a repeat that is not adjacent gets
            // its own row.
            uint count = 1;
            JobComponent component = this.JobUsed.RequiredComponents[index];
            ++index;
            while (index < this.JobUsed.RequiredComponents.Count && component.ItemID == this.JobUsed.RequiredComponents[index].ItemID && component.MaterialID == this.JobUsed.RequiredComponents[index].MaterialID)
            {
                ++count;
                ++index;
            }
            int inStock = stockManager.QuantityInStock(component.ItemID, component.MaterialID);
            Label componentLabel = new Label(this.Manager);
            componentLabel.Init();
            componentLabel.Margins = new Margins(8, 3, 8, 3);
            componentLabel.Left = headerLabel.Left;
            componentLabel.Height = 16;
            componentLabel.Width = 300;
            top += componentLabel.Margins.Top;
            componentLabel.Top = top;
            top += componentLabel.Height + componentLabel.Margins.Bottom;
            // Reads as "[ needed / name ] in stock", for example "[ 2 / name ] 5" for a group of
            // two with five stocked.
            componentLabel.Text = string.Format("[ {0} / {1} ] {2}", count, this.BuildComponentName(component), inStock);
            // Starts in a non-white colour and switches to white below only when stock covers the
            // group.
            componentLabel.TextColor = new Color(255, 117, 117, 117);
            // For the generic stone material, the tooltip lists the item count for each stone key.
            // The row turns white if any single stone has at least count items. If ItemsByItemID
            // returns null, neither the tooltip nor the colour changes.
            if (component.MaterialID == Map.MatStone)
            {
                Dictionary<string, List<Item>> items = stockManager.ItemsByItemID(component.ItemID);
                if (items != null)
                {
                    string tooltipText = "";
                    foreach (KeyValuePair<string, List<Item>> stone in items)
                    {
                        if (tooltipText != "")
                            tooltipText += "\n";
                        tooltipText += string.Format("[ {0} ] {1}", stone.Value.Count, Item.Name(component.ItemID, stone.Key, null));
                        if (stone.Value.Count >= count)
                            componentLabel.TextColor = Color.White;
                    }
                    componentLabel.ToolTip.Text = tooltipText;
                }
            }
            else if (count <= inStock)
                componentLabel.TextColor = Color.White;
            this.Add(componentLabel);
        }
    }

    /// <summary>
    /// Stone requirements use the item's group name. Other materials use the item name combined
    /// with that material.
    /// </summary>
    private string BuildComponentName(JobComponent component)
    {
        if (component.MaterialID == Map.MatStone)
            return Item.GroupName(component.ItemID);
        return Item.Name(component.ItemID, component.MaterialID, null);
    }

    /// <summary>
    /// The claimer is kept in Tag, and the click handler reads it back to open that entity's
    /// details UI.
    /// </summary>
    private Button CreateClaimerButton(GameEntity claimer)
    {
        Button button1 = new Button(GnomanEmpire.Instance.GuiManager.Manager);
        button1.Init();
        button1.Text = claimer.Name();
        button1.Height = 20;
        button1.Width = 121;
        button1.Margins = new Margins(2, 2, 2, 2);
        button1.Tag = claimer;
        button1.Click += (sender, args) => ((GameEntity) button1.Tag).ShowDetailsUI();
        return button1;
    }
  }
}
