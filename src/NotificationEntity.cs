/*
 * A notification shown on screen. It takes its text and icon from a NotificationSL and places
 * itself either over a world position, mapped onto the UI camera, or under a given transform. It
 * then floats up and is dismissed by a tap, a timer or a button. Show may pause play, and Dismiss
 * resumes it. _showCount acts as a generation number: each showing and each Deactivate bumps it,
 * and running coroutines quit once it no longer matches, so a stale timer cannot dismiss a newer
 * showing.
 */
using System;
using System.Collections;
using UnityEngine;
using com.fenbenix.td.core;

public class NotificationEntity : GameEntity
{
	public string notificationType;
	public DialogSL parentDialog;
	/// <summary>
	/// Local distance the notification rises while floating in; it is also the extra lift for a
	/// second notification over the same owner.
	/// </summary>
	public float floatHeight = 40f;
	/// <summary>
	/// Seconds the float-up lasts, counted with Time.deltaTime.
	/// </summary>
	public float showDuration = 1f;
	public iTween.EaseType easeType = iTween.EaseType.easeOutCubic;

	[SerializeField]
	protected Vector3 _offset;
	protected NotificationSL _setting;
	protected bool _tweenCompleted;
	protected Transform _notificationsContainer;
	protected Component _dismissButton;
	protected UISprite _icon;
	protected UILabel _text;

	/// <summary>
	/// Added to the text by the next InitializeWithNotificationSL and then cleared, so AppendText
	/// must come before that call.
	/// </summary>
	private string _appendText;
	private int _showCount;
	/// <summary>
	/// Set only when Show itself paused play, so Dismiss resumes what it paused even without
	/// resumeOnDismiss.
	/// </summary>
	private bool _pausedGame;

	public event EventHandler onNotificationDismiss;

	public NotificationSL setting
	{
		get { return _setting; }
	}

	public bool tweenCompleted
	{
		get { return _tweenCompleted; }
	}

	public Vector3 offset
	{
		get { return _offset; }
	}

	public override void Awake()
	{
		base.Awake();
		// Every child lookup is optional; missing Icon or Text children leave SetIcon and SetText
		// with nothing to do.
		Transform found = SearchForGameObject(info.transform, "Icon");
		if (null != found)
			_icon = found.GetComponent<UISprite>();
		found = SearchForGameObject(info.transform, "Text");
		if (null != found)
			_text = found.GetComponent<UILabel>();
		_dismissButton = SearchForGameObject(info.transform, "DismissButton");
		_notificationsContainer = info.transform.parent;
		if (null == _notificationsContainer && NotificationManager.Instance != null)
			_notificationsContainer = NotificationManager.Instance.transform;
	}

	public override void Update()
	{
		base.Update();
		// Taps count only once the show tween is over, so the tap that opened the dialog does not close it.
		if (!isActive || !_tweenCompleted || _setting == null || !_setting.tapOnScreenDismiss)
			return;
		if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
			Dismiss();
	}

	public virtual void InitializeWithNotificationSL(NotificationSL settings)
	{
		if (settings == null)
			return;
		_setting = settings;
		// A localization key wins over the raw text.
		string text = !string.IsNullOrEmpty(settings.locKey) ? Localization.instance.Get(settings.locKey) : settings.text;
		SetText(text + _appendText);
		_appendText = null;
		SetIcon(settings.icon);
	}

	public void AppendText(string text)
	{
		_appendText = text;
	}

	public virtual bool Show()
	{
		_tweenCompleted = false;
		if (null != _dismissButton)
			_dismissButton.gameObject.SetActive(false);
		_pausedGame = false;
		// Play is paused only from the Play state, so a notification shown during a pause does not
		// claim that pause as its own.
		if (_setting != null && _setting.pauseGameOnAppear && GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play)
		{
			GameManager.Instance.SetState(GameStates.Pause, new GamePlayStateEventArgs(GamePlayStates.TalkNotification));
			_pausedGame = true;
		}
		return true;
	}

	public virtual void ShowWithOwner(GameEntity ownerEntity)
	{
		ShowWithOwner(ownerEntity, false);
	}

	public virtual void ShowWithOwner(GameEntity ownerEntity, bool sameOwner)
	{
		if (null == ownerEntity || null == ownerEntity.info.transform)
			return;
		// Show resets the state and may pause the game; ShowAtPosition then places the
		// notification and starts its animation.
		Show();
		ShowAtPosition(ownerEntity.info.transform.position);
		// A second notification over the same owner starts one step higher so the two do not overlap.
		if (sameOwner)
			info.transform.localPosition += Vector3.up * floatHeight;
	}

	public virtual void ShowWithTransform(Transform ownerTransform)
	{
		// The notification is reparented and snapped to the owner's origin at unit scale; unlike
		// ShowAtPosition, _offset is not applied.
		info.transform.parent = ownerTransform;
		info.transform.localPosition = Vector3.zero;
		info.transform.localScale = Vector3.one;
		Activate();
		// Coroutines cannot start on an inactive object, hence the check.
		if (info.gameObject.activeSelf)
			StartCoroutine(ActivateCoroutine());
	}

	public virtual void ShowAtPosition(Vector3 spawnPosition)
	{
		// World positions are carried onto the UI camera when both cameras are known.
		Camera gameCamera = NotificationManager.GameCamera;
		Camera uiCamera = NotificationManager.UICamera;
		if (null != gameCamera && null != uiCamera && gameCamera != uiCamera)
		{
			Vector3 uiPosition = uiCamera.ScreenToWorldPoint(gameCamera.WorldToScreenPoint(spawnPosition));
			uiPosition.z = 0f;
			spawnPosition = uiPosition;
		}
		info.transform.position = spawnPosition + _offset;
		Activate();
		if (info.gameObject.activeSelf)
			StartCoroutine(ActivateCoroutine());
	}

	protected IEnumerator ActivateCoroutine()
	{
		// Waits one frame before animating. If another showing or a Deactivate happens in that
		// frame, the count goes from 4 to 5 and this run quits.
		int shown = ++_showCount;
		yield return null;
		if (shown != _showCount || !isActive)
			yield break;
		RunNotifyAnimation();
		if (_setting != null && _setting.showTimer > 0f)
		{
			// After the timer, the notification is dismissed only if the same showing is still
			// active.
			yield return new WaitForSeconds(_setting.showTimer);
			if (shown == _showCount && isActive)
				Dismiss();
		}
	}

	protected virtual void RunNotifyAnimation()
	{
		StartCoroutine(FloatUp(_showCount));
	}

	private IEnumerator FloatUp(int shown)
	{
		Transform t = info.transform;
		Vector3 end = t.localPosition;
		Vector3 start = end - Vector3.up * floatHeight;
		for (float time = 0f; time < showDuration; time += Time.deltaTime)
		{
			if (shown != _showCount)
				yield break;
			// Moves from floatHeight below to the placed position: with a floatHeight of 40 and a
			// duration of 1, it is 20 below after half a second.
			t.localPosition = Vector3.Lerp(start, end, time / showDuration);
			yield return null;
		}
		// The position is snapped to the end, since the loop stops short of a fraction of 1.
		t.localPosition = end;
		OnTweenComplete(this, EventArgs.Empty);
	}

	protected virtual void OnTweenComplete(object sender, EventArgs e)
	{
		if (isActive)
			StartCoroutine(ActivateDismissButton());
	}

	protected virtual IEnumerator ActivateDismissButton()
	{
		// This flag lets Update accept a tap to dismiss.
		_tweenCompleted = true;
		if (null != _dismissButton)
			_dismissButton.gameObject.SetActive(true);
		yield break;
	}

	protected virtual void SetText(string text)
	{
		if (null != _text)
			_text.text = text;
	}

	protected virtual void SetIcon(string icon)
	{
		if (null == _icon)
			return;
		// An empty icon name hides the sprite instead of setting it.
		_icon.enabled = !string.IsNullOrEmpty(icon);
		if (_icon.enabled)
			_icon.spriteName = icon;
	}

	public virtual void Dismiss()
	{
		bool resume = _pausedGame || (_setting != null && _setting.resumeOnDismiss);
		_pausedGame = false;
		Deactivate();
		// Play resumes only if the game is still paused, so a notification cannot resume play that
		// something else already resumed.
		if (resume && GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Pause)
			GameManager.Instance.SetState(GameStates.Resume);
		if (onNotificationDismiss != null)
			onNotificationDismiss(this, EventArgs.Empty);
	}

	public override void Deactivate()
	{
		// Bumping the count stops any running float-up or timer coroutine of this showing.
		_showCount++;
		_tweenCompleted = false;
		base.Deactivate();
		SetActive(false);
	}
}
