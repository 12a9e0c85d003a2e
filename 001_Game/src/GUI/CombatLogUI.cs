/*
 * Shows combat reports in a tabbed window: a day selector, a left panel with one entry per battle,
 * and a right panel with the selected battle's messages. ParseCombatReports fills the selector
 * with a fixed first entry for active battles, then one entry per day key in the notification
 * manager's combat log. mSessionBattles holds those keys one position behind the selector.
 * Choosing an entry rebuilds the left list through CreateMessages. Clicking a list entry fills the
 * right panel and stores the report that the Clear and Save buttons then act on. SetupPanel
 * creates the controls and lists that the other methods use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.GUI;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using EventArgs = Game.GUI.Controls.EventArgs;

namespace Game.GUI
{
	public sealed class CombatLogUI : TabbedWindowPanel
	{
		private ComboBox mSelectDayComboBox;
		private LoweredPanel mPanelScrollLeft;
		private LoweredPanel mPanelScrollRight;
		/// <summary>
		/// Message lines now shown in the right panel; they are disposed and cleared whenever the
		/// selection changes.
		/// </summary>
		private List<MultilineLabel> mBattleLogs;
		/// <summary>
		/// Left-panel button now highlighted in yellow; the Clear handler looks it up so it can
		/// re-select it.
		/// </summary>
		private TextButton mDisplayedBattleLog;
		/// <summary>
		/// Report whose messages are shown on the right; Clear removes it and Save writes it out.
		/// </summary>
		private CombatReport mCurrentCombatReport;
		private Button mClearButton;
		private Button mSaveButton;
		/// <summary>
		/// Day keys in selector order, offset by one: selector index k (k of at least 1) maps to
		/// mSessionBattles[k - 1], because index 0 is Current Operations.
		/// </summary>
		private List<uint> mSessionBattles;
		/// <summary>
		/// Top-level left-panel controls (buttons or tree views) in the order they are stacked.
		/// </summary>
		private List<Control> mTreeView;

		public CombatLogUI(Manager manager) : base(manager)
		{
			mSessionBattles = new List<uint>();
		}

		public Button ClearButton
		{
			get { return mClearButton; }
		}

		public Button SaveButton
		{
			get { return mSaveButton; }
		}

		public override void SetupPanel()
		{

			mBattleLogs = new List<MultilineLabel>();
			mTreeView = new List<Control>();
			mCurrentCombatReport = null;

			mSelectDayComboBox = new ComboBox(Manager);
			mSelectDayComboBox.Init();
			mSelectDayComboBox.ReadOnly = true;
			mSelectDayComboBox.Left = mSelectDayComboBox.Margins.Left;
			mSelectDayComboBox.Top = mSelectDayComboBox.Margins.Top;
			mSelectDayComboBox.Height = 22;
			mSelectDayComboBox.Width = 290;
			mSelectDayComboBox.ListBox.Width = 218;

			NotificationManager nManager = GnomanEmpire.Instance.World.NotificationManager;


			mClearButton = new Button(Manager);
			mClearButton.Init();
			mClearButton.Text = "Clear Logs";
			mClearButton.Left = mClearButton.Margins.Left;
			mClearButton.Top = mSelectDayComboBox.Top + mSelectDayComboBox.Height + mSelectDayComboBox.Margins.Bottom + mClearButton.Margins.Top;
			mClearButton.Width = 290 - mClearButton.Margins.Left - mClearButton.Margins.Right;

			mClearButton.Click += delegate(object sender, EventArgs e)
			{
				// Only past days can be cleared, because index 0 lists active battles, which have
				// no day key; nothing happens until a report has been clicked.
				if (mSelectDayComboBox.ItemIndex <= 0 || mDisplayedBattleLog == null)
					return;
				// Finds the position of the highlighted entry, either a top-level button or the
				// main button of a tree view, so it can be re-selected after the list is rebuilt.
				var topIndex = 0;
				for (int i = 0; i < mTreeView.Count; ++i)
				{
					var c = mTreeView[i];
					if (c == mDisplayedBattleLog)
					{
						topIndex = i;
						break;
					}
					if (c is TreeView)
					{
						var t = c as TreeView;
						if (t.MainControl == mDisplayedBattleLog)
						{
							topIndex = i;
							break;
						}
					}
				}

				// For selector index 3 the report is removed from day mSessionBattles[2]. When the
				// call returns true, the selector is rebuilt from the combat log and reset to
				// index 0.
				if (nManager.RemoveCombatReport(mCurrentCombatReport, 
					mSessionBattles[mSelectDayComboBox.ItemIndex - 1]))
				{
					ParseCombatReports();
					mSelectDayComboBox.ItemIndex = 0;
				}
				else
				{
					// Otherwise the current index is assigned again. The entry at the old
					// position, clamped to the last control, is then re-selected with a synthetic
					// left mouse down. A found position of 0 skips the re-selection.
					mSelectDayComboBox.ItemIndex = mSelectDayComboBox.ItemIndex; 
					if (topIndex != 0)
                    {
						topIndex = Math.Min(topIndex, mTreeView.Count - 1);
                        if (mTreeView[topIndex] is TextButton)
						    mTreeView[topIndex].SendMessage(Message.MouseDown, new MouseEventArgs(new MouseState(), Game.GUI.Controls.MouseButton.Left, 0, new Point(0, 0)));
						else
						{
							var treeview = mTreeView[topIndex] as TreeView;
							treeview.MainControl.SendMessage(Message.MouseDown, new MouseEventArgs(new MouseState(), Game.GUI.Controls.MouseButton.Left, 0, new Point(0, 0)));
						}
					}
				}
					
			};
			Add(mClearButton);

			mSaveButton = new Button(Manager);
			mSaveButton.Init();
			mSaveButton.Text = "Save Log";
			mSaveButton.Left = mClearButton.Left + mClearButton.Width + mClearButton.Margins.Left + mClearButton.Margins.Right;
			mSaveButton.Top = mClearButton.Top;
			mSaveButton.Width = mClearButton.Width;
			mSaveButton.Click += OnSaveButtonClicked;
			Add(SaveButton);

			mPanelScrollLeft = new LoweredPanel(Manager);
			mPanelScrollLeft.Init();
			mPanelScrollLeft.Left = mPanelScrollLeft.Margins.Left;
			mPanelScrollLeft.Top = mClearButton.Top + mClearButton.Height + mClearButton.Margins.Bottom + mPanelScrollLeft.Margins.Top;
			mPanelScrollLeft.Width = 290;
			// Fills the window height left below the buttons.
			mPanelScrollLeft.Height = Height - ClientMargins.Vertical - mPanelScrollLeft.Top - mPanelScrollLeft.Margins.Bottom;
			mPanelScrollLeft.AutoScroll = false;
			mPanelScrollLeft.HorizontalScrollBarEnabled = false;
			Add(mPanelScrollLeft);

			ParseCombatReports();
			var combatLog = nManager.CombatLog;

			mSelectDayComboBox.ItemIndexChanged += delegate(object sender, EventArgs e)
				{
					// Rebuilds from scratch: both panels are emptied, and Clear and Save stay
					// disabled until a report is clicked again.
					foreach (var c in mTreeView)
					{
						c.Dispose();
						mPanelScrollLeft.Remove(c);
					}
					mTreeView.Clear();

					mClearButton.Enabled = false;
					mSaveButton.Enabled = false;
					mCurrentCombatReport = null;

					foreach (MultilineLabel c in mBattleLogs)
                    {
						c.Dispose();
						mPanelScrollRight.Remove(c);
                    }
					mBattleLogs.Clear();

					// An index past the stored keys has no day to show, so the panels stay empty.
					if (mSelectDayComboBox.ItemIndex == ListBox.InvalidIndex || mSelectDayComboBox.ItemIndex > mSessionBattles.Count)
                    {
						return;
                    }


					Control mainControl = null;
					// Index 0 becomes -1 here and shows the active combat log; index k shows the
					// reports stored under mSessionBattles[k - 1].
					int day = mSelectDayComboBox.ItemIndex - 1;
					if (day < 0) 
					{
						//Add the current battle
						foreach (ActiveCombatReport battle in nManager.ActiveCombatLog)
						{
							// mainControl carries the last added entry, so each new entry is
							// placed below it.
							CreateMessages(battle.Report, ref mainControl);
						}
					}
					else
					{
						var selectedDay = mSessionBattles[day];
						foreach (CombatReport battle in combatLog[selectedDay])
						{
							CreateMessages(battle, ref mainControl);
						}
					}
				};
			// mBattleLogs is still empty here, so if this assignment raises ItemIndexChanged, the
			// handler does not reach mPanelScrollRight, which is created below.
			mSelectDayComboBox.ItemIndex = 0;
			Add(mSelectDayComboBox);

			mPanelScrollRight = new LoweredPanel(Manager);
			mPanelScrollRight.Init();
			mPanelScrollRight.Left = mPanelScrollLeft.Left + mPanelScrollLeft.Width + mPanelScrollLeft.Margins.Right + mPanelScrollRight.Margins.Left;
			mPanelScrollRight.Top = mPanelScrollRight.Margins.Top;
			// Takes the width to the right of the left panel, up to the window's edge.
			mPanelScrollRight.Width = Width - mPanelScrollRight.Left - mPanelScrollRight.Margins.Right;
			mPanelScrollRight.Height = Height - ClientMargins.Vertical - mPanelScrollRight.Top - mPanelScrollRight.Margins.Bottom;
			mPanelScrollRight.AutoScroll = false;
			mPanelScrollRight.HorizontalScrollBarEnabled = false;
			Add(mPanelScrollRight);
			mPanelScrollRight.Resize += delegate(object sender, ResizeEventArgs e)
			{
				// After the width change, each line's height is reset from FullHeight, and the
				// lines are restacked top to bottom with their top and bottom margins as gaps.
				if (mBattleLogs == null)
					return;
				int top = 0;
				foreach (var control in mBattleLogs)
				{
					control.Width = mPanelScrollRight.ClientWidth - control.Margins.Horizontal;
					control.Height = control.FullHeight;
					top += control.Margins.Top;
					control.Top = top;
					top += control.Height + control.Margins.Bottom;
				}
			};
		}

		/// <summary>
		/// Rebuilds the selector with Current Operations first, then one entry per combat-log key.
		/// Inserting each key at the front reverses the dictionary's enumeration order.
		/// mSessionBattles gets the same order, so the two indexes stay aligned.
		/// </summary>
		private void ParseCombatReports()
		{
			//ComboBox
			mSelectDayComboBox.Items.Clear();
			mSessionBattles.Clear();
			mSelectDayComboBox.Items.Add("Current Operations");
			NotificationManager nManager = GnomanEmpire.Instance.World.NotificationManager;
			Dictionary<uint, List<CombatReport>> combatLog = nManager.CombatLog;
			List<uint> sortedKeys = new List<uint>();
			foreach (KeyValuePair<uint, List<CombatReport>> kvp in combatLog)
			{
				sortedKeys.Insert(0, kvp.Key);
			}

			foreach (var key in sortedKeys)
			{
				mSelectDayComboBox.Items.Add(Region.DayString(key));
				mSessionBattles.Add(key);
			}
		}

		/// <summary>
		/// Adds one left-panel entry for a battle with messages and stacks it under
		/// previousControl. The parameter is passed by ref, so the caller's next call places its
		/// entry under this one. Battles with up to two combatants get a plain button; larger ones
		/// get a tree view with the button as its main control and one label per combatant.
		/// </summary>
		private void CreateMessages(CombatReport battle, ref Control previousControl)
		{

			if (battle.Messages.Count == 0)
				return;
			Control battleLog;
			if (battle.Combatants.Count <= 2)
			{
				battleLog = CreateCombatReportLabel(battle);
			}
			else
			{
				battleLog = CreateTreeView(battle);
			}
			if (previousControl == null)
			{
				battleLog.Top = battleLog.Margins.Top;
			}
			else
			{
				// Handlers on the previous control keep this entry directly below it when that
				// control resizes or moves. The chain carries each shift down through every later
				// entry.
				battleLog.Top = previousControl.Top + previousControl.Height + previousControl.Margins.Bottom + battleLog.Margins.Top;
				// A local copy is captured because previousControl is a ref parameter, which an
				// anonymous method cannot capture.
				var tempPreviousControl = previousControl;
				previousControl.Resize += delegate(object o, ResizeEventArgs args)
				{
					battleLog.Top = tempPreviousControl.Top + tempPreviousControl.Height + tempPreviousControl.Margins.Bottom + battleLog.Margins.Top;
					mPanelScrollLeft.Refresh();
				};
				
				previousControl.Move += delegate(object o, MoveEventArgs args)
				{
					battleLog.Top = tempPreviousControl.Top + tempPreviousControl.Height + tempPreviousControl.Margins.Bottom + battleLog.Margins.Top;
					mPanelScrollLeft.Refresh();
				};
			}
			previousControl = battleLog;
			mPanelScrollLeft.Add(battleLog);
			mTreeView.Add(battleLog);
		}

		/// <summary>
		/// Builds the clickable entry for one battle. Its click handler replaces the right panel's
		/// lines with the battle's messages, moves the yellow highlight to this button and records
		/// the battle as the current report.
		/// </summary>
		private TextButton CreateCombatReportLabel(CombatReport battle)
		{
			TextButton btn = new TextButton(Manager);
			btn.Height = 15;
			btn.Margins = new Margins(3, 3, 3, 3);
			btn.Left = btn.Margins.Left;
			btn.Width = mPanelScrollLeft.ClientWidth - btn.Margins.Horizontal;

			btn.Alignment = Alignment.MiddleLeft;

			if (battle.Combatants.Count == 1)
				btn.Text = string.Format("[DESC0] fought with wild animals.", battle.Combatants[0].Name());
			else if (battle.Combatants.Count == 2)
				btn.Text = string.Format("[DESC0] fought with [DESC1].", battle.Combatants[0].Name(), battle.Combatants[1].Name());
			else
			{
				btn.Text = String.Format("Fierce battle with multiple enemies");
			}

			btn.Click += delegate (object sender, EventArgs args)
			{
				foreach (var control in mBattleLogs)
				{
					control.Dispose();
					mPanelScrollRight.Remove(control);
				}
				mBattleLogs.Clear();

				if (mDisplayedBattleLog != null)
					mDisplayedBattleLog.TextColor = UndefinedColor;
				mDisplayedBattleLog = btn;
				mDisplayedBattleLog.TextColor = Color.Yellow;

				// Clear is enabled only for past days, matching the check in the Clear handler;
				// Save is enabled for any selection.
				if (mSelectDayComboBox.ItemIndex > 0)
					mClearButton.Enabled = true;
				mSaveButton.Enabled = true;
				mCurrentCombatReport = battle;
				int top = 0;
				List<CombatMessage> messages = battle.Messages;
				// Lines are stacked by a running top: each adds its top margin, then its height
				// and bottom margin. With margins of 2 and heights of 15, the tops are 2, 21 and
				// 40.
				for(int i = 0; i < messages.Count; ++i){
					CombatMessage message = messages[i];
					MultilineLabel line = new MultilineLabel(Manager);
					line.Left = line.Margins.Left;
					top += line.Margins.Top;
					line.Top = top;
					line.Width = mPanelScrollRight.ClientWidth - line.Margins.Horizontal;
					line.Anchor = Anchors.All;
					line.Text = message.Message;
					line.Alignment = Alignment.TopLeft;
					line.TextColor = message.MessageColor();
					line.Height = line.FullHeight;
					top += line.Height + line.Margins.Bottom;
					mPanelScrollRight.Add(line);
					mBattleLogs.Add(line);
				}
				if (mBattleLogs.Count > 0)
				{
					mPanelScrollRight.Refresh();
					mPanelScrollRight.ScrollTo(mBattleLogs.Last());
				}
			};
			return btn;
		}

		private TreeView CreateTreeView(CombatReport battle)
		{
			TreeView treeView = new TreeView(Manager);

			treeView.MainControl = CreateCombatReportLabel(battle);
			treeView.Width = mPanelScrollLeft.ClientWidth - treeView.Margins.Horizontal;

			foreach (var opponent in battle.Combatants)
			{
				Label c = new Label(Manager);
				c.Init();
				c.Height = 15;
				c.Margins = new Margins(3, 3, 3, 3);
				c.Width = mPanelScrollLeft.ClientWidth - c.Margins.Horizontal;
				c.Text = opponent.Name();
				treeView.AddChild(c);
			}
			return treeView;
		}

		private void OnSaveButtonClicked(object sender, EventArgs e)
		{
			SaveCombatReport();
		}

		/// <summary>
		/// Writes the current report as text into the CombatLogs save folder. The file is named
		/// after the player faction and the day: the selected entry's day key, or the current
		/// region day for Current Operations.
		/// </summary>
		private void SaveCombatReport()
		{
			uint day;
			if (mSelectDayComboBox.ItemIndex == 0)
				day = GnomanEmpire.Instance.Region.Day;
			else
				day = mSessionBattles[mSelectDayComboBox.ItemIndex - 1];
			string path = GnomanEmpire.SaveFolderPath("CombatLogs");
			string name = string.Format("{0} - Combat Log - {1}.txt", GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name, day);
			string[] files = Directory.GetFiles(path, name + "*.txt");
			// Takes the lowest free number among the existing numbers. For example, with files
			// 0, 1 and 3, 2 is used.
			var used = new List<int>();
			int index = 0;
			// For name "F - Combat Log - 12.txt", the file "F - Combat Log - 12.txt3.txt" leaves
			// "3" once name and ".txt" are removed; suffixes that do not parse are ignored.
			foreach (var file in files)
			{
				//remove the path first
				string numberText = Path.GetFileName(file).Replace(name, "");
				numberText = numberText.Replace(".txt","");
				int number;
				if (int.TryParse(numberText, out number))
				{
					used.Add(number);
				}
			}
			while (used.Contains(index))
				index += 1;
			// There is no space between name and index here, matching the search pattern above.
			StreamWriter outputStream = new StreamWriter(Path.Combine(path, string.Format("{0}{1}.txt", name, index)));
			try
			{
				// Each message is written as its type text and message, followed by a blank line;
				// mCurrentCombatReport is set by the same report click that enables Save.
				foreach (var message in mCurrentCombatReport.Messages)
				{
					outputStream.WriteLine(String.Format("{0}: {1}", message.MessageTypeText(), message.Message));
					outputStream.WriteLine("");
				}
			}
			finally 
			{
				if (outputStream != null)
					((IDisposable)outputStream).Dispose();
			}
		}
	}
}
