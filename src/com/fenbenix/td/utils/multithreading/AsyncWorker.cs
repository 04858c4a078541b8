/*
 * Runs tasks on one background thread and hands them back for completion on the caller's thread.
 * AddTask queues a task in _todoQueue and signals the worker, which runs Do and moves the task to
 * _doneQueue. TryCompleteTasks, polled by the owner, drains _doneQueue and calls Complete on each
 * task. A task added with doAsync false runs Do at once on the caller, but Complete still waits
 * for TryCompleteTasks.
 */
using System.Collections.Generic;
using System.Threading;

namespace com.fenbenix.td.utils.multithreading
{
	public class AsyncWorker
	{
        private Queue<ITask> _todoQueue;
        private Queue<ITask> _doneQueue;
        /// <summary>
        /// Lets TryCompleteTasks skip the lock when nothing is done; it is set or cleared only
        /// together with _doneQueue, under that queue's lock.
        /// </summary>
        private volatile bool _containsDoneTasks;

        private Thread _workerThread;
        /// <summary>
        /// Wakes the worker when a task is added or Stop is called; each Set releases a single
        /// wait.
        /// </summary>
        private EventWaitHandle _continueEvent;

        public bool Enabled { get; private set; }

	    public int ToDoCount
	    {
	        get
	        {
                lock (_todoQueue)
                { 
                    return _todoQueue.Count;
	            }
            }
	    }

        public int DoneCount
        {
            get
            {
                lock (_doneQueue)
                {
                    return _doneQueue.Count;
                }
            }
        }

		public AsyncWorker()
		{
            _todoQueue = new Queue<ITask>();
            _doneQueue = new Queue<ITask>();
            _continueEvent = new AutoResetEvent(false);
		}

		public void Start()
		{
            if (!Enabled)
            {
                Enabled = true;
                // Calling Start while running does nothing; Reset drops any stale signal before
                // the new thread starts.
                _continueEvent.Reset();
                _workerThread = new Thread(WorkerMethod);
                _workerThread.Start();
            }
		}

        public void Stop()
        {
            if (Enabled)
            {
                Enabled = false;
                // Wakes a waiting worker so it sees Enabled false and leaves its loop. The thread
                // isn't joined, so a task in progress finishes on its own, and queued tasks stay
                // for a later Start.
                _continueEvent.Set();
                _workerThread = null;
            }
        }

	    public void ClearTasks()
	    {
            lock (_todoQueue)
            {
                _todoQueue.Clear();
            }

            lock (_doneQueue)
            {
                _doneQueue.Clear();
                _containsDoneTasks = false;
            }
	    }

        public ITaskStatus AddTask(ITask task, bool doAsync)
        {
            if (doAsync)
            {
                lock (_todoQueue)
                {
                    _todoQueue.Enqueue(task);
                }

                _continueEvent.Set();
            }
            else
            {
                task.Do();
                lock (_doneQueue)
                {
                    _doneQueue.Enqueue(task);
                    _containsDoneTasks = true;
                }
            }

            return task.GetTaskStatus();
        }

        /// <summary>
        /// A lazy iterator: tasks are added only as the result is enumerated, so a caller that
        /// never enumerates it adds none.
        /// </summary>
        public IEnumerable<ITaskStatus> AddTasks(IEnumerable<ITask> tasks, bool doAsync)
        {
            foreach (ITask task in tasks)
            {
               yield return AddTask(task, doAsync);
            }
        }

        private void WorkerMethod()
        {
            while (Enabled)
            {
                ITask action;

                lock (_todoQueue)
                {
                    action = _todoQueue.Count > 0 ? _todoQueue.Dequeue() : null;
                }

                if (action == null)
                {
                    // Waits only after finding the queue empty; a Set from AddTask between the
                    // check and the wait stays signalled, so that task isn't missed.
                    _continueEvent.WaitOne();
                    continue;
                }

                action.Do();

                lock (_doneQueue)
                {
                    _doneQueue.Enqueue(action);
                    _containsDoneTasks = true;
                }
            }
        }

        /// <summary>
        /// Завершаем все задачи, которые находятся в очереди
        /// </summary>
        /// <returns>Были ли завершены задачи?</returns>
        public bool TryCompleteTasks()
        {
            if (_containsDoneTasks)
            {
                ITask[] tasks = null;
                lock (_doneQueue)
                {
                    if (_doneQueue.Count > 0)
                    {
                        tasks = _doneQueue.ToArray();
                        _doneQueue.Clear();
                        _containsDoneTasks = false;
                    }
                }
                
                if (tasks != null && tasks.Length > 0)
                {
                    // Complete runs outside the lock, so the worker can keep queuing finished
                    // tasks while callbacks run.
                    foreach (ITask task in tasks)
                    {
                        task.Complete();
                    }
                    return true;
                }
            }

            return false;
        }
	}
}
