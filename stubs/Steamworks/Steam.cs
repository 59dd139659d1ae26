// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamUtils: one signed-in local user of this app.
using System;

namespace Steamworks
{
	public static class SteamUser
	{
		static readonly CSteamID local = new CSteamID(1);

		public static CSteamID GetSteamID() => local;
		public static bool BLoggedOn() => SteamAPI.initialized;
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() => "Player";

		public static string GetFriendPersonaName(CSteamID id) => id == SteamUser.GetSteamID() ? GetPersonaName() : "";

		public static bool SetRichPresence(string key, string value) => true;

		// The user has no avatar image; the load callback still comes, so a waiting caller goes on.
		public static int GetSmallFriendAvatar(CSteamID id)
		{
			SteamAPI.Post(new AvatarImageLoaded_t { m_steamID = id });
			return 0;
		}
	}

	public static class SteamUtils
	{
		static readonly AppId_t app = new AppId_t(1); // this app's id in the stand-in

		public static AppId_t GetAppID() => app;

		public static uint GetServerRealTime() => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		public static bool GetImageSize(int image, out uint width, out uint height)
		{
			width = height = 0;
			return false;
		}

		public static bool GetImageRGBA(int image, byte[] dest, int destSize) => false;
	}
}
