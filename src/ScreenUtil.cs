/*
 * Toggles fullscreen and reports the new state to FullscreenChanged subscribers. In the editor
 * only the FullScreenEditor flag flips; in a player, entering fullscreen reuses the screen's
 * current resolution and refresh rate.
 */
using System;
using UnityEngine;

public static class ScreenUtil
{
	public static event Action<bool> FullscreenChanged;
	
	public static bool FullScreenEditor
	{
		get;
		private set;
	}
	
	public static void ToggleFullscreen()
	{
		bool isFullscreen;
		if (Application.isEditor)
		{
			FullScreenEditor = !FullScreenEditor;
			isFullscreen = FullScreenEditor;
		}
		else if (!Screen.fullScreen)
		{
			Resolution resolution = Screen.currentResolution;
			Screen.SetResolution(resolution.width, resolution.height, true, resolution.refreshRate);
			isFullscreen = true;
		}
		else
		{
			Screen.fullScreen = false;
			isFullscreen = false;
		}
		
		if (null != FullscreenChanged)
		{
			FullscreenChanged(isFullscreen);
		}
	}
}
