/*
 * Base for panels switched by a UIPanelManager, running each transition through an optional tween
 * container. StartActivating makes the object active, raises EventStartActivating and calls
 * tweenContainer.Play(false). When the tweens finish, or at once when there are none, Activated
 * raises EventActivated and calls OnActivated, first waiting while the loading screen is shown.
 * StartDeactivating calls Play(true), then raises EventDeactivated and, with deactivateOnDismiss,
 * deactivates the object. Subclasses hook in through the empty virtual On methods.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIPanelController : BaseMediator
{
	public UITweenContainer tweenContainer;
	public bool deactivateOnDismiss;
	public string backPanelName = string.Empty;

	private bool _start;

	public event EventHandler EventStartActivating;
	public event EventHandler EventActivated;
	public event EventHandler EventStartDeactivating;
	public event EventHandler EventDeactivated;
	public event EventHandler EventStart;

	public UIPanelManager Manager { get; set; }

	public bool IsStart
	{
		get { return _start; }
	}

	public bool IsCurrent
	{
		get { return Manager != null && Manager.CurrentPanel == this; }
	}

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		// Start work runs once. With deactivateOnDismiss set, the panel deactivates itself after
		// OnStart until it is first activated.
		if (!_start)
		{
			if (EventStart != null)
				EventStart(this, EventArgs.Empty);

			OnStart();

			if (deactivateOnDismiss)
				gameObject.SetActive(false);

			_start = true;
		}
	}

	public void StartActivating(EventArgs finishArgs = null)
	{
		if (deactivateOnDismiss || !gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);

		if (EventStartActivating != null)
			EventStartActivating(this, EventArgs.Empty);

		OnStartActivating();

		if (tweenContainer != null)
		{
			// Removing before adding keeps one subscription when the last activation's tweens have
			// not finished; the handler removes itself when they finish.
			tweenContainer.AllTweensFinished -= ActivatingTweensFinished;
			tweenContainer.AllTweensFinished += ActivatingTweensFinished;
			tweenContainer.Play(false, finishArgs);
		}
		else
		{
			Activated(finishArgs);
		}
	}

	public void StartSetCurrent()
	{
		if (Manager != null)
			Manager.StartSetCurrentPanel(name);
	}

	private void ActivatingTweensFinished(object sender, EventArgs e)
	{
		if (tweenContainer != null)
			tweenContainer.AllTweensFinished -= ActivatingTweensFinished;

		Activated(e);
	}

	private void Activated(EventArgs e = null)
	{
		// While the loading screen is visible, a coroutine checks each frame until it hides and
		// then activates. The original event args are not carried over, so the handlers get null.
		if (null != UILoadScreen.Instance && !UILoadScreen.Instance.IsHiden)
		{
			StartCoroutine(WaitForLoadingScreen());
		}
		else
		{
			if (EventActivated != null)
				EventActivated(this, e);

			OnActivated(e);
		}
	}

	public void StartDeactivating(EventArgs e = null)
	{
		if (EventStartDeactivating != null)
			EventStartDeactivating(this, e);

		OnStartDeactivating();

		if (tweenContainer != null)
		{
			tweenContainer.AllTweensFinished -= DeactivatingTweensFinished;
			tweenContainer.AllTweensFinished += DeactivatingTweensFinished;
			tweenContainer.Play(true, e);
		}
		else
		{
			Deactivated();
		}
	}

	private void DeactivatingTweensFinished(object sender, EventArgs e)
	{
		if (tweenContainer != null)
			tweenContainer.AllTweensFinished -= DeactivatingTweensFinished;

		Deactivated();
	}

	private void Deactivated()
	{
		if (EventDeactivated != null)
			EventDeactivated(this, EventArgs.Empty);

		OnDeactivated();

		if (deactivateOnDismiss)
			gameObject.SetActive(false);
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnStartActivating()
	{
	}

	protected virtual void OnActivated(EventArgs e)
	{
	}

	protected virtual void OnStartDeactivating()
	{
	}

	protected virtual void OnDeactivated()
	{
	}

	protected IEnumerator WaitForLoadingScreen()
	{
		while (!UILoadScreen.Instance.IsHiden)
			yield return null;

		Activated(null);
	}

	public void Back()
	{
		// Does nothing while the tutorial locks the back button. With no backPanelName, it passes
		// -1 to the manager, as Close does.
		if (Manager != null && !TutorialManager.Instance.CheckLock("BackButton"))
		{
			if (!string.IsNullOrEmpty(backPanelName))
				Manager.StartSetCurrentPanel(backPanelName);
			else
				Manager.StartSetCurrentPanel(-1);
		}
	}

	public void Close()
	{
		if (Manager != null)
			Manager.StartSetCurrentPanel(-1);
	}
}
