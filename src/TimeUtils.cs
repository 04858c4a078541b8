/*
 * Runs actions after a delay measured in Time.timeSinceLevelLoad, and times code sections with the
 * real-time clock. CallLater queues a DeferredMethod with its due time. Update fires and removes
 * each due entry, so queued actions run only when something calls it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using com.fenbenix.td.utils;

public static class TimeUtils
{
    private static float startTime;
    private static float finishTime;
    private static List<DeferredMethod> _deferredMethods;
    public static void Update()
    {
        if (_deferredMethods == null) return;
        DeferredMethod method;
        // Walking backwards lets RemoveAt run inside the loop. Removing before Fire means an
        // action that throws is not retried. Actions queued during Fire land past i and wait for
        // the next Update.
        for (int i = _deferredMethods.Count - 1; i >= 0; --i)
        {
            method = _deferredMethods[i];
            if (method.callTime <= Time.timeSinceLevelLoad)
            {
                _deferredMethods.RemoveAt(i);
                method.Fire();
            }
        }
    }

    /// <summary>
    /// Pass true to start and false to log the elapsed real seconds as a warning; both times reset
    /// after logging.
    /// </summary>
    public static void CheckTime(bool start)
    {
        if (start)
        {
            startTime = Time.realtimeSinceStartup;            
        }
        else
        {
            finishTime = Time.realtimeSinceStartup;
            com.fenbenix.td.utils.Logger.LogWarning("Time elapsed "+(finishTime - startTime));
            startTime = 0;
            finishTime = 0;
        }
    }

    public static void CallLater(Action act)
    {
        // Even with no delay, the action runs no earlier than the next Update call.
        CallLater(act, 0f);
    }
    
    public static void CallLater(Action act, float time)
    {
        var method = new DeferredMethod();
        method.action = act;
        method.callTime = Time.timeSinceLevelLoad + time;
        if (_deferredMethods == null)
        {
            _deferredMethods = new List<DeferredMethod>();
        }
        _deferredMethods.Add(method);
    }
}

public class DeferredMethod
{
    public Action action;
    public float callTime;

    public void Fire()
    {
        action();
    }
}
