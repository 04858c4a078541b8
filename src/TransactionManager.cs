/*
 * Builds named transaction workers from a child settings object and sends each transaction to one
 * of them: by explicit worker name, by action type through the route table, or else to the default
 * worker. SetSettings must run before any Send, because it creates the worker and route
 * dictionaries; Awake calls it with the serialized settings name. While locked, every Send aborts
 * the transaction one frame later instead of starting it, and Lock can also abort what the workers
 * already hold.
 */
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.transaction;
using UnityEngine;

public class TransactionManager : BaseMediator
{
    public static TransactionManager Instance { get; private set; }

    public string settingsName;

	public override void Awake()
    {
        base.Awake();

        Instance = this;

        SetSettings(settingsName);
    }

    public void SetSettings(string name)
    {
        settingsName = name;

        // The settings component is looked up on a child transform with exactly this name.
        TransactionManagerSettings settings = transform.FindChild(settingsName).GetComponent<TransactionManagerSettings>();

        // Each call replaces all three lookups, so workers from an earlier call, and any
        // transactions they still hold, can no longer be reached through this manager.
        _workersDict = new Dictionary<string, TransactionWorker>();
        TransactionWorker worker = null;
        foreach (var _workerSetting in settings.workers)
        {
            // The configured address is passed as both the preference key and the fallback value.
            string add = GlobalPreferences.Instance.GetValue(_workerSetting.address, _workerSetting.address).ToString();

            switch (_workerSetting.type)
            {
                case WorkerTypes.HTTP:
                    worker = new HTTPTransactionWorker(_workerSetting.name, add, _workerSetting.requestFormat);
                    break;
                case WorkerTypes.SignedHTTP:
                    worker = new SignedHTTPTransactionWorker(_workerSetting.name, add, _workerSetting.requestFormat);
                    break;
                case WorkerTypes.Mock:
                    worker = new MockTransactionWorker(_workerSetting.name, add, _workerSetting.requestFormat);
                    break;
            }
            worker.ZipRequest = _workerSetting.zipRequest;
            worker.UnZipResponse = _workerSetting.unzipResponce;
            // Dictionary.Add throws on a duplicate worker name, and the route and default lookups
            // below throw KeyNotFoundException for names not defined in the worker list.
            _workersDict.Add(_workerSetting.name, worker);
        }
        _routeDict = new Dictionary<ServerActionTypes, TransactionWorker>();
        foreach (RouteSettings route in settings.route)
        {
            _routeDict.Add(route.actionType, _workersDict[route.workerName]);
        }

        _defaultWorker = _workersDict[settings.defaultWorker];
    }

	public void Send(Transaction transaction)
    {
        if (_locked)
        {
            StartCoroutine(Aborting(transaction));
            return;
        }

        // A transaction with no action, or with an action type that has no route, goes to the
        // default worker.
        if (transaction.Action != null && _routeDict.ContainsKey(transaction.Action.Type))
        {
			_routeDict[transaction.Action.Type].Start(transaction);
		}
		else
		{
			_defaultWorker.Start(transaction);
		}
	}

    public void Send(ServerActionTypes type, Transaction transaction)
    {
        if (_locked)
        {
            StartCoroutine(Aborting(transaction));
            return;
        }

        if (_routeDict.ContainsKey(type))
        {
			_routeDict[type].Start(transaction);
		}
		else
		{
			_defaultWorker.Start(transaction);
		}
	}

    public void Send(string workerName, Transaction transaction)
    {
        if (_locked)
        {
            StartCoroutine(Aborting(transaction));
            return;   
        }
        // There is no fallback here, so an unknown worker name throws KeyNotFoundException.
        _workersDict[workerName].Start(transaction);
	}

    /// <summary>
    /// The abort runs one frame later, after Send has returned to its caller.
    /// </summary>
    IEnumerator Aborting(Transaction transaction)
    {
        yield return null;
        transaction.Abort();
    }

    bool _locked = false;

    /// <param name="abortCurrent">true - отменим текущие транзакции, false - текущие будут выполнены</param>
    public void Lock(bool abortCurrent)
    {
        _locked = true;
        if(abortCurrent)
            foreach (TransactionWorker worker in _workersDict.Values)
            {
                worker.AbortCurrentTransactions();
            }
    }

    public void Unlock()
    {
        _locked = false;
    }

    /// <summary>
    /// All three are null until SetSettings fills them.
    /// </summary>
    private Dictionary<string, TransactionWorker> _workersDict = null;
	private Dictionary<ServerActionTypes, TransactionWorker> _routeDict = null;
	private TransactionWorker _defaultWorker = null;
}
