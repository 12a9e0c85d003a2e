/*
 * Builds an options tab for keyboard bindings. It shows one row per keyboard action, each with a
 * name label and a button whose text is the key currently bound to that action. SetupPanel lays
 * out the rows in a scrolling lowered panel, then adds a close button and a reset-to-defaults
 * button below it. It fills keyButtons in enum order, and OnActivate relies on that order to
 * rewrite each button's text from the game settings. The rebinding dialog and the reset button
 * both call OnActivate, so the displayed keys follow the settings after any change.
 */
using Game.GUI;
using Game.GUI.Controls;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Game.GUI
{
	public sealed class ControlOptions : TabbedWindowPanel
	{
		/// <summary>
		/// Key buttons in the order SetupPanel created them, which is the enum's ascending value
		/// order. OnActivate indexes this list by an action's integer value, so the two line up
		/// only while the enum values run consecutively from zero.
		/// </summary>
		private List<Button> keyButtons;

		public ControlOptions(Manager manager) : base(manager)
		{
		}

		public override void SetupPanel()
		{
			// Recreated on each setup so that repeated calls do not append a second set of buttons
			// to an old list.
			this.keyButtons = new List<Button>();
			LoweredPanel loweredPanel = new LoweredPanel(base.Manager);
			loweredPanel.Init();
			loweredPanel.AutoScroll = (A.ConstantPool.GetInt32(63920) != 0);
			loweredPanel.Passive = (A.ConstantPool.GetInt32(63924) != 0);
			loweredPanel.CanFocus = (A.ConstantPool.GetInt32(63928) != 0);
			loweredPanel.Anchor = (Anchors)A.ConstantPool.GetInt32(63932);
			loweredPanel.Margins = new Margins(A.ConstantPool.GetInt32(63936), A.ConstantPool.GetInt32(63940), A.ConstantPool.GetInt32(63944), A.ConstantPool.GetInt32(63948));
			loweredPanel.Left = loweredPanel.Margins.Left;
			loweredPanel.Top = loweredPanel.Margins.Top;
			// Fills the client width minus the panel's left and right margins, so the panel is
			// inset equally from both sides.
			loweredPanel.Width = this.ClientWidth - loweredPanel.Margins.Horizontal;
			// Running vertical position of the next row. AddKeyRow advances it through the ref
			// parameter.
			int top = A.ConstantPool.GetInt32(63952);
			// Enumerates every defined action in ascending value order, giving one row each. The
			// try/finally disposes the enumerator the same way a foreach would.
			IEnumerator enumerator = Enum.GetValues(typeof(KeyboardActions)).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					KeyboardActions keyAction = (KeyboardActions)enumerator.Current;
					this.AddKeyRow(keyAction, loweredPanel, ref top);
				}
			}
			finally
			{
				IDisposable disposable;
				if ((disposable = (enumerator as IDisposable)) != null)
				{
					disposable.Dispose();
				}
			}
			Button button = new Button(base.Manager);
			button.Init();
			button.Margins = new Margins(A.ConstantPool.GetInt32(63956), A.ConstantPool.GetInt32(63960), A.ConstantPool.GetInt32(63964), A.ConstantPool.GetInt32(63968));
			button.Anchor = (Anchors)A.ConstantPool.GetInt32(63972);
			button.Text = A.StringPool.GetString(1425);
			button.Left = button.Margins.Left;
			// Puts the button at the bottom of the client area. Its top is the panel height, less
			// the client margins, the button's height and its own bottom margin.
			button.Top = this.Height - base.ClientMargins.Vertical - button.Height - button.Margins.Bottom;
			button.Click += this.CloseButton_Click;
			base.Add(button);
			Button button2 = new Button(base.Manager);
			button2.Init();
			button2.Margins = new Margins(A.ConstantPool.GetInt32(63976), A.ConstantPool.GetInt32(63980), A.ConstantPool.GetInt32(63984), A.ConstantPool.GetInt32(63988));
			button2.Anchor = (Anchors)A.ConstantPool.GetInt32(63992);
			button2.Text = A.StringPool.GetString(815);
			button2.Width = A.ConstantPool.GetInt32(63996);
			// Places the second button to the right of the close button, separated by the close
			// button's right margin plus this button's left margin. It shares the close button's
			// top so both sit on one row.
			button2.Left = button.Left + button.Width + button.Margins.Right + button2.Margins.Left;
			button2.Top = button.Top;
			// Restores the default bindings and applies them. It then calls OnActivate so the key
			// buttons show the new defaults without reopening the tab.
			button2.Click += delegate(object sender, Game.GUI.Controls.EventArgs e)
			{
				GameSettings settings = GnomanEmpire.Instance.Settings;
				settings.AssignDefaultKeys();
				settings.ApplyControlChanges();
				this.OnActivate();
			};
			base.Add(button2);
			// Sizes the key panel to the client height minus its vertical margins and the button
			// row's height and top margin. This keeps the scrolling list from overlapping the
			// buttons.
			loweredPanel.Height = base.ClientHeight - loweredPanel.Margins.Vertical - button.Height - button.Margins.Top;
			base.Add(loweredPanel);
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Walks the actions between two pooled bounds by a pooled step. Each one's button text
			// is replaced with the key string now held in the settings.
			for (KeyboardActions action = (KeyboardActions)A.ConstantPool.GetInt32(64000); action <= (KeyboardActions)A.ConstantPool.GetInt32(64008); action = (KeyboardActions)((int)action + A.ConstantPool.GetInt32(64004)))
			{
				// Depends on keyButtons holding a button at index (int)action, which SetupPanel
				// must have run first to provide.
				this.keyButtons[(int)action].Text = GnomanEmpire.Instance.Settings.GetFriendlyKeyString(action);
			}
		}

		/// <summary>
		/// Adds one label-and-button row at the given top and moves top down past the label. For
		/// example, a label 20 high with a bottom margin of 2 moves top down by 22. The button
		/// takes the label's top and height, so the row's height comes from the label alone.
		/// </summary>
		private void AddKeyRow(KeyboardActions action, Panel panel, ref int top)
		{
			string toolTip = ControlOptions.KeyboardActionToolTip(action);
			Label label = new Label(base.Manager);
			label.Init();
			label.Left = label.Margins.Left;
			label.Top = top + label.Margins.Top;
			label.Width = A.ConstantPool.GetInt32(64012);
			label.Text = ControlOptions.KeyboardActionFriendlyName(action);
			// KeyboardActionToolTip returns null for actions without help text. Those rows get no
			// tooltip on either the label or the button.
			if (toolTip != null)
			{
				label.ToolTip.Text = toolTip;
			}
			panel.Add(label);
			top += label.Height + label.Margins.Bottom;
			Button button = new Button(base.Manager);
			button.Init();
			button.Top = label.Top;
			// Starts the button right after the label's fixed width, adding the label's right
			// margin and the button's left margin. This makes every button line up in one column.
			button.Left = label.Left + label.Width + label.Margins.Right + button.Margins.Left;
			button.Height = label.Height;
			button.Width = A.ConstantPool.GetInt32(64016);
			button.Text = GnomanEmpire.Instance.Settings.GetFriendlyKeyString(action);
			if (toolTip != null)
			{
				button.ToolTip.Text = toolTip;
			}
			// The closure captures this row's own action and button. Each click therefore opens a
			// rebinding dialog for the right action, even though all rows share this method.
			button.Click += delegate(object sender, Game.GUI.Controls.EventArgs e)
			{
				ChangeKeyDialog dialog = new ChangeKeyDialog(this.Manager, button, action);
				dialog.ShowModal();
				// When the dialog closes, OnActivate re-reads every binding rather than only this
				// row's. A change made in the dialog can affect other rows' text, and this refresh
				// shows it.
				dialog.Closing += (object closingSender, WindowClosingEventArgs closingE) => this.OnActivate();
			};
			panel.Add(button);
			// Added after the panel so the list index follows the order in which rows were built.
			this.keyButtons.Add(button);
		}

		/// <summary>
		/// Has help text for exactly one action, the one matching the pooled value, and returns
		/// null for all others.
		/// </summary>
		public static string KeyboardActionToolTip(KeyboardActions action)
		{
			if (action == (KeyboardActions)A.ConstantPool.GetInt32(64020))
			{
				return A.StringPool.GetString(36270);
			}
			return null;
		}

		public static string KeyboardActionFriendlyName(KeyboardActions action)
		{
			// Maps each listed action to its display name from the string pool. Unlisted actions
			// fall through to the default branch.
			switch (action)
			{
			case KeyboardActions.SAVE:
				return A.StringPool.GetString(8649);
			case KeyboardActions.KEY_PauseGame:
				return A.StringPool.GetString(36428);
			case KeyboardActions.RotateSelection:
				return A.StringPool.GetString(36453);
			case KeyboardActions.ToggleHalfWalls:
				return A.StringPool.GetString(36476);
			case KeyboardActions.ToggleOpaqueHiddenBlocks:
				return A.StringPool.GetString(36499);
			case KeyboardActions.ToggleAxles:
				return A.StringPool.GetString(36524);
			case KeyboardActions.ToggleWorldLighting:
				return A.StringPool.GetString(36545);
			case KeyboardActions.Pan_Up:
				return A.StringPool.GetString(36572);
			case KeyboardActions.Pan_Left:
				return A.StringPool.GetString(36585);
			case KeyboardActions.Pan_Down:
				return A.StringPool.GetString(36602);
			case KeyboardActions.Pan_Right:
				return A.StringPool.GetString(36619);
			case KeyboardActions.Scroll_Down:
				return A.StringPool.GetString(36638);
			case KeyboardActions.Scroll_Up:
				return A.StringPool.GetString(36667);
			case KeyboardActions.Rotate_Counter_Clockwise:
				return A.StringPool.GetString(36696);
			case KeyboardActions.Rotate_Clockwise:
				return A.StringPool.GetString(36719);
			case KeyboardActions.Zoom_In:
				return A.StringPool.GetString(36744);
			case KeyboardActions.Zoom_Out:
				return A.StringPool.GetString(36759);
			case KeyboardActions.BuildMenu:
				return A.StringPool.GetString(36776);
			case KeyboardActions.ActionButton2:
				return A.StringPool.GetString(36807);
			case KeyboardActions.ActionButton3:
				return A.StringPool.GetString(36838);
			case KeyboardActions.ActionButton4:
				return A.StringPool.GetString(36869);
			case KeyboardActions.ActionButton5:
				return A.StringPool.GetString(36900);
			case KeyboardActions.ActionButton6:
				return A.StringPool.GetString(36931);
			case KeyboardActions.ActionButton7:
				return A.StringPool.GetString(36962);
			case KeyboardActions.ActionButton8:
				return A.StringPool.GetString(36993);
			case KeyboardActions.ActionButton9:
				return A.StringPool.GetString(37024);
			case KeyboardActions.ActionButton10:
				return A.StringPool.GetString(37055);
			case KeyboardActions.BookmarkRecall1:
				return A.StringPool.GetString(37088);
			case KeyboardActions.BookmarkRecall2:
				return A.StringPool.GetString(37109);
			case KeyboardActions.BookmarkRecall3:
				return A.StringPool.GetString(37130);
			case KeyboardActions.BookmarkRecall4:
				return A.StringPool.GetString(37151);
			case KeyboardActions.BookmarkRecall5:
				return A.StringPool.GetString(37172);
			case KeyboardActions.BookmarkRecall6:
				return A.StringPool.GetString(37193);
			case KeyboardActions.BookmarkRecall7:
				return A.StringPool.GetString(37214);
			case KeyboardActions.BookmarkRecall8:
				return A.StringPool.GetString(37235);
			case KeyboardActions.BookmarkSet1:
				return A.StringPool.GetString(37256);
			case KeyboardActions.BookmarkSet2:
				return A.StringPool.GetString(37285);
			case KeyboardActions.BookmarkSet3:
				return A.StringPool.GetString(37314);
			case KeyboardActions.BookmarkSet4:
				return A.StringPool.GetString(37343);
			case KeyboardActions.BookmarkSet5:
				return A.StringPool.GetString(37372);
			case KeyboardActions.BookmarkSet6:
				return A.StringPool.GetString(37401);
			case KeyboardActions.BookmarkSet7:
				return A.StringPool.GetString(37430);
			case KeyboardActions.BookmarkSet8:
				return A.StringPool.GetString(37459);
			case KeyboardActions.ToolMine:
				return A.StringPool.GetString(25393);
			case KeyboardActions.ToolMineStairsUp:
				return A.StringPool.GetString(25412);
			case KeyboardActions.ToolMineRampUp:
				return A.StringPool.GetString(25441);
			case KeyboardActions.ToolDigFloor:
				return A.StringPool.GetString(25466);
			case KeyboardActions.ToolDigStairs:
				return A.StringPool.GetString(25510);
			case KeyboardActions.ToolDigRamp:
				return A.StringPool.GetString(25483);
			case KeyboardActions.ToolRemoveFloor:
				return A.StringPool.GetString(25541);
			case KeyboardActions.ToolFlattenWall:
				return A.StringPool.GetString(30216);
			case KeyboardActions.ToolReplaceWall:
				return A.StringPool.GetString(26437);
			case KeyboardActions.ToolReplaceFloor:
				return A.StringPool.GetString(26462);
			case KeyboardActions.ToolPlantTree:
				return A.StringPool.GetString(26202);
			case KeyboardActions.ToolFellTree:
				return A.StringPool.GetString(26156);
			case KeyboardActions.ToolTakeClipping:
				return A.StringPool.GetString(37488);
			case KeyboardActions.ToolForage:
				return A.StringPool.GetString(26367);
			case KeyboardActions.ToolBuildWorkshops:
				return A.StringPool.GetString(25896);
			case KeyboardActions.ToolBuildMechanisms:
				return A.StringPool.GetString(26406);
			case KeyboardActions.ToolBuildFurniture:
				return A.StringPool.GetString(37513);
			case KeyboardActions.ToolBuildContainers:
				return A.StringPool.GetString(37544);
			case KeyboardActions.ToolBuildWall:
				return A.StringPool.GetString(25591);
			case KeyboardActions.ToolBuildFloor:
				return A.StringPool.GetString(25612);
			case KeyboardActions.ToolBuildStairsUp:
				return A.StringPool.GetString(25635);
			case KeyboardActions.ToolBuildStairsDown:
				return A.StringPool.GetString(25666);
			case KeyboardActions.ToolBuildRampUp:
				return A.StringPool.GetString(37571);
			case KeyboardActions.ToolBuildRampDown:
				return A.StringPool.GetString(37598);
			case KeyboardActions.ToolMakeStockpile:
				return A.StringPool.GetString(30600);
			case KeyboardActions.ToolMakeFarm:
				return A.StringPool.GetString(30262);
			case KeyboardActions.ToolMakePasture:
				return A.StringPool.GetString(30304);
			case KeyboardActions.ToolMakeBedroom:
				return A.StringPool.GetString(30628);
			case KeyboardActions.ToolMakeDormitory:
				return A.StringPool.GetString(30663);
			case KeyboardActions.ToolMakeDiningRoom:
				return A.StringPool.GetString(30682);
			case KeyboardActions.ToolMakeHospital:
				return A.StringPool.GetString(30705);
			case KeyboardActions.ToolSquadStation:
				return A.StringPool.GetString(30722);
			case KeyboardActions.ToolPatrolRoute:
				return A.StringPool.GetString(30743);
			case KeyboardActions.ToolClear:
				return A.StringPool.GetString(26686);
			case KeyboardActions.ToolDeconstruct:
				return A.StringPool.GetString(25801);
			case KeyboardActions.ToolRemoveDesignation:
				return A.StringPool.GetString(30768);
			case KeyboardActions.ToolCancelJob:
				return A.StringPool.GetString(30805);
			default:
				return "";
			}
		}

		/// <summary>
		/// Pops the top window off the menu stack, closing the options window that holds this tab.
		/// </summary>
		private void CloseButton_Click(object sender, Game.GUI.Controls.EventArgs e)
		{
			GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
		}
	}
}
