// Part of the stand-in for the Unity engine (UnityEngine.dll): what Unity's serializer does for the
// game: serialized fields (public or [SerializeField]) get "" and empty lists when a component is
// added, and Instantiate copies a hierarchy with those fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		// Public or [SerializeField] instance fields of a type Unity can serialize, declared below
		// the engine's base classes.
		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list))
				return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						continue;
					if (IsSerializable(f.FieldType))
						list.Add(f);
				}
			}
			fieldCache[type] = list;
			return list;
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(t.GetGenericArguments()[0]);
			return !t.IsGenericType && !t.IsInterface && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		/// <summary>A new component's serialized strings become "" and lists/arrays empty.</summary>
		internal static void SetSerializedDefaults(Component c)
		{
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				if (f.GetValue(c) != null)
					continue;
				object v = EmptyValue(f.FieldType);
				if (v != null)
					f.SetValue(c, v);
			}
		}

		/// <summary>
		/// A [Serializable] class type gets null here, so such a field stays null both on a new
		/// component and in a copy; Unity's serializer has no null for these classes and gives the
		/// field a new instance.
		/// </summary>
		static object EmptyValue(Type t)
		{
			if (t == typeof(string))
				return "";
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(t);
			return null;
		}

		internal static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
			{
				// An asset (clip, text): a plain copy.
				Object copy = (Object)MemberwiseCopy(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go ?? comp.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CopyObject(source, null, map);
			root.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in new List<KeyValuePair<Object, Object>>(map))
				if (kv.Key is Component)
					CopyFields(kv.Key, kv.Value, map);
			Engine.AddCopy(root);
			return go != null ? root : map[comp];
		}

		static object MemberwiseCopy(object o)
		{
			return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
		}

		// The object and its children with new, blank components; map gets old -> new.
		static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.inScene = true;
			copy.activeSelfFlag = source.activeSelfFlag;
			copy.tr.SetParentRaw(parent);
			map[source] = copy;
			map[source.tr] = copy.tr;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = copy;
				copy.components.Add(n);
				if (c is Behaviour)
					((Behaviour)n).enabled = ((Behaviour)c).enabled;
				map[c] = n;
			}
			foreach (Transform child in source.tr.children)
				CopyObject(child.go, copy.tr, map);
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
		}

		static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
		{
			if (value == null)
				return EmptyValue(type);
			if (value is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
				return value;
			if (type.IsArray)
			{
				Array src = (Array)value;
				Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
					dst.SetValue(CopyValue(src.GetValue(i), type.GetElementType(), map), i);
				return dst;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				IList dst = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					dst.Add(CopyValue(item, element, map));
				return dst;
			}
			// A [Serializable] class: a new instance of the same class with its serialized fields.
			object copy;
			try
			{
				copy = Activator.CreateInstance(value.GetType(), true);
			}
			catch (MissingMethodException)
			{
				copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
			}
			// Nested classes are copied to any depth here, while Unity's serializer stops at a
			// depth of ten.
			CopyFields(value, copy, map);
			return copy;
		}
	}
}
