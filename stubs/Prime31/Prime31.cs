// Stand-in for the Prime31 plug-ins for the Upsight (ads, content, push) and Kontagent (analytics)
// services: no service is reached; each call is logged (Debug.Log) and kept in the class's public
// `calls` list, written as "method(arg1,arg2)", for tests to read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class Upsight
	{
		public static readonly List<string> calls = new List<string>();

		internal static void Record(List<string> log, string call)
		{
			log.Add(call);
			Debug.Log("Prime31: " + call);
		}

		public static void init(string appToken, string appSecret, string gcmProjectNumber)
		{
			Record(calls, "init(" + appToken + "," + appSecret + "," + gcmProjectNumber + ")");
		}

		public static void requestAppOpen()
		{
			Record(calls, "requestAppOpen()");
		}

		public static void registerForPushNotifications()
		{
			Record(calls, "registerForPushNotifications()");
		}

		/// <summary>The preload succeeds at once: UpsightManager.contentPreloadSucceededEvent is
		/// raised with the placement.</summary>
		public static void preloadContentRequest(string placementID)
		{
			Record(calls, "preloadContentRequest(" + placementID + ")");
			UpsightManager.RaiseContentPreloadSucceeded(placementID);
		}

		public static void sendContentRequest(string placementID, bool showsOverlayImmediately, bool shouldAnimate)
		{
			Record(calls, "sendContentRequest(" + placementID + "," + showsOverlayImmediately + "," + shouldAnimate + ")");
		}
	}

	public static class UpsightManager
	{
		public static event Action<string> contentPreloadSucceededEvent;

		internal static void RaiseContentPreloadSucceeded(string placementID)
		{
			Action<string> handler = contentPreloadSucceededEvent;
			if (handler != null)
				handler(placementID);
		}
	}

	public static partial class KontagentBinding
	{
		public static readonly List<string> calls = new List<string>();

		public static void startSession(string apiKey, bool testMode)
		{
			Upsight.Record(calls, "startSession(" + apiKey + "," + testMode + ")");
		}

		public static void stopSession()
		{
			Upsight.Record(calls, "stopSession()");
		}
	}
}
