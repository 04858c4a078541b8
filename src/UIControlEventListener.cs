/*
 * Mirrors a UIControl's IsVisible and IsEnabled flags onto other objects through lists set in the
 * inspector. Awake falls back to the control on the same object and subscribes to both change
 * events. Start replays both handlers so targets match the current state before any change. Each
 * handler picks the entries bound to its event that have a target; DoEvent then sets activation or
 * script enables or sends a message, and DoColorEvent tints widgets with one of two colours.
 * OnDestroy unsubscribes.
 */
using UnityEngine;

/// <summary>
/// Listens to events sent by a UI control and performs actions based on them
/// </summary>
public class UIControlEventListener : MonoBehaviour
{
	public UIControl sender = null;
	public EventAction[] actions = null;
	public ColorEventAction[] colorActions = null;
	[System.Serializable]
	public enum ActionTypes
	{
		ActivateGameObject,
		DeactivateGameObject,
		EnableScripts,
		DisableScripts,
		SendMessage
	}
	[System.Serializable]
	public enum Events
	{
		IsVisibleChanged,
		IsEnabledChanged
	}

	[System.Serializable]
	public class EventAction
	{
		public Events targetEvent;
		public ActionTypes actionType;
		public GameObject target;
		public string message;
	}

	[System.Serializable]
	public class ColorEventAction
	{
		public Events targetEvent;
		public Transform target;
		public bool includeChildren;
		/// <summary>
		/// Both colours default to white, so an entry left unset paints its widgets white.
		/// </summary>
		public Color trueColor = Color.white;
		public Color falseColor = Color.white;
	}

	public void Awake()
	{
		if (sender == null)
		{
			sender = GetComponent<UIControl>();
		}
		if (sender != null)
		{
			sender.IsEnabledChanged += HandleSenderIsEnabledChanged;
			sender.IsVisibleChanged += HandleSenderIsVisibleChanged;
		}
	}

	void Start()
	{
        // Applies the control's current state once, since the change events only fire on later
        // changes.
        HandleSenderIsEnabledChanged(sender, System.EventArgs.Empty);
        HandleSenderIsVisibleChanged(sender, System.EventArgs.Empty);
	}

	void HandleSenderIsVisibleChanged(object sender, System.EventArgs e)
	{
		if (actions != null && actions.Length > 0)
		{
			foreach (EventAction a in actions)
			{
				if (a.targetEvent == Events.IsVisibleChanged && a.target != null)
				{
					// The flag is read from the control field, not from the event's sender
					// parameter, which shadows that field here.
					DoEvent(a, this.sender.IsVisible);
				}
			}
		}
		if (colorActions != null && colorActions.Length > 0)
		{
			foreach (ColorEventAction a in colorActions)
			{
				if (a.targetEvent == Events.IsVisibleChanged && a.target != null)
				{
					DoColorEvent(a, this.sender.IsVisible);
				}
			}
		}
	}

	/// <summary>
	/// Performs the specified event
	/// </summary>
	/// <param name="action">Event description</param>
	/// <param name="b">Value for the event</param>
	private void DoEvent(EventAction action, bool b)
	{
		switch (action.actionType)
		{
		// ActivateGameObject follows the flag and DeactivateGameObject follows its inverse.
		case ActionTypes.ActivateGameObject:
			action.target.SetActive(b);
			break;
		case ActionTypes.DeactivateGameObject:
			action.target.SetActive(!b);
			break;
		case ActionTypes.EnableScripts:
		case ActionTypes.DisableScripts:
			MonoBehaviour[] scripts = action.target.GetComponents<MonoBehaviour>();
			if (scripts != null)
			{
				foreach (MonoBehaviour m in scripts)
				{
					// EnableScripts sets enabled to the flag itself; DisableScripts sets it to the
					// inverse, so a false flag re-enables the scripts. Every MonoBehaviour on the
					// target is set, including this one when the target is this object.
					m.enabled = (action.actionType == ActionTypes.EnableScripts && b == true) || (action.actionType == ActionTypes.DisableScripts && b == false);
				}
			}
			break;
		case ActionTypes.SendMessage:
			if (!string.IsNullOrEmpty(action.message))
			{
				// The message is sent on every notification of the chosen event, whether the flag
				// is true or false.
				action.target.SendMessage(action.message);
			}
			break;
		}
	}

	/// <summary>
	/// Performs the specified event
	/// </summary>
	/// <param name="action">Event description</param>
	/// <param name="b">Value for the event</param>
	private void DoColorEvent(ColorEventAction action, bool b)
	{
		UIWidget[] widgets = null;
		if (action.includeChildren)
		{
			// The true argument also collects widgets on inactive children.
			widgets = action.target.GetComponentsInChildren<UIWidget>(true);
		}
		else
		{
			widgets = action.target.GetComponents<UIWidget>();
		}
		if (widgets != null && widgets.Length > 0)
		{
			Color c = (b == true) ? action.trueColor : action.falseColor;
			foreach (UIWidget w in widgets)
			{
				w.color = c;
			}
		}
	}
	
	void HandleSenderIsEnabledChanged(object sender, System.EventArgs e)
	{
		if (actions != null && actions.Length > 0)
		{
			foreach (EventAction a in actions)
			{
				if (a.targetEvent == Events.IsEnabledChanged && a.target != null)
				{
					DoEvent(a, this.sender.IsEnabled);
				}
			}
		}
		if (colorActions != null && colorActions.Length > 0)
		{
			foreach (ColorEventAction a in colorActions)
			{
				if (a.targetEvent == Events.IsEnabledChanged && a.target != null)
				{
					DoColorEvent(a, this.sender.IsEnabled);
				}
			}
		}
	}

	/// <summary>
	/// OnDestry this instance.
	/// </summary>
	private void OnDestroy()
	{
		if (sender != null)
		{
			sender.IsEnabledChanged -= HandleSenderIsEnabledChanged;
			sender.IsVisibleChanged -= HandleSenderIsVisibleChanged;
		}
	}
}
