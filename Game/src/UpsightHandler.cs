/*
 * Starts analytics and Upsight sessions at launch and restarts them when the app resumes, then
 * shows the preloaded "app_launch" content once the "Main" scene has loaded. Both a successful
 * preload and a resume with the store flag set start the same wait-then-show coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public class UpsightHandler : MonoBehaviour
{
	private bool isTestMode = false;
	private bool shouldOpenStore = false;

	private string androidAppToken = "ANDROID_APP_TOKEN_PLACEHOLDER";
	private string androidAppSecret = "ANDROID_APP_SECRET_PLACEHOLDER";
	private string iosAppToken = "IOS_APP_TOKEN_PLACEHOLDER";
	private string iosAppSecret = "IOS_APP_SECRET_PLACEHOLDER";
	private string apiKey = "KONTAGENT_API_KEY_PLACEHOLDER"; //kontagent


	void Awake()
	{
		// Keeps this handler alive across scene loads, so its coroutine can outlive the scene that
		// was open when it started.
		DontDestroyOnLoad( this );
	}


	void OnDestroy()
	{
		// Unsubscribes from the static event, so it no longer calls into a destroyed handler.
		UpsightManager.contentPreloadSucceededEvent -= contentPreloadSucceededEvent;
	}

	void Start()
	{
		KontagentBinding.startSession( apiKey, isTestMode );

		Upsight.init(androidAppToken, androidAppSecret, "PUSH_SENDER_ID_PLACEHOLDER");
		
		Upsight.requestAppOpen();
		Upsight.registerForPushNotifications();

		UpsightManager.contentPreloadSucceededEvent += contentPreloadSucceededEvent;
		Upsight.preloadContentRequest( "app_launch" );
	}


	void OnApplicationPause( bool pauseStatus )
	{
		// Pausing ends the Kontagent session and resuming starts a new one with the same key and
		// mode.
		if( pauseStatus )
			KontagentBinding.stopSession();
		else
			KontagentBinding.startSession( apiKey, isTestMode );

		if( !pauseStatus )
			Upsight.requestAppOpen();

		// Because of the &&, the flag is read, and so cleared, only on resume.
		if( !pauseStatus && ShouldOpenInAppStoreFromPush )
		{
			// give main scene a chance to load up
			StartCoroutine( WaitForMainScene() );
		}
	}


	// event
	public void contentPreloadSucceededEvent( string placementID )
	{
		StartCoroutine( WaitForMainScene() );
	}

	/// <summary>
	/// Reading returns the stored flag and resets it to false, so each true that is set is acted on
	/// at most once.
	/// </summary>
	private bool ShouldOpenInAppStoreFromPush
	{
		get
		{
			bool val = shouldOpenStore;
			shouldOpenStore = false;
			return val;
		}
		set { shouldOpenStore = value; }
	}


	IEnumerator WaitForMainScene()
	{
		// Checks once per frame until the loaded level is named "Main".
		while( Application.loadedLevelName != "Main" )
			yield return null;

		// since this is initial startup, we need to let everything setup
		yield return new WaitForSeconds( 1 );

		Upsight.sendContentRequest( "app_launch", true, true );
	}
}
