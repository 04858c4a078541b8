/*
 * Routes named events between components. Each handler is registered under a string name and
 * combined into one multicast delegate for that name, and invoking the name calls the handlers in
 * the order they were added. Awake sets the static Instance and OnDestroy clears it, so callers
 * reach the live manager through that property. When the last handler for a name is removed, its
 * entry is dropped, so checking or invoking an unknown name returns false or does nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using com.fenbenix.td.core;

public class GlobalEventManager : BaseMediator
{
    /// <summary>
    /// Delegates are immutable, so the += and -= below replace Event with a new delegate. Keeping
    /// it inside this object lets the dictionary entry see that change without the entry being
    /// stored again.
    /// </summary>
    private class GlobalEventListener
    {
        private EventHandler<GlobalEventsArgs> _event;

        public EventHandler<GlobalEventsArgs> Event
        {
            get { return _event; }
            set { _event = value; }
        }
    };

    public bool debug = false;
    private Dictionary<string, GlobalEventListener> _globalEvents = new Dictionary<string, GlobalEventListener>();

    public bool DebugMode
    {
        get { return debug; }
        set { debug = value; }
    }

    public static GlobalEventManager Instance { get; private set; }

    #region monobehaviour
    public override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    #region globalevents
    public void AddEventHandler(string eventName, EventHandler<GlobalEventsArgs> action)
    {
        GlobalEventListener listener;
        // The first handler for a name creates its listener. Adding the same delegate twice
        // subscribes it twice, so it then runs twice per invoke.
        if (!_globalEvents.TryGetValue(eventName, out listener))
        {
            listener = new GlobalEventListener();
            _globalEvents.Add(eventName, listener);
        }
        listener.Event += action;
    }

    public void RemoveEventHandler(string eventName, EventHandler<GlobalEventsArgs> action)
    {
        GlobalEventListener listener;
        if (_globalEvents.TryGetValue(eventName, out listener))
        {
            listener.Event -= action;
            // Removing the last handler leaves Event null, and the entry is then deleted. Removing
            // a handler that was never added leaves Event unchanged.
            if (listener.Event == null)
            {
                _globalEvents.Remove(eventName);
            }
        }
    }

    /// <summary>
    /// Вызов события с параметрами по умолчанию
    /// </summary>
    /// <param name="eventName">Имя события</param>
    public void InvokeEventHandlers(string eventName)
    {
        GlobalEventListener listener;
        if (_globalEvents.TryGetValue(eventName, out listener) && listener.Event != null)
        {
            // Every handler gets a null sender and one new GlobalEventsArgs, shared by all
            // handlers in this call.
            listener.Event(null, new GlobalEventsArgs());
        }
    }
    /// <summary>
    /// Вызов события с указанными параметрами
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="evtArgs">Event args</param>
    public void InvokeEventHandlers(string eventName, System.Object sender, GlobalEventsArgs evtArgs)
    {
        GlobalEventListener listener;
        if (_globalEvents.TryGetValue(eventName, out listener) && listener.Event != null)
        {
            listener.Event(sender, evtArgs);
        }
    }

    public bool HasEventHandlers(string eventName)
    {
        GlobalEventListener listener;
        // Adding a null action creates an entry whose Event stays null, which is why this check
        // and the ones before invoking test for null.
        return _globalEvents.TryGetValue(eventName, out listener) && listener.Event != null;
    }

    #endregion

    #region states
    public bool InMetaGame
    {
        get
        {
            // True only when GameManager.Exists is false and Unity is not loading a level.
            return !GameManager.Exists && !Application.isLoadingLevel;
        }
    }

    #endregion
}
