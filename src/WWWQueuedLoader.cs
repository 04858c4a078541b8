/*
 * Queues URL requests and runs at most three at a time on one lazily created object that persists
 * across scene loads. Create appends a job. Each Update starts at most one queued job, then checks
 * every running request; once a request is done, it invokes the callback, disposes the request and
 * drops it from the list. Jobs start in the order they were queued.
 */
using System.Collections.Generic;
using com.fenbenix.td.transaction;
using UnityEngine;

public class WWWQueuedLoader : MonoBehaviour
{
    private class Job
    {
        public string Name;
        public string Url;
        public object Data;
        public System.EventHandler<WaiterWWWEventArgs> Callback;
    }

    private class Worker
    {
        public readonly string Name;
        public readonly WWW Www;
        public readonly System.EventHandler<WaiterWWWEventArgs> Callback;

        public Worker(Job job)
        {
            Name = job.Name;
            Callback = job.Callback;

            if (!job.Url.StartsWith("http"))
                job.Url = "http://" + job.Url;

            // A byte array or form makes the request a POST with that body; anything else,
            // including null, becomes a plain GET.
            if (job.Data is byte[])
                Www = new WWW(job.Url, job.Data as byte[]);
            else if (job.Data is WWWForm)
                Www = new WWW(job.Url, job.Data as WWWForm);
            else
                Www = new WWW(job.Url);
        }
    }

    private const int MaxWorkersCount = 3;

    private static WWWQueuedLoader _instance;

    private readonly LinkedList<Job> _jobs = new LinkedList<Job>();
    private readonly List<Worker> _workers = new List<Worker>();

    public static void Create(string name, string url, System.EventHandler<WaiterWWWEventArgs> callback, object data = null)
    {
        if (_instance == null)
        {
            var p = new GameObject("_WWWLoader");
            DontDestroyOnLoad(p);
            _instance = p.AddComponent<WWWQueuedLoader>();
        }

        _instance._jobs.AddLast(new Job {Name = name, Url = url, Callback = callback, Data = data});
    }

    protected void Update()
    {
        // Only one job starts per frame, so filling three free slots takes three frames.
        if (_jobs.Count > 0 && _workers.Count < MaxWorkersCount)
        {
            var job = _jobs.First.Value;
            _jobs.RemoveFirst();
            _workers.Add(new Worker(job));
        }

        if (_workers.Count == 0)
            return;

        for (int i = 0; i < _workers.Count; i++)
        {
            if (!_workers[i].Www.isDone)
                continue;

            if (_workers[i].Callback != null)
                _workers[i].Callback.Invoke(this, new WaiterWWWEventArgs(_workers[i].Name, _workers[i].Www, null));

            _workers[i].Www.Dispose();
            // The i-- keeps the index on the element that moved into the removed slot.
            _workers.Remove(_workers[i]);
            i--;
        }
    }
}
