using UnityEngine;
using System.Collections.Generic;
using Prime31;

// Sends game events to the analytics service (Kontagent).
public class MetricsManager : MonoBehaviour
{
	public static MetricsManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	// The action is the event's name and the category its first subtype (st1).
	public void SendData(string category, string action)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("st1", category);

		KontagentBinding.customEvent(action, parameters);
	}
}
