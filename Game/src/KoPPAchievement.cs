using Achievements;

// Reports the game's achievements to the platform's achievement service.
public static class KoPPAchievement
{
	public static void report(string id)
	{
		AchievementService.reportAchievement(id);
	}
}
