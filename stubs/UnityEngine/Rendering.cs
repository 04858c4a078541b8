// Stand-in for the Unity engine: renderers, materials, shaders, textures and meshes; they keep their state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		[NonSerialized] bool[] instanced = new bool[0];

		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { if (shared.Length == 0) sharedMaterials = new Material[] { value }; else { Sync(); shared[0] = value; instanced[0] = false; } }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = new bool[shared.Length]; }
		}
		public Material material
		{
			get
			{
				if (shared.Length == 0)
					sharedMaterials = new Material[] { new Material((Shader)null) };
				return Instance(0);
			}
			set { sharedMaterial = value; instanced[0] = true; }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < shared.Length; i++)
					Instance(i);
				return (Material[])shared.Clone();
			}
			set { sharedMaterials = value; for (int i = 0; i < instanced.Length; i++) instanced[i] = true; }
		}

		void Sync()
		{
			if (instanced.Length != shared.Length)
				Array.Resize(ref instanced, shared.Length);
		}

		Material Instance(int i)
		{
			Sync();
			if (!instanced[i] && shared[i] != null)
			{
				shared[i] = new Material(shared[i]);
				shared[i].name += " (Instance)";
			}
			instanced[i] = true;
			return shared[i];
		}

		public Bounds bounds
		{
			get
			{
				MeshFilter mf = go == null ? null : go.GetComponent<MeshFilter>();
				Mesh mesh = mf != null ? mf.sharedMesh : (this is SkinnedMeshRenderer ? ((SkinnedMeshRenderer)this).sharedMesh : null);
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds lb = mesh.bounds;
				return Collider.BoxBounds(transform, lb.center, lb.size);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class LineRenderer : Renderer
	{
		internal readonly List<Vector3> positions = new List<Vector3>();

		public void SetVertexCount(int count)
		{
			while (positions.Count > count) positions.RemoveAt(positions.Count - 1);
			while (positions.Count < count) positions.Add(Vector3.zero);
		}
		public void SetPosition(int index, Vector3 position)
		{
			if (index >= 0 && index < positions.Count)
				positions[index] = position;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class MeshFilter : Component
	{
		[NonSerialized] Mesh meshInstance;

		public Mesh sharedMesh;
		public Mesh mesh
		{
			get
			{
				if (meshInstance == null || meshInstance != sharedMesh)
				{
					// The copy keeps the shared mesh's name, whereas Unity's instanced mesh gets
					// an " Instance" suffix.
					meshInstance = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
					sharedMesh = meshInstance;
				}
				return meshInstance;
			}
			set { meshInstance = value; sharedMesh = value; }
		}
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Bounds bounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
		}
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (int[] s in subMeshes) all.AddRange(s);
				return all.ToArray();
			}
			// Indices are not checked against the vertex count, whereas Unity rejects triangles
			// that reference vertices out of bounds and keeps the old ones.
			set { subMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; }
		}
		public int subMeshCount
		{
			get { return subMeshes.Count; }
			set
			{
				while (subMeshes.Count > Math.Max(value, 1)) subMeshes.RemoveAt(subMeshes.Count - 1);
				while (subMeshes.Count < value) subMeshes.Add(new int[0]);
			}
		}
		public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name;
			m.verts = (Vector3[])verts.Clone();
			m.subMeshes = subMeshes.ConvertAll(s => (int[])s.Clone());
			m.normals = (Vector3[])normals.Clone();
			m.uv = (Vector2[])uv.Clone();
			m.colors = (Color[])colors.Clone();
			m.bounds = bounds;
			return m;
		}
	}

	public class Shader : Object
	{
		public int renderQueue = 2000;

		/// <summary>
		/// Every name gives a new shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static void WarmupAllShaders() { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		int queue = -1;

		public Shader shader;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			queue = source.queue;
			foreach (var kv in source.props) props[kv.Key] = kv.Value;
		}

		public int renderQueue
		{
			get { return queue >= 0 ? queue : (shader != null ? shader.renderQueue : 2000); }
			set { queue = value; }
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// "_Color" and "_MainTex" count as present for any shader, even a null one, whereas in
		/// Unity the answer depends on the shader.
		/// </summary>
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex"; }

		T Get<T>(string n, T def) { object v; return props.TryGetValue(n, out v) && v is T ? (T)v : def; }

		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTextureScale(string propertyName, Vector2 scale) { props[propertyName + "_ST.scale"] = scale; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_ST.offset"] = offset; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		int w, h;

		public Texture2D(int width, int height) { Resize(width, height); }

		public override int width { get { return w; } set { } }
		public override int height { get { return h; } set { } }

		public bool Resize(int width, int height)
		{
			w = Math.Max(width, 0);
			h = Math.Max(height, 0);
			pixels = new Color[w * h];
			return true;
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors)
		{
			if (colors.Length != pixels.Length)
				throw new ArgumentException("Array size must be width * height");
			pixels = (Color[])colors.Clone();
		}
		/// <summary>
		/// Coordinates outside the texture are ignored here, whereas Unity clamps or repeats them
		/// according to the wrap mode.
		/// </summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < w && y < h)
				pixels[y * w + x] = color;
		}
		public void Apply() { }

		// Takes the size from a PNG or JPEG header; the pixels stay blank (nothing is drawn here).
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				return Resize(BE(data, 16, 4), BE(data, 20, 4));
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length; )
				{
					if (data[i] != 0xFF) { i++; continue; }
					byte marker = data[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return Resize(BE(data, i + 7, 2), BE(data, i + 5, 2));
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
					i += 2 + BE(data, i + 2, 2);
				}
			}
			return false;
		}

		static int BE(byte[] d, int at, int n)
		{
			int v = 0;
			for (int i = 0; i < n; i++) v = (v << 8) | d[at + i];
			return v;
		}
	}

	public class RenderTexture : Texture
	{
		public int depth;

		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
	}

	public static class Graphics
	{
		/// <summary>
		/// Both Blit overloads leave the destination untouched, whereas Unity copies the source
		/// into it, through the material's shader when one is given.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
	}
}
