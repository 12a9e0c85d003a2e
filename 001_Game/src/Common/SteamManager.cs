/*
 * Gates Steam calls behind an initialization flag and gathers the install folders of the user's
 * subscribed Workshop items. Init overwrites the flag with the result of SteamAPI.Init, and while
 * the flag is false the other methods return early or fail. GetSubscribedItems sends each returned
 * ID through TryAddItem and GetFolderPath, so ModFolders lists only installed items.
 */
using System.Collections.Generic;
using Steamworks;

namespace Game.Common
{
    /// <summary>
    /// wraps Steamworks with a layer that can easily be disabled if Steam is not installed (using the setting in GameSettings).
    /// </summary>
    public sealed class SteamManager
    {
        /// <summary>
        /// Until Init runs, this holds the setting's value, so Update and Shutdown can reach
        /// SteamAPI before SteamAPI.Init has been called.
        /// </summary>
        bool _Initialized = GameSettings.STEAM_ENABLED;
        /// <summary>
        /// GetSubscribedItems rebuilds this list, and the accessor returns this same list, so
        /// callers see every later clear and refill.
        /// </summary>
        List<string> _ModFolders = new List<string>();

        public static AppId_t GnomoriaAppID = new AppId_t(43900);

        #region [Accessors]

        public bool Initialized
        {
            get { return _Initialized; }
        }

        public List<string> ModFolders
        {
            get { return _ModFolders; }
        }

        #endregion

        #region [Methods]

        public bool Init()
        {
            _Initialized = SteamAPI.Init();
            return _Initialized;
        }

        public void Update()
        {
            if (_Initialized == false)
                return;

            SteamAPI.RunCallbacks();
        }

        public void Shutdown()
        {
            if (_Initialized == false)
                return;

            SteamAPI.Shutdown();
        }

        //sets up a lookup-list of the folders of the mods that the user has currently subscribed to;
        //the folder paths are looked up using GetFolderPath(), and only installed items are added.
        public void GetSubscribedItems()
        {
            if (_Initialized == false)
                return;

            _ModFolders.Clear();

            PublishedFileId_t[] vPublishedFileIds = new PublishedFileId_t[(int)GameSettings.STEAM_MAX_WORKSHOP_ITEMS];
            uint resultCount = SteamUGC.GetSubscribedItems(vPublishedFileIds, GameSettings.STEAM_MAX_WORKSHOP_ITEMS);

            // The returned count can be larger than the array, so it is clamped to keep the loop
            // from indexing past the array's end.
            if (resultCount > GameSettings.STEAM_MAX_WORKSHOP_ITEMS)
                resultCount = GameSettings.STEAM_MAX_WORKSHOP_ITEMS;

            for (uint i = 0; i < resultCount; i += 1)
            {
                TryAddItem(vPublishedFileIds[i]);
            }
        }

        public bool GetFolderPath(ulong workshopItemID, out string folderPath)
        {
            return GetFolderPath(new PublishedFileId_t(workshopItemID), out folderPath);
        }

        public bool GetFolderPath(PublishedFileId_t workshopItemID, out string folderPath)
        {
            // The path is set to empty first so that the out parameter is assigned on every early
            // false return.
            folderPath = "";
            if (_Initialized == false)
                return false;

            EItemState state = (EItemState)SteamUGC.GetItemState(workshopItemID);
            // Items whose state lacks the installed flag give false with an empty path.
            if (!state.HasFlag(EItemState.k_EItemStateInstalled))
                return false;

            ulong size;
            uint unused;
            if (!SteamUGC.GetItemInstallInfo(workshopItemID, out size, out folderPath, GameSettings.STEAM_WORKSHOP_ITEM_FOLDERPATH_LENGTH, out unused))
                return false;

            return true;
        }

        void TryAddItem(PublishedFileId_t item)
        {
            string folderPath;
            if (GetFolderPath(item, out folderPath))
                _ModFolders.Add(folderPath);
        }

        #endregion
    }
}
