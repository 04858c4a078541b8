/*
 * Queues Unity WWW requests and polls them from Update, reporting each one once through its
 * callback when it finishes, throws while being polled, or passes timeout. Wait starts a request
 * at once and adds it to _list. WaitWithDelay only records the request in _delaylist, and Update
 * starts it after `wait` seconds by moving it into _list. Update does nothing until WaitDelay
 * reports that more than `delay` seconds have passed, so by default polling runs at most every 0.1
 * s. Cancel drops a queued item without a callback.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.transaction;
using UnityEngine;
using Logger = com.fenbenix.td.utils.Logger;

public class WaiterWWW : MonoBehaviour
{
    private class WaiterItem
    {
        public string key;
        public WWW target;
        public float time;

        public EventHandler<WaiterWWWEventArgs> callback;
    }

    private class DelayItem
    {
        public string key;

        public string url;

        public object request;

        public float time;

        public EventHandler<WaiterWWWEventArgs> callback;
    }
    /// <summary>
    /// Awake assigns this, so Instance returns whichever component woke last.
    /// </summary>
    private static WaiterWWW _instance;

    /// <summary>
    /// Started requests in the order they started. Each node is removed before its callback runs.
    /// </summary>
    private readonly LinkedList<WaiterItem> _list = new LinkedList<WaiterItem>();
    private float _lastTime;

    public float delay = 0.1f;

    /// <summary>
    /// Requests not yet started. Update moves them to _list once they are older than wait.
    /// </summary>
    private readonly LinkedList<DelayItem> _delaylist = new LinkedList<DelayItem>();
    /// <summary>
    /// Seconds a request may run before it is reported as "Timeout". Delayed items are started
    /// after `wait` seconds instead.
    /// </summary>
    public float timeout = 3.40282347E+38f;
    public float wait = 2f;

    /// <summary>
    /// Creates a GameObject when none exists. AddComponent runs Awake, which sets _instance before
    /// the getter returns it.
    /// </summary>
    public static WaiterWWW Instance
    {
        get
        {
            if (_instance == null)
            {
                var obj = new GameObject("_WaiterWWW");
                _instance = obj.AddComponent<WaiterWWW>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        _lastTime = Time.realtimeSinceStartup;
    }

    public void Wait(string name, string url, object data, EventHandler<WaiterWWWEventArgs> callbackDone)
    {
        if (url.StartsWith("http") == false)
        {
            url = "http://" + url;
        }
        Logger.LogInfo("WaiterWWW URL: " + url);
        var target = CreateWWW(url, data);
        _list.AddLast(new WaiterItem
        {
            key = name,
            target = target,
            time = Time.realtimeSinceStartup,
            callback = callbackDone
        });
    }

    public void WaitWithDelay(string name, string url, object data, EventHandler<WaiterWWWEventArgs> callbackDone)
    {
        // Nothing is sent yet. time records when the request was queued, and Update starts it once
        // more than wait seconds have passed.
        _delaylist.AddLast(new DelayItem
        {
            key = name,
            url = url,
            request = data,
            time = Time.realtimeSinceStartup,
            callback = callbackDone
        });
    }

    /// <summary>
    /// Removes only the first item with this key, checking started requests before delayed ones. No
    /// callback fires for a cancelled item, and an unknown key does nothing.
    /// </summary>
    public void Cancel(string name)
    {
        if (_list.Count > 0)
        {
            for (var node = _list.First; node != null; node = node.Next)
            {
                if (node.Value.key == name)
                {
                    _list.Remove(node);
                    node.Value.target = null;
                    return;
                }
            }
        }
        if (_delaylist.Count > 0)
        {
            for (var node = _delaylist.First; node != null; node = node.Next)
            {
                if (node.Value.key == name)
                {
                    _delaylist.Remove(node);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A byte[] body or a WWWForm makes Unity send a POST. Any other value, including null, gives a
    /// plain GET.
    /// </summary>
    private WWW CreateWWW(string url, object data)
    {
        WWW w;
        if (data is byte[])
            w = new WWW(url, data as byte[]);
        else if (data is WWWForm)
            w = new WWW(url, data as WWWForm);
        else
            w = new WWW(url);
        return w;
    }

    public void Update()
    {
        if (WaitDelay())
        {
            if (_delaylist.Count > 0)
            {
                LinkedListNode<DelayItem> nextDelay;
                // Next is read before the node may be removed, because a removed LinkedList node
                // no longer links to its neighbours.
                for (var node = _delaylist.First; node != null; node = nextDelay)
                {
                    var t = node.Value;
                    nextDelay = node.Next;
                    // Example: queued at 10.0 with wait 2, a pass at 11.9 leaves it and a pass at
                    // 12.1 starts it. The new item's time is the start time, so timeout counts
                    // from there.
                    if (Mathf.Abs(Time.realtimeSinceStartup - t.time) > wait)
                    {
                        _delaylist.Remove(node);
                        var target = CreateWWW(t.url, t.request);
                        // Promoted items join the end of _list and are polled in the same pass
                        // below.
                        _list.AddLast(new WaiterItem
                        {
                            key = t.key,
                            target = target,
                            time = Time.realtimeSinceStartup,
                            callback = t.callback
                        });
                    }
                }
            }
            if (_list.Count > 0)
            {
                LinkedListNode<WaiterItem> next;
                for (var node = _list.First; node != null; node = next)
                {
                    var w = node.Value;
                    next = node.Next;
                    var isDone = false;
                    string error = null;
                    // An exception from isDone becomes an error report instead of escaping Update.
                    try
                    {
                        isDone = w.target.isDone;
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }

                    // A finished request gets a null error argument, so any failure of the request
                    // itself shows only through the WWW passed as Target.
                    if (isDone)
                    {
                        // Removal comes before the callback, so a callback that calls Cancel with
                        // this key does not find this item.
                        _list.Remove(node);
                        if (w.callback != null)
                            w.callback(this, new WaiterWWWEventArgs(w.key, w.target, null));
                        w.target = null;
                        continue;
                    }

                    // With the default timeout, which equals float.MaxValue, no finite elapsed
                    // time exceeds it.
                    if (Mathf.Abs(Time.realtimeSinceStartup - w.time) > timeout)
                    {
                        error = "Timeout";
                    }
                    // A failed item is reported with a null Target and either the exception
                    // message or "Timeout".
                    if (error != null)
                    {
                        _list.Remove(node);
                        w.target = null;
                        if (w.callback != null)
                            w.callback(this, new WaiterWWWEventArgs(w.key, null, error));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true and resets _lastTime only when more than delay seconds have passed. With delay
    /// 0.1 and _lastTime 5.0, a call at 5.05 returns false, and a call at 5.12 returns true and
    /// stores 5.12.
    /// </summary>
    private bool WaitDelay()
    {
        var time = Time.realtimeSinceStartup;
        if (Mathf.Abs(time - _lastTime) > delay)
        {
            _lastTime = time;
            return true;
        }
        return false;
    }
}
