// Part of the stand-in for the Unity engine (UnityEngine.dll): Transform, the place of a GameObject
// in the hierarchy (parent and children) with its local position, scale and rotation angles.
// Rotation and scale are kept as values only: Translate ignores them.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Transform : Component
	{
		internal Transform parentTr;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 eulerAngles;

		internal Transform()
		{
		}

		/// <summary>Setting it moves the object in the hierarchy (OnEnable/OnDisable run when that
		/// changes whether it is active).</summary>
		public Transform parent
		{
			get { return parentTr; }
			set { Engine.ChangeActivation(go, delegate { SetParentRaw(value); }); }
		}

		internal void SetParentRaw(Transform value)
		{
			if (parentTr != null)
				parentTr.children.Remove(this);
			parentTr = value;
			if (value != null)
				value.children.Add(this);
		}

		/// <summary>Finds a child by name (inactive ones too); "a/b" goes down a path.</summary>
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.go.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		public void Rotate(Vector3 eulers)
		{
			eulerAngles = new Vector3(Mathf.Repeat(eulerAngles.x + eulers.x, 360f), Mathf.Repeat(eulerAngles.y + eulers.y, 360f), Mathf.Repeat(eulerAngles.z + eulers.z, 360f));
		}

		public void Translate(Vector3 translation)
		{
			localPosition += translation;
		}
	}
}
