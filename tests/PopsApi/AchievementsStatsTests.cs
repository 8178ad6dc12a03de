/*
 * Sends achievement progress and stat changes for a logged-in account and reads them back. The
 * tests check how the service merges sent values with the catalogue in
 * server-data/achievements.tsv. The A and S helpers build the wrapper's entry objects. Achievement
 * calls always need a session, while stats also have an unauthenticated form chosen by passing
 * false.
 */
using System;
using System.IO;
using System.Linq;
using PopsApi;
using Xunit;

public class AchievementsStatsTests
{
	/// <summary>
	/// Builds one sent achievement: id, progress and whether it is achieved.
	/// </summary>
	static PopsApiWrapper.AchievementsSendEntry A(string id, int progress, bool achieved) =>
		new PopsApiWrapper.AchievementsSendEntry { ID = id, Progress = progress, Achieved = achieved };
	static PopsApiWrapper.AppStatsEntry S(string key, int value) => new PopsApiWrapper.AppStatsEntry { Key = key, Value = value };

	[Fact]
	public void SentProgressIsReadBackWithTheCatalogue()
	{
		using var s = new Support();
		var api = s.Api;
		// Catalogue row columns, as the assertions read them: id, name, hidden flag 1, completed
		// image file, an empty incomplete image, then triples of language, title and description.
		ContentTests.Data(s, "achievements.tsv", "win\tWinner\t1\twin.png\t\ten\tWin\tWin a game\tde\tSieg\tGewinne");
		File.WriteAllBytes(Path.Combine(s.Root, "server-data", "win.png"), new byte[] { 1, 2, 3 });
		s.CreateAndLogin();
		Assert.True(Support.Wait(api.BeginAchievementsSend(new[] { A("win", 100, true), A("steps", 40, false) }), api.EndAchievementsSend));
		// "steps" is sent but not in the catalogue, and "never" is neither sent nor listed, so the
		// success flags read true, true, false.
		var got = Support.Wait(api.BeginAchievementsGet(new[] { "win", "steps", "never" }), api.EndAchievementsGet).ToArray();

		Assert.Equal(new[] { true, true, false }, got.Select(e => e.Success));
		Assert.Equal(("Winner", true, true, 100), (got[0].Name, got[0].Hidden, got[0].Achieved, got[0].Progress));
		Assert.Equal(new[] { "en:Win:Win a game", "de:Sieg:Gewinne" }, got[0].Descriptions.Select(d => d.Language + ":" + d.Title + ":" + d.Description));
		// The completed image is the bytes of the file written above, and the empty incomplete
		// column gives an empty array.
		Assert.Equal(new byte[] { 1, 2, 3 }, got[0].ImageDataCompleted);
		Assert.Empty(got[0].ImageDataIncomplete);
		// The achieved date is compared in UTC within a minute of now, so it is set when the
		// achievement is sent.
		Assert.InRange(got[0].DateAchieved.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
		// Without a catalogue row, the name falls back to the id.
		Assert.Equal(("steps", "steps", false, 40), (got[1].GUID, got[1].Name, got[1].Achieved, got[1].Progress));
	}

	[Fact]
	public void AchievedStaysSetWhenLaterProgressIsSent()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		Support.Wait(api.BeginAchievementsSend(new[] { A("boss", 1, true) }), api.EndAchievementsSend);
		// Sending achieved false later doesn't clear the flag, but progress takes the new value: 1
		// then 0 reads back as achieved with progress 0.
		Support.Wait(api.BeginAchievementsSend(new[] { A("boss", 0, false) }), api.EndAchievementsSend);
		var boss = Support.Wait(api.BeginAchievementsGet(new[] { "boss" }), api.EndAchievementsGet).Single();
		Assert.True(boss.Achieved);
		Assert.Equal(0, boss.Progress);
	}

	[Fact]
	public void ListGivesTheCatalogueAndTheAccountsOwnAchievements()
	{
		using var s = new Support();
		var api = s.Api;
		ContentTests.Data(s, "achievements.tsv", "win\tWinner\t0\t\t");
		s.CreateAndLogin();
		Support.Wait(api.BeginAchievementsSend(new[] { A("mine", 1, false) }), api.EndAchievementsSend);
		var list = Support.Wait(api.BeginAchievementsList(), api.EndAchievementsList);
		// Catalogue entries come first, then the account's own; an id outside the catalogue is
		// named by itself.
		Assert.Equal(new[] { "win=Winner", "mine=mine" }, list.Select(e => e.GUID + "=" + e.Name));
		s.CreateAndLogin();
		// The second account sees only the catalogue, not "mine" from the first account.
		Assert.Equal(new[] { "win" }, Support.Wait(api.BeginAchievementsList(), api.EndAchievementsList).Select(e => e.GUID));
	}

	[Fact]
	public void StoreToDiskWritesTheAccountsProgress()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		Support.Wait(api.BeginAchievementsSend(new[] { A("win", 7, false) }), api.EndAchievementsSend);
		Assert.True(Support.Wait(api.BeginAchievementsStoreToDisk(), api.EndAchievementsStoreToDisk));
		// The written row starts with the id, 0 for not achieved, and the progress 7.
		Assert.StartsWith("win\t0\t7\t", File.ReadAllText(Directory.GetFiles(s.Root, "achievements-*.tsv").Single()));
	}

	[Fact]
	public void AchievementsNeedASession()
	{
		using var s = new Support();
		var api = s.Api;
		Assert.Equal("not logged in", Support.Fails(api.BeginAchievementsSend(new[] { A("win", 1, true) }), api.EndAchievementsSend));
		Assert.Equal("not logged in", Support.Fails(api.BeginAchievementsGet(new[] { "win" }), api.EndAchievementsGet));
		Assert.Equal("not logged in", Support.Fails(api.BeginAchievementsStoreToDisk(), api.EndAchievementsStoreToDisk));
	}

	[Fact]
	public void StatsAddUpAcrossIncreaseAndDecrease()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string key = "kills-" + Guid.NewGuid().ToString("N");
		var change = Support.Wait(api.BeginAppStatsIncrease(new[] { S(key, 5) }), api.EndAppStatsIncrease).Single();
		Assert.Equal((true, key), (change.Success, change.Key));
		Support.Wait(api.BeginAppStatsDecrease(new[] { S(key, 2) }), api.EndAppStatsDecrease);
		var got = Support.Wait(api.BeginAppStatsGet(new[] { key, "never-" + key }), api.EndAppStatsGet).ToArray();
		// 5 up and 2 down gives 3. The unknown key is reported with error code not_found in its
		// own entry instead of failing the whole call.
		Assert.Equal((true, 3), (got[0].Success, got[0].Value));
		Assert.Equal((false, "not_found"), (got[1].Success, got[1].ErrorCode));
	}

	[Fact]
	public void SynchronousStatsWithoutAuthenticationNeedNoSession()
	{
		using var s = new Support();
		var api = s.Api;
		string key = "visits-" + Guid.NewGuid().ToString("N");
		// With false the synchronous calls run without a session: 4 up and 1 down gives 3.
		api.AppStatsIncrease(new[] { S(key, 4) }, false);
		api.AppStatsDecrease(new[] { S(key, 1) }, false);
		Assert.Equal(3, Support.Wait(api.BeginAppStatsGet(new[] { key }, false), api.EndAppStatsGet).Single().Value);
		// With the default arguments a session is needed. The get below fails, and the
		// unauthenticated value is still 3, so this increase of 10 didn't reach it.
		api.AppStatsIncrease(new[] { S(key, 10) });
		Assert.Equal("not logged in", Support.Fails(api.BeginAppStatsGet(new[] { key }), api.EndAppStatsGet));
		Assert.Equal(3, Support.Wait(api.BeginAppStatsGet(new[] { key }, false), api.EndAppStatsGet).Single().Value);
	}
}
