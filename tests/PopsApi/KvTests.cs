/*
 * Writes key-value entries for the logged-in account and reads them back by path. The tests check
 * path matching, overwriting, deletion and that accounts keep their entries apart.
 */
using System;
using System.Linq;
using PopsApi;
using Xunit;

public class KvTests
{
	/// <summary>
	/// Builds one entry to write.
	/// </summary>
	static PopsApiWrapper.StorageEntry E(string key, string value) => new PopsApiWrapper.StorageEntry { Key = key, Value = value };

	[Fact]
	public void WrittenEntriesReadBackUnderTheirPath()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		Assert.True(Support.Wait(api.BeginKVStorageWrite(new[] { E("save/a", "1"), E("save/b", "2"), E("saved", "3") }), api.EndKVStorageWrite));
		var read = Support.Wait(api.BeginKVStorageRead("save"), api.EndKVStorageRead);
		// "saved" shares the text prefix "save" but is left out, so a read matches whole path
		// segments: only save/a and save/b.
		Assert.Equal(new[] { "save/a=1", "save/b=2" }, read.Select(e => e.Key + "=" + e.Value));
		// Each entry carries a write timestamp, checked in UTC to within a minute of now.
		Assert.All(read, e => Assert.InRange(e.Timestamp.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)));
		// An empty path returns all three keys.
		Assert.Equal(3, Support.Wait(api.BeginKVStorageRead(""), api.EndKVStorageRead).Count);
		Assert.Empty(Support.Wait(api.BeginKVStorageRead("other"), api.EndKVStorageRead));
	}

	[Fact]
	public void WriteOverwritesAnExistingKey()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		Support.Wait(api.BeginKVStorageWrite(new[] { E("k", "old") }), api.EndKVStorageWrite);
		Support.Wait(api.BeginKVStorageWrite(new[] { E("k", "new") }), api.EndKVStorageWrite);
		// A full key used as the path returns just that entry, holding the later value.
		Assert.Equal("new", Support.Wait(api.BeginKVStorageRead("k"), api.EndKVStorageRead).Single().Value);
	}

	[Fact]
	public void DeleteRemovesTheKeyAndFailsForAnUnknownOne()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		Support.Wait(api.BeginKVStorageWrite(new[] { E("k", "v") }), api.EndKVStorageWrite);
		Assert.True(Support.Wait(api.BeginKVStorageDelete("k"), api.EndKVStorageDelete));
		Assert.Empty(Support.Wait(api.BeginKVStorageRead("k"), api.EndKVStorageRead));
		// A second delete of the same key fails with key not found.
		Assert.Contains("key not found", Support.Fails(api.BeginKVStorageDelete("k"), api.EndKVStorageDelete));
	}

	[Fact]
	public void EntriesBelongToTheLoggedInAccount()
	{
		using var s = new Support();
		var api = s.Api;
		Assert.Contains("not logged in", Support.Fails(api.BeginKVStorageWrite(new[] { E("k", "v") }), api.EndKVStorageWrite));
		s.CreateAndLogin();
		Support.Wait(api.BeginKVStorageWrite(new[] { E("k", "v") }), api.EndKVStorageWrite);
		s.CreateAndLogin();
		// The second account sees none of the first account's keys.
		Assert.Empty(Support.Wait(api.BeginKVStorageRead(""), api.EndKVStorageRead));
	}
}
