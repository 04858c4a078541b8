/*
 * Darkens the screen around a rectangular hole using a 3x3 quad mesh. The centre quad shows the
 * sprite's frame from its atlas, and the other eight are drawn with the tint material. Four
 * colliders sit around the hole. SetMesh must run before SetTintPosition and SetAlpha, because
 * both write into the vertices and colors arrays that CreateTintMesh allocates. Positions come
 * from GUIUtils.GetScreenSize, centred on the origin of the mesh object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TintMeshController
{
	protected Camera _uiCamera;
	protected UIRoot _root;
	protected Vector3[] vertices;
	protected Color[] colors;

	private UISprite _sprite;
	private GameObject _meshObject;
	private MeshFilter _meshFilter;
	private Mesh _mesh;
	private BoxCollider[] _colliders;

	public TintMeshController(Transform parent, UISprite sprite, Material tintMaterial, Camera uiCamera, UIRoot root)
	{
		_sprite = sprite;
		_uiCamera = uiCamera;
		_root = root;
		_meshObject = new GameObject("TintMesh");
		// The mesh object and its blockers copy the parent's layer, so the camera that renders the
		// parent renders them too.
		_meshObject.layer = parent.gameObject.layer;
		_meshObject.transform.parent = parent;
		_meshObject.transform.localPosition = Vector3.zero;
		_meshObject.transform.localRotation = Quaternion.identity;
		_meshObject.transform.localScale = Vector3.one;
		_meshFilter = _meshObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = _meshObject.AddComponent<MeshRenderer>();
		// Submesh 0 draws the sprite's own frame, submesh 1 the dark tint around it.
		meshRenderer.materials = new Material[] { sprite.atlas.spriteMaterial, tintMaterial };
		// Four colliders around the hole keep taps off everything but the highlighted target.
		_colliders = new BoxCollider[4];
		for (int i = 0; i < _colliders.Length; i++)
		{
			GameObject blocker = new GameObject("TintBlocker" + i);
			blocker.layer = parent.gameObject.layer;
			blocker.transform.parent = _meshObject.transform;
			blocker.transform.localPosition = Vector3.zero;
			blocker.transform.localScale = Vector3.one;
			_colliders[i] = blocker.AddComponent<BoxCollider>();
		}
	}

	/// <summary>
	/// Toggling the object hides the mesh and switches off all four blockers together.
	/// </summary>
	public bool enabled
	{
		get { return _meshObject.activeSelf; }
		set { _meshObject.SetActive(value); }
	}

	/// <summary>
	/// The new mesh has all 36 vertices at zero, so it draws nothing until SetTintPosition places
	/// them.
	/// </summary>
	public void SetMesh()
	{
		_mesh = CreateTintMesh();
		_meshFilter.mesh = _mesh;
	}

	/// <summary>
	/// Sets the alpha on all 36 vertex colours, including the hole's.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i].a = alpha;
		}
		if (null != _mesh)
			_mesh.colors = colors;
	}

	/// <summary>
	/// Builds the x and y breakpoints as screen min, hole min, hole max and screen max. On a
	/// 1024x768 screen with a hole of 100x100 at the origin, the x breakpoints are -512, -50, 50
	/// and 512. Quad (j, i) spans column j and row i and starts at index (j*3+i)*4, so the centre
	/// quad (1, 1) starts at 16. That is quad 4, which CreateTintMesh treats as the hole.
	/// </summary>
	public virtual void SetTintPosition(Vector3 position, Vector3 scale)
	{
		Rect screenSize = GUIUtils.GetScreenSize(_uiCamera, _root);
		Vector3 halfScale = scale / 2.0f;
		Rect screenRect = new Rect(-screenSize.width / 2, -screenSize.height / 2, screenSize.width, screenSize.height);
		Rect holeRect = new Rect(position.x - halfScale.x, position.y - halfScale.y, scale.x, scale.y);
		Vector2[] points = new Vector2[4];
		points[0] = new Vector2(screenRect.xMin, screenRect.yMin);
		points[1] = new Vector2(holeRect.xMin, holeRect.yMin);
		points[2] = new Vector2(holeRect.xMax, holeRect.yMax);
		points[3] = new Vector2(screenRect.xMax, screenRect.yMax);
		int index = 0;
		for (int j = 0; j < 3; j++)
		{
			for (int i = 0; i < 3; i++)
			{
				// Each quad's vertex order is bottom-left, bottom-right, top-left, top-right,
				// matching the UV order in CreateTintMesh.
				vertices[index] = new Vector3(points[j].x, points[i].y);
				vertices[index + 1] = new Vector3(points[j + 1].x, points[i].y);
				vertices[index + 2] = new Vector3(points[j].x, points[i + 1].y);
				vertices[index + 3] = new Vector3(points[j + 1].x, points[i + 1].y);
				index += 4;
			}
		}
		// The colliders follow the hole at once, but UpdateVertices is a no-op until a mesh
		// exists.
		SetupColliders(holeRect);
		UpdateVertices();
	}

	protected virtual Mesh CreateTintMesh()
	{
		Mesh mesh = new Mesh();
		// 3x3 quads: the centre one shows the sprite, the eight around it the tint.
		vertices = new Vector3[36];
		colors = new Color[36];
		Vector2[] uvs = new Vector2[36];
		List<int> holeIndices = new List<int>();
		List<int> tintIndices = new List<int>();
		// outerUV is the sprite's frame in atlas UV space, so only the centre quad samples the
		// sprite, while the tint quads span the full 0..1 range.
		Rect spriteUV = _sprite.outerUV;
		for (int quad = 0; quad < 9; quad++)
		{
			int offset = quad * 4;
			bool hole = quad == 4;
			uvs[offset] = hole ? new Vector2(spriteUV.xMin, spriteUV.yMin) : new Vector2(0f, 0f);
			uvs[offset + 1] = hole ? new Vector2(spriteUV.xMax, spriteUV.yMin) : new Vector2(1f, 0f);
			uvs[offset + 2] = hole ? new Vector2(spriteUV.xMin, spriteUV.yMax) : new Vector2(0f, 1f);
			uvs[offset + 3] = hole ? new Vector2(spriteUV.xMax, spriteUV.yMax) : new Vector2(1f, 1f);
			List<int> list = hole ? holeIndices : tintIndices;
			// The triangles (3,1,0) and (2,3,0) split each quad. Seen by a camera looking along +z
			// they wind clockwise, which Unity treats as front-facing.
			list.Add(offset + 3);
			list.Add(offset + 1);
			list.Add(offset);
			list.Add(offset + 2);
			list.Add(offset + 3);
			list.Add(offset);
			for (int k = 0; k < 4; k++)
			{
				colors[offset + k] = new Color(1f, 1f, 1f, 1f);
			}
		}
		// The two submeshes line up with the two materials set in the constructor.
		mesh.subMeshCount = 2;
		mesh.vertices = vertices;
		mesh.SetTriangles(holeIndices.ToArray(), 0);
		mesh.SetTriangles(tintIndices.ToArray(), 1);
		mesh.uv = uvs;
		mesh.colors = colors;
		return mesh;
	}

	protected void SetupColliders(Rect hole)
	{
		Rect screenSize = GUIUtils.GetScreenSize(_uiCamera, _root);
		float halfWidth = screenSize.width / 2;
		float halfHeight = screenSize.height / 2;
		// Left and right strips span the full height; top and bottom fill between them.
		SetBlocker(_colliders[0], -halfWidth, hole.xMin, -halfHeight, halfHeight);
		SetBlocker(_colliders[1], hole.xMax, halfWidth, -halfHeight, halfHeight);
		SetBlocker(_colliders[2], hole.xMin, hole.xMax, hole.yMax, halfHeight);
		SetBlocker(_colliders[3], hole.xMin, hole.xMax, -halfHeight, hole.yMin);
	}

	private static void SetBlocker(BoxCollider blocker, float xMin, float xMax, float yMin, float yMax)
	{
		// A strip with no width or height is disabled. For example, a hole touching the left
		// screen edge leaves the left blocker at zero width, so it turns off. Sizes are clamped at
		// zero.
		blocker.enabled = xMax > xMin && yMax > yMin;
		blocker.center = new Vector3((xMin + xMax) / 2, (yMin + yMax) / 2, 0f);
		blocker.size = new Vector3(Mathf.Max(0f, xMax - xMin), Mathf.Max(0f, yMax - yMin), 1f);
	}

	protected void UpdateVertices()
	{
		if (null == _mesh)
			return;
		_mesh.vertices = vertices;
		// The bounds are recalculated so that culling uses the moved vertices.
		_mesh.RecalculateBounds();
	}
}
