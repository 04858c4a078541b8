/*
 * Keeps a UISprite under the mouse pointer on the camera that renders its layer. The static Set
 * changes the atlas and sprite of the current instance and does nothing when there is none.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class UICursor : MonoBehaviour
{
	private static UICursor _instance;

	private Camera _camera;

	private void Awake()
	{
		// Each Awake overwrites the instance, so the most recently woken cursor is the one Set
		// changes.
		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	private void Start()
	{
		// The camera is looked up only once, so if none is found the cursor never moves.
		_camera = NGUITools.FindCameraForLayer(gameObject.layer);
	}

	// The sprite follows the pointer on the UI camera and keeps its own depth.
	private void Update()
	{
		if (_camera == null)
			return;
		// The pointer is converted to a 0..1 viewport position and clamped, which keeps the cursor
		// on screen. For example, x = 1300 on a 1024-wide screen clamps to 1.
		Vector3 viewport = new Vector3(Mathf.Clamp01(Input.mousePosition.x / Screen.width), Mathf.Clamp01(Input.mousePosition.y / Screen.height), 0f);
		Vector3 position = _camera.ViewportToWorldPoint(viewport);
		position.z = transform.position.z;
		transform.position = position;
	}

	public static void Set(UIAtlas atlas, string sprite)
	{
		if (_instance == null)
			return;
		UISprite cursor = _instance.GetComponent<UISprite>();
		cursor.atlas = atlas;
		cursor.spriteName = sprite;
		// Resizes the widget to the new sprite's pixel size.
		cursor.MakePixelPerfect();
	}
}
