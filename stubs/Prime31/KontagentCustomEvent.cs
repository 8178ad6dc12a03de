// Part of the stand-in for the Prime31 Kontagent (analytics) plug-in: the custom event call. No
// service is reached; the call is logged (Debug.Log) and kept in KontagentBinding.calls, written as
// "customEvent(name,key=value,...)".
using System.Collections.Generic;

namespace Prime31
{
	public static partial class KontagentBinding
	{
		public static void customEvent(string eventName, Dictionary<string, string> optionalParams)
		{
			string call = "customEvent(" + eventName;
			if (optionalParams != null)
			{
				foreach (KeyValuePair<string, string> kv in optionalParams)
					call += "," + kv.Key + "=" + kv.Value;
			}
			Upsight.Record(calls, call + ")");
		}
	}
}
