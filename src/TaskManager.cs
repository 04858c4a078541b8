using System;
using System.Linq;
using System.Threading;
using com.fenbenix.td.utils.multithreading;
using UnityEngine;

public class TaskManager : BaseMediator
{
  private AsyncWorker _asyncWorker;
  private int _todo;
  private int _done;

  public static bool Exists { get; private set; }
  public static TaskManager Instance { get; private set; }
  public bool asyncDo = true;

  /// <summary>
  /// Дескриптор основного потока Unity.
  /// </summary>
  public Thread MainThread { get; private set; }

  #region BaseMediator

  public override void Awake()
  {
    Exists = true;
    Instance = this;
    base.Awake();
    // Captured here, so IsMainThread is only meaningful after Awake has run on the Unity thread;
    // calls before that compare against null and return false.
    MainThread = Thread.CurrentThread;

    // запускаем асинхронную обработку запросов
    if (_asyncWorker == null)
    {
      _asyncWorker = new AsyncWorker();
      // A disabled component still builds the worker but does not start it, and nothing shown
      // starts it later.
      if (enabled)
        _asyncWorker.Start();
    }
  }

  public override void Start() {}

  private void OnEnable() {}

  private void OnDisable() {}

  public override void Update()
  {
    // если есть - отдаем обратно результаты
    if (_asyncWorker != null)
      if (_asyncWorker.TryCompleteTasks())
      {
      }
  }

  #endregion

  /// <summary>
  /// Запустить задачу в основном потоке.
  /// Использовать для запуска Actions когда есть сомнения или Thread ID потока в котором запускает Action.
  /// Например, отдельный поток - сетевой, который не подконтролен игре, но ему надо дернуть метод в unity.
  /// </summary>
  public ITaskStatus DoInMainThread(Action method)
  {
    // The action goes in the second slot so it runs as the main-thread callback, not as background
    // work.
    return AddTask(new Task(null, method));
  }

  /// <summary>
  /// Запустить пользовательскую задачу.
  /// </summary>
  public ITaskStatus AddTask(ITask task)
  {

    // Throws a NullReferenceException if called before Awake has created the worker.
    return _asyncWorker.AddTask(task, asyncDo);
  }

  /// <summary>
  /// Запустить компактную задачу.
  /// </summary>
  /// <param name="method">Action, но с правилом: метод обрабатывает все необходимые данные и только 
  /// скачивает другие данные с помощью WWW если нужно. Так же проверяет корректность и обеспечивает 
  /// безопасное преобразование данных. Этот метод будет вызван в случае если все хорошо и скачивание 
  /// прошло успешно.
  /// В случае ошибки кода, может сделать другой fallback ход </param>
  public ITaskStatus AddTask(Action method)
  {
    ITask task = new Task(method, null);
    return _asyncWorker.AddTask(task, asyncDo);
  }

  /// <summary>
  /// Запустить группу задач в выполнение.
  /// </summary>
  public ITaskStatus[] AddTasks(ITask[] tasks)
  {
    return _asyncWorker.AddTasks(tasks, asyncDo).ToArray();
  }

  /// <summary>
  /// Являемся ли мы в потоке Unity?
  /// </summary>
  public bool IsMainThread()
  {
    Thread current = Thread.CurrentThread;
    if (MainThread == current)
      return true;
    return false;
  }

  private void OnDestroy()
  {
    // Cleared before stopping the worker so other scripts see the manager as gone during teardown.
    Exists = false;
    Instance = null;
    if (_asyncWorker != null)
    {
      _asyncWorker.Stop();
      // Stop comes before ClearTasks, so the queue is emptied only after the worker has been told
      // to halt.
      _asyncWorker.ClearTasks(); // чищу задачи, что бы Thread.Abort(не ругался, а то он может прибить игрокоский главный поток вместе со скриптами
    }
  }
}
