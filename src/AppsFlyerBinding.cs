/*
 * Sends tracking events to a Java binding object on Android, which is created once when the lazily
 * built singleton is first read. Public methods do nothing in the Unity editor. The private static
 * wrappers skip their call while the Java object is null. Purchase, Login, TutorialComplete and
 * MonthlyRelogin all pass through Notify with fixed event names or caller values.
 */
using System;
using UnityEngine;

public class AppsFlyerBinding
{
    /// <summary>
    /// Java-side binding shared by every call; only the private constructor assigns it, so the
    /// static wrappers call nothing until Instance has been read once.
    /// </summary>
    static AndroidJavaObject _plugin;

    private static AppsFlyerBinding _instance;

    /// <summary>
    /// Reads Unity's current activity from the UnityPlayer class and hands it to the Java binding's
    /// constructor.
    /// </summary>
    private AppsFlyerBinding()
    {
        AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = cls.GetStatic<AndroidJavaObject>("currentActivity");
       _plugin= new AndroidJavaObject("com.fenbenix.pwdefenders.AFBinding", obj);
    }


    private static void AppsFlyerSetCurrencyCode(string code)
    {
        if (_plugin != null)
        {
            _plugin.Call("SetCurrencyCode", code);
        }
    }

    private static void AppsFlyerNotifyAppId(string event_id, string value)
    {
        if (_plugin != null)
        {
            _plugin.Call("Notify", event_id, value);
        }
    }

    /// <summary>
    /// Built on first read, so no Java object exists until some caller asks for Instance.
    /// </summary>
    public static AppsFlyerBinding Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AppsFlyerBinding();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Skipped in the editor; elsewhere it reaches the Java SetCurrencyCode only if the binding was
    /// created.
    /// </summary>
    public void SetCurrencyCode(string code)
    {
        if (!Application.isEditor)
            AppsFlyerSetCurrencyCode(code);
    }

    public void Notify(string event_id, string value)
    {
        if (!Application.isEditor)
            AppsFlyerNotifyAppId(event_id, value);
    }

    public void Purchase(string key, string value)
    {
        this.Notify(key, value);
    }

    /// <summary>
    /// Reported under the event name registration, with an empty value.
    /// </summary>
    public void Login()
    {
        this.Notify("registration", String.Empty);
    }

    public void TutorialComplete()
    {
        this.Notify("tutorial_complete", String.Empty);
    }

    public void MonthlyRelogin()
    {
        this.Notify("monthly_relogin", String.Empty);
    }
}
