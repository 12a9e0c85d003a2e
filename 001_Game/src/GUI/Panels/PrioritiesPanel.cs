/*
 * Builds a tab panel for editing one character's profession: a profession drop-down, a tree of
 * skill check boxes, a uniform drop-down and a reorderable job priority list. The character's
 * profession is either one of the fortress's shared professions or a private one that is not in
 * that list. Changing skills, uniform or job order while a shared profession is selected first
 * calls copyProfession, which gives the character a new profession named "Custom" that holds a
 * copy of the allowed skills, so the change lands on the copy. Choosing a shared profession from
 * the drop-down drops the private one and resyncs every control to the chosen profession.
 * SetupPanel must run before any handler, since it creates every control they use.
 */
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI.Panels
{
    sealed class PrioritiesPanel : TabbedWindowPanel
    {
        /// <summary>
        /// The character whose Mind.Profession every control reads and edits.
        /// </summary>
        Character character;
        /// <summary>
        /// Skill check boxes indexed by position in LaborSkills, so one loop can resync them all
        /// when the profession changes.
        /// </summary>
        List<CheckBox> skillPriorities;

        /// <summary>
        /// Lists the fortress professions in order; while the character has a private profession
        /// its title sits at item 0 and every shared profession is shifted down by one.
        /// </summary>
        ComboBox professionBox;
        /// <summary>
        /// Item 0 is "Default", item 1 is "None", and military uniform i sits at item i + 2.
        /// </summary>
        ComboBox uniformBox;
        ListBox jobPriorityList;

        public PrioritiesPanel(Manager manager, Character c)
            : base(manager)
        {
            this.character = c;
        }

        /// <summary>
        /// Lays the controls out top to bottom: the skill tree takes the left half, and the uniform
        /// and job priority controls take the right half beside it.
        /// </summary>
        public override void SetupPanel()
        {
            Label labelProfession = new Label(Manager);
            labelProfession.Init();
            labelProfession.Text = "Profession:";
            labelProfession.Left = labelProfession.Margins.Left;
            labelProfession.Top = labelProfession.Margins.Top;
            labelProfession.Width = 60;
            this.Add(labelProfession);

            // A profession missing from the fortress list is the character's own private copy, so
            // its title may be edited and it gets its own drop-down entry.
            bool isCustomProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession);

            professionBox = new ComboBox(Manager);
            professionBox.Init();
            // Only a private profession's title is editable; shared titles stay read-only.
            professionBox.ReadOnly = !isCustomProfession;
            professionBox.Left = labelProfession.Left + labelProfession.Width + labelProfession.Margins.Right + professionBox.Margins.Left;
            professionBox.Top = labelProfession.Top;
            professionBox.Width = 150;
            professionBox.TextChanged += new EventHandler(professionBox_TextChanged);
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            professionBox.ItemIndexChanged += new EventHandler(professionBox_SelectedIndexChanged);
            if (isCustomProfession)
            {
                // Putting the private title first gives it item 0, which every index calculation
                // below relies on.
                professionBox.Items.Add(character.Mind.Profession.Title);
            }
            foreach (Profession profession in GnomanEmpire.Instance.Fortress.Professions)
            {
                professionBox.Items.Add(profession.Title);
            }
            this.Add(professionBox);

            List<string> skillsets = gameDefs.CharacterSettings.LaborSkills;
            // Filled with nulls first so SetupCheckBox can place each box by its LaborSkills index
            // in whatever order the menu lists skills.
            skillPriorities = new List<CheckBox>(skillsets.Count);
            for (int i = 0; i < skillsets.Count; ++i)
                skillPriorities.Add(null);

            // the skillset panel should be to the left of the priorities panel.
            LoweredPanel section = new LoweredPanel(Manager);
            section.Init();
            section.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            section.Left = section.Margins.Left;
            section.Top = labelProfession.Top + labelProfession.Height + labelProfession.Margins.Bottom + section.Margins.Top;
            // Gives the skill section the left half of the client area, less its own margins.
            section.Width = ClientWidth / 2 - section.Left - section.Margins.Right;
            section.Height = Height - section.Top - section.Margins.Bottom;
            section.AutoScroll = true;
            section.HorizontalScrollBarEnabled = false;
            this.Add(section);

            CheckBoxTree csg = SetupCheckBoxSkillGroup();
            csg.Width = section.Width;
            section.Add(csg);
            // Refreshes the scrolling section whenever the tree's size changes, so its scroll area
            // follows the tree.
            csg.Resize += new ResizeEventHandler(delegate(object sender, ResizeEventArgs e)
            {
                section.Refresh();
            });

            Label labelUniform = new Label(Manager);
            labelUniform.Init();
            labelUniform.Left = section.Left + section.Width + section.Margins.Right + labelUniform.Margins.Left;
            labelUniform.Top = section.Top;
            labelUniform.Text = "Uniform:";
            labelUniform.Width = 60;
            labelUniform.Height = 20;
            labelUniform.Margins = new Margins(0,0,0,0);
            labelUniform.Anchor = Anchors.Right | Anchors.Top;
            this.Add(labelUniform);

            uniformBox = new ComboBox(Manager);
            uniformBox.Init();
            uniformBox.Top = labelUniform.Top + labelUniform.Height + labelUniform.Margins.Bottom + uniformBox.Margins.Top;
            uniformBox.Left = labelUniform.Left;
            uniformBox.Width = this.ClientWidth - labelUniform.Left - uniformBox.Margins.Right;
            uniformBox.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
            uniformBox.Items.Clear();
            uniformBox.Items.Add("Default");
            uniformBox.Items.Add("None");
            foreach (Uniform uniform in GnomanEmpire.Instance.Fortress.Military.Uniforms)
                uniformBox.Items.Add(uniform.Name);
            // Sets the starting selection before the change handler is attached.
            SelectUniform();
            uniformBox.ItemIndexChanged += new EventHandler(uniformBox_SelectedIndexChanged);
            this.Add(uniformBox);

            Label labelPriorities = new Label(Manager);
            labelPriorities.Init();
            labelPriorities.Left = labelUniform.Left;
            labelPriorities.Top = uniformBox.Top + uniformBox.Height + uniformBox.Margins.Bottom + labelPriorities.Margins.Top;
            labelPriorities.Text = "Job Priorities:";
            labelPriorities.Width = 60;
            labelPriorities.Height = 20;
            labelPriorities.Anchor = Anchors.Right | Anchors.Top;
            this.Add(labelPriorities);

            jobPriorityList = new ListBox(Manager);
            jobPriorityList.Init();
            jobPriorityList.Left = labelPriorities.Left;
            jobPriorityList.Top = labelPriorities.Top + labelPriorities.Height + jobPriorityList.Margins.Top;
            jobPriorityList.Width = ClientWidth - jobPriorityList.Left - jobPriorityList.Margins.Right - 16;
            jobPriorityList.Height = ClientHeight - jobPriorityList.Top - jobPriorityList.Margins.Bottom;
            jobPriorityList.Anchor = Anchors.Right | Anchors.Top | Anchors.Bottom;
            jobPriorityList.HideSelection = false;
            this.Add(jobPriorityList);
            

            Button moveUp = new Button(Manager);
            moveUp.Init();
            moveUp.Left = jobPriorityList.Left + jobPriorityList.Width + jobPriorityList.Margins.Right + moveUp.Margins.Left;
            moveUp.Top = jobPriorityList.Top;
            moveUp.Width = 80;
            moveUp.Text = "Move Up";
            moveUp.Anchor = Anchors.Top | Anchors.Right;
            moveUp.Click += new EventHandler(moveUp_Click);
            this.Add(moveUp);

            Button moveDown = new Button(Manager);
            moveDown.Init();
            moveDown.Left = jobPriorityList.Left + jobPriorityList.Width + jobPriorityList.Margins.Right + moveDown.Margins.Left;
            moveDown.Top = moveUp.Top + moveUp.Height + moveUp.Margins.Bottom + moveDown.Margins.Top;
            moveDown.Width = 80;
            moveDown.Text = "Move Down";
            moveDown.Anchor = Anchors.Top | Anchors.Right;
            moveDown.Click += new EventHandler(moveDown_Click);
            this.Add(moveDown);

            // Setting the profession selection last means its change handler runs only after every
            // control it touches exists. A private profession is at item 0; a shared one is found
            // by its position in the fortress list.
            if (isCustomProfession)
            {
                professionBox.ItemIndex = 0;
            }
            else
            {
                professionBox.ItemIndex = GnomanEmpire.Instance.Fortress.Professions.IndexOf(character.Mind.Profession);
            }
        }

        /// <summary>
        /// Builds a collapsed root tree with one group node for each profession menu item, holding
        /// one check box for each skill id the item lists.
        /// </summary>
        private CheckBoxTree SetupCheckBoxSkillGroup()
        {
            ProfessionMenuSettings menuSettings = GnomanEmpire.Instance.GameDefs.ProfessionMenuSettings;

            CheckBoxTree menu = new CheckBoxTree(Manager);
            menu.Left = menu.Margins.Left;
            menu.Top = menu.Margins.Top;
            menu.Expanded = false;
            menu.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;

            foreach (ProfessionMenuSettings.MenuItem menuItem in menuSettings.MenuItems)
            {
                CheckBoxTree checkNode = new CheckBoxTree(Manager);
                checkNode.Width = Width - ClientMargins.Horizontal;
                checkNode.Text = menuItem.Text;

                foreach (string id in menuItem.SkillIDs)
                {
                    checkNode.AddChild(SetupCheckBox(id));
                }

                menu.AddChild(checkNode);
                
                // Runs after the group's check boxes are added, so the group's own state can be
                // worked out from its children.
                checkNode.EvaluateState();
            }

            return menu;
        }

        /// <summary>
        /// Creates the check box for one skill, labelled with the character's level in it and the
        /// skill name, and records it in skillPriorities at that skill's LaborSkills position.
        /// </summary>
        private CheckBox SetupCheckBox(string id)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            CheckBox skillCheckBox;
            {
                skillCheckBox = new CheckBox(Manager);
                skillCheckBox.Init();
                skillCheckBox.Text = string.Format("{0} - {1}",
                    character.SkillLevel(id),
                    gameDefs.SkillDef(id).Name);
                skillCheckBox.Margins = new Margins(8);
                skillCheckBox.Width = Width - ClientMargins.Horizontal;
                // The starting tick comes from the character's Mind rather than straight from the
                // profession.
                skillCheckBox.Checked = character.Mind.IsSkillAllowed(id);
                skillCheckBox.Tag = id;
                skillCheckBox.CheckedChanged += new EventHandler(delegate(object sender, EventArgs e)
                {
                    // With a shared profession, a tick that already matches that profession's rule
                    // does nothing, so resyncing boxes from code never forks the profession. Only
                    // a real difference triggers copyProfession.
                    if (GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession))
                    {
                        if ((skillCheckBox.Checked && character.Mind.Profession.AllowedSkills.IsSkillAllowed((string)skillCheckBox.Tag)) ||
                            (!skillCheckBox.Checked && !character.Mind.Profession.AllowedSkills.IsSkillAllowed((string)skillCheckBox.Tag)))
                        {
                            return;
                        }
                        copyProfession();
                    }

                    // Applies the change to whatever profession the character has now, which after
                    // a fork is the new private copy.
                    if (skillCheckBox.Checked)
                    {
                        character.Mind.Profession.AllowedSkills.AddSkill((string)skillCheckBox.Tag);
                    }
                    else
                    {
                        character.Mind.Profession.AllowedSkills.RemoveSkill((string)skillCheckBox.Tag);
                    }
                });
            }

            int index = gameDefs.CharacterSettings.LaborSkills.IndexOf(id);
            skillPriorities[index] = skillCheckBox;

            return skillCheckBox;
        }

        /// <summary>
        /// Replaces the character's profession with a new one titled "Custom" that copies the old
        /// one's allowed skills. It then rebuilds the profession drop-down with the copy at item 0,
        /// unlocks its title and selects it. Callers that need the uniform or list selection kept
        /// must save it first, since this resets uniformBox to item 0.
        /// </summary>
        private void copyProfession()
        {
            Profession tmpProfession = character.Mind.Profession;
            character.Mind.Profession = new Profession("Custom");
            character.Mind.Profession.AllowedSkills = new SkillGroup(tmpProfession.AllowedSkills.AllowedSkills);

            professionBox.Items.Clear();
            professionBox.Items.Add(character.Mind.Profession.Title);
            foreach (Profession profession in GnomanEmpire.Instance.Fortress.Professions)
            {
                professionBox.Items.Add(profession.Title);
            }
            professionBox.ReadOnly = false;

            professionBox.ItemIndex = 0;
            uniformBox.ItemIndex = 0;
        }

        /// <summary>
        /// Shows the profession's uniform setting: no profession or no uniform gives "None" and the
        /// default flag gives "Default". Otherwise it looks the uniform up by reference in the
        /// military list and selects item i + 2; with no match the selection stays as it was.
        /// </summary>
        private void SelectUniform()
        {
            if (character.Mind.Profession == null)
            {
                uniformBox.ItemIndex = 1;
            }
            else if (character.Mind.Profession.IsUsingDefaultUniform)
            {
                uniformBox.ItemIndex = 0;
            }
            else if (character.Mind.Profession.Uniform == null)
            {
                uniformBox.ItemIndex = 1;
            }
            else
            {
                Military military = GnomanEmpire.Instance.Fortress.Military;
                for (int i = 0; i < military.Uniforms.Count; ++i)
                {
                    if (character.Mind.Profession.Uniform == military.Uniforms[i])
                    {
                        uniformBox.ItemIndex = i + 2;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the profession's job group order, in priority order, and selects
        /// the top entry.
        /// </summary>
        private void SetupPrioritiesSection()
        {
            jobPriorityList.Items.Clear();
            foreach (JobGroup jobGroup in character.Mind.Profession.JobGroupOrder)
                jobPriorityList.Items.Add(jobGroup.ToString());
            jobPriorityList.ItemIndex = 0;
        }

        /// <summary>
        /// Renames only a private profession; with a shared one, or nothing selected, the text is
        /// left alone.
        /// </summary>
        private void professionBox_TextChanged(object sender, EventArgs e)
        {
            if (professionBox.ItemIndex == ListBox.InvalidIndex) return;

            if (GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession))
                return;

            string professionName = professionBox.Text;
            // An empty title falls back to "Custom", which keeps the drop-down entry from ever
            // being blank.
            if (professionName == "")
                professionName = "Custom";

            character.Mind.Profession.Title = professionName;
            // Keeps the drop-down's first entry in step with the new title.
            professionBox.Items[0] = professionName;
        }

        /// <summary>
        /// Applies the chosen uniform to the profession, forking a shared profession first.
        /// </summary>
        private void uniformBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (uniformBox.ItemIndex == ListBox.InvalidIndex)
                return;
            if (character.Mind.Profession == null)
                return;

            // With a shared profession, a choice equal to its current setting returns early, so
            // SelectUniform setting the box from code never forks it.
            if (GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession))
            {
                switch (uniformBox.ItemIndex)
                {
                    case 0: if (character.Mind.Profession.IsUsingDefaultUniform) return; break;
                    case 1: if (!character.Mind.Profession.IsUsingDefaultUniform &&
                                character.Mind.Profession.Uniform == null)
                        return; break;
                    default: if (GnomanEmpire.Instance.Fortress.Military.Uniforms[uniformBox.ItemIndex - 2] ==
                                    character.Mind.Profession.Uniform)
                        return; break;
                }
                // copyProfession resets the uniform box to item 0, so the user's choice is saved
                // here and put back afterwards.
                int selectedUniform = uniformBox.ItemIndex;
                copyProfession();
                uniformBox.ItemIndex = selectedUniform;
            }

            if (uniformBox.ItemIndex == 0)
            {
                character.Mind.Profession.UseDefaultUniform();
            }
            else if (uniformBox.ItemIndex == 1)
            {
                character.Mind.Profession.RemoveUniform();
            }
            else
            {
                // Items past the two fixed entries map back to the military list; for example item
                // 4 is Uniforms[2].
                character.Mind.Profession.SetUniform(
                    GnomanEmpire.Instance.Fortress.Military.Uniforms[ uniformBox.ItemIndex - 2 ]);
            }
        }

        /// <summary>
        /// Picking the private entry only refreshes the job list. Picking a shared profession makes
        /// it the character's profession and resyncs skills, uniform and job order to it.
        /// </summary>
        private void professionBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (professionBox.ItemIndex == ListBox.InvalidIndex)
                return;

            bool isCustomProfession = !GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession);

            int index;
            if (isCustomProfession)
            {
                if (professionBox.ItemIndex == 0)
                {
                    SetupPrioritiesSection();
                    return;
                }
                else
                {
                    // Skips the private entry at item 0; for example item 3 maps to fortress
                    // profession 2.
                    index = professionBox.ItemIndex - 1;
                }
            }
            else
            {
                index = professionBox.ItemIndex;
            }
            // Shared professions keep read-only titles; only a private one may be renamed.
            professionBox.ReadOnly = true;
            
            character.Mind.Profession = GnomanEmpire.Instance.Fortress.Professions[index];


            List<string> skillsets = GnomanEmpire.Instance.GameDefs.CharacterSettings.LaborSkills;
            for (int i = 0; i < skillsets.Count; ++i)
            {
                // Boxes now match the shared profession, so their change handlers return early and
                // no fork happens.
                skillPriorities[i].Checked = character.Mind.Profession.AllowedSkills.IsSkillAllowed(skillsets[i]);
            }


            SelectUniform();
            
            // Could possibly be a name that is not in the dropdown (So we can edit name)
            if( isCustomProfession )
                professionBox.Items.RemoveAt(0);

            SetupPrioritiesSection();
        }

        /// <summary>
        /// Moves the selected job group one place up, in both the profession's order and the list.
        /// Nothing happens for the top entry or an index below it.
        /// </summary>
        private void moveUp_Click(object sender, EventArgs e)
        {
            if (jobPriorityList.ItemIndex <= 0)
                return;

            if (GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession))
            {
                // Forking resets controls, so the list selection is saved and put back to keep the
                // moved entry the same.
                int selectedIndex = jobPriorityList.ItemIndex;
                copyProfession();
                jobPriorityList.ItemIndex = selectedIndex;
            }

            // rearrange priorities
            JobGroup temp = character.Mind.Profession.JobGroupOrder[jobPriorityList.ItemIndex];
            // Remove-then-insert one place earlier swaps it with its upper neighbour; for example
            // index 3 becomes 2.
            character.Mind.Profession.JobGroupOrder.RemoveAt(jobPriorityList.ItemIndex);
            character.Mind.Profession.JobGroupOrder.Insert(jobPriorityList.ItemIndex - 1, temp);

            jobPriorityList.Items.RemoveAt(jobPriorityList.ItemIndex);
            jobPriorityList.Items.Insert(jobPriorityList.ItemIndex - 1, temp);

            // Move cursor up one
            jobPriorityList.ItemIndex = jobPriorityList.ItemIndex - 1;
        }

        /// <summary>
        /// Moves the selected job group one place down; nothing happens for the last entry or with
        /// nothing selected.
        /// </summary>
        private void moveDown_Click(object sender, EventArgs e)
        {
            if (jobPriorityList.ItemIndex == jobPriorityList.Items.Count - 1 || jobPriorityList.ItemIndex == ListBox.InvalidIndex)
                return;

            if (GnomanEmpire.Instance.Fortress.Professions.Contains(character.Mind.Profession))
            {
                int selectedIndex = jobPriorityList.ItemIndex;
                copyProfession();
                jobPriorityList.ItemIndex = selectedIndex;
            }

            // rearrange priorities
            JobGroup temp = character.Mind.Profession.JobGroupOrder[jobPriorityList.ItemIndex];
            // After removal the list is one shorter, so inserting at index + 1 places it just
            // after its old lower neighbour; for example index 1 of 5 ends up at 2.
            character.Mind.Profession.JobGroupOrder.RemoveAt(jobPriorityList.ItemIndex);
            character.Mind.Profession.JobGroupOrder.Insert(jobPriorityList.ItemIndex + 1, temp);

            jobPriorityList.Items.RemoveAt(jobPriorityList.ItemIndex);
            jobPriorityList.Items.Insert(jobPriorityList.ItemIndex + 1, temp);

            // Move cursor down one
            jobPriorityList.ItemIndex = jobPriorityList.ItemIndex + 1;
        }
    }
}
