/*
 * Uploads local files into the logged-in account's storage, downloads them back, and checks etags,
 * overwriting, listing and deletion. Each test writes its local files under its own Support root,
 * so paths don't collide.
 */
using System.IO;
using System.Linq;
using Xunit;

public class FileStorageTests
{
	[Fact]
	public void UploadedFileDownloadsWithTheSameEtag()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "up.bin"), back = Path.Combine(s.Root, "back.bin");
		// Bytes 0 and 255 show that content survives as binary, not as text.
		File.WriteAllBytes(local, new byte[] { 1, 2, 0, 255 });
		string etag = Support.Wait(api.BeginFileStorageUpload(local, "saves/slot1"), api.EndFileStorageUpload).Etag;
		Assert.False(string.IsNullOrEmpty(etag));
		// A null known etag makes the download always write the file.
		Assert.Equal(etag, Support.Wait(api.BeginFileStorageDownload("saves/slot1", back, null), api.EndFileStorageDownload).Etag);
		Assert.Equal(new byte[] { 1, 2, 0, 255 }, File.ReadAllBytes(back));
	}

	[Fact]
	public void ObsoleteSaveAndReadTransferTheFile()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "up.txt"), back = Path.Combine(s.Root, "back.txt");
		File.WriteAllText(local, "hello");
		// The older Save and Read calls report plain success instead of returning an etag.
		Assert.True(Support.Wait(api.BeginFileStorageSave(local, "f"), api.EndFileStorageSave));
		Assert.True(Support.Wait(api.BeginFileStorageRead("f", back), api.EndFileStorageRead));
		Assert.Equal("hello", File.ReadAllText(back));
	}

	[Fact]
	public void DownloadOverALongerLocalFileLeavesNoOldTail()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "up.txt"), back = Path.Combine(s.Root, "back.txt");
		File.WriteAllText(local, "AB");
		// The target starts out longer than the upload, so the check shows that the download
		// replaces the file rather than writing over its start.
		File.WriteAllText(back, "0123456789");
		Support.Wait(api.BeginFileStorageUpload(local, "f"), api.EndFileStorageUpload);
		Support.Wait(api.BeginFileStorageDownload("f", back, null), api.EndFileStorageDownload);
		Assert.Equal("AB", File.ReadAllText(back));
	}

	[Fact]
	public void DownloadWithMatchingEtagWritesNothing()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "up.txt"), back = Path.Combine(s.Root, "back.txt");
		File.WriteAllText(local, "data");
		string etag = Support.Wait(api.BeginFileStorageUpload(local, "f"), api.EndFileStorageUpload).Etag;
		// Passing the current etag returns it without writing anything, so the target file is
		// never created.
		Assert.Equal(etag, Support.Wait(api.BeginFileStorageDownload("f", back, etag), api.EndFileStorageDownload).Etag);
		Assert.False(File.Exists(back));
	}

	[Fact]
	public void ListShowsTheAccountsFiles()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "up.txt");
		File.WriteAllText(local, "12345");
		string etag = Support.Wait(api.BeginFileStorageUpload(local, "a/b.txt"), api.EndFileStorageUpload).Etag;
		Support.Wait(api.BeginFileStorageUpload(local, "c.txt"), api.EndFileStorageUpload);
		var list = Support.Wait(api.BeginFileStorageList(), api.EndFileStorageList);
		// Remote paths come back with their folder part as given.
		Assert.Equal(new[] { "a/b.txt", "c.txt" }, list.Select(f => f.Path));
		// Size is the byte count of "12345", which is 5, and the etag is the one upload returned.
		Assert.Equal((5, etag), (list[0].Size, list[0].Etag));
		// Parse throws on an unreadable value, so this checks that Modified holds a date.
		System.DateTime.Parse(list[0].Modified);
	}

	[Fact]
	public void DeletedFileIsGoneAndUnknownFilesFail()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string local = Path.Combine(s.Root, "up.txt");
		File.WriteAllText(local, "x");
		Support.Wait(api.BeginFileStorageUpload(local, "f"), api.EndFileStorageUpload);
		Assert.True(Support.Wait(api.BeginFileStorageDelete("f"), api.EndFileStorageDelete));
		// After the delete, deleting or downloading the same path fails with not found.
		Assert.Contains("not found", Support.Fails(api.BeginFileStorageDelete("f"), api.EndFileStorageDelete));
		Assert.Contains("not found", Support.Fails(api.BeginFileStorageDownload("f", Path.Combine(s.Root, "b"), null), api.EndFileStorageDownload));
		Assert.Empty(Support.Wait(api.BeginFileStorageList(), api.EndFileStorageList));
	}

	[Fact]
	public void UploadNeedsASessionAndAReadableLocalFile()
	{
		using var s = new Support();
		var api = s.Api;
		string local = Path.Combine(s.Root, "up.txt");
		File.WriteAllText(local, "x");
		Assert.Contains("not logged in", Support.Fails(api.BeginFileStorageUpload(local, "f"), api.EndFileStorageUpload));
		// Listing without a session gives an empty list rather than failing, unlike upload.
		Assert.Empty(Support.Wait(api.BeginFileStorageList(), api.EndFileStorageList));
		s.CreateAndLogin();
		// After login, a missing local file fails the upload with cannot read.
		Assert.Contains("cannot read", Support.Fails(api.BeginFileStorageUpload(Path.Combine(s.Root, "missing"), "f"), api.EndFileStorageUpload));
	}
}
