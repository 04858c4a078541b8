/*
 * Moves the level's main camera between named waypoints with iTween, and can halt that motion and
 * snap the camera back to the world origin.
 */
using System;
using UnityEngine;

public class Menu3DCameraManager : MonoBehaviour
{
	private Camera _camera;

	private Transform _cameraTransform;

	private AnimatorComponent _cameraAnimator;

	private GameObject _containerCam;

	public KeyPosition[] array;

	private void Awake()
	{
		_camera = LevelManager.Instance.MainCamera;
	}

	public void CameraFly(string target)
	{
		KeyPosition[] array = this.array;
		foreach (KeyPosition keyPosition in array)
		{
			// The first exact, case-sensitive name match wins; an unknown target leaves the camera
			// untouched.
			if (keyPosition.name.Equals(target))
			{
				iTween.MoveTo(_camera.gameObject, keyPosition.point, keyPosition.time);
				break;
			}
		}
	}

	public void UnholdCamera()
	{
		iTween.Stop(_camera.gameObject);
		_camera.transform.position = new Vector3(0f, 0f, 0f);
	}
}
