/*
 * Switches input on all UI cameras through one shared lock flag, and converts screen pixels into
 * the UI root's virtual units.
 */
using UnityEngine;

public static class GUIUtils
{
	private static bool _locked;

	public static bool IsLocked
	{
		get { return _locked; }
	}

	public static void LockUICamera(bool lockCamera = true)
	{
		// The flag is set even when no UICamera exists, and cameras created later keep their own
		// enabled state.
		_locked = lockCamera;
		foreach (Object found in Object.FindObjectsOfType(typeof(UICamera)))
		{
			((UICamera)found).enabled = !lockCamera;
		}
	}

	public static void UnLockUICamera()
	{
		LockUICamera(false);
	}

	public static Rect GetScreenSize(Camera camera, UIRoot root)
	{
		float pixelWidth = camera != null ? camera.pixelWidth : Screen.width;
		float pixelHeight = camera != null ? camera.pixelHeight : Screen.height;
		float height = root != null ? root.activeHeight : pixelHeight;
		// The aspect is kept: an activeHeight of 720 on a 1920x1080 camera gives 720*1920/1080 =
		// 1280 by 720.
		return new Rect(0f, 0f, height * pixelWidth / pixelHeight, height);
	}

	public static Vector2 ScreenToGUI(Vector2 screenPosition, Camera camera, UIRoot root)
	{
		float pixelHeight = camera != null ? camera.pixelHeight : Screen.height;
		// Only the height sets the scale, so on a 1080-pixel camera with a 720 root both axes
		// scale by 2/3.
		float scale = root != null ? root.activeHeight / pixelHeight : 1f;
		return screenPosition * scale;
	}
}
