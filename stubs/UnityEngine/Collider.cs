// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, CapsuleCollider, Rigidbody, Collision.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal Rigidbody attachedRigidbody { get { return go == null ? null : go.GetComponentInParent<Rigidbody>(); } }

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal virtual Shape Shape() { return new Shape { p0 = transform.position, p1 = transform.position }; }

		internal virtual bool Cast(Ray ray, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			return false;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector3 n;
			if (go == null || !enabled || !go.activeInHierarchy || !Cast(ray, out t, out n) || t > maxDistance)
				return false;
			hitInfo.m_Collider = this;
			hitInfo.distance = t;
			hitInfo.point = ray.GetPoint(t);
			hitInfo.normal = n;
			return true;
		}

		internal static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }

		internal static bool SphereCast(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
		{
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r, h = b * b - cc;
			t = -b - (float)Math.Sqrt(Math.Max(h, 0f));
			return cc > 0f && h >= 0f && t >= 0f;
		}

		internal static Bounds BoxBounds(Transform tr, Vector3 center, Vector3 size)
		{
			Bounds b = new Bounds(tr.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(tr.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return BoxBounds(transform, center, size); } }

		internal override Shape Shape()
		{
			Transform tr = transform;
			Vector3 s = tr.lossyScale;
			return new Shape { box = true, c = tr.TransformPoint(center), rot = tr.rotation, half = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f };
		}

		internal override bool Cast(Ray ray, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			Transform tr = transform;
			Vector3 s = tr.lossyScale;
			if (s.x == 0f || s.y == 0f || s.z == 0f)
				return false;
			Quaternion inv = Quaternion.Inverse(tr.rotation);
			Vector3 inv_s = new Vector3(1f / s.x, 1f / s.y, 1f / s.z);
			Vector3 o = Vector3.Scale(inv * (ray.origin - tr.position), inv_s) - center, d = Vector3.Scale(inv * ray.direction, inv_s);
			Vector3 half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1E-12f)
				{
					if (o[i] < -half[i] || o[i] > half[i])
						return false;
					continue;
				}
				float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax)
					return false;
			}
			if (axis < 0 || tmin < 0f)
				return false;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			t = tmin;
			normal = (tr.rotation * Vector3.Scale(n, inv_s)).normalized;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		float WorldRadius { get { Vector3 s = transform.lossyScale; return Math.Abs(radius) * MaxAbs(MaxAbs(s.x, s.y), s.z); } }

		public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f); } }

		internal override Shape Shape() { Vector3 c = transform.TransformPoint(center); return new Shape { p0 = c, p1 = c, r = WorldRadius }; }

		internal override bool Cast(Ray ray, out float t, out Vector3 normal)
		{
			Vector3 c = transform.TransformPoint(center);
			normal = Vector3.zero;
			if (!SphereCast(ray.origin, ray.direction, c, WorldRadius, out t))
				return false;
			normal = (ray.GetPoint(t) - c).normalized;
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		void Segment(out Vector3 p0, out Vector3 p1, out float r)
		{
			Transform tr = transform;
			Vector3 s = tr.lossyScale, ax = Vector3.zero;
			ax[direction] = 1f;
			float sa = Math.Abs(s[direction]), sr = MaxAbs(s[(direction + 1) % 3], s[(direction + 2) % 3]);
			r = Math.Abs(radius) * sr;
			float half = Math.Max(Math.Abs(height) * sa * 0.5f - r, 0f);
			Vector3 c = tr.TransformPoint(center), a = tr.rotation * ax;
			p0 = c - a * half;
			p1 = c + a * half;
		}

		internal override Shape Shape()
		{
			Shape sh = new Shape();
			Segment(out sh.p0, out sh.p1, out sh.r);
			return sh;
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 p0, p1;
				float r;
				Segment(out p0, out p1, out r);
				Bounds b = new Bounds(p0, new Vector3(r, r, r) * 2f);
				b.Encapsulate(new Bounds(p1, new Vector3(r, r, r) * 2f));
				return b;
			}
		}

		internal override bool Cast(Ray ray, out float t, out Vector3 normal)
		{
			Vector3 p0, p1, o = ray.origin, d = ray.direction;
			float r;
			Segment(out p0, out p1, out r);
			t = float.PositiveInfinity;
			normal = Vector3.zero;
			Vector3 ba = p1 - p0, oc = o - p0;
			float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoc = Vector3.Dot(ba, oc);
			float y0 = baba > 0f ? Mathf.Clamp01(baoc / baba) : 0f;
			if ((oc - ba * y0).sqrMagnitude <= r * r)
				return false;
			float a = baba - bard * bard, b = baba * Vector3.Dot(oc, d) - baoc * bard, c = baba * Vector3.Dot(oc, oc) - baoc * baoc - r * r * baba;
			float h = b * b - a * c;
			if (baba > 0f && a > 1E-12f && h >= 0f)
			{
				float tc = (-b - (float)Math.Sqrt(h)) / a, y = baoc + tc * bard;
				if (tc >= 0f && y > 0f && y < baba)
				{
					t = tc;
					normal = (oc + d * tc - ba * (y / baba)) / r;
				}
			}
			float ts;
			if (SphereCast(o, d, p0, r, out ts) && ts < t) { t = ts; normal = (o + d * ts - p0).normalized; }
			if (SphereCast(o, d, p1, r, out ts) && ts < t) { t = ts; normal = (o + d * ts - p1).normalized; }
			return !float.IsPositiveInfinity(t);
		}
	}

	// A collider's world shape for the trigger tests: a swept sphere (p0..p1, r) or an oriented box.
	internal struct Shape
	{
		public bool box;
		public Vector3 p0, p1, c, half;
		public float r;
		public Quaternion rot;

		Vector3 Mid { get { return box ? c : (p0 + p1) * 0.5f; } }
		float Reach { get { return box ? half.magnitude : (p1 - p0).magnitude * 0.5f + r; } }

		public bool Overlaps(Shape o)
		{
			if ((Mid - o.Mid).magnitude > Reach + o.Reach) return false;
			if (!box && !o.box) return SegSeg(p0, p1, o.p0, o.p1) <= r + o.r;
			if (box && o.box) return BoxBox(o);
			return box ? o.SegBox(this) <= o.r : SegBox(o) <= r;
		}

		float PointBox(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rot) * (p - c);
			return new Vector3(Math.Max(Math.Abs(l.x) - half.x, 0f), Math.Max(Math.Abs(l.y) - half.y, 0f), Math.Max(Math.Abs(l.z) - half.z, 0f)).magnitude;
		}

		float SegBox(Shape b)
		{
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40 && (p1 - p0).sqrMagnitude > 0f; i++)
			{
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (b.PointBox(Vector3.Lerp(p0, p1, m1)) <= b.PointBox(Vector3.Lerp(p0, p1, m2))) hi = m2; else lo = m1;
			}
			return b.PointBox(Vector3.Lerp(p0, p1, (lo + hi) * 0.5f));
		}

		static float SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
			const float eps = 1E-12f;
			if (a <= eps && e <= eps) return r.magnitude;
			if (a <= eps) { s = 0f; t = Mathf.Clamp01(f / e); }
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= eps) { t = 0f; s = Mathf.Clamp01(-c / a); }
				else
				{
					float b = Vector3.Dot(d1, d2), den = a * e - b * b;
					s = den != 0f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
				}
			}
			return (p1 + d1 * s - (p2 + d2 * t)).magnitude;
		}

		bool BoxBox(Shape o)
		{
			Vector3[] a = { rot * Vector3.right, rot * Vector3.up, rot * Vector3.forward };
			Vector3[] b = { o.rot * Vector3.right, o.rot * Vector3.up, o.rot * Vector3.forward };
			var axes = new System.Collections.Generic.List<Vector3>(a);
			axes.AddRange(b);
			foreach (Vector3 x in a)
				foreach (Vector3 y in b)
				{
					Vector3 cr = Vector3.Cross(x, y);
					if (cr.sqrMagnitude > 1E-10f) axes.Add(cr);
				}
			Vector3 d = o.c - c;
			foreach (Vector3 l in axes)
			{
				float ra = half.x * Math.Abs(Vector3.Dot(a[0], l)) + half.y * Math.Abs(Vector3.Dot(a[1], l)) + half.z * Math.Abs(Vector3.Dot(a[2], l));
				float rb = o.half.x * Math.Abs(Vector3.Dot(b[0], l)) + o.half.y * Math.Abs(Vector3.Dot(b[1], l)) + o.half.z * Math.Abs(Vector3.Dot(b[2], l));
				if (Math.Abs(Vector3.Dot(d, l)) > ra + rb) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Holds only freezeRotation and simulates nothing, unlike Unity's Rigidbody, which moves the
	/// object under gravity, forces and velocity.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	/// <summary>
	/// Empty here, unlike Unity's Collision, which carries the other collider, the contact points
	/// and the relative velocity.
	/// </summary>
	public class Collision { }
}
