/*
 * Shows a queued push notification in a panel with a close button and an action button, and wires
 * itself up only when IosNotificationManager exists. Each time the panel starts activating, it
 * dequeues one pending notification and fills the label and button texts from it. That
 * notification is stored so the action button can later open the score panel for leaderboard
 * notifications.
 */
using System;
using UnityEngine;
public class PushNotificationPanelController : MonoBehaviour
{
	[SerializeField]
	private UIButtonController		_button1;
	[SerializeField]
	private UIButtonController		_button2;
	[SerializeField]
	private UIPanelController		_panel;
	[SerializeField]
	private UILabel					_textLabel;
	[SerializeField]
	private MenuInitPanel 			_menuPanel;

	private PushNotificationInfo	_notification;

	private void Start()
	{
	}

	public virtual void Awake()
	{
		if (!IosNotificationManager.Exists)
		{
			return;
		}

		_button2.Click += delegate (object x, EventArgs y)
		{
			_panel.Close();
		};

		_button1.Click += delegate (object x, EventArgs y)
		{
			// The stored notification is set only on activation, so a click before any
			// notification has been shown does nothing, and so does a click for a type other than
			// leaderboard.
			if (_notification == null)
			{
				return;
			}

			if (_notification.Type == PushNotificationType.Leaderboard)
			{
				// Passes whether Difficulty is above zero as the second argument.
				_menuPanel.GoToScorePanel(_notification.LevelName, _notification.Difficulty > 0);       
			}
		};

		_panel.EventStartActivating += delegate (object x, EventArgs y)
		{
			var notify = IosNotificationManager.Instance.DequeuePendingNotification();
			// With nothing queued, the label, the buttons and the stored notification keep their
			// earlier values.
			if (notify == null)
				return;

			_textLabel.text = notify.Text;
			_button2.Text = Localization.instance.Get("#PUSH_NOTIFICATION_PANEL_CLOSE");
			if (notify.Type == PushNotificationType.Leaderboard)
			{
				_button1.Text = Localization.instance.Get("#PUSH_NOTIFICATION_PANEL_LEADEROARDS");
			}
			else
			{
				_button1.Text = "N/A";
			}
			_notification = notify;
		};

	}

	private void Update()
	{
	}

}
