// Stand-in for the platform achievement service (Game Center on iOS, Google Play Games on Android)
// that the game reports achievements to through a native plug-in. Nothing is sent: each report is
// logged (Debug.Log) and kept in the public `reported` list for tests to read.
using System.Collections.Generic;
using UnityEngine;

namespace Achievements
{
	public static class AchievementService
	{
		public static readonly List<string> reported = new List<string>();

		public static void reportAchievement(string achievementId)
		{
			reported.Add(achievementId);
			Debug.Log("Achievements: reportAchievement(" + achievementId + ")");
		}
	}
}
