/*
 * Each run uses a new temporary folder and a random e-mail, so account creation never meets an
 * earlier run's account. Every Begin call is paired with its End call through Wait, so the steps
 * run strictly one after another. The folder is deleted only after the using block has disposed
 * the wrapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PopsApi;

// Drives the PopsApi wrapper over the pops_api stand-in: account, login, KV storage, file storage.
static class Program
{
	/// <summary>
	/// Gives up after 10 seconds with a TimeoutException; otherwise the End method turns the
	/// finished call into its result.
	/// </summary>
	static T Wait<T>(IAsyncResult ar, Func<IAsyncResult, T> end)
	{
		if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)))
			throw new TimeoutException("no callback");
		return end(ar);
	}

	static void Main()
	{
		string root = Path.Combine(Path.GetTempPath(), "pops-example-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(root);
		string email = "player-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

		// Only log lines starting with pops_api are printed.
		using (var api = new PopsApiWrapper("ExampleGame", "1.0", logFunction: m => { if (m.StartsWith("pops_api")) Console.WriteLine("log: " + m); }))
		{
			api.SetRootPath(root);
			Console.WriteLine("create:  " + Wait(api.BeginAccountCreate(email, "secret"), api.EndAccountCreate));
			Console.WriteLine("login:   " + Wait(api.BeginAccountLogin(email, "secret"), api.EndAccountLogin));
			Console.WriteLine("guid:    " + api.AccountGuidRetrieve());

			var entry = new PopsApiWrapper.StorageEntry { Key = "settings/volume", Value = "7" };
			Console.WriteLine("kv write: " + Wait(api.BeginKVStorageWrite(new[] { entry }), api.EndKVStorageWrite));
			foreach (var e in Wait(api.BeginKVStorageRead("settings"), api.EndKVStorageRead))
				Console.WriteLine("kv read:  " + e.Key + " = " + e.Value + " (" + e.Timestamp.ToString("u") + ")");

			// The file goes up as saves/slot1.txt and comes back into a second local file, so the
			// printed content shows the round trip.
			string local = Path.Combine(root, "save.txt"), back = Path.Combine(root, "save-back.txt");
			File.WriteAllText(local, "level=3;score=1200");
			Console.WriteLine("upload:   etag " + Wait(api.BeginFileStorageUpload(local, "saves/slot1.txt"), api.EndFileStorageUpload).Etag);
			Console.WriteLine("download: etag " + Wait(api.BeginFileStorageDownload("saves/slot1.txt", back, null), api.EndFileStorageDownload).Etag);
			Console.WriteLine("content:  " + File.ReadAllText(back));
		}
		Directory.Delete(root, true);
	}
}
