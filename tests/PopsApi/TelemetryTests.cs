/*
 * Checks the telemetry the wrapper writes as one JSON object per line to telemetry.log under the
 * Support root. Also covers newsletter calls, forwarding of native log lines, and how Update and
 * Dispose govern callback delivery. Tests that pass runUpdateThread: false complete callbacks only
 * when they call Update themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PopsApi;
using Xunit;

public class TelemetryTests
{
	static List<KeyValuePair<string, string>> Kv(string k, string v) => new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(k, v) };

	/// <summary>
	/// Parses each line of the log on its own, so events come back in the order they were written.
	/// </summary>
	static JsonElement[] Events(Support s) =>
		File.ReadAllLines(Path.Combine(s.Root, "telemetry.log")).Select(l => JsonDocument.Parse(l).RootElement).ToArray();

	[Fact]
	public void EventsAreRecordedWithUserThenAnonymouslyWithTheNewUniverse()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		api.SendTelemetry("start", Kv("level", "3"));
		// After this call, events carry "anonymous" as user, anonymous set to 1, and the given
		// universe and id; before it, the universe is "None".
		api.SetAnonymous(true, "steam", "42");
		api.SendTelemetry("stop", Kv("time", "9"));
		var e = Events(s);
		Assert.Equal(("start", api.AccountGuidRetrieve(), "None", "3"), (e[0].GetProperty("event").GetString(), e[0].GetProperty("user").GetString(),
			e[0].GetProperty("universe").GetString(), e[0].GetProperty("data").GetProperty("level").GetString()));
		Assert.Equal(("anonymous", 1, "steam", "42"), (e[1].GetProperty("user").GetString(), e[1].GetProperty("anonymous").GetInt32(),
			e[1].GetProperty("universe").GetString(), e[1].GetProperty("universeId").GetString()));
	}

	[Fact]
	public void MultiSendRecordsEveryEvent()
	{
		using var s = new Support();
		s.Api.SendTelemetryMulti(new[] {
			new PopsApiWrapper.TelemetryEntry { eventName = "a", keyValuePairs = Kv("k", "1") },
			new PopsApiWrapper.TelemetryEntry { eventName = "b", keyValuePairs = Kv("k", "2") } });
		// Both entries of one multi-send are written, in order.
		Assert.Equal(new[] { "a:1", "b:2" }, Events(s).Select(e => e.GetProperty("event").GetString() + ":" + e.GetProperty("data").GetProperty("k").GetString()));
	}

	[Fact]
	public void NothingIsRecordedWhenTelemetryIsOff()
	{
		using var s = new Support(sendTelemetry: false);
		s.Api.SendTelemetry("start", Kv("level", "3"));
		// With telemetry off, the log file is not even created.
		Assert.False(File.Exists(Path.Combine(s.Root, "telemetry.log")));
	}

	[Fact]
	public void NewsletterNeedsASessionAndAName()
	{
		using var s = new Support();
		var api = s.Api;
		Assert.Contains("not logged in", Support.Fails(api.BeginNewsletterSubscribe("news"), api.EndNewsletterSubscribe));
		Assert.Contains("not logged in", Support.Fails(api.BeginNewsletterUnsubscribeAll(), api.EndNewsletterUnsubscribeAll));
		s.CreateAndLogin();
		Assert.True(Support.Wait(api.BeginNewsletterSubscribe("news"), api.EndNewsletterSubscribe));
		Assert.True(Support.Wait(api.BeginNewsletterUnsubscribeAll(), api.EndNewsletterUnsubscribeAll));
		// An empty name is refused even with a session.
		Assert.Contains("name required", Support.Fails(api.BeginNewsletterSubscribe(""), api.EndNewsletterSubscribe));
	}

	[Fact]
	public void NativeLogLinesReachTheLogFunction()
	{
		var lines = new List<string>();
		// The lock guards the list because log lines can arrive from another thread.
		using var s = new Support(log: m => { lock (lines) lines.Add(m); });
		lock (lines) Assert.Contains("pops_api stand-in: initialized for TestGame 1.0", lines);
	}

	[Fact]
	public void WithoutTheUpdateThreadCallbacksWaitForUpdate()
	{
		using var s = new Support(runUpdateThread: false);
		var ar = s.Api.BeginAccountIsOnline();
		// With no update thread, the callback stays pending until Update runs it.
		Assert.False(ar.IsCompleted);
		s.Api.Update();
		Assert.True(ar.IsCompleted);
	}

	[Fact]
	public void DisposeDropsPendingCallbacks()
	{
		var s = new Support(runUpdateThread: false);
		var ar = s.Api.BeginAccountIsOnline();
		s.Dispose();
		// Disposing drops the pending callback, so it never completes.
		Assert.False(ar.IsCompleted);
	}

	[Fact]
	public void DisposeInsideACallbackDropsTheRest()
	{
		Support s = null;
		// s is declared first so the lambda can capture it; it disposes the wrapper while the
		// first task is being popped, so Update completes that task and drops the second.
		s = new Support(runUpdateThread: false, log: m => { if (m == "Popping task: 1") s.Api.Dispose(); });
		var first = s.Api.BeginAccountIsOnline();
		var second = s.Api.BeginAccountIsOnline();
		s.Api.Update();
		Assert.True(first.IsCompleted);
		Assert.False(second.IsCompleted);
		// The wrapper was already disposed inside the callback, so only the temp root is removed
		// here.
		Directory.Delete(s.Root, true);
	}
}
