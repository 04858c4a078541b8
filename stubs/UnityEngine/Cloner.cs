// Stand-in for the Unity engine: Instantiate's copy of objects and hierarchies (serialized fields, inner references remapped).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject root = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<Object, Object>();
			if (root == null)
			{
				Object copy = New(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			PlayerLoop.Suspend();
			try
			{
				GameObject clone = CloneTree(root.transform, null, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
				clone.name = root.name + "(Clone)";
				if (position.HasValue) clone.transform.position = position.Value;
				if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			}
			finally { PlayerLoop.Resume(); }
			return map[original];
		}

		static GameObject CloneTree(Transform src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject s = src.gameObject;
			var g = new GameObject(s.name) { tag = s.tag, layer = s.layer };
			g.isActive = s.isActive;
			map[s] = g;
			map[src] = g.transform;
			if (parent != null) g.transform.SetParent(parent, false);
			g.transform.localPosition = src.localPosition;
			g.transform.localRotation = src.localRotation;
			g.transform.localScale = src.localScale;
			foreach (Component c in s.Live().ToArray())
			{
				if (c is Transform) continue;
				var copy = (Component)New(c.GetType());
				copy.go = g;
				if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
				g.components.Add(copy);
				map[c] = copy;
				PlayerLoop.Added(copy);
			}
			foreach (Transform child in src.children.ToArray()) CloneTree(child, g.transform, map);
			return g;
		}

		static Object New(Type t)
		{
			Object o;
			try { o = (Object)Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(t); o.instanceId = Object.NewId(); o.name = ""; }
			return o;
		}

		static bool Marked(Type t) { return (t.Attributes & TypeAttributes.Serializable) != 0; }
		static bool Engine(Type t) { return t.Assembly == typeof(Object).Assembly; }

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
				bool engine = Engine(t);
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) continue;
					if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serialized(f.FieldType, 0))) continue;
					f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, engine, depth));
				}
			}
		}

		static bool Serialized(Type t, int depth)
		{
			if (depth > 2) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// Nested arrays and lists pass this test, so a field such as List<List<int>> is copied
			// here, unlike Unity, whose serializer skips collections of collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0], depth + 1);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType || t.IsAbstract || t.IsInterface) return false;
			if (t.IsValueType && Engine(t)) return true;
			return Marked(t) && (t.IsValueType || t.IsClass) && t != typeof(object);
		}

		static object Copy(object v, Type declared, Dictionary<Object, Object> map, bool engine, int depth)
		{
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			if (v == null)
			{
				if (engine || depth >= 7 || !declared.IsClass || declared == typeof(string) || declared.IsArray || typeof(Object).IsAssignableFrom(declared) || declared.IsGenericType) return null;
				try { return Activator.CreateInstance(declared, true); } catch (MissingMethodException) { return null; }
			}
			if (v is Array a && a.Rank == 1)
			{
				Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), na.GetType().GetElementType(), map, engine, depth + 1), i);
				return na;
			}
			Type vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = vt.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(vt);
				foreach (object e in (IList)v) nl.Add(Copy(e, et, map, engine, depth + 1));
				return nl;
			}
			if (engine || vt.IsPrimitive || vt.IsEnum || v is string || depth >= 7 || !Marked(vt) || !vt.IsClass) return v;
			object copy;
			try { copy = Activator.CreateInstance(vt, true); } catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(vt); }
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}
}
