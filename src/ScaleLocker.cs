/*
 * Pins the object's local scale to its value at Awake and restores it on any frame where something
 * else has changed it.
 */
using UnityEngine;

public class ScaleLocker : MonoBehaviour
{
	private Transform _transform;

	private Vector3 _scale;

	private void Awake()
	{
		_transform = base.transform;
		_scale = _transform.localScale;
	}

	private void Update()
	{
		if (_scale != _transform.localScale)
		{
			_transform.localScale = _scale;
		}
	}
}
