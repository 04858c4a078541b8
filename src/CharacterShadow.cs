using UnityEngine;

// A shadow caster over its target: an orthographic camera above it draws the target into a small texture.
public class CharacterShadow : MonoBehaviour
{
	public float castingDistance = 8f;
	public float lightness = 0.4f;
	public int textureSize = 128;
	public GameObject target;

	private Camera _camera;
	private RenderTexture _texture;
	private int _renderedFrame = -1;

	private void Start()
	{
		_texture = new RenderTexture(textureSize, textureSize, 16);
		_camera = gameObject.AddComponent<Camera>();
		_camera.enabled = false;
		_camera.orthographic = true;
		_camera.orthographicSize = castingDistance / 4f;
		_camera.clearFlags = CameraClearFlags.SolidColor;
		_camera.backgroundColor = new Color(lightness, lightness, lightness, 0f);
		_camera.targetTexture = _texture;
	}

	private void LateUpdate()
	{
		if (target == null)
			return;
		transform.position = target.transform.position + Vector3.up * castingDistance;
		transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
	}

	// Called by the scene camera before it culls: the shadow texture is drawn once per frame.
	public void OnPreCull()
	{
		if (_camera == null || target == null || !target.activeInHierarchy || _renderedFrame == Time.frameCount)
			return;
		_renderedFrame = Time.frameCount;
		_camera.Render();
	}

	public void OnPostRender()
	{
	}

	private void OnDestroy()
	{
		if (_texture != null)
			Destroy(_texture);
	}
}
