/*
 * Shows a countdown for a timed buff named eventName plus the login type. The buff is looked up in
 * Start and again whenever the profile's buff collection reports a change. UpdateTimer runs on
 * start, on a changed buff while the object is active, and every 30th frame. When the buff is
 * missing or no longer active, the label is hidden and EventEnd fires once, after which its
 * subscribers are dropped.
 */
using System;
using com.fenbenix.td.model;
using UnityEngine;

public class EventLevelTimer : MonoBehaviour
{
	public UILabel timer;
	public string eventName;

	private Buff _currentBuff;

	public event EventHandler EventEnd;

	private void Awake()
	{
		if (ProfileManager.Instance != null)
		{
			ProfileManager.Instance.Profile.Buffs.PropertiesChanged += this.ProfileBuffs_PropertiesChanged;
		}
	}

	private void ProfileBuffs_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
	{
		Buff b = ProfileManager.Instance.Profile.GetActiveBuff(eventName + ProfileManager.LoginType);
		// If the buff is the same object as before, nothing is redrawn; the periodic refresh keeps
		// the text current.
		if (b == _currentBuff)
		{
			return;
		}
		else
		{
			_currentBuff = b;
		}

		// While the object is inactive, only the new buff is stored; the label is refreshed the
		// next time Update runs.
		if (base.enabled && base.gameObject.activeSelf && base.gameObject.activeInHierarchy)
		{
			this.UpdateTimer();
		}
	}

	private void Start()
	{
		_currentBuff = ProfileManager.Instance.Profile.GetActiveBuff(eventName + ProfileManager.LoginType);

		this.UpdateTimer();
	}

	private void Update()
	{
		if (Time.frameCount % 30 == 0)
		{
			this.UpdateTimer();
		}
	}

	private void UpdateTimer()
	{
		if (_currentBuff == null)
		{
			this.timer.enabled = false;
			if (this.EventEnd != null)
			{
				this.EventEnd(this, EventArgs.Empty);
				// Nulling the event makes the end notification one-shot, because this branch is
				// reached again on every later refresh.
				this.EventEnd = null;
			}
		}
		else if (!ProfileManager.Instance.Profile.IsActiveBuff(_currentBuff.Name))
		{
			this.timer.enabled = false;
			if (this.EventEnd != null)
			{
				this.EventEnd(this, EventArgs.Empty);
				this.EventEnd = null;
			}
		}
		else
		{
			if (!this.timer.enabled)
			{
				this.timer.enabled = true;
			}
			// Remaining time is measured against the buff's end time in UTC.
			TimeSpan time = _currentBuff.DtEndTime - DateTime.UtcNow;
			this.timer.text = DateTimeExtensions.ToTimerString(time);
		}
	}

	private void OnDestroy()
	{
		if (ProfileManager.Instance != null)
		{
			ProfileManager.Instance.Profile.Buffs.PropertiesChanged -= this.ProfileBuffs_PropertiesChanged;
		}
	}
}
