// Stand-in for Play Games sign-in and its leaderboard behind Unity's Social API: no server.
// Activate turns it on; the local player signs in; reported scores are kept, the best per board.
using System;
using System.Collections.Generic;

namespace GooglePlayGames {
	public class PlayGamesPlatform {
		public static bool DebugLogEnabled;
		public static void Activate() => UnityEngine.Social.active = true;
	}
}

namespace UnityEngine.SocialPlatforms {
	public class LocalUser {
		public void Authenticate(Action<bool> callback) => callback(Social.active);
	}
}

namespace UnityEngine {
	public static class Social {
		internal static bool active;
		static readonly Dictionary<string, long> best = new Dictionary<string, long>();
		public static SocialPlatforms.LocalUser localUser { get; } = new SocialPlatforms.LocalUser();

		public static void ReportScore(long score, string board, Action<bool> callback) {
			if (active && (!best.ContainsKey(board) || best[board] < score)) best[board] = score;
			callback(active);
		}

		public static void ShowLeaderboardUI() {
			Console.WriteLine("leaderboard:");
			foreach (var b in best) Console.WriteLine("  " + b.Key + " " + b.Value);
		}
	}
}
