using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;

/// <summary>
/// Dialogue box that waits for its linked hints to finish their tweens before enabling dismissal,
/// and dismisses them along with itself.
/// </summary>
public class TalkNotificationEntity : NotificationEntity
{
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
    // Both anchors must exist in the scene when Awake runs, or the .transform access throws.
    this._dialogsAnchor = GameObject.Find("UINotifications").transform;
    this._warningsAnchor = GameObject.Find("WarningsAnchor").transform;
    Transform transform1 = this.SearchForGameObject(((GameEntity) this).info.transform, "CloseButton");
    if ((UnityEngine.Object) null != (UnityEngine.Object) transform1)
      this._closeButtonCollider = ((Component) transform1).GetComponent<Collider>();
    Transform transform2 = this.SearchForGameObject(((GameEntity) this).info.transform, "CharacterName");
    if ((UnityEngine.Object) null != (UnityEngine.Object) transform2)
      this._characterName = ((Component) transform2).GetComponent<UILabel>();
    Transform transform3 = this.SearchForGameObject(((GameEntity) this).info.transform, "CharacterIcon");
    if ((UnityEngine.Object) null != (UnityEngine.Object) transform3)
      this._characterIcon = ((Component) transform3).GetComponent<UISprite>();
    this._dependentHints = new List<NotificationEntity>();
  }

  public override bool Show()
  {
    base.Show();
    // Warning notifications go under the warnings anchor, all others under the dialogs anchor.
    if (this.setting.prefab == "warningNotification")
      ((GameEntity) this).info.transform.parent = this._warningsAnchor;
    else
      ((GameEntity) this).info.transform.parent = this._dialogsAnchor;
    ((GameEntity) this).info.transform.localPosition = new Vector3(0.0f, 0.0f, -5f);
    ((GameEntity) this).info.transform.localScale = Vector3.one;
    this.Activate();
    if (this.info.gameObject.activeSelf)
      ((MonoBehaviour) this).StartCoroutine(this.ActivateCoroutine());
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
    if ((UnityEngine.Object) null == (UnityEngine.Object) this._characterIcon)
      return;
    // The sentinel disables the sprite rather than assigning a sprite name.
    if (icon == "not_blank")
    {
      ((Behaviour) this._characterIcon).enabled = false;
    }
    else
    {
      ((Behaviour) this._characterIcon).enabled = true;
      this._characterIcon.spriteName = icon;
      ((UIWidget) this._characterIcon).MarkAsChanged();
      ((UIWidget) this._characterIcon).MakePixelPerfect();
    }
  }

  public override void Dismiss()
  {
    // Dismissal is ignored until the show tween and all dependent hints are complete.
    if (!this._tweenCompleted)
      return;
    foreach (NotificationEntity dependentHint in this._dependentHints)
    {
      // Only hints with no game-state or play-state dismiss trigger are closed here; hints with
      // their own triggers stay up.
      if (dependentHint.setting.dismissOnGameState == GameStates.None && dependentHint.setting.dismissOnPlayState == GamePlayStates.None && dependentHint.isActive)
        dependentHint.Dismiss();
    }
    ((GameEntity) this).info.transform.parent = this._notificationsContainer;
    Debug.LogWarning((object) "====>");
    base.Dismiss();
  }

  public override void Deactivate()
  {
    // A new list is made rather than cleared, so a list handed in through the dependentHints
    // setter is not emptied.
    this._dependentHints = new List<NotificationEntity>();
    base.Deactivate();
  }

  protected virtual void SetCharacterName(string text)
  {
    if (!((UnityEngine.Object) null != (UnityEngine.Object) this._characterName))
      return;
    this._characterName.text = text;
  }

  protected override IEnumerator ActivateDismissButton()
  {
    // Polls once per frame until every dependent hint reports tweenCompleted; a hint that never
    // completes keeps the dismiss button hidden.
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
        yield return (object) null;
      }
      while (!AllHintsCompleted);
      this._tweenCompleted = true;
      if ((UnityEngine.Object) null != (UnityEngine.Object) this._dismissButton)
        ((Component) this._dismissButton).gameObject.SetActive(true);
    }
    else
    {
      this._tweenCompleted = true;
      if ((UnityEngine.Object) null != (UnityEngine.Object) this._dismissButton)
        ((Component) this._dismissButton).gameObject.SetActive(true);
    }
  }

  protected override void RunNotifyAnimation()
  {
    if ((UnityEngine.Object) this.viewController != (UnityEngine.Object) null)
      this.viewController.UpdateGUI();
    base.RunNotifyAnimation();
  }

  protected override void OnTweenComplete(object sender, EventArgs e)
  {
    base.OnTweenComplete(sender, e);
    if ((UnityEngine.Object) null != (UnityEngine.Object) this.viewController)
      this.viewController.CompleteTween();
    if (!((UnityEngine.Object) null != (UnityEngine.Object) this._closeButtonCollider))
      return;
    // The close button is clickable only for timed dialogues that are not dismissed by tapping the
    // screen.
    if (!this.setting.tapOnScreenDismiss && (double) this.setting.showTimer > 0.0)
      this._closeButtonCollider.enabled = true;
    else
      this._closeButtonCollider.enabled = false;
  }
}
