/*
 * Shows a hint placed in the world at a scene object found by name. Show locates the snap object,
 * takes its GameEntity and places the hint visual at the entity's position plus an offset before
 * starting activation. The notify animation completes at once, so tweenCompleted is set as soon as
 * it runs.
 */
using System;
using UnityEngine;

public class MapHintNotificationEntity : NotificationEntity
{
  public MapHintNotificationEntity()
    : base()
  {
  }

  public HintSL setting
  {
    get
    {
      return (HintSL) this._setting;
    }
  }

  public override void InitializeWithNotificationSL(NotificationSL settings)
  {
    if (settings == null)
      return;
    this._setting = (HintSL) settings;
  }

  public override bool Show()
  {
    base.Show();
    this.Activate();
    // A snap object name that matches nothing in the scene still returns true; only a found object
    // without a GameEntity fails.
    if (!string.IsNullOrEmpty(this.setting.snapObject))
    {
      GameObject snapTarget = GameObject.Find(this.setting.snapObject);
      if (null != snapTarget)
      {
        GameEntity ownerEntity = snapTarget.GetComponent<GameEntity>();
        if (null != ownerEntity)
          this.ShowWithOwner(ownerEntity);
        else
          return false;
      }
    }
    return true;
  }

  public override void ShowWithOwner(GameEntity ownerEntity)
  {
    if (ownerEntity.info.transform == null)
      return;
    this.ShowAtPosition(ownerEntity.info.transform.position + this.offset);
  }

  public override void ShowAtPosition(Vector3 spawnPosition)
  {
    this.info.transform.position = spawnPosition;
    if (this._offset != Vector3.zero)
    {
      this.info.transform.position += this._offset;
    }
    this.Activate();
    if (!this.info.gameObject.activeSelf)
      return;
    this.StartCoroutine(this.ActivateCoroutine());
  }

  protected override void RunNotifyAnimation()
  {
    this.OnTweenComplete(this, EventArgs.Empty);
  }

  protected override void OnTweenComplete(object sender, EventArgs e)
  {
    this._tweenCompleted = true;
  }
}
