/*
 * Drives game profiles, social profiles and indexed documents through the wrapper's Begin/End
 * pairs. Each test builds its own Support, logs in a fresh account where needed, and blocks on
 * Support.Wait for success or Support.Fails for failure. Failures are matched on their exact
 * exception message, so changing a message text breaks these asserts. Indexing tests check both
 * the returned ids and the version counter that each accepted update raises.
 */
using System;
using PopsApi;
using Xunit;
using KV = PopsApi.PopsApiWrapper.IndexingKeyValuePair;
using Update = PopsApi.PopsApiWrapper.IndexingUpdateEntry;

public class ProfileIndexingTests
{
	/// <summary>
	/// Appends a hyphen and the first 8 hex digits of a new GUID's "N" form, e.g. "Bard-3f9a0c1e",
	/// so the two names made in one test never match each other.
	/// </summary>
	static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

	[Fact]
	public void GameProfileIsCreatedRenamedAndDeleted()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		Assert.True(Support.Wait(api.BeginGameProfileCreate("Hero"), api.EndGameProfileCreate));
		var p = Support.Wait(api.BeginGameProfileRetrieve(), api.EndGameProfileRetrieve);
		// "TestGame" is the game name Support passes to the wrapper, so the profile carries the
		// logged-in game as its franchise.
		Assert.Equal(("TestGame", "Hero", false, false), (p.Franchise, p.ProfileName, p.IsBanned, p.IsDeveloper));
		Assert.StartsWith("acc-", p.UserId);
		Assert.True(Support.Wait(api.BeginGameProfileUpdate("Villain"), api.EndGameProfileUpdate));
		Assert.Equal("Villain", Support.Wait(api.BeginGameProfileRetrieve(), api.EndGameProfileRetrieve).ProfileName);
		Assert.True(Support.Wait(api.BeginGameProfileDelete(), api.EndGameProfileDelete));
		// Once deleted, the profile is gone: retrieving it and deleting it a second time both fail
		// with the same message.
		Assert.Equal("no game profile", Support.Fails(api.BeginGameProfileRetrieve(), api.EndGameProfileRetrieve));
		Assert.Equal("no game profile", Support.Fails(api.BeginGameProfileDelete(), api.EndGameProfileDelete));
	}

	[Fact]
	public void ASecondGameProfileIsRefused()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		Support.Wait(api.BeginGameProfileCreate("Hero"), api.EndGameProfileCreate);
		// A second create on the same account is refused even under a different name.
		Assert.Equal("game profile already exists", Support.Fails(api.BeginGameProfileCreate("Other"), api.EndGameProfileCreate));
	}

	[Fact]
	public void SocialProfileIsFoundByNameFromAnotherAccount()
	{
		using var s = new Support();
		var api = s.Api;
		string first = Unique("Bard"), second = Unique("Skald");
		s.CreateAndLogin();
		// An update before any create fails, so the account starts with no social profile.
		Assert.Equal("no social profile", Support.Fails(api.BeginSocialProfileUpdate(first), api.EndSocialProfileUpdate));
		Assert.True(Support.Wait(api.BeginSocialProfileCreate(first), api.EndSocialProfileCreate));
		// Unlike game profiles, the same account may create again; the query for the first name
		// failing below shows that the second create replaces the first name.
		Assert.True(Support.Wait(api.BeginSocialProfileCreate(second), api.EndSocialProfileCreate));
		string owner = Support.Wait(api.BeginSocialProfileRetrieve(), api.EndSocialProfileRetrieve).UserId;
		// Logs the same wrapper in as a new account, so the query below runs as someone other than
		// the owner.
		s.CreateAndLogin();
		var found = Support.Wait(api.BeginSocialProfileQuery(second), api.EndSocialProfileQuery);
		Assert.Equal((owner, second), (found.UserId, found.ProfileName));
		Assert.Equal("profile not found", Support.Fails(api.BeginSocialProfileQuery(first), api.EndSocialProfileQuery));
		// A name held by another account cannot be claimed.
		Assert.Equal("profile name taken", Support.Fails(api.BeginSocialProfileCreate(second), api.EndSocialProfileCreate));
	}

	[Fact]
	public void ProfilesNeedASession()
	{
		using var s = new Support();
		var api = s.Api;
		Assert.Equal("not logged in", Support.Fails(api.BeginGameProfileCreate("Hero"), api.EndGameProfileCreate));
		Assert.Equal("not logged in", Support.Fails(api.BeginSocialProfileQuery("Hero"), api.EndSocialProfileQuery));
	}

	[Fact]
	public void IndexedDocumentGetsAnIdAndAVersionThatGrowsWithEachUpdate()
	{
		using var s = new Support();
		var api = s.Api;
		// The document gets a collection, a type, one array of pairs and a second array whose
		// values may be double, string or bool.
		var created = Support.Wait(api.BeginIndexingCreate("levels", "level", new[] { new KV("author", "me") },
			new[] { new KV("plays", 1.0), new KV("tags", "easy"), new KV("public", true) }), api.EndIndexingCreate);
		Assert.StartsWith("doc-", created.DocumentId);
		Assert.Equal(1, created.Version);
		// All four entries go in one call and count as one version step, so the version goes from
		// 1 to 2.
		var updates = new[]
		{
			new Update { Action = Update.ACTION.ADD, KeyValue = new KV("plays", 1.0) },
			new Update { Action = Update.ACTION.ADD_DISTINCT, KeyValue = new KV("tags", "short") },
			new Update { Action = Update.ACTION.SUBTRACT, KeyValue = new KV("plays", 0.5) },
			new Update { Action = Update.ACTION.SET, KeyValue = new KV("public", false) },
		};
		var updated = Support.Wait(api.BeginIndexingUpdate("levels", created.DocumentId, "level", updates), api.EndIndexingUpdate);
		Assert.Equal((created.DocumentId, 2), (updated.DocumentId, updated.Version));
		Assert.True(Support.Wait(api.BeginIndexingDelete("levels", created.DocumentId, "level"), api.EndIndexingDelete));
		Assert.Equal("document not found", Support.Fails(api.BeginIndexingDelete("levels", created.DocumentId, "level"), api.EndIndexingDelete));
	}

	[Fact]
	public void AFailingUpdateChangesNothing()
	{
		using var s = new Support();
		var api = s.Api;
		var doc = Support.Wait(api.BeginIndexingCreate("levels", "level", new KV[0], new[] { new KV("name", "Cave") }), api.EndIndexingCreate);
		// The first entry is valid, but the second subtracts from a string property, so the whole
		// batch is rejected.
		var bad = new[]
		{
			new Update { Action = Update.ACTION.SET, KeyValue = new KV("rating", 5.0) },
			new Update { Action = Update.ACTION.SUBTRACT, KeyValue = new KV("name", "C") },
		};
		Assert.Equal("cannot subtract from that property", Support.Fails(api.BeginIndexingUpdate("levels", doc.DocumentId, "level", bad), api.EndIndexingUpdate));
		var ok = new[] { new Update { Action = Update.ACTION.SET, KeyValue = new KV("rating", 4.0) } };
		// Version 2 here proves the rejected batch left the version at 1; the rating SET in it was
		// not applied either.
		Assert.Equal(2, Support.Wait(api.BeginIndexingUpdate("levels", doc.DocumentId, "level", ok), api.EndIndexingUpdate).Version);
		// The same id under another type is not found, so documents are looked up by collection,
		// id and type together.
		Assert.Equal("document not found", Support.Fails(api.BeginIndexingUpdate("levels", doc.DocumentId, "other", ok), api.EndIndexingUpdate));
	}
}
