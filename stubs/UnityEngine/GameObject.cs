// Part of the stand-in for the Unity engine (UnityEngine.dll): GameObject with its components,
// activation (OnEnable/OnDisable through the hierarchy), SendMessage and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform tr;
		internal bool activeSelfFlag = true;
		internal bool inScene;
		internal bool dontDestroyOnLoad;

		public GameObject(string name) : this(name, true)
		{
		}

		// inScene false makes a template (a loaded prefab): it gets no messages until copied.
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			this.inScene = inScene;
			if (inScene)
				Engine.AddObject(this);
		}

		public Transform transform
		{
			get { return tr; }
		}

		// Active itself and through all its parents, ignoring whether it is in the world.
		internal bool ActiveChain
		{
			get { return activeSelfFlag && (tr.parentTr == null || tr.parentTr.go.ActiveChain); }
		}

		public bool activeInHierarchy
		{
			get { return !destroyed && RootObject.inScene && ActiveChain; }
		}

		internal GameObject RootObject
		{
			get { return tr.parentTr == null ? this : tr.parentTr.go.RootObject; }
		}

		/// <summary>Deprecated Unity API: reads activeInHierarchy, sets like SetActive.</summary>
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			Engine.ChangeActivation(this, delegate { activeSelfFlag = value; });
		}

		/// <summary>Deprecated Unity API: sets the active flag of the object and all its children.</summary>
		public void SetActiveRecursively(bool state)
		{
			Engine.ChangeActivation(this, delegate
			{
				foreach (GameObject g in Hierarchy())
					g.activeSelfFlag = state;
			});
		}

		// This object and all its descendants, parents first.
		internal List<GameObject> Hierarchy()
		{
			List<GameObject> list = new List<GameObject>();
			CollectHierarchy(list);
			return list;
		}

		void CollectHierarchy(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform child in tr.children)
				child.go.CollectHierarchy(list);
		}

		public T AddComponent<T>() where T : Component
		{
			Type componentType = typeof(T);
			if (componentType == typeof(Transform))
				throw new ArgumentException("A GameObject already has a Transform.");
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			Cloner.SetSerializedDefaults(c);
			if (inScene)
				Engine.AddComponent(c);
			return (T)c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (!c.destroyed && c is T)
					return (T)(object)c;
			return default(T);
		}

		/// <summary>Finds a component by its simple class name.</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.destroyed && c.GetType().Name == type)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T)
					list.Add((T)(object)c);
			return list.ToArray();
		}

		/// <summary>Depth first, on active objects only (this one included).</summary>
		public T GetComponentInChildren<T>()
		{
			foreach (GameObject g in Hierarchy())
			{
				if (!g.ActiveChain)
					continue;
				T found = g.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		/// <summary>Components of type T on this object and its children, active objects only.</summary>
		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			foreach (GameObject g in Hierarchy())
			{
				if (!g.ActiveChain)
					continue;
				foreach (Component c in g.components)
					if (!c.destroyed && c is T)
						list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		/// <summary>Calls the method on every MonoBehaviour of this object (private ones and base-class
		/// ones included; disabled or inactive ones too). A receiver with no parameter ignores the
		/// value; an IEnumerator result is started as a coroutine.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && Messages.Send(mb, methodName, true, value))
					received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		/// <summary>The first active object in the world with this name, or null.</summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject g in Engine.objects)
				if (g.activeInHierarchy && g.name == name)
					return g;
			return null;
		}
	}
}
