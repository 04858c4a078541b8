// Stand-in for the Unity engine: Camera, with a real projection from its Transform and the Screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

	public class Camera : Behaviour
	{
		float aspectSet = -1f;

		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				foreach (Camera c in Enabled())
					if (c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		public static Camera[] allCameras { get { return Enabled().ToArray(); } }
		public static int allCamerasCount { get { return Enabled().Count; } }

		static List<Camera> Enabled()
		{
			var list = new List<Camera>();
			foreach (Object o in FindObjectsOfType(typeof(Camera)))
			{
				Camera c = (Camera)o;
				if (c.enabled)
					list.Add(c);
			}
			return list;
		}

		public Rect pixelRect
		{
			get
			{
				float w = Screen.width, h = Screen.height;
				float x0 = Mathf.Clamp01(rect.xMin), y0 = Mathf.Clamp01(rect.yMin), x1 = Mathf.Clamp01(rect.xMax), y1 = Mathf.Clamp01(rect.yMax);
				return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
			}
			set
			{
				float w = Screen.width, h = Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public float aspect
		{
			get
			{
				if (aspectSet > 0f)
					return aspectSet;
				Rect pr = pixelRect;
				return pr.height > 0f ? pr.width / pr.height : 1f;
			}
			set { aspectSet = value; }
		}

		Vector3 ToLocal(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
		Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }
		float HalfHeightAt(float z) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * z; }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = ToLocal(position);
			float hh = HalfHeightAt(l.z);
			if (hh == 0f)
				return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(0.5f + 0.5f * l.x / (hh * aspect), 0.5f + 0.5f * l.y / hh, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeightAt(position.z);
			return ToWorld(new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z));
		}

		Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.width == 0f ? 0f : (position.x - pr.x) / pr.width, pr.height == 0f ? 0f : (position.y - pr.y) / pr.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, dir);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		/// <summary>
		/// Empty in this stub: nothing is drawn and targetTexture is never written, unlike Unity,
		/// which renders the camera at once.
		/// </summary>
		public void Render() { }
	}
}
