using System;
using System.IO;
using PopsApi;
using Xunit;

// One PopsApiWrapper over the pops_api stand-in, with a fresh temp folder as its root path.
// Use one per test and never two at once: the wrapper's task table is static.
sealed class Support : IDisposable
{
	public readonly string Root = Path.Combine(Path.GetTempPath(), "pops-test-" + Guid.NewGuid().ToString("N"));
	public readonly PopsApiWrapper Api;

	public Support(PopsApiWrapper.LogCallback log = null, bool sendTelemetry = true, bool runUpdateThread = true)
	{
		Directory.CreateDirectory(Root);
		Api = new PopsApiWrapper("TestGame", "1.0", sendTelemetry: sendTelemetry, runUpdateThread: runUpdateThread, logFunction: log);
		Api.SetRootPath(Root);
	}

	// End* does not wait: wait for the callback first.
	public static T Wait<T>(IAsyncResult ar, Func<IAsyncResult, T> end)
	{
		Assert.True(ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)), "no callback");
		return end(ar);
	}

	// Waits for a call that must fail and returns the message of its ApplicationException.
	public static string Fails<T>(IAsyncResult ar, Func<IAsyncResult, T> end)
	{
		return Assert.Throws<ApplicationException>(() => Wait(ar, end)).Message;
	}

	// Creates an account with a unique email and logs it in; returns the email.
	public string CreateAndLogin(string password = "secret")
	{
		string email = "user-" + Guid.NewGuid().ToString("N") + "@example.com";
		Assert.True(Wait(Api.BeginAccountCreate(email, password), Api.EndAccountCreate));
		Assert.True(Wait(Api.BeginAccountLogin(email, password), Api.EndAccountLogin));
		return email;
	}

	public void Dispose()
	{
		Api.Dispose();
		try { Directory.Delete(Root, true); } catch (IOException) { }
	}
}
