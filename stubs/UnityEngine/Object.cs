// Stand-in for the Unity engine: UnityEngine.Object, base of every engine object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int instanceId = NewId();
		internal static int NewId() { return ++nextId; }
		internal bool destroyed;
		internal bool dontDestroy;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value ?? ""; } }
		public int GetInstanceID() { return instanceId; }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
			if (an && bn) return true;
			if (bn) return a.destroyed;
			if (an) return b.destroyed;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other)
		{
			if (other == null) return destroyed;
			return ReferenceEquals(this, other);
		}
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj)) return;
			if (t > 0f) PlayerLoop.DestroyLater(obj, t); else PlayerLoop.DestroyAtEndOfFrame(obj);
		}
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { PlayerLoop.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			if (!Alive(target)) return;
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// For a child object this marks its root, so that whole tree survives level loads;
			// Unity keeps only root objects this way and warns when given a child.
			if (go != null) go.transform.root.gameObject.dontDestroy = true; else target.dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in PlayerLoop.AllObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) list.Add(c);
			}
			return TypedArray(list, type);
		}
		internal static Object[] TypedArray(IEnumerable<Object> items, Type type)
		{
			Object[] list = items.ToArray();
			Array a = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Length);
			for (int i = 0; i < list.Length; i++) a.SetValue(list[i], i);
			return (Object[])a;
		}
	}
}
