using Steamworks;

namespace Game.Common
{
    /// <summary>
    /// Each instance opens one Steam update handle on construction; all setters and the submit
    /// apply to that handle.
    /// </summary>
    public sealed class SteamWorkshopItem
    {
        /// <summary>
        /// File in a mod folder that holds the folder's published Workshop item ID.
        /// </summary>
        public const string ITEM_ID_FILE_NAME = "WorkshopItemID.txt";

        PublishedFileId_t _ID;
        UGCUpdateHandle_t _UpdateHandle;

        public SteamWorkshopItem(ulong workshopItemID)
        {
            _ID = new PublishedFileId_t(workshopItemID);
            _AcquireUpdateHandle();
        }

        public SteamWorkshopItem(PublishedFileId_t workshopItemID)
        {
            _ID = workshopItemID;
            _AcquireUpdateHandle();
        }

        void _AcquireUpdateHandle()
        {
            // Needs Steam to be initialized; the returned handle is used by every setter and by
            // SubmitItemUpdate.
            _UpdateHandle = SteamUGC.StartItemUpdate(SteamManager.GnomoriaAppID, _ID);
        }

        public SteamAPICall_t SubmitItemUpdate(string changeNote)
        {
            // The setters only stage changes on the handle; nothing is uploaded until this is
            // called.
            return SteamUGC.SubmitItemUpdate(_UpdateHandle, changeNote);
        }

        public void SetItemTitle(string title)
        {
            // The setters ignore the bool Steam returns, so a rejected value goes unreported.
            SteamUGC.SetItemTitle(_UpdateHandle, title);
        }

        //max length 8000 characters
        public void SetItemDescription(string description)
        {
            SteamUGC.SetItemDescription(_UpdateHandle, description);
        }

        public void SetItemVisibility(ERemoteStoragePublishedFileVisibility visibility)
        {
            SteamUGC.SetItemVisibility(_UpdateHandle, visibility);
        }

        //folder with mod in it
        public void SetItemContent(string absolutePath)
        {
            SteamUGC.SetItemContent(_UpdateHandle, absolutePath);
        }

        //the image that is shown on the website and in-game
        public void SetItemPreview(string absolutePath)
        {
            SteamUGC.SetItemPreview(_UpdateHandle, absolutePath);
        }

        /// <summary>
        /// From - https://partner.steamgames.com/doc/api/ISteamUGC#GetItemUpdateProgress
        /// 
        /// Please call "SubmitItemUpdate" before calling GetItemUpdateProgress .
        /// 
        /// Async workshop updates will only tell you that they are processing after the "total" value has changed. Until then it will state as invalid.
        /// </summary>
        public EItemUpdateStatus ItemUpdateStatus(out ulong processed, out ulong total)
        {
            return SteamUGC.GetItemUpdateProgress(_UpdateHandle, out processed, out total);
        }
    }
}
