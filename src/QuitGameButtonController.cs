/*
 * Asks for confirmation on click. If the right-hand dialog button is chosen, it disables every
 * camera, clears the screen to black over several frames, waits 0.3 seconds and quits through
 * LevelManager.
 */
using System.Collections;
using UnityEngine;

public class QuitGameButtonController : MonoBehaviour
{

    protected void OnClick()
    {
        MessageBoxManager.Instance.Show(Localization.instance.Get("#EXIT_TITLE"), Localization.instance.Get("#EXIT_MESSAGE"), Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#EXIT"), DialogExitHandler, false, true, false);
    }

    private void DialogExitHandler(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            StartCoroutine(QuitEvent());
        }
    }

    private IEnumerator QuitEvent()
    {
        Camera[] cameras = FindObjectsOfType(typeof(Camera)) as Camera[];
        if (cameras != null)
        {
            foreach (Camera cam in cameras)
            {
                cam.enabled = false;
            }

            // Each camera adds two end-of-frame black clears, so three cameras give six cleared
            // frames before the wait.
            for (int i = 0; i < cameras.Length; i++)
            {
                yield return new WaitForEndOfFrame();
                GL.Clear(true, true, Color.black, 10000f);
                yield return new WaitForEndOfFrame();
                GL.Clear(true, true, Color.black, 10000f);
            }
        }

        yield return new WaitForSeconds(0.3f);
        LevelManager.Instance.Quit();
    }
}
