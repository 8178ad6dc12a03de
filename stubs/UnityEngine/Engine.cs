// Part of the stand-in for the Unity engine (UnityEngine.dll): the host side that drives the frame
// loop (Engine), plus Application, Time, Screen and Debug.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>Runs the engine's frames for a host (tests, examples) in place of the Unity player.</summary>
	public static class Engine
	{
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string PlayerPrefsPath = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		static readonly List<Invocation> invokes = new List<Invocation>();

		internal static int frameCount;
		internal static double time;
		internal static double levelTime;

		class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public double due;
		}

		/// <summary>Registers the code that builds a scene; Application.LoadLevel(name) runs it.</summary>
		public static void RegisterLevel(string name, Action build)
		{
			levels[name] = build;
		}

		/// <summary>One frame: advances Time, runs Start for new behaviours, FixedUpdate, Update, due
		/// Invoke calls, coroutines, then the destroys that are due.</summary>
		public static void Step(float deltaTime = 0.02f)
		{
			// Destroy calls made between frames (by the host) take effect before the frame.
			RunDestroys();
			frameCount++;
			time += deltaTime;
			levelTime += deltaTime;
			Time.deltaTime = deltaTime;

			RunStarts();
			foreach (Behaviour b in behaviours.ToArray())
				if (Updates(b))
					Messages.Call(b, "FixedUpdate");
			foreach (Behaviour b in behaviours.ToArray())
				if (Updates(b))
					Messages.Call(b, "Update");
			RunInvokes();
			Coroutines.Tick();
			RunDestroys();
			behaviours.RemoveAll(delegate (Behaviour b) { return b.destroyed; });
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Step();
		}

		/// <summary>Steps frames until done() is true (checked before each frame); false if it is
		/// still false after maxFrames.</summary>
		public static bool RunUntil(Func<bool> done, int maxFrames = 100000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
					return true;
				Step();
			}
			return done();
		}

		/// <summary>Destroys every object at once (OnDisable/OnDestroy run), drops pending work and
		/// loaded resources, and resets Time, Random, Screen and the loaded level name. Registered
		/// levels stay.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
				if (g.tr.parentTr == null)
					DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			destroys.Clear();
			invokes.Clear();
			Coroutines.Clear();
			Resources.ClearCache();
			frameCount = 0;
			time = 0;
			levelTime = 0;
			Time.deltaTime = 0;
			Random.seed = 0;
			Screen.width = Screen.DefaultWidth;
			Screen.height = Screen.DefaultHeight;
			Application.loadedLevelName = "";
		}

		internal static void LoadLevel(string name)
		{
			Action build;
			if (!levels.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			foreach (GameObject g in objects.ToArray())
				if (g.tr.parentTr == null && !g.dontDestroyOnLoad)
					DestroyNow(g);
			Application.loadedLevelName = name;
			levelTime = 0;
			build();
		}

		static bool Updates(Behaviour b)
		{
			return !b.destroyed && b.started && b.enabled && b.go.activeInHierarchy;
		}

		// Behaviours made during this pass (say, by another Start) start on the next frame.
		static void RunStarts()
		{
			foreach (Behaviour b in behaviours.ToArray())
			{
				if (b.started || b.destroyed || !b.awoken || !b.enabled || !b.go.activeInHierarchy)
					continue;
				b.started = true;
				Messages.Call(b, "Start");
			}
		}

		internal static void AddObject(GameObject g)
		{
			objects.Add(g);
		}

		// A component added to an object in the world: Awake and OnEnable run now if it is active.
		internal static void AddComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null)
				return;
			behaviours.Add(b);
			if (c.go.activeInHierarchy)
				Activate(b);
		}

		static void Activate(Behaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Messages.Call(b, "Awake");
			}
			if (b.enabled && !b.destroyed && b.go.activeInHierarchy)
				Messages.Call(b, "OnEnable");
		}

		static void Deactivate(Behaviour b)
		{
			if (b.awoken && b.enabled)
				Messages.Call(b, "OnDisable");
			if (b is MonoBehaviour)
				Coroutines.StopAll((MonoBehaviour)b);
		}

		// Runs change (which sets active flags or a parent) and then OnEnable/OnDisable (and a first
		// Awake) for every object under root whose activeInHierarchy it changed.
		internal static void ChangeActivation(GameObject root, Action change)
		{
			List<GameObject> before = root.Hierarchy();
			List<bool> wasActive = before.ConvertAll(delegate (GameObject g) { return g.activeInHierarchy; });
			change();
			for (int i = 0; i < before.Count; i++)
			{
				GameObject g = before[i];
				bool now = g.activeInHierarchy;
				if (now == wasActive[i])
					continue;
				foreach (Component c in g.components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b == null || b.destroyed)
						continue;
					if (now)
						Activate(b);
					else
						Deactivate(b);
				}
			}
		}

		// Awake/OnEnable for a new copy made by Instantiate.
		internal static void AddCopy(GameObject root)
		{
			foreach (GameObject g in root.Hierarchy())
			{
				AddObject(g);
				foreach (Component c in g.components)
					if (c is Behaviour)
						behaviours.Add((Behaviour)c);
			}
			foreach (GameObject g in root.Hierarchy())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is Behaviour && !c.destroyed)
							Activate((Behaviour)c);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroys.Add(new KeyValuePair<Object, double>(obj, time + delay));
		}

		static void RunDestroys()
		{
			List<KeyValuePair<Object, double>> due = destroys.FindAll(delegate (KeyValuePair<Object, double> d) { return d.Value <= time + 1e-6; });
			destroys.RemoveAll(delegate (KeyValuePair<Object, double> d) { return d.Value <= time + 1e-6; });
			foreach (KeyValuePair<Object, double> d in due)
			{
				if (d.Key.destroyed)
					continue;
				if (d.Key is GameObject)
					DestroyNow((GameObject)d.Key);
				else if (d.Key is Component)
					DestroyComponentNow((Component)d.Key);
				else
					d.Key.destroyed = true;
			}
		}

		static void DestroyNow(GameObject root)
		{
			if (root.destroyed)
				return;
			List<GameObject> all = root.Hierarchy();
			foreach (GameObject g in all)
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is Behaviour && !c.destroyed)
							Deactivate((Behaviour)c);
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray())
					EndComponent(c);
			foreach (GameObject g in all)
			{
				g.destroyed = true;
				objects.Remove(g);
			}
			if (root.tr.parentTr != null)
				root.tr.SetParentRaw(null);
		}

		static void DestroyComponentNow(Component c)
		{
			if (c is Transform)
			{
				Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
				return;
			}
			if (c is Behaviour && c.go.activeInHierarchy)
				Deactivate((Behaviour)c);
			EndComponent(c);
			c.go.components.Remove(c);
		}

		static void EndComponent(Component c)
		{
			if (c.destroyed)
				return;
			Behaviour b = c as Behaviour;
			if (b != null)
			{
				if (b is MonoBehaviour)
					Coroutines.StopAll((MonoBehaviour)b);
				if (b.awoken)
					Messages.Call(b, "OnDestroy");
				invokes.RemoveAll(delegate (Invocation inv) { return inv.target == (object)b; });
			}
			c.destroyed = true;
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay)
		{
			invokes.Add(new Invocation { target = target, method = method, due = time + delay });
		}

		static void RunInvokes()
		{
			List<Invocation> due = invokes.FindAll(delegate (Invocation inv) { return inv.due <= time + 1e-6; });
			due.Sort(delegate (Invocation a, Invocation b) { return a.due.CompareTo(b.due); });
			foreach (Invocation inv in due)
			{
				invokes.Remove(inv);
				if (!inv.target.destroyed)
					Messages.Call(inv.target, inv.method);
			}
		}
	}

	public static class Application
	{
		/// <summary>The name of the level last loaded by LoadLevel ("" before any).</summary>
		public static string loadedLevelName { get; internal set; } = "";

		/// <summary>Destroys every object of the running level (not those kept by DontDestroyOnLoad),
		/// then builds the level registered with Engine.RegisterLevel under that name.</summary>
		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}
	}

	public static class Time
	{
		/// <summary>Seconds the last frame took.</summary>
		public static float deltaTime { get; internal set; }

		public static float time
		{
			get { return (float)Engine.time; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)Engine.levelTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)Engine.time; }
		}
	}

	public static class Screen
	{
		internal const int DefaultWidth = 1024;
		internal const int DefaultHeight = 768;

		public static int width { get; internal set; } = DefaultWidth;
		public static int height { get; internal set; } = DefaultHeight;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	/// <summary>Writes to the console.</summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}
}
