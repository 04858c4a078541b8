// Stand-in for the Unity engine: Physics ray casts against Box, Sphere and Capsule colliders, RaycastHit, LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_Collider;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_Collider; } }
		/// <summary>
		/// Always the collider's own transform, unlike Unity, which gives the transform of the
		/// attached Rigidbody when there is one.
		/// </summary>
		public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				RaycastHit hit;
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, maxDistance))
					hits.Add(hit);
			}
			return hits.OrderBy(h => h.distance).ToList();
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = Cast(ray, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray, maxDistance, layerMask).ToArray();
		}

		static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

		// Trigger contacts, once a frame before Update: a pair with a trigger and a Rigidbody on either side that starts
		// or stops overlapping gets OnTriggerEnter / OnTriggerExit; as in Unity, a pair lost by disabling or destroying
		// a collider gets no exit.
		internal static void Simulate()
		{
			var cols = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
				if (((Collider)o).enabled) cols.Add((Collider)o);
			var rbs = cols.ConvertAll(c => c.attachedRigidbody);
			var shapes = cols.ConvertAll(c => c.Shape());
			var now = new HashSet<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					if (!cols[i].isTrigger && !cols[j].isTrigger) continue;
					if ((rbs[i] == null && rbs[j] == null) || (rbs[i] != null && rbs[i] == rbs[j])) continue;
					if (shapes[i].Overlaps(shapes[j])) now.Add(new KeyValuePair<Collider, Collider>(cols[i], cols[j]));
				}
			var was = touching;
			touching = now;
			foreach (var p in was)
				if (!now.Contains(p) && Live(p.Key) && Live(p.Value)) Send(p, "OnTriggerExit");
			// Only enter and exit are sent: no OnTriggerStay each step, unlike Unity, which also
			// runs these contacts in fixed physics steps rather than once a frame.
			foreach (var p in now)
				if (!was.Contains(p)) Send(p, "OnTriggerEnter");
		}

		static bool Live(Collider c) { return c && c.enabled && c.gameObject.activeInHierarchy; }

		static void Send(KeyValuePair<Collider, Collider> p, string message)
		{
			Notify(p.Key, p.Value, message);
			Notify(p.Value, p.Key, message);
		}

		static void Notify(Collider to, Collider other, string message)
		{
			if (!Live(to) || !Live(other)) return;
			to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = to.attachedRigidbody;
			if (rb != null && rb.gameObject != to.gameObject && Live(to) && Live(other))
				rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}

	public struct LayerMask
	{
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		// The project's own layers (its tag manager is not here) take the user slots 8..31 in the order first asked for.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			int i = names.IndexOf(layerName);
			if (i >= 0)
				return i;
			// An unknown name is added to a free slot here, unlike Unity, which returns -1 for a
			// layer its tag manager does not define.
			if (names.Count >= 32)
				return -1;
			names.Add(layerName);
			return names.Count - 1;
		}

	}
}
