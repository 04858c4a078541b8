using System;

namespace com.fenbenix.td.utils.multithreading
{
    /// <summary>
    /// Задачи, которые выполняются потоком AsyncWorker
    /// </summary>
    /// <typeparam name="TArg">Тип аргумента, который передается в точку входа задачи</typeparam>
    /// <typeparam name="TResult">Тип возвращаемого значения</typeparam>
    public class Task<TArg, TResult> : ITask
    {
        private TaskStatus _taskStatus;
        
        /// <summary>
        /// Точка входа для асинхронного вызова
        /// </summary>
        private Func<TArg, TResult> _onDo; 
        
        /// <summary>
        /// Действие, которые выполняет после обработки задачи
        /// </summary>
        private Action<TArg, TResult> _onComplete;

        /// <summary>
        /// Do stores the result of onDo. Complete later passes the same Arg and Result to
        /// onComplete. Either delegate may be null.
        /// </summary>
        public Task(Func<TArg, TResult> onDo, Action<TArg, TResult> onComplete, TArg arg)
        {
            Arg = arg;

            _onDo = onDo;
            _onComplete = onComplete;

            _taskStatus = new TaskStatus();
            _taskStatus.Status = TaskStates.ToDo;
        }

        /// <summary>
        /// Arg becomes default(TArg), for example null for reference types.
        /// </summary>
        public Task(Func<TArg, TResult> onDo, Action<TArg, TResult> onComplete) : this(onDo, onComplete, default(TArg))
        {
        }

        public TArg Arg { get; private set; }

        public TResult Result { get; private set; }

        /// <summary>
        /// A cancelled task is skipped. An exception from onDo is stored rather than thrown, so the
        /// worker thread keeps running, and the status still ends as Done unless it was cancelled.
        /// </summary>
        public void Do()
        {
            lock (_taskStatus)
            {
                if (_taskStatus.Status == TaskStates.Cancel)
                    return;

                _taskStatus.Status = TaskStates.Doing;
            }

            try
            {
                if (_onDo != null)
                    Result = _onDo(Arg);
            }
            catch (Exception e)
            {
                Exception = e;
            }

            // A cancel that came while onDo ran stands, so Complete skips the task.
            lock (_taskStatus)
            {
                if (_taskStatus.Status != TaskStates.Cancel)
                    _taskStatus.Status = TaskStates.Done;
            }
        }

        /// <summary>
        /// onComplete runs only when onDo did not throw; otherwise the stored exception is logged
        /// instead. A task already cancelled at this point is skipped and keeps the Cancel state.
        /// </summary>
        public void Complete()
        {
            if (_taskStatus.Status == TaskStates.Cancel)
                return;

            if (Exception == null)
            {
                if (_onComplete != null)
                    _onComplete(Arg, Result);
            }
            else
            {
                Logger.LogError(Exception.ToString());
            }

            _taskStatus.Status = TaskStates.Complete;
        }

        public ITaskStatus GetTaskStatus()
        {
            return _taskStatus;
        }

        /// <summary>
        /// Возвращает null, если ошибок не было
        /// </summary>
        public Exception Exception { get; private set; }

        public object Return { get; private set; }
    }

    /// <summary>
    /// Same life cycle as the generic task, but without an argument or a result.
    /// </summary>
    public class Task : ITask
    {
        private TaskStatus _taskStatus;
        
        /// <summary>
        /// Точка входа для асинхронного вызова
        /// </summary>
        private Action _onDo;

        /// <summary>
        /// Действие, которые выполняет после обработки задачи
        /// </summary>
        private Action _onComplete;

        public Task(Action onDo, Action onComplete)
        {
            _onDo = onDo;
            _onComplete = onComplete;

            _taskStatus = new TaskStatus();
            _taskStatus.Status = TaskStates.ToDo;
        }

        public Task(Action onDo) : this(onDo, null)
        {
        }

        /// <summary>
        /// Same rules as the generic Do: cancelled tasks are skipped, and exceptions are stored so
        /// the status still becomes Done unless it was cancelled.
        /// </summary>
        public void Do()
        {
            lock (_taskStatus)
            {
                if (_taskStatus.Status == TaskStates.Cancel)
                    return;

                _taskStatus.Status = TaskStates.Doing;
            }

            try
            {
                if (_onDo != null)
                    _onDo();
            }
            catch (Exception e)
            {
                Exception = e;
            }

            // A cancel that came while onDo ran stands, so Complete skips the task.
            lock (_taskStatus)
            {
                if (_taskStatus.Status != TaskStates.Cancel)
                    _taskStatus.Status = TaskStates.Done;
            }
        }

        /// <summary>
        /// onComplete runs only if onDo did not throw; otherwise the exception is logged.
        /// </summary>
        public void Complete()
        {
            if (_taskStatus.Status == TaskStates.Cancel)
                return;

            if (Exception == null)
            {
                if (_onComplete != null)
                    _onComplete();
            }
            else
            {
                Logger.LogError(Exception.ToString());
            }

            _taskStatus.Status = TaskStates.Complete;
        }

        public ITaskStatus GetTaskStatus()
        {
            return _taskStatus;
        }

        /// <summary>
        /// Возвращает null, если ошибок не было
        /// </summary>
        public Exception Exception { get; private set; }

        public object Return { get; private set; }
    }
}
