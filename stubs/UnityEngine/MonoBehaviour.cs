// Part of the stand-in for the Unity engine (UnityEngine.dll): MonoBehaviour with Invoke and
// coroutines (Coroutine, WaitForSeconds), and the dispatch of messages by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		/// <summary>Calls the method (private ones too) once the delay in seconds has passed, in a
		/// later frame. It is dropped when this behaviour is destroyed.</summary>
		public void Invoke(string methodName, float time)
		{
			if (Messages.Find(GetType(), methodName) == null)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			Engine.AddInvoke(this, methodName, time);
		}

		/// <summary>Runs the routine at once up to its first yield, then on later frames. It stops
		/// when this behaviour is destroyed or its GameObject deactivated. An inactive object cannot
		/// start one (an error is logged and null returned, as in Unity).</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}
	}

	/// <summary>A running routine started by StartCoroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int waitFrame;
		internal double waitTime = -1;
		internal Coroutine waitOn;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	/// <summary>Yielded in a coroutine: waits this many seconds of game time.</summary>
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.routine = routine;
			running.Add(c);
			Advance(c);
			return c;
		}

		// Runs the routine to its next yield and records what it waits for.
		static void Advance(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				more = false;
			}
			if (c.done)
				return;
			if (!more)
			{
				Finish(c);
				return;
			}
			object y = c.routine.Current;
			c.waitFrame = Engine.frameCount + 1;
			c.waitTime = -1;
			c.waitOn = null;
			if (y is WaitForSeconds)
			{
				c.waitTime = Engine.time + ((WaitForSeconds)y).seconds;
			}
			else if (y is Coroutine)
			{
				WaitOn(c, (Coroutine)y);
			}
			else if (y is IEnumerator)
			{
				WaitOn(c, Start(c.owner, (IEnumerator)y));
			}
		}

		static void WaitOn(Coroutine c, Coroutine other)
		{
			if (other.done)
				return;
			c.waitOn = other;
			other.waiters.Add(c);
		}

		// Ends the routine and resumes at once the routines waiting for it.
		static void Finish(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
			foreach (Coroutine w in c.waiters.ToArray())
			{
				if (!w.done && w.waitOn == c)
				{
					w.waitOn = null;
					Advance(w);
				}
			}
		}

		// Stopped routines end; a routine of another owner that waits for one of them goes on.
		internal static void Stop(List<Coroutine> list)
		{
			foreach (Coroutine c in list)
			{
				c.done = true;
				running.Remove(c);
			}
			foreach (Coroutine c in list)
				foreach (Coroutine w in c.waiters.ToArray())
					if (!w.done && w.waitOn == c)
					{
						w.waitOn = null;
						Advance(w);
					}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			List<Coroutine> list = running.FindAll(delegate (Coroutine c) { return c.owner == (object)owner; });
			if (list.Count > 0)
				Stop(list);
		}

		// Called once a frame, after Update: resumes the routines whose wait is over.
		internal static void Tick()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done || c.waitOn != null || Engine.frameCount < c.waitFrame)
					continue;
				if (c.waitTime >= 0 && Engine.time < c.waitTime - 1e-6)
					continue;
				Advance(c);
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine c in running)
				c.done = true;
			running.Clear();
		}
	}

	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, List<MethodInfo>> cache = new Dictionary<KeyValuePair<Type, string>, List<MethodInfo>>();

		/// <summary>The method with that name and at most one parameter (one with parameterCount
		/// parameters if there is such), searched from the class up to (not including) the engine's
		/// base classes; private ones included.</summary>
		internal static MethodInfo Find(Type type, string name, int parameterCount = 0)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			List<MethodInfo> found;
			if (!cache.TryGetValue(key, out found))
			{
				found = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
							found.Add(m);
				cache[key] = found;
			}
			MethodInfo match = found.Find(delegate (MethodInfo m) { return m.GetParameters().Length == parameterCount; });
			return match ?? (found.Count > 0 ? found[0] : null);
		}

		/// <summary>Calls a message with no argument; false if the behaviour has no such method.</summary>
		internal static bool Call(Behaviour b, string name)
		{
			return Send(b, name, false, null);
		}

		internal static bool Send(Behaviour b, string name, bool hasArg, object arg)
		{
			MethodInfo m = Find(b.GetType(), name, hasArg && arg != null ? 1 : 0);
			if (m == null)
				return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = new object[ps.Length];
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				args[0] = arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg;
			}
			object result;
			try
			{
				result = m.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
				return true;
			}
			catch (ArgumentException e)
			{
				Debug.LogError("Failed to call function " + name + " of class " + b.GetType().Name + ": " + e.Message);
				return true;
			}
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = b as MonoBehaviour;
			if (routine != null && mb != null)
				mb.StartCoroutine(routine);
			return true;
		}
	}
}
