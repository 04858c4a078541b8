/*
 * Saves a PNG screenshot to a folder under the user's Documents directory whenever the configured
 * key is pressed.
 */
using UnityEngine;
using System;
using System.IO;

public class ScreenCaptureManager : MonoBehaviour
{
	public KeyCode key;
	
	void Update()
	{
		if (Input.GetKeyDown(key) == true)
		{
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/My Games/Prime World/Screenshots/";
			// Does nothing if the folder already exists.
			Directory.CreateDirectory(folder);
			Application.CaptureScreenshot(folder + "pw_def_" + DateTime.Now.ToString("yy_MM_dd_HH_mm_ss") + ".png");
		}
	}   
}
