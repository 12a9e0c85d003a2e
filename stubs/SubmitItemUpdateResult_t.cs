// Stand-in for Steamworks.NET's SubmitItemUpdateResult_t, the result of SteamUGC.SubmitItemUpdate
// (part of the Steam client API stand-in in Steamworks.cs). Only the fields the game reads.
namespace Steamworks
{
	public struct SubmitItemUpdateResult_t
	{
		public EResult m_eResult;
	}
}
