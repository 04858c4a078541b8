/*
 * Shows a dialog or warning from a speaking character, parented under a UI anchor, and ties it to
 * dependent hints. The dismiss button waits until every dependent hint finishes its tween.
 * Dismissing the dialog also dismisses active hints that have no game-state or play-state
 * dismissal of their own. Awake must run before Show, since it finds the anchors and the name,
 * icon and close-button children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;

public class TalkNotificationEntity : NotificationEntity
{
  /// <summary>
  /// Filled from outside through dependentHints; Deactivate replaces it with a new empty list
  /// rather than clearing it.
  /// </summary>
  private List<NotificationEntity> _dependentHints;
  public HelperController viewController;
  private Transform _dialogsAnchor;
  private Transform _warningsAnchor;
  protected UISprite _characterIcon;
  protected UILabel _characterName;
  protected Collider _closeButtonCollider;

  public TalkNotificationEntity()
    : base()
  {
  }

  public TalkSL setting
  {
    get
    {
      return (TalkSL) this._setting;
    }
  }

  public List<NotificationEntity> dependentHints
  {
    get
    {
      return this._dependentHints;
    }
    set
    {
      this._dependentHints = value;
    }
  }

  public override void Awake()
  {
    base.Awake();
    // Both anchors are looked up by scene name, so objects named UINotifications and
    // WarningsAnchor must exist when Awake runs.
    this._dialogsAnchor = GameObject.Find("UINotifications").transform;
    this._warningsAnchor = GameObject.Find("WarningsAnchor").transform;
    Transform closeButton = this.SearchForGameObject(this.info.transform, "CloseButton");
    if (null != closeButton)
      this._closeButtonCollider = closeButton.GetComponent<Collider>();
    Transform nameTransform = this.SearchForGameObject(this.info.transform, "CharacterName");
    if (null != nameTransform)
      this._characterName = nameTransform.GetComponent<UILabel>();
    Transform iconTransform = this.SearchForGameObject(this.info.transform, "CharacterIcon");
    if (null != iconTransform)
      this._characterIcon = iconTransform.GetComponent<UISprite>();
    this._dependentHints = new List<NotificationEntity>();
  }

  public override bool Show()
  {
    base.Show();
    // Only the warningNotification prefab goes under the warnings anchor; any other prefab goes
    // under the dialogs anchor.
    if (this.setting.prefab == "warningNotification")
      this.info.transform.parent = this._warningsAnchor;
    else
      this.info.transform.parent = this._dialogsAnchor;
    // Reset to the anchor's origin at z -5, with unit scale, after reparenting.
    this.info.transform.localPosition = new Vector3(0.0f, 0.0f, -5f);
    this.info.transform.localScale = Vector3.one;
    this.Activate();
    if (this.info.gameObject.activeSelf)
      this.StartCoroutine(this.ActivateCoroutine());
    return true;
  }

  public override void InitializeWithNotificationSL(NotificationSL settings)
  {
    if (settings == null)
      return;
    base.InitializeWithNotificationSL(settings);
    this._setting = (TalkSL) settings;
    if (!string.IsNullOrEmpty(this.setting.characterName))
      this.SetCharacterName(Localization.instance.Get(this.setting.characterName));
    else
      this.SetCharacterName(string.Empty);
    if (!string.IsNullOrEmpty(this.setting.characterIcon))
      this.SetCharacterIcon(this.setting.characterIcon);
    else
      this.SetCharacterIcon("not_blank");
  }

  protected virtual void SetCharacterIcon(string icon)
  {
    if (null == this._characterIcon)
      return;
    if (icon == "not_blank")
    {
      this._characterIcon.enabled = false;
    }
    else
    {
      this._characterIcon.enabled = true;
      this._characterIcon.spriteName = icon;
      this._characterIcon.MarkAsChanged();
      // Resizes the sprite to the native size of its new image.
      this._characterIcon.MakePixelPerfect();
    }
  }

  public override void Dismiss()
  {
    // Ignored until _tweenCompleted is set.
    if (!this._tweenCompleted)
      return;
    foreach (NotificationEntity dependentHint in this._dependentHints)
    {
      // Hints with their own state-based dismissal are left to close when that state arrives.
      if (dependentHint.setting.dismissOnGameState == GameStates.None && dependentHint.setting.dismissOnPlayState == GamePlayStates.None && dependentHint.isActive)
        dependentHint.Dismiss();
    }
    this.info.transform.parent = this._notificationsContainer;
    Debug.LogWarning("====>");
    base.Dismiss();
  }

  public override void Deactivate()
  {
    this._dependentHints = new List<NotificationEntity>();
    base.Deactivate();
  }

  protected virtual void SetCharacterName(string text)
  {
    if (this._characterName == null)
      return;
    this._characterName.text = text;
  }

  protected override IEnumerator ActivateDismissButton()
  {
    // The loop yields at least once, so even when every hint is already done the button appears a
    // frame later; with no hints it appears at once.
    if (this.dependentHints.Count > 0)
    {
      bool AllHintsCompleted = true;
      do
      {
        AllHintsCompleted = true;
        for (int i = 0; i < this.dependentHints.Count; ++i)
        {
          if (!this.dependentHints[i].tweenCompleted)
          {
            AllHintsCompleted = false;
            break;
          }
        }
        yield return null;
      }
      while (!AllHintsCompleted);
      this._tweenCompleted = true;
      if (null != this._dismissButton)
        this._dismissButton.gameObject.SetActive(true);
    }
    else
    {
      this._tweenCompleted = true;
      if (null != this._dismissButton)
        this._dismissButton.gameObject.SetActive(true);
    }
  }

  protected override void RunNotifyAnimation()
  {
    if (this.viewController != null)
      this.viewController.UpdateGUI();
    base.RunNotifyAnimation();
  }

  protected override void OnTweenComplete(object sender, EventArgs e)
  {
    base.OnTweenComplete(sender, e);
    if (null != this.viewController)
      this.viewController.CompleteTween();
    if (this._closeButtonCollider == null)
      return;
    // The close button works only for timed dialogs that a screen tap does not dismiss; e.g.
    // showTimer 3 with tapOnScreenDismiss false enables it.
    if (!this.setting.tapOnScreenDismiss && this.setting.showTimer > 0.0f)
      this._closeButtonCollider.enabled = true;
    else
      this._closeButtonCollider.enabled = false;
  }
}
