/*
 * Lets the player pick a mod folder from the custom folder under the save directory, fill in a
 * title, description and visibility, and then create or update a Steam Workshop item for it.
 * Choosing a folder looks for an item-ID file inside it. If one parses, item details are requested
 * from Steam and the form is filled in when that callback runs; otherwise the form is reset for a
 * new item. mSWI is the shared switch: while it is null, Submit asks Steam to create an item,
 * whose callback saves the new ID into the folder and opens the upload menu; once it is set,
 * Submit goes straight to the upload menu. During every Steam request the form is disabled, and
 * the matching callback turns it back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;
using Game.Common;

using Steamworks;

namespace Game.GUI
{
    public sealed class SteamWorkshopMenu : Panel
    {
        private Panel mTransparentPanel;
        private ComboBox mModItems;
        private TextBox mNameBox;
        private TextBox mDescriptionBox;
        private ComboBox mVisibility;
        private Button mSubmit;

        /// <summary>
        /// Full folder paths, kept at the same index as the short names shown in mModItems, so one
        /// ItemIndex selects from both lists.
        /// </summary>
        private List<string> mModItemNames;
        /// <summary>
        /// Workshop item the form currently targets; null means there is no known published ID and
        /// Submit takes the create path.
        /// </summary>
        private SteamWorkshopItem mSWI;

        public SteamWorkshopMenu(Manager manager) : base(manager)
        {
            Init();

            // The outer panel covers the whole screen and stays transparent, so only the raised
            // panel centred inside it is visible.
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;

            Color = Color.Transparent;

            mTransparentPanel = new RaisedPanel(Manager);
            // These starting sizes are not final: CreateLabel and CreateButton add to Height as
            // each row is stacked, so the panel grows downward.
            mTransparentPanel.Width = 305;
            mTransparentPanel.Height = 237;
            Add(mTransparentPanel);

			mModItemNames = new List<string>();

			// CreateLabel puts the label at the panel's current height and then grows the panel,
			// so each label starts a new row; the control beside it copies the label's Top to
			// share that row.
			var modItemLabel = CreateLabel(Strings.WorkshopSteamMod);
            modItemLabel.Width = 128;
            mTransparentPanel.Add(modItemLabel);

            mModItems = new ComboBox(Manager);
			mModItems.Init();
			// The control starts just right of the label: with the label at Left 0, Width 128 and
			// right margin 5, Left is 133 plus the combo's own left margin, and the width takes
			// whatever client width remains.
			mModItems.Left = modItemLabel.Left + modItemLabel.Width + modItemLabel.Margins.Right + mModItems.Margins.Left;
			mModItems.Width = mTransparentPanel.ClientWidth - mModItems.Left - mModItems.Margins.Right;
			mModItems.Top = modItemLabel.Top;

			// Fills both the combo items and mModItemNames before the combo is added to the panel.
			ReloadModFolders(mModItems);

			mTransparentPanel.Add(mModItems);

            var nameLabel = CreateLabel(Strings.Name);
            nameLabel.Width = 128;
            mTransparentPanel.Add(nameLabel);

            mNameBox = new TextBox(Manager);
            mNameBox.Init();
            mNameBox.Left = nameLabel.Left + nameLabel.Width + nameLabel.Margins.Right + mNameBox.Margins.Left;
            mNameBox.Width = mTransparentPanel.ClientWidth - mNameBox.Left - mNameBox.Margins.Right;
            mNameBox.Top = nameLabel.Top;
            mTransparentPanel.Add(mNameBox);

            var descriptionLabel = CreateLabel(Strings.Description);
            descriptionLabel.Width = 128;
            mTransparentPanel.Add(descriptionLabel);

            mDescriptionBox = new TextBox(Manager);
            mDescriptionBox.Init();
            mDescriptionBox.Left = descriptionLabel.Left + descriptionLabel.Width + descriptionLabel.Margins.Right + mDescriptionBox.Margins.Left;
            mDescriptionBox.Width = mTransparentPanel.ClientWidth - mDescriptionBox.Left - mDescriptionBox.Margins.Right;
            mDescriptionBox.Top = descriptionLabel.Top;
            mTransparentPanel.Add(mDescriptionBox);

            var visibilityLabel = CreateLabel(Strings.Visibility);
            visibilityLabel.Width = 128;
            mTransparentPanel.Add(visibilityLabel);

            mVisibility = new ComboBox(Manager);
            mVisibility.Init();
            mVisibility.Left = visibilityLabel.Left + visibilityLabel.Width + visibilityLabel.Margins.Right + mVisibility.Margins.Left;
            mVisibility.Width = mTransparentPanel.ClientWidth - mVisibility.Left - mVisibility.Margins.Right;
            mVisibility.Top = visibilityLabel.Top;
            mVisibility.Items.Add(Strings.Public);
            mVisibility.Items.Add(Strings.FriendsOnly);
            mVisibility.Items.Add(Strings.Private);
            mTransparentPanel.Add(mVisibility);

            // Adds a gap of twice the label's bottom margin (2 × 5 = 10) between the visibility
            // row and the button row.
            mTransparentPanel.Height += visibilityLabel.Margins.Bottom * 2;

            // CreateButton sets Top to the panel's current height and then grows it, so copying
            // backButton.Top below places Submit on the same row.
            var backButton = CreateButton(Strings.Back);
            backButton.Width = 128;
            backButton.Left = backButton.Margins.Left;
            backButton.Click += new Game.GUI.Controls.EventHandler(BackButton_Click);
            mTransparentPanel.Add(backButton);

            mSubmit = new Button(Manager);
            mSubmit.Init();
            mSubmit.Margins = backButton.Margins;
            mSubmit.Top = backButton.Top;
            mSubmit.Width = 128;
            // Right-aligns Submit within the client area, opposite the left-aligned Back button.
            mSubmit.Left = mTransparentPanel.ClientWidth - mSubmit.Width - mSubmit.Margins.Right;
            mSubmit.Text = Strings.Create;
            mSubmit.Click += new Game.GUI.Controls.EventHandler(mSubmit_Click);
            mTransparentPanel.Add(mSubmit);

			// No folder is selected at first; mModItems_ItemIndexChanged ignores out-of-range
			// indexes, so the invalid index loads nothing.
			mModItems.ItemIndexChanged += new Game.GUI.Controls.EventHandler(mModItems_ItemIndexChanged);
            mModItems.ItemIndex = ListBox.InvalidIndex;

			// Bottom padding below the buttons; it must come before centring because centring uses
			// the final height.
			mTransparentPanel.Height += (mTransparentPanel.ClientMargins.Bottom + backButton.Margins.Bottom);

            GnomanEmpire.Instance.GuiManager.Add(this);

            // Runs last, after every row has grown the panel, so the final height is the one
            // centred.
            CenterTransparentPanel();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                GnomanEmpire.Instance.Graphics.DeviceReset -= new System.EventHandler<System.EventArgs>(DeviceReset_Event);

                mTransparentPanel = null;
            }
        }

        #region Helper functions

        /// <summary>
        /// Stacks a full-width button below the current content, then grows the panel by the
        /// button's height plus its bottom margin.
        /// </summary>
        private Button CreateButton(string text)
        {
            var button = new Button(Manager);
            button.Init();
            button.Top = mTransparentPanel.Height;
            button.Width = mTransparentPanel.Width;
            button.Margins = new Game.GUI.Controls.Margins(5, 5, 5, 5);
            button.Text = text;
            mTransparentPanel.Height += button.Height + button.Margins.Bottom;
            return button;
        }

        /// <summary>
        /// Labels have a top margin of 5 and no left margin, so they sit flush with the panel's
        /// left edge, 5 below the previous row.
        /// </summary>
        private Label CreateLabel(string text)
        {
            var label = new Label(Manager);
            label.Init();
            label.Margins = new Game.GUI.Controls.Margins(0, 5, 5, 0);
            label.Top = mTransparentPanel.Height + label.Margins.Top;
            label.Left = label.Margins.Left;
            label.Width = mTransparentPanel.Width;
            label.Text = text;
            mTransparentPanel.Height += label.Height + label.Margins.Bottom;
            return label;
        }

        private void CenterTransparentPanel()
        {
            // Integer centring: a 1280-wide screen and a 305-wide panel give Left = (1280 - 305) /
            // 2 = 487.
            mTransparentPanel.Left = (Width - mTransparentPanel.Width) / 2;
            mTransparentPanel.Top = (Height - mTransparentPanel.Height) / 2;
        }

        /// <summary>
        /// Re-fits the outer panel to the current screen size and re-centres the dialog.
        /// </summary>
        private void DeviceReset_Event(object sender, System.EventArgs e)
        {
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;

            CenterTransparentPanel();
        }

		private void ReloadModFolders(ComboBox mModItems)
		{
			// Both lists are cleared together so their indexes stay aligned.
			mModItems.Items.Clear();
            mModItemNames.Clear();

			// When the folder is missing, both lists stay empty, and Submit returns early because
			// no valid index exists.
			if (!Directory.Exists(GnomanEmpire.sSaveFolderPath + System.IO.Path.DirectorySeparatorChar + GnomanEmpire.mlSaveFolderName + System.IO.Path.DirectorySeparatorChar + GnomanEmpire.CUSTOM_PATH))
			{
				return;
			}

			var directories = Directory.GetDirectories(GnomanEmpire.sSaveFolderPath + System.IO.Path.DirectorySeparatorChar + GnomanEmpire.mlSaveFolderName + System.IO.Path.DirectorySeparatorChar + GnomanEmpire.CUSTOM_PATH);
			string directory;

			for(int i=0; i<directories.Length; i += 1)
            {
                directory = directories[i];

                // Shows only the last path segment, so "...\X\ModA" is listed as "ModA", while the
                // full path goes into mModItemNames at the same index.
                mModItems.Items.Add(directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1));
                mModItemNames.Add(directory);
            }
		}

        /// <summary>
        /// Returns true only when the ID file exists and its first line parses as a UInt64. An
        /// empty file gives a null line, which fails to parse. foundID is 0 whenever the result is
        /// false.
        /// </summary>
        private bool ItemIDCheck(string itemFolder, out UInt64 foundID)
        {
            foundID = 0;
            string itemIDFilePath = itemFolder + Path.DirectorySeparatorChar + SteamWorkshopItem.ITEM_ID_FILE_NAME;
            if (!File.Exists(itemIDFilePath))
            {
                // Return false as we can't request data without an ID.
                return false;
            }
            using (var sr = new StreamReader(itemIDFilePath))
            {
                return UInt64.TryParse(sr.ReadLine(), out foundID);
            }
        }

        #endregion

        #region CreateResult_t

        /// <summary>
        /// Holds the pending create call so its result can reach CreateItemResult_t; each create
        /// submit replaces it.
        /// </summary>
        protected CallResult<CreateItemResult_t> mCreateItemResult;

        /// <summary>
        /// Controls are re-enabled before the result is examined, so every outcome leaves the form
        /// usable again.
        /// </summary>
        private void CreateItemResult_t(CreateItemResult_t result, bool failure)
        {
            mModItems.Enabled = true;
            mNameBox.Enabled = true;
            mDescriptionBox.Enabled = true;
            mVisibility.Enabled = true;
            mSubmit.Enabled = true;

            // failure marks a Steam call-result failure; result carries no usable data in that
            // case.
            if (failure)
            {
                CreateErrorCreatingWorkshopItemMenu(Strings.ErrorCreatingFailed);
            }
            else
            {
                switch (result.m_eResult)
                {
                    // A timeout shows the ErrorCreatingOk text, not a timeout-specific one; any
                    // result not listed here falls to the default branch and is reported as an
                    // unknown error.
                    case EResult.k_EResultTimeout:
                        {
                            CreateErrorCreatingWorkshopItemMenu(Strings.ErrorCreatingOk);
                        }
                        break;
                    case EResult.k_EResultFail:
                        {
                            CreateErrorCreatingWorkshopItemMenu(Strings.ErrorCreatingUnknown);
                        }
                        break;
                    case EResult.k_EResultInsufficientPrivilege:
                        {
                            CreateErrorCreatingWorkshopItemMenu(Strings.ErrorCreatingPrivilege);
                        }
                        break;
                    case EResult.k_EResultOK:
                        {
                            // The overlay opens to the new item's page when the user still has to
                            // accept the workshop agreement, and the ID is still saved and the
                            // upload menu still opens afterwards.
                            if (result.m_bUserNeedsToAcceptWorkshopLegalAgreement)
                            {
                                SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + result.m_nPublishedFileId);
                            }
                            // The combo was disabled while the call was pending, so ItemIndex
                            // still names the submitted folder. Writing the ID there makes later
                            // selections of this folder take the update path.
                            using (var sw = new StreamWriter(mModItemNames[mModItems.ItemIndex] + Path.DirectorySeparatorChar + SteamWorkshopItem.ITEM_ID_FILE_NAME))
                            {
                                sw.WriteLine((UInt64)result.m_nPublishedFileId);
                            }
                            // With mSWI set, another Submit opens the upload menu instead of
                            // creating a second item.
                            mSWI = new SteamWorkshopItem(result.m_nPublishedFileId);
                            CreateUploadMenu();
                        }
                        break;
                    default:
                        {
                            CreateErrorCreatingWorkshopItemMenu(Strings.ErrorCreatingUnknown);
                        }
                        break;
                }
            }
        }

        private void CreateErrorCreatingWorkshopItemMenu(string error)
        {
            GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new ErrorCreatingWorkshopItemMenu(GnomanEmpire.Instance.GuiManager.Manager, error));
        }

        /// <summary>
        /// Copies the form into mSWI and opens the upload menu. The visibility indexes 0, 1 and 2
        /// match the order the items were added in the constructor; any other index leaves
        /// visibility unset.
        /// </summary>
        private void CreateUploadMenu()
        {
            if (mSWI == null)
            {
                return;
            }

            mSWI.SetItemTitle(mNameBox.Text);
            mSWI.SetItemDescription(mDescriptionBox.Text);
            switch (mVisibility.ItemIndex)
            {
                case 0:
                    mSWI.SetItemVisibility(ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
                    break;
                case 1:
                    mSWI.SetItemVisibility(ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityFriendsOnly);
                    break;
                case 2:
                    mSWI.SetItemVisibility(ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate);
                    break;
                default:
                    break;
            }

            // The content path gets a trailing separator, so the whole folder is given as the item
            // content.
            string modFolderPath = Path.GetFullPath(mModItemNames[mModItems.ItemIndex]);

            mSWI.SetItemContent(modFolderPath + Path.DirectorySeparatorChar);

            // A preview image is optional and is set only when ModPreview.png exists in the mod
            // folder.
            string previewPath = modFolderPath + Path.DirectorySeparatorChar + "ModPreview.png";
            if (File.Exists(previewPath))
            {
                mSWI.SetItemPreview(previewPath);
            }

            GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new UploadSteamWorkshopItemMenu(GnomanEmpire.Instance.GuiManager.Manager, mSWI));
        }

        #endregion

        #region SteamUGCRequestUGCDetailsResult_t

        /// <summary>
        /// Holds the pending details request so its result can reach
        /// SteamUGCRequestUGCDetailsResult_t; each folder selection with an ID replaces it.
        /// </summary>
        private CallResult<SteamUGCRequestUGCDetailsResult_t> mRequestUGCDetailsResult;

        private void SteamUGCRequestUGCDetailsResult_t(SteamUGCRequestUGCDetailsResult_t result, bool failure)
        {
            // mSWI is cleared first. After a failed call or a non-OK result it stays null, the
            // fields stay as they were, and the next Submit takes the create path.
            mSWI = null;

            mModItems.Enabled = true;
            mNameBox.Enabled = true;
            mDescriptionBox.Enabled = true;
            mVisibility.Enabled = true;
            mSubmit.Enabled = true;

            if (failure)
            {
                return;
            }

            if (result.m_details.m_eResult != EResult.k_EResultOK)
            {
                return;
            }

            mSubmit.Text = Strings.Update;

            mNameBox.Text = result.m_details.m_rgchTitle;
            mDescriptionBox.Text = result.m_details.m_rgchDescription;
            // Inverse of the mapping in CreateUploadMenu. A visibility outside the three handled
            // values leaves the combo unchanged.
            switch (result.m_details.m_eVisibility)
            {
                case ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic:
                    mVisibility.ItemIndex = 0;
                    break;
                case ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityFriendsOnly:
                    mVisibility.ItemIndex = 1;
                    break;
                case ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate:
                    mVisibility.ItemIndex = 2;
                    break;
                default:
                    break;
            }

            // The item is rebuilt from the ID that Steam returned, so Submit now opens the upload
            // menu for this existing item.
            mSWI = new SteamWorkshopItem(result.m_details.m_nPublishedFileId);
        }

        #endregion

        #region EventHandlers

        void BackButton_Click(object sender, Game.GUI.Controls.EventArgs e)
        {
            GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
        }

        void mSubmit_Click(object sender, Game.GUI.Controls.EventArgs e)
        {
            // Nothing happens unless a folder is selected; this also covers an empty folder list.
            if (mModItems.ItemIndex < 0 || mModItems.ItemIndex >= mModItemNames.Count)
            {
                return;
            }


            if (mSWI == null)
            {
                // The form stays locked until CreateItemResult_t runs, so the selected folder
                // cannot change while the new ID is on its way.
                mModItems.Enabled = false;
                mNameBox.Enabled = false;
                mDescriptionBox.Enabled = false;
                mVisibility.Enabled = false;
                mSubmit.Enabled = false;

                mCreateItemResult = CallResult<CreateItemResult_t>.Create(CreateItemResult_t);
                // Asks Steam to create a community-type workshop item under the game's app ID; the
                // answer arrives through mCreateItemResult.
                mCreateItemResult.Set(SteamUGC.CreateItem(SteamManager.GnomoriaAppID, EWorkshopFileType.k_EWorkshopFileTypeCommunity));
            }
            else
            {
                CreateUploadMenu();
            }
        }

        void mModItems_ItemIndexChanged(object sender, Game.GUI.Controls.EventArgs e)
        {
            if (mModItems.ItemIndex < 0 || mModItems.ItemIndex >= mModItemNames.Count)
            {
                return;
            }

            UInt64 itemID;
            // A readable ID file means the folder was published before, so its details are fetched
            // from Steam and the form is locked until they arrive.
            if (ItemIDCheck(mModItemNames[mModItems.ItemIndex], out itemID))
            {
                // Updates
                mModItems.Enabled = false;
                mNameBox.Enabled = false;
                mDescriptionBox.Enabled = false;
                mVisibility.Enabled = false;
                mSubmit.Enabled = false;

                mRequestUGCDetailsResult = CallResult<SteamUGCRequestUGCDetailsResult_t>.Create(SteamUGCRequestUGCDetailsResult_t);
                mRequestUGCDetailsResult.Set(SteamUGC.RequestUGCDetails(new PublishedFileId_t(itemID), 0));
            }
            else
            {
                // New
                mSubmit.Text = Strings.Create;

                // A folder with no ID starts blank, and visibility index 2 is the third entry
                // added in the constructor.
                mNameBox.Text = "";
                mDescriptionBox.Text = "";
                mVisibility.ItemIndex = 2;

                // Clearing mSWI makes the next Submit create a new item instead of reusing the
                // previously selected folder's item.
                mSWI = null;
            }
        }

        #endregion
    }
}
