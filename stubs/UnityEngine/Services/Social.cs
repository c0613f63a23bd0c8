// Stand-in for UnityEngine.Social and SocialPlatforms (GameCenter): sign-in succeeds, reported scores are kept (best per board).
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	public class LocalUser
	{
		public bool authenticated;
		public string id = "local-player";
		public string userName = "Player";

		public void Authenticate(Action<bool> callback)
		{
			// Sign-in always succeeds here and the callback always gets true; the real
			// Social.localUser.Authenticate can fail and then calls back with false.
			authenticated = true;
			if (callback != null)
			{
				callback(true);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public readonly LocalUser localUser = new LocalUser();
		public readonly Dictionary<string, long> scores = new Dictionary<string, long>();

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = localUser.authenticated;
			if (ok)
			{
				long best;
				string key = board ?? "";
				if (!scores.TryGetValue(key, out best) || score > best)
				{
					scores[key] = score;
				}
			}
			if (callback != null)
			{
				callback(ok);
			}
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Leaderboard (" + localUser.userName + "):" + (scores.Count == 0 ? " no scores" : ""));
			foreach (KeyValuePair<string, long> s in scores)
			{
				Debug.Log("  " + s.Key + ": " + s.Value);
			}
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static SocialPlatforms.GameCenter.GameCenterPlatform Active = new SocialPlatforms.GameCenter.GameCenterPlatform();

		public static SocialPlatforms.LocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}
	}
}
