/*
 * Shows a hint by moving the camera onto a scene object. Show looks up the object named in the
 * HintSL setting, and ShowWithOwner stores that object's GameEntity and starts the camera focus. A
 * camera focus event then marks the tween done once the camera is no longer focused, and Dismiss
 * unsubscribes and unfocuses before the base dismissal.
 */
using UnityEngine;

public class CameraHintNotificationEntity : NotificationEntity
{
	private GameEntity _ownerEntity;

	public CameraHintNotificationEntity()
	{
	}

	public HintSL setting
	{
		get
		{
			return (HintSL)_setting;
		}
	}

	///<summary>
	///	Инициализация
	///</summary>
	public override void InitializeWithNotificationSL(NotificationSL settings)
	{
		if (settings == null) return;
		_setting = (HintSL)settings;
	}

	/// <summary>
	/// Returns false only when the named object exists but has no GameEntity; a blank name or an
	/// object that is not found still returns true, and the camera does not move.
	/// </summary>
	public override bool Show()
	{
		base.Show();
		Activate();

		if (!string.IsNullOrEmpty(setting.snapObject))
		{
			GameObject ownerObject = GameObject.Find(setting.snapObject);
			if (null != ownerObject)
			{
				GameEntity ownerEntity = ownerObject.GetComponent<GameEntity>();

				if (null != ownerEntity)
					ShowWithOwner(ownerEntity);
				else
					return false;
			}
		}
		return true;
	}

	public override void ShowWithOwner(GameEntity ownerEntity)
	{
		if(null != ownerEntity.info.transform && null != CameraManager.Instance)
		{
			_ownerEntity = ownerEntity;
			RunNotifyAnimation();
		}
	}

	public override void Dismiss()
	{
		if (null != CameraManager.Instance)
		{
			CameraManager.Instance.onCameraFocusEvent -= OnCameraFocusEventDone;
			CameraManager.Instance.Unfocus();
		}
		base.Dismiss();
	}

	public void OnCameraFocusEventDone(object sender, System.EventArgs e)
	{
		if (!CameraManager.Instance.Focused)
		{
			_tweenCompleted = true;
			CameraManager.Instance.onCameraFocusEvent -= OnCameraFocusEventDone;
		}
	}

	protected override void RunNotifyAnimation()
	{
		if (null != _ownerEntity)
		{
			CameraManager.Instance.FocusOnEntity(_ownerEntity);
			CameraManager.Instance.onCameraFocusEvent += OnCameraFocusEventDone;
		}
	}
}
