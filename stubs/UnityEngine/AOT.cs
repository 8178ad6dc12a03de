// Stand-in for the AOT attribute that Unity ships in UnityEngine.dll: it marks static methods that
// native code calls back, for ahead-of-time compiled builds. Nothing reads it at run time here.
using System;

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}
}
