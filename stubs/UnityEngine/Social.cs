// Stand-in for UnityEngine.Social (Unity engine): the Google Play sign-in service; signs in a local user at once, accepts achievement progress.
using System;

namespace UnityEngine
{
	public static class Social
	{
		static readonly LocalUser _localUser = new LocalUser();

		public static SocialPlatforms.ILocalUser localUser { get { return _localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback?.Invoke(true);
		}
		/// <summary>No UI is drawn.</summary>
		public static void ShowAchievementsUI() { }

		sealed class LocalUser : SocialPlatforms.ILocalUser
		{
			public bool authenticated { get; private set; }
			public bool underage { get { return false; } }
			public string userName { get { return "Local Player"; } }
			public string id { get { return "local"; } }
			public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		bool underage { get; }
		string userName { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
	}
}
