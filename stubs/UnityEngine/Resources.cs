// Stand-in for the Unity engine: Resources (text assets from the Resources folder beside the program, placeholders otherwise) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly string[] textExtensions = { ".xml", ".txt", ".json", ".bytes" };
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string key = path + "|" + type.FullName;
			if (loaded.TryGetValue(key, out Object cached) && Object.Alive(cached)) return cached;
			foreach (var pair in loaded)
			{
				if (!pair.Key.StartsWith(path + "|", StringComparison.Ordinal) || !Object.Alive(pair.Value)) continue;
				if (type.IsInstanceOfType(pair.Value)) return pair.Value;
				if (pair.Value is GameObject g && g.GetComponent(type) is Component c) return c;
			}
			Object asset = null;
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = textExtensions.Select(e => Locate(path + e)).FirstOrDefault(f => f != null);
				if (file != null) asset = new TextAsset { name = Path.GetFileName(path), data = File.ReadAllBytes(file) };
			}
			// A missing non-text asset yields a placeholder here, unlike Unity, which returns null
			// when nothing is found at the path.
			if (asset == null && type != typeof(Object) && type != typeof(TextAsset)) asset = Placeholder(Path.GetFileName(path), type);
			if (asset != null) loaded[key] = asset;
			return asset;
		}

		static string Locate(string relative)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] parts = relative.Split('/');
			for (int i = 0; i < parts.Length && dir != null; i++)
			{
				string exact = Path.Combine(dir, parts[i]);
				bool last = i == parts.Length - 1;
				if (last ? File.Exists(exact) : Directory.Exists(exact)) { dir = exact; continue; }
				if (!Directory.Exists(dir)) return null;
				IEnumerable<string> entries = last ? Directory.EnumerateFiles(dir) : Directory.EnumerateDirectories(dir);
				dir = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
			}
			return dir;
		}

		static Object Placeholder(string name, Type type)
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = GameObject.Asset(name);
				return type == typeof(GameObject) ? go : type.IsAbstract ? null : type == typeof(Transform) ? go.transform : go.AddComponent(type);
			}
			if (!typeof(Object).IsAssignableFrom(type)) return null;
			if (type.IsAbstract) type = type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t) && t.GetConstructors().Length > 0);
			if (type == null) return null;
			ConstructorInfo ctor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault();
			if (ctor == null) return null;
			try
			{
				var o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
				o.name = name;
				return o;
			}
			catch (TargetInvocationException) { return null; }
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var pair in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).ToList()) loaded.Remove(pair.Key);
		}
		/// <summary>
		/// Frees nothing and returns an operation that is already finished, whereas Unity unloads
		/// unreferenced assets in the background.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in PlayerLoop.AllObjects().Concat(loaded.Values.OfType<GameObject>()).Concat(loaded.Values.OfType<Component>().Select(c => c.gameObject)).Distinct())
			{
				if (type.IsInstanceOfType(go)) list.Add(go);
				list.AddRange(go.Live().Where(type.IsInstanceOfType));
			}
			list.AddRange(loaded.Values.Where(o => !(o is GameObject) && !(o is Component) && type.IsInstanceOfType(o) && Object.Alive(o)));
			return Object.TypedArray(list.Distinct(), type);
		}

		internal static void Reset() { loaded.Clear(); }
	}
}
