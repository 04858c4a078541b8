/*
 * Shows a hint anchored to a UI element rather than to a world position. Show picks the deck card
 * or HUD element named by the hint settings, parents the hint's visual to it and starts
 * activation. The notify animation completes at once and marks the tween done, and Deactivate
 * returns the visual to the notification container.
 */
using System;
using UnityEngine;

public class GUIHintNotificationEntity : MapHintNotificationEntity
{
  public GUIHintNotificationEntity()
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

  public override void Awake()
  {
    base.Awake();
  }

  public override void InitializeWithNotificationSL(NotificationSL settings)
  {
    if (settings == null)
      return;
    this._setting = (HintSL) settings;
    this.Activate();
  }

  public override bool Show()
  {
    // In TV mode the hint is not shown and false is reported.
    if (AndroidUtils.IsTvMode())
      return false;
    this._tweenCompleted = false;
    this.Activate();
    // Without a snap object the hint is activated in place and Show succeeds.
    if (!string.IsNullOrEmpty(this.setting.snapObject))
    {
      Transform ownerTransform = null;
      string snapObject = this.setting.snapObject;
      if (snapObject != null)
      {
        switch (snapObject)
        {
          case "Magic":
          case "Enchant":
          case "Tower":
            if (NotificationManager.Instance != null && (bool) NotificationManager.Instance.DeckController)
            {
              foreach (SessionDeckUIPanelController deck in NotificationManager.Instance.DeckController.DeckList)
              {
                foreach (SessionDeckCardUIButton deckCard in deck.DeckCards)
                {
                  // Only usable cards whose key text matches snapObjectName qualify; the loop does
                  // not stop at a match, so the last match wins.
                  if (null != deckCard && deckCard.cardItem != null && deckCard.currentState != StateEnum.Blocked && (deckCard.currentState != StateEnum.Locked && deckCard.currentState != StateEnum.Disabled) && deckCard.cardItem.Key.ToString() == this.setting.snapObjectName)
                    ownerTransform = deckCard.transform;
                }
              }
              break;
            }
            break;
          case "HUD":
            if (NotificationManager.Instance.hudElements.ContainsKey(this.setting.snapObjectName))
            {
              NotificationManager.Instance.hudElements.TryGetValue(this.setting.snapObjectName, out ownerTransform);
              break;
            }
            break;
        }
      }
      // An unknown snap category or no match leaves ownerTransform null, and Show fails.
      if (null != ownerTransform)
        this.ShowWithTransform(ownerTransform);
      else
        return false;
    }
    return true;
  }

  public override void Deactivate()
  {
    this.info.transform.parent = this._notificationsContainer;
    base.Deactivate();
  }

  public override void ShowWithTransform(Transform ownerTransform)
  {
    this.info.transform.parent = ownerTransform;
    // Placed at the owner's origin, pushed to z -5, with unit scale.
    this.info.transform.localPosition = new Vector3(0.0f, 0.0f, -5f);
    this.info.transform.localScale = Vector3.one;
    if (ownerTransform == null)
      return;
    this.ShowAtPosition(ownerTransform.transform.TransformPoint(ownerTransform.position));
  }

  public override void ShowAtPosition(Vector3 spawnPosition)
  {
    // spawnPosition is unused; the coroutine starts only if Activate left the visual active.
    this.Activate();
    if (!this.info.gameObject.activeSelf)
      return;
    this.StartCoroutine(this.ActivateCoroutine());
  }

  protected override void RunNotifyAnimation()
  {
    this.OnTweenComplete(null, EventArgs.Empty);
  }

  protected override void OnTweenComplete(object sender, EventArgs e)
  {
    this._tweenCompleted = true;
  }
}
