/*
 * Keeps the first scene alive while asset bundles download, shows a load screen, and switches to
 * LaunchScene once the bundles are ready. Start hands the bundle list to AssetBundleManager with a
 * callback that raises _startBundlesDownloaded. Update polls that flag and _loggedIn every frame
 * and refreshes the load screen with the first-bundle progress until both are true, then loads the
 * scene once. The login helpers report Facebook or Kongregate results to StatisticManager and set
 * the social id, using the device identifier when a Facebook login fails.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine;

internal class BundlePreloader : MonoBehaviour
{
    [SerializeField]
    private bool _useAssetBundles;

    private bool _startBundlesDownloaded;
    private bool _mainAppStarted;
    /// <summary>
    /// Starts true, and the login handlers below only ever set it to true.
    /// </summary>
    private bool _loggedIn = true;

    void Start()
    {
#pragma warning disable 618
        Application.runInBackground = true; 
#pragma warning restore 618
        // The object survives the scene change, so Update keeps running afterwards and relies on
        // _mainAppStarted to stop.
        DontDestroyOnLoad(gameObject);
        Debug.Log("Bundle preloader start");
        // Names and weights are paired by index, so both arrays must keep the same length and
        // order.
        string[] bundles = new[]{ "QuickStart", "Level11", "MainTextures", "MainSounds1", "MainSounds2", "MainSounds3", "MainSounds4", "MainData", "MainScenes" };
        float[] bundleWeights = new float[] { 32, 8.5f, 11.5f, 56.8f, 23.9f, 23.9f, 24.4f, 26.6f, 87.3f};
        // The callback only raises the flag; Update does the scene switch on a later frame.
        AssetBundleManager.Init(_useAssetBundles, this, bundles, bundleWeights, () =>
            {
                Debug.Log("Bundle preloader: loaded first bundle...");
                _startBundlesDownloaded = true;
            });
        UILoadScreen.Instance.StartLoadScreen(0.5f, 0.5f, string.Empty, 60);
    }

    void ReportLoggedIn()
    {
        StatisticManager.Instance.SendCustomEvent("facebookapploggedin", "AppLaunch", "-", AssetBundleManager.Instance.SessionId, "1", "1", new Dictionary<string, string>());
    }

    void ReportLoginFailed()
    {
        StatisticManager.Instance.SendCustomEvent("facebookapploginfailed", "AppLaunch", "-", AssetBundleManager.Instance.SessionId, "1", "1", new Dictionary<string, string>());
    }

    /// <summary>
    /// Unsubscribes itself first, so one subscription is handled only once.
    /// </summary>
    void OnKongregateLogin()
    {
        KongregateManager.Instance.KongregateLoggedIn -= OnKongregateLogin;
        Debug.Log("Bundle preloader: Kongregate login OK, id: " + KongregateManager.Instance.UserId);
        StatisticManager.Instance.SetSocialId(KongregateManager.Instance.UserId);
        _loggedIn = true;
    }

    IEnumerator FastFacebookLogin()
    {
        // Polls every 0.1 seconds with no timeout.
        while (!FacebookManager.Instance.IsFBInitialized)
        {
            Debug.Log("Bundle preloader: Waiting FB init...");
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log("Bundle preloader: FB initialized...");
        if (FacebookManager.Instance.IsFBLoggedInRaw)
        {
            _loggedIn = true;
            Debug.Log("Bundle preloader: FB logged in from start...");
            StatisticManager.Instance.SetSocialId(FacebookManager.Instance.UserId);
            ReportLoggedIn();
        }
        else
        {
            Debug.Log("Bundle preloader: showing FB login dialog...");
            StatisticManager.Instance.SendCustomEvent("facebookapplogindialog", "AppLaunch", "-", AssetBundleManager.Instance.SessionId, "1", "1", new Dictionary<string, string>());
            FB.LogInWithPublishPermissions(new[] { "publish_actions" }, delegate(ILoginResult result)
                {
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        Debug.Log("Bundle preloader: FB login result: " + result.RawResult);
                        // A login is valid only when the raw result parses to a JSON object whose
                        // "is_logged_in" entry is the boolean true; a missing key, a non-bool
                        // value or unparsable text all count as failed.
                        var json = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                        bool invalidLogin = true;
                        object isLoggedIn;
                        if (json != null)
                        {
                            if (json.TryGetValue("is_logged_in", out isLoggedIn) && isLoggedIn is bool && (bool)isLoggedIn)
                            {
                                invalidLogin = false;
                            }
                        }
                        if (invalidLogin)
                        {
                            // On failure the device identifier becomes the social id and _loggedIn
                            // keeps its current value.
                            StatisticManager.Instance.SetSocialId(SystemInfo.deviceUniqueIdentifier);
                            ReportLoginFailed();
                        }
                        else
                        {
                            StatisticManager.Instance.SetSocialId(FacebookManager.Instance.UserId);
                            _loggedIn = true;
                            ReportLoggedIn();
                        }
                    }
                    else
                    {
                        Debug.Log("Bundle preloader: FB login result (error) : " + result.Error);
                        StatisticManager.Instance.SetSocialId(SystemInfo.deviceUniqueIdentifier);
                        ReportLoginFailed();
                    }
                });
        }
    }

    IEnumerator FireDownloaded()
    {
        // Raises the download flag after a fixed three seconds, whatever the real bundle progress
        // is.
        yield return new WaitForSeconds(3);
        _startBundlesDownloaded = true;
    }

    void Update()
    {
        // Waits until AssetBundleManager.Init has produced an instance before reading its
        // progress.
        if (AssetBundleManager.Instance == null)
        {
            return;
        }
        if (_mainAppStarted)
        {
            return;
        }
        if (!_startBundlesDownloaded || !_loggedIn)
        {
            // The load screen is restarted every frame with the first-bundle progress as both
            // values, keeping it in step until the switch.
            UILoadScreen.Instance.StartLoadScreen(AssetBundleManager.Instance.FirstBundleProgress, AssetBundleManager.Instance.FirstBundleProgress, string.Empty, 60);
            return;
        }
        Debug.Log("Bundle preloader: going to LaunchScene...");
        Application.LoadLevel("LaunchScene");
        // Set after the load call so the next Update returns early instead of loading the scene
        // again.
        _mainAppStarted = true;
    }
}
