// Stand-in for Steamworks.NET (the Steam client API: start-up, callbacks, Workshop items).
// Steam itself cannot be had here. This answers as a running client that has no subscribed
// Workshop items; every call that would need Steam's servers completes, on the next
// RunCallbacks, with an I/O failure through the CallResult the caller registered.
// Only the members the game calls are present.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct PublishedFileId_t
	{
		public ulong m_PublishedFileId;
		public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
		public static explicit operator ulong(PublishedFileId_t id) { return id.m_PublishedFileId; }
		public override string ToString() { return m_PublishedFileId.ToString(); }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct UGCUpdateHandle_t
	{
		public ulong m_UGCUpdateHandle;
		public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }
	}

	public enum EResult
	{
		k_EResultNone = 0,
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultTimeout = 16,
		k_EResultInsufficientPrivilege = 20,
	}

	[Flags]
	public enum EItemState
	{
		k_EItemStateNone = 0,
		k_EItemStateSubscribed = 1,
		k_EItemStateLegacyItem = 2,
		k_EItemStateInstalled = 4,
		k_EItemStateNeedsUpdate = 8,
		k_EItemStateDownloading = 16,
		k_EItemStateDownloadPending = 32,
	}

	public enum ERemoteStoragePublishedFileVisibility
	{
		k_ERemoteStoragePublishedFileVisibilityPublic = 0,
		k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1,
		k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
	}

	public enum EWorkshopFileType
	{
		k_EWorkshopFileTypeCommunity = 0,
	}

	public enum EItemUpdateStatus
	{
		k_EItemUpdateStatusInvalid = 0,
	}

	public struct CreateItemResult_t
	{
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
		public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
	}

	public struct SteamUGCDetails_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public EResult m_eResult;
		public string m_rgchTitle;
		public string m_rgchDescription;
		public ERemoteStoragePublishedFileVisibility m_eVisibility;
	}

	public struct SteamUGCRequestUGCDetailsResult_t
	{
		public SteamUGCDetails_t m_details;
	}

	public static class SteamAPI
	{
		static ulong s_lastCall;
		static readonly List<Action> s_pending = new List<Action>();

		/// <summary>
		/// Always reports success, whereas Steamworks.NET's Init gives false when no Steam client
		/// is running.
		/// </summary>
		public static bool Init() { return true; }

		public static void Shutdown() { lock (s_pending) s_pending.Clear(); }

		/// <summary>Delivers the results of the calls made since the last run.</summary>
		public static void RunCallbacks()
		{
			Action[] due;
			lock (s_pending)
			{
				due = s_pending.ToArray();
				s_pending.Clear();
			}
			foreach (Action a in due)
				a();
		}

		internal static SteamAPICall_t NewCall() { return new SteamAPICall_t(++s_lastCall); }

		internal static void Post(Action result) { lock (s_pending) s_pending.Add(result); }
	}

	public sealed class CallResult<T> where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		APIDispatchDelegate m_Func;
		ulong m_hAPICall;

		public static CallResult<T> Create(APIDispatchDelegate func) { return new CallResult<T> { m_Func = func }; }

		/// <summary>No server answers here: the call completes as an I/O failure.</summary>
		public void Set(SteamAPICall_t hAPICall)
		{
			m_hAPICall = hAPICall.m_SteamAPICall;
			ulong call = m_hAPICall;
			SteamAPI.Post(() => { if (m_hAPICall == call) m_Func(default(T), true); });
		}
	}

	public static class SteamUGC
	{
		/// <summary>
		/// Writes nothing into the array and always reports zero items, where the real call fills
		/// it with the user's subscriptions.
		/// </summary>
		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }

		public static uint GetItemState(PublishedFileId_t nPublishedFileID) { return (uint)EItemState.k_EItemStateNone; }

		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			punSizeOnDisk = 0;
			pchFolder = "";
			punTimeStamp = 0;
			return false;
		}

		public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return SteamAPI.NewCall(); }

		public static SteamAPICall_t RequestUGCDetails(PublishedFileId_t nPublishedFileID, uint unMaxAgeSeconds) { return SteamAPI.NewCall(); }

		/// <summary>
		/// Always gives ulong.MaxValue, Steamworks.NET's invalid update handle, unlike the real
		/// call, which starts an update; the setters below all answer false.
		/// </summary>
		public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return new UGCUpdateHandle_t(ulong.MaxValue); }

		public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }

		public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { return false; }

		public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) { return false; }

		public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }

		public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }

		public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return SteamAPI.NewCall(); }

		public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
		{
			punBytesProcessed = 0;
			punBytesTotal = 0;
			return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
		}
	}

	public static class SteamFriends
	{
		/// <summary>There is no overlay to open.</summary>
		public static void ActivateGameOverlayToWebPage(string pchURL) { }
	}
}
