/*
 * Lets a game pad nudge the shared safe-zone offset each frame and pushes each change to every
 * safe-zone emulation camera in the scene. A press of A or Return saves player prefs and raises
 * the static Adjusted flag.
 */
using UnityEngine;

public class AdjustSafeArea : MonoBehaviour
{
	private const float Step = 0.002f;

	public static bool Adjusted { get; private set; }

	// The pad's up/down grows or shrinks the picture on every TV camera until A or Return confirms it.
	private void Update()
	{
		float offset = CameraSafeZoneEmulation.Offset;
		bool pad = PadControllerManager.Exists;
		// Up (button, or stick above 0.5) lowers the offset and down raises it, by at most one
		// Step per frame, so holding for 60 frames moves it by 0.12.
		if (pad && (PadControllerManager.Instance.isDown(ControllerButtons.UP) || PadControllerManager.Instance.getAnalog(ControllerAnalogs.LEFTY) > 0.5f))
			offset -= Step;
		else if (pad && (PadControllerManager.Instance.isDown(ControllerButtons.DOWN) || PadControllerManager.Instance.getAnalog(ControllerAnalogs.LEFTY) < -0.5f))
			offset += Step;
		// Only a real change reaches the cameras, so idle frames skip the scene-wide search.
		if (offset != CameraSafeZoneEmulation.Offset)
		{
			CameraSafeZoneEmulation.Offset = offset;
			foreach (Object found in FindObjectsOfType(typeof(CameraSafeZoneEmulation)))
			{
				((CameraSafeZoneEmulation)found).UpdateSafeArea();
			}
		}
		// Adjusted is only ever set to true here and is never cleared.
		if ((pad && PadControllerManager.Instance.isPressed(ControllerButtons.BUTA)) || Input.GetKeyDown(KeyCode.Return))
		{
			PlayerPrefs.Save();
			Adjusted = true;
		}
	}
}
