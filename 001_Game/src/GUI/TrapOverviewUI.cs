/*
 * Lays out a trap's details from top to bottom: an optional creator row, the trap's value, and a
 * text block of its triggers and whether it has fired. A running offset moves the value label down
 * only when the creator row exists. The creator button links to the live character when one is
 * found, and otherwise to a button built from the stored history. The trigger text comes from the
 * trap's construction definition, line by line, with two placeholder lines rewritten from the
 * trap's name.
 */
using System;
using GameLibrary;
using Game.GUI;
using Game.GUI.Controls;

namespace Game.GUI
{
public sealed class TrapOverviewUI : TabbedWindowPanel
{
private Trap trap;

public TrapOverviewUI(Manager manager, Trap trap) : base(manager)
{
this.trap = trap;
}

public override void SetupPanel()
{
// Stays 0 when there is no crafter history, so the value label moves up to the top.
int top = 0;
if (trap.CrafterHistory != null)
{
Label creatorLabel = new Label(Manager);
creatorLabel.Init();
creatorLabel.Text = "Creator:";
creatorLabel.Height = 25;
creatorLabel.Width = 150;
creatorLabel.Top = creatorLabel.Margins.Top;
creatorLabel.Left = creatorLabel.Margins.Left;
top = creatorLabel.Top + creatorLabel.Height + creatorLabel.Margins.Bottom;
Add(creatorLabel);

Character crafterChar = trap.CrafterHistory.Character();
Button creatorButton;
// When the history yields no live character, the history overload builds the button instead.
if (crafterChar == null)
creatorButton = CreateButton(trap.CrafterHistory.Name(), trap.CrafterHistory);
else
creatorButton = CreateButton(trap.CrafterHistory.Name(), crafterChar);
creatorButton.Top = creatorLabel.Top;
// Places the button to the right of the label, past the label's left margin, width and right
// margin, plus the button's own left margin.
creatorButton.Left = creatorLabel.Margins.Left + creatorLabel.Width + creatorLabel.Margins.Right + creatorButton.Margins.Left;
Add(creatorButton);
}

Label valueLabel = new Label(Manager);
valueLabel.Init();
valueLabel.Text = string.Format("Trap Value: {0}", trap.Value());
valueLabel.Height = 25;
valueLabel.Width = 150;
valueLabel.Top = top + valueLabel.Margins.Top;
valueLabel.Left = valueLabel.Margins.Left;
Add(valueLabel);

ConstructionDef trapDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(trap.ConstructionID);

// StringSplitOptions.None keeps empty entries, so a "\r\n" pair produces an extra empty string
// between its two characters.
string[] subStrings = trapDef.Description.Split(new char[] { '\r', '\n' }, StringSplitOptions.None);
System.Text.StringBuilder triggersSB = new System.Text.StringBuilder();

// Entries from index 2 onward form the trigger text. Only the first of them gets an uppercase
// first letter, and the entries are joined with no separator.
if (subStrings.Length > 2)
triggersSB.Append(LanguageSettings.UppercaseFirst(FillInTriggers(subStrings[2])));

for (int i = 3; i < subStrings.Length; i++)
triggersSB.Append(FillInTriggers(subStrings[i]));

if (trap.Triggered)
triggersSB.Append("Trap has been triggered.");
else
triggersSB.Append("Trap has not been triggered.");

Label triggersLabel = new Label(Manager);
triggersLabel.Init();
triggersLabel.Text = triggersSB.ToString();
triggersLabel.Height = 200;
triggersLabel.Width = 150;
triggersLabel.Top = valueLabel.Top + valueLabel.Height + valueLabel.Margins.Bottom + triggersLabel.Margins.Top;
triggersLabel.Left = triggersLabel.Margins.Left;
Add(triggersLabel);
}

/// <summary>
/// Keeps the entity in Tag and, on click, casts it back to show that entity's details.
/// </summary>
private Button CreateButton(string text, GameEntity entity)
{
Button centralHistoryButton = new Button(Manager);
centralHistoryButton.Init();
centralHistoryButton.Text = text;
centralHistoryButton.Height = 25;
centralHistoryButton.Width = 150;
centralHistoryButton.Margins = new Margins(5, 5, 5, 5);
centralHistoryButton.Left = centralHistoryButton.Margins.Left;
centralHistoryButton.Tag = entity;
centralHistoryButton.Click += (obj, args) =>
{
((GameEntity)centralHistoryButton.Tag).ShowDetailsUI();
};
return centralHistoryButton;
}

/// <summary>
/// Uses the same size and margins as the entity overload but sets neither Tag nor a Click handler.
/// </summary>
private Button CreateButton(string text, CharacterHistory crafterHistory)
{
Button centralHistoryButton = new Button(Manager);
centralHistoryButton.Init();
centralHistoryButton.Text = text;
centralHistoryButton.Height = 25;
centralHistoryButton.Width = 150;
centralHistoryButton.Margins = new Margins(5, 5, 5, 5);
centralHistoryButton.Left = centralHistoryButton.Margins.Left;
return centralHistoryButton;
}

/// <summary>
/// Swaps exact placeholder lines for text built from the trap's name; for example, "Bystanders"
/// becomes "any " followed by the name. Any other line comes back unchanged.
/// </summary>
private string FillInTriggers(string input)
{
switch (input)
{
case "Bystanders":
string otherIndividuals = trap.Name();
if (LanguageSettings.IsLowerCaseVowel(otherIndividuals[0]))
otherIndividuals = "any " + otherIndividuals;
else
otherIndividuals = "any " + otherIndividuals;
return otherIndividuals;
case "All other individuals":
return trap.Name();
default:
return input;
}
}
}
}
