/*
 * Builds the launch level with an UpsightHandler object, loads it and steps once. It then checks
 * the calls recorded by the Kontagent and Upsight bindings at start, after Main loads, and across
 * pause and resume.
 */
using Prime31;
using UnityEngine;
using Xunit;

// The ads and analytics handler: it lives in the launch scene and survives the load of "Main".
public class UpsightTests : GameTestBase
{
	readonly UpsightHandler handler;

	public UpsightTests()
	{
		Engine.RegisterLevel("Launch", delegate { new GameObject("Upsight").AddComponent<UpsightHandler>(); });
		Application.LoadLevel("Launch");
		handler = GameObject.Find("Upsight").GetComponent<UpsightHandler>();
		// One step lets the handler make its start-up calls before the tests read them.
		Engine.Step();
	}

	[Fact]
	public void StartOpensTheSessionsAndPreloadsTheLaunchContent()
	{
		Assert.Equal(new[] { "startSession(KONTAGENT_API_KEY_PLACEHOLDER,False)" }, KontagentBinding.calls);
		Assert.Equal(new[]
		{
			"init(ANDROID_APP_TOKEN_PLACEHOLDER,ANDROID_APP_SECRET_PLACEHOLDER,PUSH_SENDER_ID_PLACEHOLDER)",
			"requestAppOpen()",
			"registerForPushNotifications()",
			"preloadContentRequest(app_launch)"
		}, Upsight.calls);
	}

	[Fact]
	public void LaunchContentIsRequestedASecondAfterMainLoads()
	{
		Run(3f);
		Assert.DoesNotContain("sendContentRequest(app_launch,True,True)", Upsight.calls);

		Load();
		// Unity's overloaded null check reports a destroyed object as null, so this shows the
		// handler outlived the load of Main.
		Assert.True(handler != null);
		Run(0.9f);
		Assert.DoesNotContain("sendContentRequest(app_launch,True,True)", Upsight.calls);
		Run(0.2f);
		// The content request comes between 0.9 and 1.1 seconds after the load.
		Assert.Contains("sendContentRequest(app_launch,True,True)", Upsight.calls);
	}

	[Fact]
	public void PauseStopsTheSessionAndResumeStartsANewOneAndReportsAnAppOpen()
	{
		Upsight.calls.Clear();
		KontagentBinding.calls.Clear();
		handler.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Equal(new[] { "stopSession()" }, KontagentBinding.calls);
		Assert.Empty(Upsight.calls);

		handler.gameObject.SendMessage("OnApplicationPause", false);
		// Index 1, because the stopSession call from the pause is still at index 0.
		Assert.Equal("startSession(KONTAGENT_API_KEY_PLACEHOLDER,False)", KontagentBinding.calls[1]);
		Assert.Equal(new[] { "requestAppOpen()" }, Upsight.calls);
	}
}
