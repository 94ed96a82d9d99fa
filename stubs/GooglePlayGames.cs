// Stands in for Google Play Games (sign-in, achievements, leaderboards): Unity's Social platform, the one here (Social starts on it, and activating sets it again); off Android the service is out of reach, so the player is never signed in and every call answers as for a player who is not.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		static PlayGamesPlatform instance;

		public static PlayGamesPlatform Activate()
		{
			if (instance == null) instance = new PlayGamesPlatform();
			Social.Active = instance;
			return instance;
		}

		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
		public void SignOut() { }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { NotSignedIn("ReportProgress"); callback?.Invoke(false); }
		public void ReportScore(long score, string board, Action<bool> callback) { NotSignedIn("ReportScore"); callback?.Invoke(false); }
		public void ShowAchievementsUI() { NotSignedIn("ShowAchievementsUI"); }
		public void ShowLeaderboardUI() { NotSignedIn("ShowLeaderboardUI"); }

		static void NotSignedIn(string call) { Debug.LogWarning(" *** [Play Games Plugin] ERROR: " + call + " can only be called after authentication."); }
	}
}
