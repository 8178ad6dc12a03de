// Part of the stand-in for the Unity engine (UnityEngine.dll): Component (a part of a GameObject)
// and Behaviour (a component that can be enabled and disabled).
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken;
		internal bool started;

		public GameObject gameObject
		{
			get { return go; }
		}

		public Transform transform
		{
			get { return go.tr; }
		}

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return go.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		private bool enabledFlag = true;

		/// <summary>Only enabled behaviours get Start, Update and FixedUpdate; changing it runs
		/// OnEnable/OnDisable when the object is active.</summary>
		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
					return;
				enabledFlag = value;
				if (awoken && !destroyed && go.activeInHierarchy)
					Messages.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}
}
