/*
 * Shows how many members a faction has lost and lists each of them as a button that opens that
 * member's history. The faction is looked up by the stored ID each time the panel is set up. A
 * count label sits at the top. A scrolling panel below it fills the rest of the client area. One
 * button per deceased entry is stacked inside that panel, and its click opens a character history
 * window for the entry it carries.
 */
using System;
using System.Collections.Generic;
using Game.GUI;
using Game.GUI.Controls;

namespace Game.GUI
{
public sealed class PopulationDeceasedUI: TabbedWindowPanel
{
private uint factionID;

public PopulationDeceasedUI(Manager manager, uint factionID): base(manager)
{
this.factionID = factionID;
}

public override void SetupPanel()
{
Faction faction = GnomanEmpire.Instance.World.AIDirector.Factions[factionID];
GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

Label populationLabel = new Label(Manager);
populationLabel.Init();
populationLabel.Text = string.Format("Deceased Members: {0}",
faction.DeceasedMembers.Count);
populationLabel.Left = populationLabel.Margins.Left;
populationLabel.Top = populationLabel.Margins.Top;
populationLabel.Width = 365;
Add(populationLabel);

LoweredPanel panel = new LoweredPanel(Manager);
panel.Init();
panel.Anchor = Anchors.All;
// Starts just under the label's bottom margin. The width and height then take the remaining client
// area, less margins, so the list fills the window.
panel.Top = populationLabel.Top + populationLabel.Height + populationLabel.Margins.Bottom;
panel.Left = populationLabel.Left;
panel.Width = ClientWidth - panel.Left - panel.Margins.Right;
panel.Height = ClientHeight - panel.Top - panel.Margins.Bottom;
panel.AutoScroll = true;
panel.HorizontalScrollBarEnabled = false;
panel.VerticalScrollBarShow = false;
panel.Passive = false;
panel.CanFocus = false;
Add(panel);

// Running vertical offset. Each button starts where the previous one ended, so buttons stack with
// no gaps.
int top = 0;
foreach (KeyValuePair<uint, CharacterHistory> kvp in faction.DeceasedMembers)
{
Button deadCentralHistoryButton = new Button(Manager);
deadCentralHistoryButton.Init();
deadCentralHistoryButton.Anchor = Anchors.All;
deadCentralHistoryButton.Left = deadCentralHistoryButton.Margins.Left;
deadCentralHistoryButton.Width = panel.ClientWidth - deadCentralHistoryButton.Margins.Horizontal;
deadCentralHistoryButton.Text = kvp.Value.Name();
deadCentralHistoryButton.Top = top;
top += deadCentralHistoryButton.Height;
// The button keeps its own CharacterHistory in Tag, so the click handler below opens the entry
// that belongs to this button.
deadCentralHistoryButton.Tag = kvp.Value;
deadCentralHistoryButton.Click += (obj, args) =>
{
GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewCharacterHistoryUI(Manager, (CharacterHistory)deadCentralHistoryButton.Tag));
};
panel.Add(deadCentralHistoryButton);
}
}
}
}
