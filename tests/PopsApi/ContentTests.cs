/*
 * Writes content tables into the server-data folder under the Support root and checks how the
 * wrapper turns them into feed, legal, app children, inventory, product and download results. The
 * Data helper is also used by the other test classes; each line is one tab-separated row.
 * Per-account tables key rows by email, or by "*" for every account. The viewed list and the
 * inventory also need a session.
 */
using System;
using System.IO;
using System.Linq;
using PopsApi;
using Xunit;

// Feed, legal documents, app children and inventory: the service's content comes from the test's
// own files in <root>/server-data.
public class ContentTests
{
	/// <summary>
	/// Creates the folder if needed and overwrites the file, so a later call for the same file
	/// replaces the earlier rows.
	/// </summary>
	internal static void Data(Support s, string file, params string[] lines)
	{
		Directory.CreateDirectory(Path.Combine(s.Root, "server-data"));
		File.WriteAllLines(Path.Combine(s.Root, "server-data", file), lines);
	}

	[Fact]
	public void FeedEntriesGroupTheirItems()
	{
		using var s = new Support();
		var api = s.Api;
		// Rows carry an entry number, key, type and value. Rows sharing a number form one entry,
		// so this gives two entries, the first with two items.
		Data(s, "feed.tsv", "1\ttitle\ttext\tPatch notes", "1\tpriority\tnumber\t2.5", "2\ttitle\ttext\tEvent");
		var feed = Support.Wait(api.BeginRequestFeed(), api.EndRequestFeed);
		Assert.Equal(new[] { "[{title:\"Patch notes\"}{priority:2.5}]", "[{title:\"Event\"}]" },
			feed.Select(e => e.ToString().Replace(',', '.')));
		// The number type gives a numerical item rather than a text one.
		Assert.IsType<FeedItemNumerical>(feed[0].Items[1]);
	}

	[Fact]
	public void AnEmptyFeedGivesNoReply()
	{
		using var s = new Support();
		// With no feed file the call fails with no-reply instead of returning an empty list.
		Assert.Equal("no-reply", Support.Fails(s.Api.BeginRequestFeed(), s.Api.EndRequestFeed));
	}

	[Fact]
	public void LegalDocumentsAreListedAndFetchedInTheAskedLanguage()
	{
		using var s = new Support();
		var api = s.Api;
		// Rows hold type, title, language, URL and text file name; the privacy row has no text
		// file.
		Data(s, "legal.tsv", "tos\tTerms\ten\thttps://example.com/tos\ttos-en.txt", "tos\tTerms\tde\thttps://example.com/agb\ttos-de.txt",
			"privacy\tPrivacy\ten\thttps://example.com/privacy\t");
		File.WriteAllText(Path.Combine(s.Root, "server-data", "tos-de.txt"), "Zeile 1\nZeile 2");
		// Every row is listed, so tos appears once for each language.
		Assert.Equal(new[] { "tos:Terms", "tos:Terms", "privacy:Privacy" },
			Support.Wait(api.BeginLegalGetDocumentsList(), api.EndLegalGetDocumentsList).Select(d => d.Type + ":" + d.Title));
		var de = Support.Wait(api.BeginLegalGetDocument("tos", "Terms", "de"), api.EndLegalGetDocument);
		// Raw is the text file's content with its line break kept.
		Assert.Equal(("de", "https://example.com/agb", "Zeile 1\nZeile 2"), (de.Language, de.Url, de.Raw));
		// There is no French row, so the only row, the English one, is returned.
		Assert.Equal("en", Support.Wait(api.BeginLegalGetDocument("privacy", "Privacy", "fr"), api.EndLegalGetDocument).Language);
		// A known type under a title it doesn't have is not found.
		Assert.Equal("document not found", Support.Fails(api.BeginLegalGetDocument("tos", "Other", "en"), api.EndLegalGetDocument));
	}

	[Fact]
	public void ViewedDocumentsAreKeptPerAccount()
	{
		using var s = new Support();
		var api = s.Api;
		Assert.Equal("not logged in", Support.Fails(api.BeginLegalGetViewed(), api.EndLegalGetViewed));
		s.CreateAndLogin();
		Assert.True(Support.Wait(api.BeginLegalSetViewed("tos"), api.EndLegalSetViewed));
		Support.Wait(api.BeginLegalSetViewed("privacy"), api.EndLegalSetViewed);
		Support.Wait(api.BeginLegalSetViewed("tos"), api.EndLegalSetViewed);
		// Setting tos a second time adds no entry, and the list keeps the order of first setting.
		Assert.Equal(new[] { "tos", "privacy" }, Support.Wait(api.BeginLegalGetViewed(), api.EndLegalGetViewed));
		s.CreateAndLogin();
		Assert.Empty(Support.Wait(api.BeginLegalGetViewed(), api.EndLegalGetViewed));
	}

	[Fact]
	public void AppChildrenComeFromTheContentAndAreNotOwnedUnlessItSays()
	{
		using var s = new Support();
		var api = s.Api;
		// Rows hold app, child id, type and an owned flag of 1 or 0; the row for the other app is
		// left out.
		Data(s, "children.tsv", "TestGame\tdlc-1\tdlc\t1", "TestGame\tdlc-2\tdlc\t0", "Other\tx\tdlc\t1");
		Assert.Equal(new[] { "dlc-1:dlc:True", "dlc-2:dlc:False" },
			Support.Wait(api.BeginGetAppChildren("TestGame"), api.EndGetAppChildren).Select(a => a.id + ":" + a.type + ":" + a.owned));
		// An unknown app gives an empty list, not a failure.
		Assert.Empty(Support.Wait(api.BeginGetAppChildren("Unknown"), api.EndGetAppChildren));
	}

	[Fact]
	public void InventoryIsEmptyAndNothingDownloadsUntilTheServiceSaysItIsOwned()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		var items = Support.Wait(api.BeginInventoryList(), api.EndInventoryList);
		// Without inventory files, every list is empty.
		Assert.Empty(items.OwnedItems.Concat<object>(items.BulkItems).Concat(items.TimedItems).Concat(items.StorageEntries));
		Assert.Empty(Support.Wait(api.BeginInventoryOwnedProducts(), api.EndInventoryOwnedProducts));
		Assert.Empty(Support.Wait(api.BeginInventoryDownloadsList(), api.EndInventoryDowloadsList));
		// A download URL is refused until downloads.tsv lists the product for the account.
		Assert.Equal("not owned", Support.Fails(api.InventoryGetDownloadUrlAsync("sku-1", "win"), api.EndInventoryDownloadUrl));
	}

	[Fact]
	public void OwnedContentOfTheAccountIsListed()
	{
		using var s = new Support();
		var api = s.Api;
		string email = s.CreateAndLogin();
		// The first column is the owner's email or "*"; the row for a different email doesn't
		// show.
		Data(s, "inventory.tsv", email + "\titem\tsword\tSword\tgear", "*\tbulk\tGold\t250\tcoins",
			"*\ttimed\tboost\tBoost\t2024-01-01T00:00:00Z\t2024-02-01T00:00:00Z\t2024-01-15T12:00:00Z\tbuffs",
			"someone@example.com\titem\tshield\tShield\tgear");
		Data(s, "products.tsv", email + "\tp-1\tgame\tsku-1\tThe Game\twin,mac");
		Data(s, "downloads.tsv", email + "\tsku-1\tThe Game\twin\thttps://dl.example.com/game-win.zip");

		var all = Support.Wait(api.BeginInventoryList(), api.EndInventoryList);
		Assert.Equal("sword", all.OwnedItems.Single().Id);
		Assert.Equal(250, all.BulkItems.Single().Amount);
		var timed = all.TimedItems.Single();
		// Timed rows hold start, expiry and timestamp, and they are compared in UTC so the check
		// doesn't depend on the machine's time zone.
		Assert.Equal(new DateTime(2024, 2, 1), timed.ExpirationTime.ToUniversalTime());
		Assert.Equal(new DateTime(2024, 1, 15, 12, 0, 0), timed.Timestamp.ToUniversalTime());
		var bulkOnly = Support.Wait(api.BeginInventoryList(PopsApiWrapper.InventoryCategory.BULKITEMS), api.EndInventoryList);
		// The category filter leaves only the bulk list filled.
		Assert.Equal((0, 1, 0), (bulkOnly.OwnedItems.Count, bulkOnly.BulkItems.Count, bulkOnly.TimedItems.Count));

		var product = Support.Wait(api.BeginInventoryOwnedProducts(), api.EndInventoryOwnedProducts).Single();
		Assert.Equal("sku-1", product.SKUID);
		// Platforms come from the comma-separated last column of the product row.
		Assert.Equal(new[] { "win", "mac" }, product.Platforms.Select(p => p.Name));
		Assert.Equal("win", Support.Wait(api.BeginInventoryDownloadsList(), api.EndInventoryDowloadsList).Single().Label);
		Assert.Equal(new Uri("https://dl.example.com/game-win.zip"), Support.Wait(api.InventoryGetDownloadUrlAsync("sku-1", "win"), api.EndInventoryDownloadUrl));
		// mac is a listed platform but has no download row, so its URL is refused.
		Assert.Equal("not owned", Support.Fails(api.InventoryGetDownloadUrlAsync("sku-1", "mac"), api.EndInventoryDownloadUrl));
	}

	[Fact]
	public void InventoryNeedsASession()
	{
		using var s = new Support();
		Assert.Equal("not logged in", Support.Fails(s.Api.BeginInventoryList(), s.Api.EndInventoryList));
	}
}
