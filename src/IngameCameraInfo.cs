using UnityEngine;

/// <summary>
/// The camera that draws the battle HUD: the camera of the "GUICamera" object.
/// </summary>
public static class IngameCameraInfo
{
	public static Camera GetCurrent()
	{
		GameObject go = GameObject.Find("GUICamera");
		return null == go ? null : go.GetComponent<Camera>();
	}
}
