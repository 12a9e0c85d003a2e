/*
 * Builds a full-screen transparent menu that lists saved games, most recently played first, beside
 * a details pane and Back, Delete and Load buttons. The constructor registers the menu with the
 * GUI manager, builds the controls, centers the inner panel and subscribes to device resets, which
 * Dispose unsubscribes. The closures in CreateControls share saveKeys, saveFileHeaders and the
 * list box. saveKeys stays in the same order as the list items, so a selected index maps straight
 * to a save key. Selecting an item fills four labels, Load starts loading the selected key, and
 * Delete asks for confirmation before removing the save.
 */
using Game.Common;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using EventArgs = Game.GUI.Controls.EventArgs;
using EventHandler = Game.GUI.Controls.EventHandler;

namespace Game.GUI
{
	public sealed class LoadGameMenu : Panel
	{
		private Panel mainPanel;
		/// <summary>
		/// Selects which set of saves is read, loaded and deleted, and is passed to each of those
		/// calls.
		/// </summary>
		private bool fallenKingdom;
		public LoadGameMenu(Manager manager, bool fallenKingdom = false) : base(manager)
		{
			this.Init();
			this.Width = base.Manager.ScreenWidth;
			this.Height = base.Manager.ScreenHeight;
			base.Color = Color.Transparent;
			GnomanEmpire.Instance.GuiManager.Add(this);
			this.fallenKingdom = fallenKingdom;
			this.CreateControls();
			this.CenterPanel();
			// Paired with the removal in Dispose so the reset handler does not outlive the menu.
			GnomanEmpire.Instance.Graphics.DeviceReset += new EventHandler<System.EventArgs>(this.OnDeviceReset);
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Removing a newly built delegate works because delegates compare equal when their
				// target and method match.
				GnomanEmpire.Instance.Graphics.DeviceReset -= new EventHandler<System.EventArgs>(this.OnDeviceReset);
			}
		}
		private void CreateControls()
		{
			this.mainPanel = new RaisedPanel(base.Manager);
			this.mainPanel.Init();
			base.Add(this.mainPanel);
            ListBox saveList = new ListBox(base.Manager);
            saveList.Init();
            saveList.Top = saveList.Margins.Top;
            saveList.Left = saveList.Margins.Left;
            saveList.Width = 200;
            saveList.Height = 400;
            saveList.HideSelection = false;
            // Parallel to saveList.Items: index i in both refers to the same save, and both are
            // changed together on delete.
            List<string> saveKeys = new List<string>();
            Dictionary<string, GameSaveHeader> saveFileHeaders = GnomanEmpire.Instance.SaveFileHeaders(this.fallenKingdom);
            // Orders saves by LastPlayed, newest first. A save played today lands at index 0,
            // ahead of one played yesterday.
            IOrderedEnumerable<KeyValuePair<string, GameSaveHeader>> sortedHeaders = from saveFile in saveFileHeaders
                                                                               orderby saveFile.Value.LastPlayed descending
                                                                               select saveFile;
			foreach (KeyValuePair<string, GameSaveHeader> saveEntry in sortedHeaders)
			{
				saveKeys.Add(saveEntry.Key);
				saveList.Items.Add(saveEntry.Value.FactionName);
			}
			this.mainPanel.Add(saveList);
			LoweredPanel loweredPanel = new LoweredPanel(base.Manager);
			loweredPanel.Init();
			loweredPanel.Top = loweredPanel.Margins.Top;
			// Places the details pane to the right of the list: the list's left edge plus its 200
			// width, then the two margins between them.
			loweredPanel.Left = saveList.Left + saveList.Width + saveList.Margins.Right + loweredPanel.Margins.Left;
			loweredPanel.Width = 300;
			loweredPanel.Height = 400;
			this.mainPanel.Add(loweredPanel);
			Label label = new Label(base.Manager);
			label.Init();
			label.Top = label.Margins.Top;
			label.Left = label.Margins.Left;
			label.Height = 25;
			label.Width = loweredPanel.ClientWidth - label.Margins.Horizontal;
			label.Text = "";
			loweredPanel.Add(label);
			Label label2 = new Label(base.Manager);
			label2.Init();
			label2.Left = label2.Margins.Left;
			label2.Height = 25;
			label2.Width = loweredPanel.Width - label2.Margins.Horizontal;
			label2.Top = label.Top + label.Height;
			label2.Text = "";
			loweredPanel.Add(label2);
			Label label3 = new Label(base.Manager);
			label3.Init();
			label3.Left = label3.Margins.Left;
			label3.Width = loweredPanel.Width - label3.Margins.Horizontal;
			// Adds both margins here, so a visible gap separates the faction and day lines from
			// the last-played and mod lines.
			label3.Top = label2.Top + label2.Height + label2.Margins.Bottom + label3.Margins.Top;
			label3.Text = "";
			loweredPanel.Add(label3);
			Label label4 = new Label(base.Manager);
			label4.Init();
			label4.Left = label4.Margins.Left;
			label4.Width = loweredPanel.Width - label4.Margins.Horizontal;
			label4.Top = label3.Top + label3.Height;
			label4.Text = "";
			loweredPanel.Add(label4);
            saveList.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                // Clears the pane when nothing is selected, or when the index no longer has a key,
                // such as after the last save is deleted.
                if (saveList.ItemIndex == ListBox.InvalidIndex || saveList.ItemIndex >= saveKeys.Count)
                {
                    label.Text = "";
                    label2.Text = "";
                    label3.Text = "";
                    label4.Text = "";
                    return;
                }
                // Index to key to header, relying on saveKeys matching the list order.
                GameSaveHeader gameSaveHeader = saveFileHeaders[saveKeys[saveList.ItemIndex]];
                label.Text = gameSaveHeader.FactionName;
                label2.Text = Region.DayString(gameSaveHeader.Day);
                label3.Text = string.Format(Resources.LoadGameWindowLastPlayed, gameSaveHeader.LastPlayed.ToString(Resources.DateTimeFormat));
                // The mod line is shown only for saves that recorded a mod folder; otherwise
                // label4 is blanked below.
                if (gameSaveHeader.ModFolder != "")
                {
                    string name = "";
                    string description;
                    string modLabel = gameSaveHeader.ModFolder;
                    // A zero workshop ID reads the mod info file from the local mod folder.
                    // Otherwise the Steam folder is looked up, and if that fails the label falls
                    // back to the numeric ID.
                    if ((long)gameSaveHeader.WorkshopItemID == 0)
                    {
                        GameDefs.ParseSettingsFile(GameDefs.GenerateFilePath(Resources.ModInfoFileName, gameSaveHeader.ModFolder, false, 0uL), out name, out description);
                    }
                    else
                    {
                        string folderPath;
                        if (GnomanEmpire.Instance.SteamManager.GetFolderPath(gameSaveHeader.WorkshopItemID, out folderPath))
                        {
                            GameDefs.ParseSettingsFile(folderPath + Resources.ModInfoFileSuffix, out name, out description);
                        }
                        else
                        {
                            modLabel = gameSaveHeader.WorkshopItemID.ToString();
                        }
                    }
                    // Prefers the mod name parsed from the info file, and otherwise shows
                    // modLabel, which is the folder or the workshop ID.
                    if (name != "")
                    {
                        label4.Text = string.Format(Resources.LoadGameWindowModFolder, name);
                        return;
                    }
                    label4.Text = string.Format(Resources.LoadGameWindowModFolder, modLabel);
                    return;
                }
                label4.Text = "";
            };
            // Set after the handler is attached, so a change event raised here fills the details
            // for the newest save.
            if (saveKeys.Count > 0)
            {
                saveList.ItemIndex = 0;
            }
			Button button = new Button(base.Manager);
			button.Init();
			button.Width = 150;
			// The button row sits below the list, with both margins between them.
			button.Top = saveList.Top + saveList.Height + saveList.Margins.Bottom + button.Margins.Top;
			button.Text = Resources.LoadGameWindowBack;
			button.Click += new EventHandler(this.OnCloseClick);
			this.mainPanel.Add(button);
			Button loadButton = new Button(base.Manager);
			loadButton.Init();
			loadButton.Width = 150;
			loadButton.Top = button.Top;
			// Right-aligns Load with the right edge of the details pane.
			loadButton.Left = loweredPanel.Left + loweredPanel.Width - loadButton.Width;
			loadButton.Text = Resources.LoadGameWindowLoad;
            loadButton.Click += delegate(object sender, EventArgs e)
            {
                if (saveList.ItemIndex == ListBox.InvalidIndex)
                {
                    return;
                }
                GnomanEmpire.Instance.StartLoadingGame(saveKeys[saveList.ItemIndex], this.fallenKingdom);
            };
			this.mainPanel.Add(loadButton);
			Button button2 = new Button(base.Manager);
			button2.Init();
			button2.Width = 150;
			button2.Top = button.Top;
			// Puts Delete just left of Load, with the margins of both buttons between them.
			button2.Left = loadButton.Left - loadButton.Margins.Left - button2.Width - button2.Margins.Right;
			button2.Text = Resources.LoadGameWindowDelete;
			button2.Click += delegate(object sender, EventArgs e)
			{
				if (saveList.ItemIndex == ListBox.InvalidIndex)
				{
					return;
				}
				// The dialog is given the faction name currently shown in the details pane.
				DeleteConfirmationDialog deleteConfirmationDialog = new DeleteConfirmationDialog(base.Manager, label.Text);
				deleteConfirmationDialog.ShowModal();
				// Deletion happens only when the dialog closes with its Delete flag set.
				deleteConfirmationDialog.Closing += delegate(object dialogSender, WindowClosingEventArgs args)
				{
					if (deleteConfirmationDialog.Delete)
					{
						// Removes the save from disk, then from saveKeys and the list at the same
						// index, so the two stay aligned.
						GnomanEmpire.Instance.DeleteSave(saveKeys[saveList.ItemIndex], this.fallenKingdom);
						saveKeys.RemoveAt(saveList.ItemIndex);
						saveList.Items.RemoveAt(saveList.ItemIndex);
						// Clamps the selection to the last remaining item. With 3 saves, deleting
						// index 2 leaves a count of 2, so the index becomes Math.Min(index, 1). An
						// empty list yields -1.
						saveList.ItemIndex = Math.Min(saveList.ItemIndex, saveList.Items.Count - 1);
					}
				};
			};
			this.mainPanel.Add(button2);
			// Sizes the outer panel to enclose the details pane and the button row, including its
			// own client margins.
			this.mainPanel.Width = loweredPanel.Left + loweredPanel.Width + this.mainPanel.ClientMargins.Horizontal + saveList.Margins.Right;
			this.mainPanel.Height = loadButton.Top + loadButton.Height + loadButton.Margins.Bottom + this.mainPanel.ClientMargins.Vertical;
		}
		private void CenterPanel()
		{
			// Centers the panel on screen. For example, a 1280-wide screen and a 540-wide panel
			// give a Left of 370.
			this.mainPanel.Left = (this.Width - this.mainPanel.Width) / 2;
			this.mainPanel.Top = (this.Height - this.mainPanel.Height) / 2;
		}
		private void OnDeviceReset(object sender, System.EventArgs e)
		{
			// Refreshes the full-screen size from the manager, then re-centers the panel at the
			// new resolution.
			this.Width = base.Manager.ScreenWidth;
			this.Height = base.Manager.ScreenHeight;
			this.CenterPanel();
		}
		private void OnCloseClick(object sender, EventArgs e)
		{
			// Back closes this menu by popping the top window off the menu stack.
			GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
		}
	}
}
