/*
 * Publishes mods through the Publish helper and checks search, counting, ratings, install state,
 * content and image uploads, and repository documents read from server-data/mods. Each test
 * filters by a unique name or by the author guid of its fresh account, so mods published elsewhere
 * don't show. Repository tests write repo.txt and manifest files instead, then fetch content
 * through the path prefix the wrapper reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PopsApi;
using Xunit;
using W = PopsApi.PopsApiWrapper;

public class ModsTests
{
	// Publishes a mod under a unique name (the mods table is one for the process).
	static int Publish(Support s, string name, string content = null, params string[] tags)
	{
		// content names an uploaded file to attach, and null publishes without content. There is
		// one screenshot, and the image and dependency lists are empty.
		var desc = new W.ModsPublishModDescription
		{
			modName = name, displayName = name + " shown", recommendedGameVersion = "1.0", shortDescription = "a castle map",
			contentFileName = content, tags = tags, screenshotNames = new[] { "shot.png" }, descriptionImageNames = new string[0],
			dependencies = new List<KeyValuePair<string, string>>()
		};
		// Returns the id of the new mod.
		return Support.Wait(s.Api.BeginModsPublishMod(desc), s.Api.EndModsPublishMod);
	}

	static string Unique() { return "mod-" + Guid.NewGuid().ToString("N"); }

	[Fact]
	public void PublishedModIsFoundBySearchCountAndDetails()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string name = Unique(), me = api.AccountGuidRetrieve();
		int id = Publish(s, name, null, "maps", "pvp");
		Assert.True(id > 0);
		// The upper-cased query still matches, so the name search ignores case; the maps tag
		// narrows the search further.
		var hits = Support.Wait(api.BeginModsSearch(new W.ModsSearchDescription { searchQuery = name.ToUpperInvariant(), tags = new[] { "maps" } }), api.EndModsSearch);
		Assert.Equal(id, hits.Single().modID);
		Assert.Equal(me, hits[0].author);
		var count = new W.ModsCountDescription { author = me, tags = new[] { "pvp" } };
		// Counting by author and the pvp tag finds only this mod.
		Assert.Equal(1, Support.Wait(api.BeginModsCount(count), api.EndModsCount).count);
		var d = Support.Wait(api.BeginModsGetDetails(id), api.EndModsGetDetails);
		Assert.Equal(name + " shown", d.displayName);
		Assert.Equal("TestGame", d.game);
		// The first change-log entry is version 1.0.0, while the helper sets 1.0 as the
		// recommended game version.
		Assert.Equal("1.0.0", d.changeLog.Single().modVersion);
		Assert.Equal("shot.png", d.screenshots.Single().image);
	}

	[Fact]
	public void SearchSortsAndPages()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string me = api.AccountGuidRetrieve();
		Publish(s, "b" + Unique()); Publish(s, "a" + Unique()); Publish(s, "c" + Unique());
		// The names start with b, a and c. Sorted by name descending they read c, b, a, and page 2
		// of size 2 holds only the third, the a mod.
		var desc = new W.ModsSearchDescription { author = me, tags = new string[0], sortBy = "name", orderBy = "desc", page = 2, pageSize = 2 };
		Assert.StartsWith("a", Support.Wait(api.BeginModsSearch(desc), api.EndModsSearch).Single().name);
	}

	[Fact]
	public void RatingsAreKeptPerAccountAndAveraged()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		int id = Publish(s, Unique());
		// The update returns the rating just set.
		Assert.Equal(4, Support.Wait(api.BeginModsUpdateUserRating(new W.ModsUpdateUserRatingDesc { modId = id, rating = 4 }), api.EndModsUpdateUserRating));
		s.CreateAndLogin();
		// An account that hasn't rated the mod reads 0.
		Assert.Equal(0, Support.Wait(api.BeginModsGetUserRating(id), api.EndModsGetUserRating));
		Support.Wait(api.BeginModsUpdateUserRating(new W.ModsUpdateUserRatingDesc { modId = id, rating = 2 }), api.EndModsUpdateUserRating);
		Assert.Equal(2, Support.Wait(api.BeginModsGetUserRating(id), api.EndModsGetUserRating));
		var d = Support.Wait(api.BeginModsGetDetails(id), api.EndModsGetDetails);
		// The details average the two accounts' ratings: (4 + 2) / 2 = 3, over 2 ratings.
		Assert.Equal(3, d.rating);
		Assert.Equal(2, d.ratingsTotal);
	}

	[Fact]
	public void InstalledModCanBeDisabledAndUninstalled()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		int id = Publish(s, Unique());
		Assert.True(Support.Wait(api.BeginModsInstallMod(id), api.EndModsInstallMod));
		// A freshly installed mod is enabled.
		Assert.True(Support.Wait(api.BeginModsGetInstalled(), api.EndModsGetInstalled).Single().enabled);
		Assert.True(Support.Wait(api.BeginModsDisableMod(id), api.EndModsDisableMod));
		Assert.False(Support.Wait(api.BeginModsGetInstalled(), api.EndModsGetInstalled).Single().enabled);
		Assert.True(Support.Wait(api.BeginModsEnableMod(id), api.EndModsEnableMod));
		Assert.True(Support.Wait(api.BeginModsUninstallMod(id), api.EndModsUninstallMod));
		Assert.Empty(Support.Wait(api.BeginModsGetInstalled(), api.EndModsGetInstalled));
		// Once the mod is uninstalled, enabling it fails with not installed.
		Assert.Contains("not installed", Support.Fails(api.BeginModsEnableMod(id), api.EndModsEnableMod));
	}

	[Fact]
	public void UploadedContentIsDownloadedWithTheMod()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "castle.pak"), uuid = Guid.NewGuid().ToString();
		File.WriteAllBytes(local, new byte[] { 7, 0, 9 });
		// The upload returns the stored name, here the local file name, which Publish then passes
		// as contentFileName.
		Assert.Equal("castle.pak", Support.Wait(api.BeginModsUploadContent(uuid, local), api.EndModsUploadContent));
		int id = Publish(s, Unique(), "castle.pak");
		var info = Support.Wait(api.BeginModsGetDownloadInfo(id, "1.0.0"), api.EndModsGetDownloadInfo);
		// The file size is the 3 uploaded bytes.
		Assert.Equal(3UL, info.content.Single().fileSize);
		string folder = Path.Combine(s.Root, "installed");
		// No version is given, and the target folder is created by the download, since the test
		// never makes it.
		Support.Wait(api.BeginModsDownloadMod(id, null, folder), api.EndModsDownloadMod);
		Assert.Equal(new byte[] { 7, 0, 9 }, File.ReadAllBytes(Path.Combine(folder, "castle.pak")));
	}

	[Fact]
	public void UploadedImageCanBeRemovedOnce()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "thumb.png"), uuid = Guid.NewGuid().ToString();
		File.WriteAllText(local, "png");
		string name = Support.Wait(api.BeginModsUploadThumbnail(uuid, local), api.EndModsUploadThumbnail);
		Assert.True(Support.Wait(api.BeginModsRemoveThumbnail(uuid, name), api.EndModsRemoveThumbnail));
		// A second removal of the same image finds nothing.
		Assert.Contains("not found", Support.Fails(api.BeginModsRemoveThumbnail(uuid, name), api.EndModsRemoveThumbnail));
	}

	[Fact]
	public void RepositoryDocumentsComeFromServerData()
	{
		using var s = new Support();
		var api = s.Api;
		string repo = Path.Combine(s.Root, "server-data", "mods", "main");
		Directory.CreateDirectory(repo);
		// repo.txt rows: docVersion, lastUpdated, one version row per version with a number and an
		// executable, and a dep row that belongs to the version row above it and ends with a
		// comma-separated list of accepted codes.
		File.WriteAllText(Path.Combine(repo, "repo.txt"), "docVersion\t2\nlastUpdated\t2024-05-06T07:08:09Z\nversion\t1.1\t900\tgame.exe\n"
			+ "dep\tvcredist\t100\tvc.exe\tvc.exe\t/q\t0,3010,1641\nversion\t1.0\t800\tgame.exe\n");
		File.WriteAllText(Path.Combine(repo, "manifest-1.1.txt"), "name\tmain\nhashType\tmd5\nfile\tdata.pak\t5\tabc\t\t9\tzip\n");
		File.WriteAllText(Path.Combine(repo, "data.pak"), "12345");
		var info = Support.Wait(api.BeginModsGetRepoInfo("main"), api.EndModsGetRepoInfo);
		// Versions are ordered as they appear in the file.
		Assert.Equal(new[] { "1.1", "1.0" }, info.versionOrder);
		// The dep row follows version 1.1, so it belongs to the first version.
		Assert.Equal(new[] { 0, 3010, 1641 }, info.versions.First().version.dependencies.Single().dependency.acceptedCodes);
		var manifest = Support.Wait(api.BeginModsGetManifest("main", "1.1"), api.EndModsGetManifest);
		// The manifest's file row gives size 5 and a separate uncompressed size of 9.
		Assert.Equal(9UL, manifest.content.Single().uncompressedFileSize);
		string prepend = Support.Wait(api.BeginModsGetContentPath("main"), api.EndModsGetContentPath).prepend;
		string local = Path.Combine(s.Root, "got.pak");
		// The reported prefix plus repository name and file name reaches data.pak in the
		// repository folder.
		Assert.True(Support.Wait(api.BeginDownloadFile(prepend + "main/data.pak", local), api.EndDownloadFile));
		Assert.Equal("12345", File.ReadAllText(local));
		Directory.CreateDirectory(Path.Combine(s.Root, "server-data", "mods", "900078"));
		// This mod's manifest names main as its contentPath, so the download takes data.pak from
		// the main repository folder.
		File.WriteAllText(Path.Combine(s.Root, "server-data", "mods", "900078", "manifest-1.1.txt"), "contentPath\tmain\nfile\tdata.pak\t5\n");
		Support.Wait(api.BeginModsDownloadMod(900078, "1.1", Path.Combine(s.Root, "mod")), api.EndModsDownloadMod);
		Assert.Equal("12345", File.ReadAllText(Path.Combine(s.Root, "mod", "data.pak")));
	}

	[Fact]
	public void WithoutServerDataRepositoryCallsFindNothing()
	{
		using var s = new Support();
		var api = s.Api;
		// Without server-data the repository, file and download-info calls all fail with not
		// found.
		Assert.Contains("not found", Support.Fails(api.BeginModsGetRepoInfo("main"), api.EndModsGetRepoInfo));
		Assert.Contains("not found", Support.Fails(api.BeginDownloadFile("main/data.pak", Path.Combine(s.Root, "x")), api.EndDownloadFile));
		Assert.Contains("not found", Support.Fails(api.BeginModsGetDownloadInfo(999999, "1.0"), api.EndModsGetDownloadInfo));
	}

	[Fact]
	public void ReportNeedsAnExistingMod()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		var report = new W.ModsReportDesc { modId = Publish(s, Unique()), reason = "spam" };
		Assert.True(Support.Wait(api.BeginModsReport(report), api.EndModsReport));
		report.modId = 999999;
		// The same description with an id that was never published makes the report fail.
		Assert.Contains("not found", Support.Fails(api.BeginModsReport(report), api.EndModsReport));
	}

	[Fact]
	public void UnknownModFails()
	{
		using var s = new Support();
		var api = s.Api;
		// Details need no session, so the failure here comes from the unknown id.
		Assert.Contains("not found", Support.Fails(api.BeginModsGetDetails(999999), api.EndModsGetDetails));
		s.CreateAndLogin();
		Assert.Contains("not found", Support.Fails(api.BeginModsInstallMod(999999), api.EndModsInstallMod));
	}

	[Fact]
	public void UserOperationsNeedASession()
	{
		using var s = new Support();
		var api = s.Api;
		var desc = new W.ModsPublishModDescription { modName = "x", tags = new string[0], screenshotNames = new string[0],
			descriptionImageNames = new string[0], dependencies = new List<KeyValuePair<string, string>>() };
		// Publishing and installing both fail before any login.
		Assert.Contains("not logged in", Support.Fails(api.BeginModsPublishMod(desc), api.EndModsPublishMod));
		Assert.Contains("not logged in", Support.Fails(api.BeginModsInstallMod(1), api.EndModsInstallMod));
	}
}
