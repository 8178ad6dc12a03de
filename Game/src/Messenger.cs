using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Delivers messages to the objects listening to them. A message "chooseMonster" arrives as a call
/// of "_ChooseMonster" with the message object.
/// </summary>
public static class Messenger
{
	private static Dictionary<string, List<GameObject>> listeners = new Dictionary<string, List<GameObject>>();

	/// <summary>
	/// Listening twice to the same message is the same as listening once.
	/// </summary>
	public static void Listen(string message, GameObject listener)
	{
		if (!listeners.ContainsKey(message))
		{
			listeners[message] = new List<GameObject>();
		}
		if (!listeners[message].Contains(listener))
		{
			listeners[message].Add(listener);
		}
	}

	public static void StopListen(string message, GameObject listener)
	{
		if (listeners.ContainsKey(message))
		{
			listeners[message].Remove(listener);
		}
	}

	public static void Send(string message, object msg)
	{
		if (!listeners.ContainsKey(message))
		{
			return;
		}
		string method = "_" + char.ToUpper(message[0]) + message.Substring(1);
		// A copy, because a listener may stop listening while it handles the message.
		foreach (GameObject listener in new List<GameObject>(listeners[message]))
		{
			listener.SendMessage(method, msg);
		}
	}
}
