/*
 * Submits a Steam Workshop item as soon as the overlay is constructed and follows it until Steam
 * answers. The constructor lays out the dialog, registers the overlay with the GUI manager and
 * binds a CallResult to the handle returned by the submit call. Update then polls upload progress
 * each frame until the result handler sets mDone. A graphics device reset resizes the overlay to
 * the screen and recentres the dialog, and Dispose unhooks that event.
 */
using Game.Common;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Steamworks;

namespace Game.GUI
{
    /// <summary>
    /// Full-screen transparent overlay with a centred panel that submits a prepared workshop item,
    /// shows the upload's progress and then its outcome; Back returns to the workshop menu.
    /// </summary>
    public sealed class UploadSteamWorkshopItemMenu : Panel
    {
        private RaisedPanel mDialogPanel;
        private Label mStatusLabel;
        private ProgressBar mProgressBar;
        private Button mBackButton;
        private SteamWorkshopItem mItem;
        /// <summary>
        /// Held in a field so the pending result stays referenced for as long as the panel lives.
        /// </summary>
        private CallResult<SubmitItemUpdateResult_t> mSubmitItemUpdateResult;
        /// <summary>
        /// Set when the submit result arrives; after that, Update stops polling so the final bar
        /// value and status text stay as the handler left them.
        /// </summary>
        private bool mDone;

        public UploadSteamWorkshopItemMenu(Manager manager, SteamWorkshopItem item) : base(manager)
        {
            Init();
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            Color = Color.Transparent;
            mItem = item;

            mDialogPanel = new RaisedPanel(Manager);
            mDialogPanel.Init();
            mDialogPanel.Width = 305;
            Add(mDialogPanel);

            mStatusLabel = new Label(Manager);
            mStatusLabel.Init();
            mStatusLabel.Left = mStatusLabel.Margins.Left;
            mStatusLabel.Top = mStatusLabel.Margins.Top;
            mStatusLabel.Width = mDialogPanel.ClientWidth - mStatusLabel.Margins.Horizontal;
            mStatusLabel.Text = "Uploading...";
            mDialogPanel.Add(mStatusLabel);

            mProgressBar = new ProgressBar(Manager);
            mProgressBar.Init();
            mProgressBar.Left = mProgressBar.Margins.Left;
            mProgressBar.Top = mStatusLabel.Top + mStatusLabel.Height + mStatusLabel.Margins.Bottom + mProgressBar.Margins.Top;
            mProgressBar.Width = mDialogPanel.ClientWidth - mProgressBar.Margins.Horizontal;
            mDialogPanel.Add(mProgressBar);

            mBackButton = new Button(Manager);
            mBackButton.Init();
            mBackButton.Width = 128;
            mBackButton.Left = (mDialogPanel.ClientWidth - mBackButton.Width) / 2;
            mBackButton.Top = mProgressBar.Top + mProgressBar.Height + mProgressBar.Margins.Bottom + mBackButton.Margins.Top;
            mBackButton.Text = "Back";
            // Leaving is allowed only once Steam has answered the submit.
            mBackButton.Enabled = false;
            mBackButton.Click += new Game.GUI.Controls.EventHandler(BackButton_Click);
            mDialogPanel.Add(mBackButton);

            // The height is set only after all children are placed: the back button's bottom edge
            // and margin, plus the panel's vertical client margins.
            mDialogPanel.Height = mBackButton.Top + mBackButton.Height + mBackButton.Margins.Bottom + mDialogPanel.ClientMargins.Vertical;

            GnomanEmpire.Instance.GuiManager.Add(this);
            // Centring runs after the dialog's height is known, because it uses both dimensions.
            CenterDialogPanel();
            GnomanEmpire.Instance.Graphics.DeviceReset += new System.EventHandler<System.EventArgs>(DeviceReset_Event);

            mSubmitItemUpdateResult = CallResult<SubmitItemUpdateResult_t>.Create(SubmitItemUpdateResult_t);
            mSubmitItemUpdateResult.Set(mItem.SubmitItemUpdate(""));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Unsubscribing with a new delegate instance works because delegates to the same
                // method on the same target compare equal.
                GnomanEmpire.Instance.Graphics.DeviceReset -= new System.EventHandler<System.EventArgs>(DeviceReset_Event);
            }
        }

        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (mDone)
                return;
            ulong processed, total;
            mItem.ItemUpdateStatus(out processed, out total);
            // Steam reports a total only once it is processing the upload.
            if (total > 0)
                mProgressBar.Value = (int)(processed * 100 / total);
        }

        /// <summary>
        /// Called by Steamworks when the submit completes.
        /// </summary>
        private void SubmitItemUpdateResult_t(SubmitItemUpdateResult_t result, bool failure)
        {
            mDone = true;
            mBackButton.Enabled = true;
            // failure is true when Steam could not deliver the result, and then result holds no
            // valid data, so both cases lead to the failure message.
            if (failure || result.m_eResult != EResult.k_EResultOK)
            {
                mStatusLabel.Text = "The upload failed.";
                return;
            }
            // The bar is set to full because the last polled value may have been below 100 when
            // polling stopped.
            mProgressBar.Value = 100;
            mStatusLabel.Text = "The upload is complete.";
        }

        private void CenterDialogPanel()
        {
            mDialogPanel.Left = (Width - mDialogPanel.Width) / 2;
            mDialogPanel.Top = (Height - mDialogPanel.Height) / 2;
        }

        private void DeviceReset_Event(object sender, System.EventArgs e)
        {
            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            CenterDialogPanel();
        }

        private void BackButton_Click(object sender, Game.GUI.Controls.EventArgs e)
        {
            GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
        }
    }
}
