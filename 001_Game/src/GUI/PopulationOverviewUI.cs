/*
 * Builds a population overview tab and lets the player change two fortress settings from it. The
 * tab shows counts of living, deceased, idle and unhealthy faction members, a combo box that sets
 * the military's default uniform, a text box that sets the faction's population cap, and a
 * scrolling panel with one row per labor skill. SetupPanel creates every control once and stacks
 * each one below the previous by adding the earlier control's Top and Height. OnActivate reuses
 * laborPanel and laborCountLabels from SetupPanel to rebuild only the per-skill counts, so
 * SetupPanel must run first.
 */
using System.Collections.Generic;
using Game.GUI.Controls;
namespace Game.GUI;

public sealed class PopulationOverviewUI : TabbedWindowPanel
{
	/// <summary>
	/// Count labels in the same order as CharacterSettings.LaborSkills; OnActivate disposes and
	/// recreates them on each activation.
	/// </summary>
	private List<Label> laborCountLabels;

	/// <summary>
	/// Scrollable container for the labor rows, sized in SetupPanel to fill the client area to the
	/// right of and below its heading.
	/// </summary>
	private Panel laborPanel;

	public PopulationOverviewUI(Manager manager)
		: base(manager)
	{
	}
	public override void SetupPanel()
	{
		Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
		Label label = new Label(Manager);
		label.Init();
		label.Text = string.Format(A.StringPool.GetString(50122), playerFaction.Members.Count);
		label.Left = label.Margins.Left;
		label.Top = label.Margins.Top;
		label.Width = A.ConstantPool.GetInt32(81624);
		label.Height = A.ConstantPool.GetInt32(81628);
		Add(label);
		Label label2 = new Label(Manager);
		label2.Init();
		label2.Text = string.Format(A.StringPool.GetString(12632), playerFaction.DeceasedMembers.Count);
		label2.Left = label.Left;
		label2.Top = label.Top + label.Height;
		label2.Width = A.ConstantPool.GetInt32(81632);
		label2.Height = A.ConstantPool.GetInt32(81636);
		Add(label2);
		// Both counters are filled in one pass over Members: idle means no Job and not sleeping,
		// and unhealthy means IsHealthy returns false. One member can count toward both.
		int idleCount = A.ConstantPool.GetInt32(81640);
		int unhealthyCount = A.ConstantPool.GetInt32(81644);
		foreach (KeyValuePair<uint, Character> member in playerFaction.Members)
		{
			if (member.Value.Job == null)
			{
				if (!member.Value.Body.IsSleeping)
				{
					idleCount += A.ConstantPool.GetInt32(81648);
				}
			}
			if (!member.Value.IsHealthy())
			{
				unhealthyCount += A.ConstantPool.GetInt32(81652);
			}
		}
		Label label3 = new Label(Manager);
		label3.Init();
		label3.Text = string.Format(A.StringPool.GetString(29644), idleCount);
		label3.Left = label.Left;
		label3.Top = label2.Top + label2.Height;
		label3.Width = A.ConstantPool.GetInt32(81656);
		label3.Height = A.ConstantPool.GetInt32(81660);
		Add(label3);
		Label label4 = new Label(Manager);
		label4.Init();
		label4.Text = string.Format(A.StringPool.GetString(50153), unhealthyCount);
		label4.Left = label.Left;
		label4.Top = label3.Top + label3.Height;
		label4.Width = A.ConstantPool.GetInt32(81664);
		label4.Height = A.ConstantPool.GetInt32(81668);
		Add(label4);
		Label label5 = new Label(Manager);
		label5.Init();
		label5.Text = A.StringPool.GetString(50178);
		label5.Left = label.Left;
		label5.Top = label4.Top + label4.Height + label4.Margins.Bottom + label5.Margins.Top;
		label5.Width = A.ConstantPool.GetInt32(81672);
		label5.Height = A.ConstantPool.GetInt32(81676);
		Add(label5);
		ComboBox comboBox = new ComboBox(Manager);
		comboBox.Init();
		comboBox.Top = label5.Top + label5.Height + label5.Margins.Bottom;
		comboBox.Left = label5.Left;
		comboBox.Width = A.ConstantPool.GetInt32(81680);
		// The first item added is a fixed entry ahead of the uniform names, so the handler treats
		// index 0 as "no default uniform" and shifts other indices by an offset to address
		// military.Uniforms.
		comboBox.Items.Clear();
		comboBox.Items.Add(A.StringPool.GetString(17390));
		foreach (Uniform uniform in GnomanEmpire.Instance.Fortress.Military.Uniforms)
		{
			comboBox.Items.Add(uniform.Name);
		}
		comboBox.ItemIndex = A.ConstantPool.GetInt32(81684);
		Military military = GnomanEmpire.Instance.Fortress.Military;
		// Finds the current DefaultUniform by comparing with == and selects its shifted combo
		// index. If no uniform matches, for example when DefaultUniform is null, the pool default
		// index set above stays selected.
		int uniformIndex = A.ConstantPool.GetInt32(81688);
		while (uniformIndex < military.Uniforms.Count)
		{
			if (military.DefaultUniform == military.Uniforms[uniformIndex])
			{
				comboBox.ItemIndex = uniformIndex + A.ConstantPool.GetInt32(81692);
				break;
			}
			uniformIndex += A.ConstantPool.GetInt32(81696);
		}
		// The handler captures comboBox and military, so each selection change writes straight to
		// the military's DefaultUniform.
		comboBox.ItemIndexChanged += (sender, args) =>
		{
			if (comboBox.ItemIndex == 0)
			{
				military.DefaultUniform = null;
				return;
			}
			military.DefaultUniform = military.Uniforms[comboBox.ItemIndex - A.ConstantPool.GetInt32(96608)];
		};
		Add(comboBox);
		Label label6 = new Label(Manager);
		label6.Init();
		label6.Text = A.StringPool.GetString(50209);
		label6.Left = label.Left;
		label6.Top = comboBox.Top + comboBox.Height + comboBox.Margins.Bottom + label6.Margins.Top;
		label6.Width = A.ConstantPool.GetInt32(81700);
		label6.Height = A.ConstantPool.GetInt32(81704);
		Add(label6);
		TextBox populationCapTextBox = new TextBox(Manager);
		populationCapTextBox.Init();
		populationCapTextBox.Text = playerFaction.PopulationCap.ToString();
		populationCapTextBox.Width = A.ConstantPool.GetInt32(81708);
		populationCapTextBox.Left = label.Left;
		populationCapTextBox.Top = label6.Top + label6.Height + label6.Margins.Bottom;
		populationCapTextBox.Enabled = A.ConstantPool.GetInt32(81712) != 0;
		populationCapTextBox.ToolTip.Text = A.StringPool.GetString(50238);
		// Any text that parses as a uint updates PopulationCap on every keystroke. A value below
		// the pool threshold is replaced in both the box and the cap by fixed values. Text that
		// does not parse reverts to the current cap, except an empty box, which is left empty so
		// the player can type a new number.
		populationCapTextBox.TextChanged += (sender, args) =>
		{
			uint cap;
			if (uint.TryParse(populationCapTextBox.Text, out cap))
			{
				if (cap < (uint)A.ConstantPool.GetInt32(96612))
				{
					populationCapTextBox.Text = A.StringPool.GetString(30976);
					cap = (uint)A.ConstantPool.GetInt32(96616);
				}
				playerFaction.PopulationCap = cap;
				return;
			}
			if (populationCapTextBox.Text != "")
			{
				populationCapTextBox.Text = playerFaction.PopulationCap.ToString();
			}
		};
		Add(populationCapTextBox);
		// The labor section starts at a pool column offset, aligned with the top of the first
		// summary label.
		int left = A.ConstantPool.GetInt32(81716);
		int top = label.Top;
		laborCountLabels = new List<Label>();
		Label label7 = new Label(Manager);
		label7.Init();
		label7.Left = left + label7.Margins.Left;
		label7.Top = top;
		label7.Width = A.ConstantPool.GetInt32(81720);
		label7.Height = A.ConstantPool.GetInt32(81724);
		label7.Text = A.StringPool.GetString(50303);
		Add(label7);
		laborPanel = new LoweredPanel(Manager);
		laborPanel.Init();
		laborPanel.Anchor = (Anchors)A.ConstantPool.GetInt32(81728);
		laborPanel.Top = label7.Top + label7.Height + label7.Margins.Bottom;
		laborPanel.Left = label7.Left;
		// Stretches the panel to the client area's right and bottom edges minus margins. For
		// example, ClientWidth 600, Left 250 and Margins.Right 4 give a width of 346.
		laborPanel.Width = ClientWidth - laborPanel.Left - laborPanel.Margins.Right;
		laborPanel.Height = ClientHeight - laborPanel.Top - laborPanel.Margins.Bottom;
		laborPanel.AutoScroll = A.ConstantPool.GetInt32(81732) != 0;
		laborPanel.HorizontalScrollBarEnabled = A.ConstantPool.GetInt32(81736) != 0;
		Add(laborPanel);
		top = A.ConstantPool.GetInt32(81740);
		left = A.ConstantPool.GetInt32(81744);
		GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
		List<string> laborSkills = gameDefs.CharacterSettings.LaborSkills;
		// Each skill adds a title label and a count label on one row; top advances by the title's
		// height so the rows stack inside laborPanel.
		foreach (string skill in laborSkills)
		{
			Label label8 = new Label(Manager);
			label8.Init();
			label8.Height = A.ConstantPool.GetInt32(81748);
			label8.Left = left + label8.Margins.Left;
			label8.Width = A.ConstantPool.GetInt32(81752);
			label8.Text = string.Format(A.StringPool.GetString(12774), gameDefs.SkillDef(skill).Title);
			label8.Top = top;
			top += label8.Height;
			laborPanel.Add(label8);
			int allowedCount = A.ConstantPool.GetInt32(81756);
			foreach (KeyValuePair<uint, Character> member in playerFaction.Members)
			{
				if (member.Value.Mind.IsSkillAllowed(skill))
				{
					allowedCount += A.ConstantPool.GetInt32(81760);
				}
			}
			Label label9 = new Label(Manager);
			label9.Init();
			label9.Height = A.ConstantPool.GetInt32(81764);
			// The count sits right of the title and spans to the panel's right edge. Its position
			// is what OnActivate reads back when it rebuilds the counts.
			label9.Left = label8.Left + label8.Width + label8.Margins.Right;
			label9.Top = label8.Top;
			label9.Text = allowedCount.ToString();
			label9.Width = laborPanel.Width - label9.Left;
			laborPanel.Add(label9);
			laborCountLabels.Add(label9);
		}
	}

	public override void OnActivate()
	{
		// Reads the column and starting row from existing count labels, so the list must be
		// non-empty here; an empty list makes the indexer throw.
		int left = laborCountLabels[A.ConstantPool.GetInt32(81768)].Left;
		int top = laborCountLabels[A.ConstantPool.GetInt32(81772)].Top;
		// Old count labels are disposed and removed from the panel before the list is cleared, so
		// repeated activations do not stack duplicate labels.
		foreach (Label countLabel in laborCountLabels)
		{
			countLabel.Dispose();
			laborPanel.Remove(countLabel);
		}
		laborCountLabels.Clear();
		Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
		GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
		List<string> laborSkills = gameDefs.CharacterSettings.LaborSkills;
		// Recounts the members allowed each skill and places a new label per skill at the saved
		// column, stepping down by each label's height. This keeps the rows aligned with the
		// titles only while both use equal heights.
		foreach (string skill in laborSkills)
		{
			int allowedCount = A.ConstantPool.GetInt32(81776);
			foreach (KeyValuePair<uint, Character> member in playerFaction.Members)
			{
				if (member.Value.Mind.IsSkillAllowed(skill))
				{
					allowedCount += A.ConstantPool.GetInt32(81780);
				}
			}
			Label label = new Label(Manager);
			label.Init();
			label.Height = A.ConstantPool.GetInt32(81784);
			label.Left = left;
			label.Top = top;
			label.Text = allowedCount.ToString();
			label.Width = laborPanel.Width - label.Left;
			laborPanel.Add(label);
			laborCountLabels.Add(label);
			top += label.Height;
		}
	}
}
