// Stand-in for AppAdvisory's LeaderboardManager: signs in and reports through the Social stand-in, which keeps the scores.
using UnityEngine;

namespace AppAdvisory.social
{
	public static class LeaderboardManager
	{
		public static string LEADERBOARDID;
		public static bool LEADERBOARD_INIT_IS_INITIALIZED;

		public static void Init()
		{
			Social.localUser.Authenticate(success => Debug.Log("Leaderboard sign-in: " + (success ? "ok" : "failed")));
		}

		public static void ReportScore(int score)
		{
			Social.ReportScore(score, LEADERBOARDID, success => { });
		}

		public static void ShowLeaderboardUI()
		{
			Social.ShowLeaderboardUI();
		}
	}
}
