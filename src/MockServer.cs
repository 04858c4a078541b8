/*
 * Stands in for a remote server inside the Unity scene. Callers queue requests with
 * StartProcessing, and Update handles one step per frame, passing each request to the processor
 * named by the action type's TransactionInfoAttribute. The request is first turned into the
 * processor's request type: bytes are decompressed, and text is parsed when it looks like JSON or
 * XML. MakeResponce formats the processor's result, optionally compresses it, and hands it to
 * Done. Asynchronous processors run as TaskManager tasks and are polled each frame; while one is
 * pending no other queued action starts, so responses keep queue order.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.logic;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using System.Text;
public class MockServer : MonoBehaviour
{
    #region Singleton

    public static MockServer Instance { get; private set; }

    #endregion

    #region Inspector variables

    public FormatTypes format = FormatTypes.Object;
    public TextAsset defaultProfile;
    public bool ignoreSavedProfileOnStart;

    /// <summary>
    /// gzip the response
    /// </summary>
    public bool zipResponce;

    private string _snid;
    #endregion

    #region Callback

    /// <summary>
    /// response callback
    /// First string - action Id
    /// Second object - response
    /// Third Exception - in case an exception has occurred, otherwise null
    /// </summary>
    public event Action<string, object, Exception> Done;

    #endregion

    #region ActionQueue

    /// <summary>
    /// One queued request; task is set only when the item took the asynchronous path in Update.
    /// </summary>
    private class ActionQueueItem
    {
        public string id;
        public ServerAction action;
        public IActionProcessor processor;
        public bool async = false;
        public ITask task;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Requests waiting to start, in the order StartProcessing received them.
    /// </summary>
    private Queue<ActionQueueItem> _actionQueue = new Queue<ActionQueueItem>();
    /// <summary>
    /// Holds at most one item: Update moves an item here only when this queue is empty, and takes
    /// nothing new from _actionQueue until it drains.
    /// </summary>
    private Queue<ActionQueueItem> _inProcessQueue = new Queue<ActionQueueItem>();

    #endregion

    #region Unity methods

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    #endregion

    #region Server process methods

    /// <summary>
    /// A type without TransactionInfoAttribute is not queued and never gets a Done callback.
    /// </summary>
    public void StartProcessing(string id, ServerActionTypes type, object request)
    {
        TransactionInfoAttribute taInfo = EnumHelper.GetAttributeOrNull<TransactionInfoAttribute>(type);
        if (taInfo != null)
        {
            ActionQueueItem item = new ActionQueueItem();
            item.id = id;
            // If the converted request is not a ServerAction, for example plain text that is
            // neither JSON nor XML, action is null and the processor receives null.
            item.action = GetActionObject(request, taInfo.RequestType) as ServerAction;
            item.processor = Activator.CreateInstance(taInfo.ProcessorType) as IActionProcessor;
            item.async = taInfo.AsyncProcessor;

            _actionQueue.Enqueue(item);
        }
    }

    private object GetActionObject(object request, Type targetType)
    {
        if (request is byte[])
        {
            request = Encoding.UTF8.GetString(NetUtility.Zip(request as byte[], System.IO.Compression.CompressionMode.Decompress));
        }
        if (request is string)
        {
            string reqStr = request as string;

            if (NetUtility.IsJson(reqStr))
            {
                return SerializeUtility.JsonStr2Obj(reqStr, targetType);
            }
            else if (NetUtility.IsXml(reqStr))
            {
                return SerializeUtility.XmlStr2Obj(reqStr, targetType);
            }
            else
            {
                return reqStr;
            }
        }
        else
        {
            return request;
        }
    }

    /// <summary>
    /// With format Object a non-string result stays an object, so zipResponce only takes effect for
    /// string results or the Json and Xml formats.
    /// </summary>
    private void MakeResponce(string id, object responce)
    {
        if (!(responce is string))
        {
            switch (format)
            {
                case FormatTypes.Json:
                    responce = SerializeUtility.Obj2JsonStr(responce);
                    break;
                case FormatTypes.Xml:
                    responce = SerializeUtility.Obj2XmlStr(responce);
                    break;
                default:
                    break;
            }
        }
        if ((zipResponce) && (responce is string))
        {
            responce = NetUtility.Zip(Encoding.UTF8.GetBytes(responce as string), System.IO.Compression.CompressionMode.Compress);
        }

        if (Done != null)
        {
            Done(id, responce, null);
        }
    }

    #endregion

    #region Unity methods

    private void Update()
    {
        // The head item is only polled, so an unfinished task holds back every queued action
        // behind it.
        if (_inProcessQueue.Count > 0)
        {
            ActionQueueItem item = _inProcessQueue.Peek();
            if (item.task.GetTaskStatus().Status == TaskStates.Complete)
            {
                _inProcessQueue.Dequeue();
                MakeResponce(item.id, item.task.Return);
            }
        }
        else if (_actionQueue.Count > 0)
        {
            ActionQueueItem item = _actionQueue.Dequeue();
            // Without a TaskManager, an action marked async falls back to the synchronous Process
            // call.
            if (item.async && (TaskManager.Instance != null))
            {
                item.task = item.processor.StartProcess(item.action);
                TaskManager.Instance.AddTask(item.task);
                _inProcessQueue.Enqueue(item);
            }
            else
            {

                object result;
                try
                {
                    result = item.processor.Process(item.action);
                }
                catch (Exception e)
                {
                    if (Done != null)
                    {
                        Done(item.id, null, e);
                    }
                    // An exception goes to Done with a null response, and MakeResponce is skipped
                    // for that item.
                    return;
                }
                MakeResponce(item.id, result);
            }
        }
    }

    #endregion
}
