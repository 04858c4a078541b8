using UnityEngine;

/// <summary>
/// Turns the object held in info to copy a camera's rotation every frame, so it always faces the
/// view.
/// </summary>
public class BillboardObject : Mediator
{
	Transform _camera;
	Transform _promoCamera = null;//promo capture fix

    public BillboardObject ()
	{
	}

	public override void Awake()
	{
		base.Awake();
		// Camera.main is looked up once here, so a camera made main later is not picked up.
		_camera = Camera.main.transform;
		// promo capture promo camera fix
		_promoCamera = null;
		// If several cameras carry the PromoCapture tag, the last one in the list wins.
		for(int i = 0; i < Camera.allCamerasCount; ++i)
		{
			if(Camera.allCameras[i].CompareTag("PromoCapture"))
			{
				_promoCamera = Camera.allCameras[i].transform;
			}
		}
		// promo capture promo camera fix
	}
	
	public override void Update()
	{
		// promo capture promo camera fix
		if(GameManager.Exists && GameManager.Instance.isPromoCapture && _promoCamera != null)
		{
			// Copying the rotation, not looking at the camera, keeps the quad parallel to the
			// image plane.
			info.transform.rotation = _promoCamera.rotation;			
		}
		else
		// promo capture promo camera fix
		
		if (null != _camera)
		{
			// The dangling else above attaches to this if, so the main camera is used only when
			// the promo branch is not taken.
			info.transform.rotation = _camera.rotation;
		}
		
		base.Update();
	}
	
	/// <summary>
	/// Builds a 2x2 quad centred on the origin in the XY plane. The winding is clockwise seen from
	/// -Z, which is Unity's front face, so a billboard that copies the camera rotation shows its
	/// front.
	/// </summary>
	public static Mesh CreateQuad()
	{
		Mesh mesh = new Mesh();

		mesh.vertices = new Vector3[] { 
			new Vector3(-1, -1, 0), 
			new Vector3(-1,  1, 0), 
			new Vector3( 1,  1, 0), 
			new Vector3( 1, -1, 0), 
		};

		// important: tilt the normals, so we get darkening on the slopes but
		// still full light on top
		mesh.normals = new Vector3[] {
			new Vector3(-1, -1, -1),
			new Vector3(-1,  1, -1),
			new Vector3( 1,  1, -1),
			new Vector3( 1, -1, -1),
		};

		mesh.uv = new Vector2[] { 
			new Vector2(0,0), 
			new Vector2(0,1), 
			new Vector2(1,1), 
			new Vector2(1,0), 
		};

		mesh.triangles = new int[] 
		{ 
			0,1,2, 
			2,3,0, 
		};

		return mesh;
	}
	
	/// <summary>
	/// wScale and hScale are half-extents, so (2, 0.5) gives a 4x1 quad. The normals are scaled as
	/// well, so their tilt grows with size.
	/// </summary>
	public static Mesh CreateQuadScaled(float wScale, float hScale)
	{
		Mesh mesh = new Mesh();
		
		mesh.vertices = new Vector3[] { 
			new Vector3(-1 * wScale, -1 * hScale,  0), 
			new Vector3(-1 * wScale,  1 * hScale,  0), 
			new Vector3( 1 * wScale,  1 * hScale,  0), 
			new Vector3( 1 * wScale, -1 * hScale,  0), 
		};
		
		// important: tilt the normals, so we get darkening on the slopes but
		// still full light on top
		mesh.normals = new Vector3[] {
			new Vector3(-1 * wScale, -1 * hScale, -1),
			new Vector3(-1 * wScale,  1 * hScale, -1),
			new Vector3( 1 * wScale,  1 * hScale, -1),
			new Vector3( 1 * wScale, -1 * hScale, -1),
		};
		
		mesh.uv = new Vector2[] { 
			new Vector2(0,0), 
			new Vector2(0,1), 
			new Vector2(1,1), 
			new Vector2(1,0), 
		};
		
		mesh.triangles = new int[] 
		{ 
			0,1,2, 
			2,3,0, 
		};
		
		return mesh;
	}
	
	/// <summary>
	/// Takes full sizes: (4, 1) puts the vertices at x ±2 and y ±0.5.
	/// </summary>
	public static Mesh CreateQuad(float width, float height)
	{
		float w = width / 2f;
		float h = height / 2f;
		Mesh mesh = new Mesh();
		
		mesh.vertices = new Vector3[] { 
			new Vector3(-w, -h, 0), 
			new Vector3(-w,  h, 0), 
			new Vector3( w,  h, 0), 
			new Vector3( w, -h, 0), 
		};
		
		// important: tilt the normals, so we get darkening on the slopes but
		// still full light on top
		mesh.normals = new Vector3[] {
			new Vector3(-w, -h, -1),
			new Vector3(-w,  h, -1),
			new Vector3( w,  h, -1),
			new Vector3( w, -h, -1),
		};
		
		mesh.uv = new Vector2[] { 
			new Vector2(0,0), 
			new Vector2(0,1), 
			new Vector2(1,1), 
			new Vector2(1,0), 
		};
		
		mesh.triangles = new int[] 
		{ 
			0,1,2, 
			2,3,0, 
		};
		
		return mesh;
	}
}
