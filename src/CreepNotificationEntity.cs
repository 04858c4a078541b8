/*
 * Shows an incoming-creep card in a shared stack under the scene's CreepIconsContainer. Show
 * reparents the card there and starts the activation coroutine. ShiftUp and ShiftDown tween it by
 * one floatHeight, and each tween update fades four sprites by height. After a shift the dismiss
 * button follows the fade, and ResetEntity restores full opacity.
 */
using UnityEngine;
using com.fenbenix.td.core;

public class CreepNotificationEntity : TalkNotificationEntity
{
	public float punchScale;
	public float listHeight;

	protected Transform _creepNotificationContainer;
	private UISprite _circle;
	private UISprite _iconBack;
	public UIFXComponent _uiFXComponent;

	public CreepNotificationEntity()
	{
	}

	public Transform CircleTransform
	{
		get { return _circle.transform; }
	}

	public override void Awake()
	{
		base.Awake();

		// The CreepIconsContainer object and the Circle and Back children must exist, since these
		// lookups are not null-checked; only EnemyIcon is optional.
		_creepNotificationContainer = GameObject.Find("CreepIconsContainer").transform;

		Transform tmpTransform = SearchForGameObject(info.transform, "EnemyIcon");
		if (null != tmpTransform)
			_icon = tmpTransform.GetComponent<UISprite>();

		_circle = SearchForGameObject(info.transform, "Circle").GetComponent<UISprite>();
		_iconBack = SearchForGameObject(info.transform, "Back").GetComponent<UISprite>();
		
		// Half the screen plus one floatHeight, e.g. 384 + 60 = 444 on a 768-pixel-high screen
		// with floatHeight 60.
		listHeight = Screen.height * 0.5f + floatHeight;
	}

	public override bool Show()
	{
		Activate();
		ShowWithTransform(_creepNotificationContainer);

		if (info.gameObject.activeSelf)
			StartCoroutine(ActivateCoroutine());

		return true;
	}

	public override void Deactivate()
	{
		if (isActive)
			ResetEntity();
		base.Deactivate();
	}

	public override void ResetEntity()
	{
		Color tmpColor = _circle.color;
		tmpColor.a = 1.0f;
		_circle.color = tmpColor;

		tmpColor = _characterName.color;
		tmpColor.a = 1.0f;
		_characterName.color = tmpColor;

		tmpColor = _icon.color;
		tmpColor.a = 1.0f;
		_icon.color = tmpColor;

		tmpColor = _iconBack.color;
		tmpColor.a = 1.0f;
		_iconBack.color = tmpColor;

		base.ResetEntity();
	}

	protected override void SetIcon(string icon)
	{
		if (null != _icon)
		{
			// "not_blank" hides the icon. Otherwise, during a wave, an empty entityType is filled
			// from the current wave's enemyType and written back into the setting, so later calls
			// reuse it.
			if (icon != "not_blank")
			{
				if (null != WavesManager.Instance)
				{
					if (WavesManager.Instance.CurrentWaveState != null)
					{
						_icon.enabled = true;
						icon = setting.entityType == null || setting.entityType.Length <= 0 ? WavesManager.Instance.CurrentWaveState.Wave.enemyType : setting.entityType;
						setting.entityType = icon;
						_icon.spriteName = icon;
					}
					else
					{
						_icon.enabled = true;
						if (setting.entityType != null)
							icon = setting.entityType;
						_icon.spriteName = icon;
					}
				}
				else
					_icon.enabled = false;
			}
			else
			{
				_icon.enabled = false;
				_icon.spriteName = icon;
			}
		}
	}

	protected override void SetCharacterName(string text)
	{
	}

	public override void ShowWithTransform(Transform ownerTransform)
	{
		info.transform.parent = ownerTransform;
		info.transform.localScale = Vector3.one;

		if (null != _dismissButton)
			_dismissButton.gameObject.SetActive(true);
	}

	public void ShiftUp()
	{
		// A MoveTowards step of floatHeight lands exactly one floatHeight above the current local
		// position. The running tween is stopped first, so the new shift starts from wherever the
		// card is.
		Vector3 position = Vector3.MoveTowards(info.transform.localPosition, info.transform.localPosition + Vector3.up * floatHeight, floatHeight);

		iTween.Stop(info.gameObject);
		iTween.MoveTo(info.gameObject, iTween.Hash("position", position, "islocal", true,
			"time", showDuration * 0.5f,
			"easeType", easeType,
			"onupdate", "OnUpdateTween",
			"onupdatetarget", this.gameObject,
			"oncomplete", "ShiftComplete",
			"oncompletetarget", info.gameObject));
	}

	public void ShiftDown()
	{
		Vector3 position = Vector3.MoveTowards(info.transform.localPosition, info.transform.localPosition - Vector3.up * floatHeight, floatHeight);

		iTween.Stop(info.gameObject);
		iTween.MoveTo(info.gameObject, iTween.Hash("position", position, "islocal", true,
			"time", showDuration * 0.5f,
			"easeType", easeType,
			"onupdate", "OnUpdateTween",
			"onupdatetarget", this.gameObject,
			"oncomplete", "ShiftComplete",
			"oncompletetarget", info.gameObject));
	}

	public void OnUpdateTween()
	{
		// Alpha is the card's height as a fraction of half the screen. With floatHeight 60 on a
		// 768-pixel screen, y = 0 gives (444 + 0 − 60) / 384 = 1, and y = −384 gives 0.
		float alpha = (listHeight + info.transform.localPosition.y - floatHeight) / (Screen.height * 0.5f);

		Color tmpColor = _circle.color;
		tmpColor.a = alpha;
		_circle.color = tmpColor;

		tmpColor = _characterName.color;
		tmpColor.a = alpha;
		_characterName.color = tmpColor;

		tmpColor = _icon.color;
		tmpColor.a = alpha;
		_icon.color = tmpColor;

		tmpColor = _iconBack.color;
		tmpColor.a = alpha;
		_iconBack.color = tmpColor;
	}

	void ShiftComplete()
	{
		if (null != _dismissButton)
		{
			// The button is switched off when the icon's alpha is 0.1 or below and switched back
			// on above it.
			if (_icon.color.a <= 0.1f && _dismissButton.gameObject.activeSelf)
				_dismissButton.gameObject.SetActive(false);
			else if (_icon.color.a > 0.1f && !_dismissButton.gameObject.activeSelf)
				_dismissButton.gameObject.SetActive(true);
		}
	}

	protected override void OnTweenComplete(object sender, System.EventArgs e)
	{
		base.OnTweenComplete(sender, e);
		_uiFXComponent.OnAction();
	}
}
