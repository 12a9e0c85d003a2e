/*
 * Builds a panel for editing the fortress's professions. A combo box at the top selects and
 * renames a profession, and Add and Remove buttons change the list. Below it sit a tree of skill
 * check boxes, a uniform picker and a job-group priority list with up and down buttons. Picking a
 * profession sets currentProfession, and the combo's ItemIndexChanged handler loads that
 * profession into the other controls. The other controls' handlers then write changes straight
 * back to that same profession object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
	public sealed partial class PopulationProfessionUI : TabbedWindowPanel
	{
		/// <summary>
		/// The profession being edited, or null when nothing is selected; each editing handler
		/// checks it or relies on a selection existing.
		/// </summary>
		private Profession currentProfession;
		/// <summary>
		/// One check box per entry of LaborSkills, at the same index, so a profession's allowed
		/// skills can be loaded by looping over LaborSkills.
		/// </summary>
		private List<CheckBox> professionSkillWorkerTypeCheckBoxes;
		/// <summary>
		/// Item 0 means default uniform, item 1 means no uniform, and items from 2 on map to
		/// Military.Uniforms shifted by two.
		/// </summary>
		private ComboBox uniformDisplayComboBox;
		/// <summary>
		/// Mirrors the current profession's JobGroupOrder entry for entry, so a list index is also
		/// an index into JobGroupOrder.
		/// </summary>
		private ListBox jobMaxButtonListBox;
		public PopulationProfessionUI( Manager manager )
			: base( manager )
		{
			this.currentProfession = null;
		}
		public override void SetupPanel()
		{
			// Professions controls, to be laid out at the top.
			ComboBox prof = new ComboBox( this.Manager );
			prof.Init();
			prof.ReadOnly = false;
			prof.Left = prof.Margins.Left;
			prof.Top = prof.Margins.Top;
			prof.Width = 200;
			prof.MaxItems = 10;
			// Renames the selected profession as the user types. Empty text is stored and shown as
			// "Empty". When nothing is selected the guard returns, so clearing the text on
			// deselection renames nothing.
			prof.TextChanged += ( s, e ) =>
			{
				if ( prof.ItemIndex == ListBox.InvalidIndex )
				{
					return;
				}
				Profession cProf = GnomanEmpire.Instance.Fortress.Professions[ prof.ItemIndex ];
				string newTitle = prof.Text == "" ? "Empty" : prof.Text;
				cProf.Title = newTitle;
				prof.Items[ prof.ItemIndex ] = newTitle;
			};
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			prof.ItemIndexChanged += ( s, e ) =>
				{
					// With no selection, every editor is cleared and its check boxes are disabled,
					// so nothing can be edited until a profession is picked again.
					if ( prof.ItemIndex == ListBox.InvalidIndex )
					{
						this.currentProfession = null;
						prof.Text = "";
						foreach ( CheckBox cb in this.professionSkillWorkerTypeCheckBoxes )
						{
							cb.Enabled = false;
							cb.Checked = false;
						}
						this.uniformDisplayComboBox.ItemIndex = 0;
						this.jobMaxButtonListBox.Items.Clear();
						return;
					}
					// Professions and combo items share indices, because both are filled from
					// Fortress.Professions in the same order.
					this.currentProfession = GnomanEmpire.Instance.Fortress.Professions[ prof.ItemIndex ];
					List<string> allSkills = gameDefs.CharacterSettings.LaborSkills;
					// Loading by LaborSkills index relies on the check-box list having the same
					// length and order. Setting Checked fires each box's CheckedChanged, which
					// writes the same value back to the profession.
					for ( int i = 0; i < allSkills.Count; ++i )
					{
						this.professionSkillWorkerTypeCheckBoxes[ i ].Enabled = true;
						this.professionSkillWorkerTypeCheckBoxes[ i ].Checked = this.currentProfession.AllowedSkills.IsSkillAllowed( allSkills[ i ] );
					}
					this.setUniformIndex();
					this.jobMaxButtonListBox.Items.Clear();
					foreach ( JobGroup jobGroup in this.currentProfession.JobGroupOrder )
					{
						this.jobMaxButtonListBox.Items.Add( jobGroup.ToString() );
					}
					// Selects the first job group so the up and down buttons have something to act
					// on.
					this.jobMaxButtonListBox.ItemIndex = 0;
				};
			foreach ( Profession profession in GnomanEmpire.Instance.Fortress.Professions )
			{
				prof.Items.Add( profession.Title );
			}
			this.Add( prof );

			Button addProf = new Button( this.Manager );
			addProf.Init();
			addProf.Text = "Add";
			addProf.Left = prof.Left + prof.Width + prof.Margins.Right + addProf.Margins.Left;
			addProf.Top = prof.Top;
			addProf.Height = prof.Height;
			addProf.Width = 80;
			// Rebuilds the whole item list from Fortress.Professions after adding, then selects
			// the last entry so it can be renamed right away.
			addProf.Click += ( s, e ) =>
				{
					prof.Items.Clear();
					GnomanEmpire.Instance.Fortress.AddProfession( new Profession( "Empty" ) );
					foreach ( Profession profession in GnomanEmpire.Instance.Fortress.Professions )
					{
						prof.Items.Add( profession.Title );
					}
					prof.ItemIndex = prof.Items.Count - 1;
				};
			this.Add( addProf );

			Button removeProf = new Button( this.Manager );
			removeProf.Init();
			removeProf.Text = "Remove";
			removeProf.Left = addProf.Left + addProf.Width + addProf.Margins.Right + removeProf.Margins.Left;
			removeProf.Top = addProf.Top;
			removeProf.Height = prof.Height;
			removeProf.Width = 80;
			removeProf.Click += ( s, e ) =>
				{
					if ( prof.ItemIndex == ListBox.InvalidIndex )
					{
						return;
					}
					// The fortress entry and the combo item are removed at the same index, which
					// keeps both lists aligned.
					GnomanEmpire.Instance.Fortress.RemoveProfession( prof.ItemIndex );
					// All the events are handled by when the profession combo box gets updated.
					prof.Items.RemoveAt( prof.ItemIndex );
					// Selects the first remaining profession, or clears the selection when the
					// list is now empty.
					if ( prof.Items.Count > 0 )
					{
						prof.ItemIndex = 0;
					}
					else
					{
						prof.ItemIndex = ListBox.InvalidIndex;
					}
				};
			this.Add( removeProf );
			// End Professions
			// This section is the Professions tab.
			List<string> skills = gameDefs.CharacterSettings.LaborSkills;
			// The list is filled with nulls so createProfessionSkillCheckBox can assign each box
			// by index. This must happen before the tree is built below.
			this.professionSkillWorkerTypeCheckBoxes = new List<CheckBox>( skills.Count );
			for ( int i = 0; i < skills.Count; ++i ) this.professionSkillWorkerTypeCheckBoxes.Add( null );
			
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			
			LoweredPanel professionsPanel = new LoweredPanel( this.Manager );
			professionsPanel.Init();
			professionsPanel.Anchor = Anchors.Left | Anchors.Right | Anchors.Top | Anchors.Bottom;
			professionsPanel.Left = professionsPanel.Margins.Left;
			professionsPanel.Top = prof.Top + prof.Height + prof.Margins.Bottom + professionsPanel.Margins.Top;
			// The skill panel takes the left half of the client area. The job-group controls are
			// placed to its right.
			professionsPanel.Width = this.ClientWidth / 2 - professionsPanel.Left - professionsPanel.Margins.Right;
			professionsPanel.Height = this.Height - this.ClientMargins.Vertical - professionsPanel.Top - professionsPanel.Margins.Bottom;
			professionsPanel.AutoScroll = true;
			professionsPanel.HorizontalScrollBarEnabled = false;
			this.Add( professionsPanel );
			
			CheckBoxTree professionSkillTree = this.createProfessionSkillCheckBoxTree();
			professionSkillTree.Width = professionsPanel.Width;
			professionsPanel.Add( professionSkillTree );
			// Refreshes the scrolling panel when the tree resizes, for example when a group is
			// expanded or collapsed.
			professionSkillTree.Resize += ( s, e ) =>
				{
					professionsPanel.Refresh();
				};
				
			Label professionJobGroupLabel = new Label( this.Manager );
			professionJobGroupLabel.Init();
			professionJobGroupLabel.Left = professionsPanel.Left + professionsPanel.Width + professionsPanel.Margins.Right + professionJobGroupLabel.Margins.Left;
			professionJobGroupLabel.Top = professionsPanel.Top;
			professionJobGroupLabel.Text = "Max Limits";
			professionJobGroupLabel.Width = 120;
			professionJobGroupLabel.Height = 20;
			professionJobGroupLabel.Margins = new Margins( 1, 1, 1, 1 );
			professionJobGroupLabel.Anchor = Anchors.Right | Anchors.Top;
			this.Add( professionJobGroupLabel );
			this.uniformDisplayComboBox = new ComboBox( this.Manager );
			this.uniformDisplayComboBox.Init();
			this.uniformDisplayComboBox.Top = professionJobGroupLabel.Top + professionJobGroupLabel.Height + professionJobGroupLabel.Margins.Bottom + this.uniformDisplayComboBox.Margins.Top;
			this.uniformDisplayComboBox.Left = professionJobGroupLabel.Left;
			this.uniformDisplayComboBox.Width = this.ClientWidth - professionJobGroupLabel.Left - this.uniformDisplayComboBox.Margins.Right;
			this.uniformDisplayComboBox.Anchor = Anchors.Right | Anchors.Top;
			this.uniformDisplayComboBox.Items.Clear();
			this.uniformDisplayComboBox.Items.Add( "Always Use Defaults" );
			this.uniformDisplayComboBox.Items.Add( "No Uniform" );
			foreach ( Uniform uniform in GnomanEmpire.Instance.Fortress.Military.Uniforms )
			{
				this.uniformDisplayComboBox.Items.Add( uniform.Name );
			}
			// currentProfession is still null at this point, so this only sets the selection to
			// InvalidIndex. The real value is loaded later, when a profession is selected.
			this.setUniformIndex();
			this.uniformDisplayComboBox.ItemIndexChanged += ( s, e ) =>
				{
					// Skips deselection and the case where no profession is being edited.
					if ( this.uniformDisplayComboBox.ItemIndex == ListBox.InvalidIndex || this.currentProfession == null )
					{
						return;
					}
					if ( this.uniformDisplayComboBox.ItemIndex == 0 )
					{
						this.currentProfession.UseDefaultUniform();
						return;
					}
					if ( this.uniformDisplayComboBox.ItemIndex == 1 )
					{
						this.currentProfession.RemoveUniform();
						return;
					}
					// Items from 2 on map to uniforms with an offset of two. For example, item 3
					// selects Uniforms[1].
					this.currentProfession.SetUniform( GnomanEmpire.Instance.Fortress.Military.Uniforms[ this.uniformDisplayComboBox.ItemIndex - 2 ] );
				};
			this.Add( this.uniformDisplayComboBox );
			Label maxJobLabel = new Label( this.Manager );
			maxJobLabel.Init();
			maxJobLabel.Left = professionJobGroupLabel.Left;
			maxJobLabel.Top = this.uniformDisplayComboBox.Top + this.uniformDisplayComboBox.Height + this.uniformDisplayComboBox.Margins.Bottom + maxJobLabel.Margins.Top;
			maxJobLabel.Text = "Priority";
			maxJobLabel.Width = 120;
			maxJobLabel.Height = 20;
			maxJobLabel.Anchor = Anchors.Right | Anchors.Top;
			this.Add( maxJobLabel );
			this.jobMaxButtonListBox = new ListBox( this.Manager );
			this.jobMaxButtonListBox.Init();
			this.jobMaxButtonListBox.Left = maxJobLabel.Left;
			this.jobMaxButtonListBox.Top = maxJobLabel.Top + maxJobLabel.Height + this.jobMaxButtonListBox.Margins.Top;
			// Leaves a 20-pixel column to the right of the list for the up and down buttons.
			this.jobMaxButtonListBox.Width = this.ClientWidth - this.jobMaxButtonListBox.Left - this.jobMaxButtonListBox.Margins.Right - 20;
			this.jobMaxButtonListBox.Height = this.ClientHeight - this.jobMaxButtonListBox.Top - this.jobMaxButtonListBox.Margins.Bottom;
			this.jobMaxButtonListBox.Anchor = Anchors.Right | Anchors.Top | Anchors.Bottom;
			this.jobMaxButtonListBox.HideSelection = false;
			this.Add( this.jobMaxButtonListBox );
			Button jobGroupUpButton = new Button( this.Manager );
			jobGroupUpButton.Init();
			jobGroupUpButton.Left = this.jobMaxButtonListBox.Left + this.jobMaxButtonListBox.Width + this.jobMaxButtonListBox.Margins.Right + jobGroupUpButton.Margins.Left;
			jobGroupUpButton.Top = this.jobMaxButtonListBox.Top;
			jobGroupUpButton.Width = 20;
			jobGroupUpButton.Text = "^";
			jobGroupUpButton.Anchor = Anchors.Right | Anchors.Top;
			jobGroupUpButton.Click += ( s, e ) =>
				{
					// The first item cannot move up, and no selection or an out-of-range index
					// does nothing. Otherwise the group moves one place earlier in both
					// JobGroupOrder and the list, and the selection follows it. For example, index
					// 2 becomes index 1.
					if ( this.jobMaxButtonListBox.ItemIndex <= 0 || this.jobMaxButtonListBox.ItemIndex >= this.jobMaxButtonListBox.Items.Count )
					{
						return;
					}
					JobGroup group = this.currentProfession.JobGroupOrder[ this.jobMaxButtonListBox.ItemIndex ];
					this.currentProfession.JobGroupOrder.RemoveAt( this.jobMaxButtonListBox.ItemIndex );
					this.currentProfession.JobGroupOrder.Insert( this.jobMaxButtonListBox.ItemIndex - 1, group );
					this.jobMaxButtonListBox.Items.RemoveAt( this.jobMaxButtonListBox.ItemIndex );
					this.jobMaxButtonListBox.Items.Insert( this.jobMaxButtonListBox.ItemIndex - 1, group );
					this.jobMaxButtonListBox.ItemIndex -= 1;
				};
			this.Add( jobGroupUpButton );
			Button jobGroupDownButton = new Button( this.Manager );
			jobGroupDownButton.Init();
			jobGroupDownButton.Left = this.jobMaxButtonListBox.Left + this.jobMaxButtonListBox.Width + this.jobMaxButtonListBox.Margins.Right + jobGroupDownButton.Margins.Left;
			jobGroupDownButton.Top = jobGroupUpButton.Top + jobGroupUpButton.Height + jobGroupUpButton.Margins.Bottom + jobGroupDownButton.Margins.Top;
			jobGroupDownButton.Width = 20;
			jobGroupDownButton.Text = "v";
			jobGroupDownButton.Anchor = Anchors.Right | Anchors.Top;
			jobGroupDownButton.Click += ( s, e ) =>
				{
					// The last item cannot move down, and no selection does nothing. For example,
					// with four groups and index 1 selected, the group moves to index 2 in both
					// lists and stays selected.
					if ( this.jobMaxButtonListBox.ItemIndex >= this.jobMaxButtonListBox.Items.Count - 1 || this.jobMaxButtonListBox.ItemIndex == ListBox.InvalidIndex )
					{
						return;
					}
					JobGroup group = this.currentProfession.JobGroupOrder[ this.jobMaxButtonListBox.ItemIndex ];
					this.currentProfession.JobGroupOrder.RemoveAt( this.jobMaxButtonListBox.ItemIndex );
					this.currentProfession.JobGroupOrder.Insert( this.jobMaxButtonListBox.ItemIndex + 1, group );
					this.jobMaxButtonListBox.Items.RemoveAt( this.jobMaxButtonListBox.ItemIndex );
					this.jobMaxButtonListBox.Items.Insert( this.jobMaxButtonListBox.ItemIndex + 1, group );
					this.jobMaxButtonListBox.ItemIndex += 1;
				};
			this.Add( jobGroupDownButton );
			// Done last because the ItemIndexChanged handler uses the uniform combo and job list
			// created above. Selecting index 0 loads the first profession into every editor.
			prof.ItemIndex = 0;
		}
		/// <summary>
		/// Builds one collapsible group per profession menu item, each holding a check box for
		/// every skill ID listed under that item.
		/// </summary>
		CheckBoxTree createProfessionSkillCheckBoxTree()
		{
			ProfessionMenuSettings settings = GnomanEmpire.Instance.GameDefs.ProfessionMenuSettings;
			CheckBoxTree tree = new CheckBoxTree( this.Manager );
			tree.Left = tree.Margins.Left;
			tree.Top = tree.Margins.Top;
			tree.Expanded = true;
			tree.Anchor = Anchors.Left | Anchors.Right | Anchors.Top;
			foreach ( ProfessionMenuSettings.MenuItem item in settings.MenuItems )
			{
				CheckBoxTree child = new CheckBoxTree( this.Manager );
				child.Width = this.Width - this.ClientMargins.Horizontal;
				child.Text = item.Text;
				foreach ( string skill in item.SkillIDs )
				{
					child.AddChild( this.createProfessionSkillCheckBox( skill ) );
				}
				tree.AddChild( child );
				// Called after the group's check boxes are added, so the group's state is
				// evaluated against all of its children.
				child.EvaluateState();
			}
			return tree;
		}
		/// <summary>
		/// One labour skill's check box, kept at the skill's LaborSkills index so the profession
		/// handler can load it; a change allows or forbids the skill for the current profession.
		/// </summary>
		CheckBox createProfessionSkillCheckBox( string skill )
		{
			CheckBox checkBox = new CheckBox( this.Manager );
			checkBox.Init();
			checkBox.Margins = new Margins( 1 );
			checkBox.Text = GnomanEmpire.Instance.GameDefs.SkillDef( skill ).Name;
			checkBox.Width = this.Width - this.ClientMargins.Horizontal;
			// Disabled until a profession is selected; the profession handler enables it.
			checkBox.Enabled = false;
			checkBox.CheckedChanged += ( s, e ) =>
			{
				// Without a profession there is nothing to update, so changes made while
				// deselected are ignored.
				if ( this.currentProfession == null )
				{
					return;
				}
				if ( checkBox.Checked )
				{
					this.currentProfession.AllowedSkills.AddSkill( skill );
				}
				else
				{
					this.currentProfession.AllowedSkills.RemoveSkill( skill );
				}
			};
			// Stores the box at its skill's LaborSkills position, filling the placeholder slot
			// created in SetupPanel.
			this.professionSkillWorkerTypeCheckBoxes[ GnomanEmpire.Instance.GameDefs.CharacterSettings.LaborSkills.IndexOf( skill ) ] = checkBox;
			return checkBox;
		}
		/// <summary>
		/// Sets the uniform combo to match currentProfession, using the same 0, 1, and
		/// offset-by-two layout as the combo's items.
		/// </summary>
		void setUniformIndex()
		{
			if ( this.currentProfession == null )
			{
				this.uniformDisplayComboBox.ItemIndex = ListBox.InvalidIndex;
			}
			else if ( this.currentProfession.IsUsingDefaultUniform )
			{
				this.uniformDisplayComboBox.ItemIndex = 0;
			}
			else if ( this.currentProfession.Uniform == null )
			{
				this.uniformDisplayComboBox.ItemIndex = 1;
			}
			else
			{
				Military military = GnomanEmpire.Instance.Fortress.Military;
				// Uniforms are matched by reference. If none matches, the combo's selection is
				// left as it was.
				for ( int i = 0; i < military.Uniforms.Count; ++i )
				{
					if ( this.currentProfession.Uniform == military.Uniforms[ i ] )
					{
						this.uniformDisplayComboBox.ItemIndex = i + 2;
						break;
					}
				}
			}
		}
	}
}
