// Stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isActive = true;
		Transform tr;
		string objTag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			PlayerLoop.Suspend();
			try
			{
				tr = (Transform)AddComponent(typeof(Transform));
				PlayerLoop.Register(this);
			}
			finally { PlayerLoop.Resume(); }
		}

		internal static GameObject Asset(string name)
		{
			var go = new GameObject(name);
			go.isAsset = true;
			PlayerLoop.Unregister(go);
			return go;
		}
		internal bool isAsset;

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		/// <summary>
		/// Any string is accepted and null becomes Untagged; Unity throws a UnityException when the
		/// tag is not defined in the tag manager.
		/// </summary>
		public string tag { get { return objTag; } set { objTag = value ?? "Untagged"; } }
		/// <summary>
		/// Any int is kept as it is, unlike Unity, which only accepts layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// A plain string comparison; Unity logs an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string tag) { return objTag == tag; }

		public bool activeSelf { get { return isActive; } }
		public bool activeInHierarchy { get { return !destroyed && !isAsset && isActive && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (isActive == value || destroyed) return;
			isActive = value;
			PlayerLoop.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform) && tr != null) return tr;
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			PlayerLoop.Added(c);
			return c;
		}

		internal IEnumerable<Component> Live() { return components.Where(c => !c.destroyed); }

		public T GetComponent<T>() { foreach (Component c in Live()) if (c is T r) return r; return default(T); }
		public Component GetComponent(Type type) { return Live().FirstOrDefault(type.IsInstanceOfType); }
		public T[] GetComponents<T>() { return Live().OfType<T>().ToArray(); }

		IEnumerable<Component> InChildren(bool includeInactive)
		{
			foreach (Transform t in tr.Walk())
				if (includeInactive || t.gameObject.activeInHierarchy)
					foreach (Component c in t.gameObject.Live()) yield return c;
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return InChildren(includeInactive).OfType<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(includeInactive).OfType<T>().ToArray(); }

		IEnumerable<Component> InParent()
		{
			for (Transform t = tr; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
					foreach (Component c in t.gameObject.Live()) yield return c;
		}
		public T GetComponentInParent<T>() { return InParent().OfType<T>().FirstOrDefault(); }

		public void SendMessage(string methodName) { SendMessage(methodName, Messages.NoValue, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, Messages.NoValue, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, Messages.NoValue, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, Messages.NoValue, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (Transform t in tr.Walk().ToList())
				if (t.gameObject.activeInHierarchy) any |= Messages.Send(t.gameObject, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains('/'))
			{
				bool rooted = name[0] == '/';
				string[] parts = name.TrimStart('/').Split('/');
				string rest = string.Join("/", parts, 1, parts.Length - 1);
				foreach (GameObject go in PlayerLoop.AllObjects())
				{
					if (go.name != parts[0] || (rooted && go.tr.parent != null)) continue;
					Transform t = rest.Length == 0 ? go.tr : go.tr.Find(rest);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return PlayerLoop.AllObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}
		/// <summary>
		/// An unknown tag gives an empty array here, while Unity throws a UnityException for a tag
		/// that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return PlayerLoop.AllObjects().Where(go => go.objTag == tag && go.activeInHierarchy).ToArray(); }
	}
}
