// Part of the stand-in for the Unity engine (UnityEngine.dll): Resources, which loads assets from
// files under Engine.ResourcesPath (AudioClip from .wav, GameObject prefab from .prefab, TextAsset
// from .txt/.tsv), and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// A loaded asset is kept, so loading a path again gives the same object.
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		/// <summary>The asset at path (relative to Resources, no extension) of that type, or null.
		/// Names are matched ignoring case.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Engine.ResourcesPath, Path.GetDirectoryName(path) ?? "");
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir))
				return null;
			foreach (string f in Directory.GetFiles(dir))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase) && Fits(f, systemTypeInstance))
					return LoadFile(f);
			}
			return null;
		}

		/// <summary>Every asset in the folder and its subfolders.</summary>
		public static Object[] LoadAll(string path)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(Engine.ResourcesPath, path);
			if (Directory.Exists(dir))
			{
				List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				foreach (string f in files)
				{
					Object o = Fits(f, typeof(Object)) ? LoadFile(f) : null;
					if (o != null)
						list.Add(o);
				}
			}
			return list.ToArray();
		}

		static Type AssetType(string file)
		{
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".wav": return typeof(AudioClip);
				case ".prefab": return typeof(GameObject);
				case ".txt":
				case ".tsv": return typeof(TextAsset);
				default: return null;
			}
		}

		static bool Fits(string file, Type type)
		{
			Type t = AssetType(file);
			return t != null && (type == null || type.IsAssignableFrom(t));
		}

		static Object LoadFile(string file)
		{
			Object o;
			if (cache.TryGetValue(file, out o))
				return o;
			string name = Path.GetFileNameWithoutExtension(file);
			Type t = AssetType(file);
			if (t == typeof(AudioClip))
				o = new AudioClip(name, AudioClip.ReadWavLength(file));
			else if (t == typeof(GameObject))
				o = new GameObject(name, false);
			else
				o = new TextAsset(name, File.ReadAllText(file));
			cache[file] = o;
			return o;
		}

		internal static void ClearCache()
		{
			cache.Clear();
		}
	}

	/// <summary>A text file from Resources (.txt or .tsv).</summary>
	public class TextAsset : Object
	{
		readonly string content;

		internal TextAsset(string name, string text)
		{
			this.name = name;
			content = text;
		}

		public string text
		{
			get { return content; }
		}
	}
}
