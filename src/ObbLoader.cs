/*
 * Holds back the listed scene objects on Android until the main expansion (OBB) file can be found.
 * Awake checks for the file, starts the download and hides the objects. The WaitForObb coroutine
 * polls every half second and shows the objects again once the file appears. If there is no
 * expansion path at all, the app quits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObbLoader : MonoBehaviour 
{
    /// <summary>
    /// Objects hidden while the OBB is missing and re-enabled by WaitForObb once it is found.
    /// </summary>
    public List<GameObject> _disableList = new List<GameObject>();

    void Awake()
    {
        // Runs only on Android, and only when the main OBB is not already found.
        if (GooglePlayDownloader.RunningOnAndroid() && !IsObbLoaded())
        {
            string expPath = GooglePlayDownloader.GetExpansionFilePath();
            // An empty expansion path means there is no external storage to download to, so the
            // app quits instead of fetching.
            if (!string.IsNullOrEmpty(expPath))
            {
                Debug.LogWarning("------------------>>>" + expPath);

                string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                Debug.LogWarning("------------------>>>" + mainPath);

                // A null main path means the OBB is absent, so the download is started and the
                // coroutine waits for it.
                if (mainPath == null)
                {
                    Debug.LogWarning("------------------>>>FETCH OBBB");
                    foreach (var go in _disableList)
                    {
                        go.SetActive(false);
                    }

                    GooglePlayDownloader.FetchOBB();
                    StartCoroutine(WaitForObb(expPath));
                }
            }
            else
            {
                Debug.LogWarning("------------------>>>External storage is not available!");
                Application.Quit();
            }
        }
    }

    IEnumerator WaitForObb(string expPath)
    {
        string mainPath;
        // Waits before each check, so the first lookup happens 0.5 s after the fetch was
        // requested, and it keeps polling with no time limit until a path comes back.
        do
        {
            yield return new WaitForSeconds(0.5f);
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

        } while (mainPath == null);

        foreach (var go in _disableList)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// True when a main OBB path can be resolved from the current expansion path.
    /// </summary>
    public static bool IsObbLoaded()
    {
        string expPath = GooglePlayDownloader.GetExpansionFilePath();
        return (GooglePlayDownloader.GetMainOBBPath(expPath) != null);
    }
}
