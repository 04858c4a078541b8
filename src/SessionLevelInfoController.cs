/*
 * Fills the pre-session level info panel with the level caption, up to two achievement rows and a
 * row of enemy wave icons with hover or press hints. For modes without achievements, the panel is
 * shrunk and moved instead. CheckAchievesStatus resets the rows from profile state and asks
 * ProfileManager for an achievement forecast. The completion callback refreshes the progress text
 * of incomplete achievements and starts one more forecast the first time. _transaction holds the
 * pending forecast so OnDestroy can detach its callback, and the continue and help handlers hide
 * the panel and remove its pad helper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;

public class SessionLevelInfoController : MonoBehaviour
{
  private ITransaction _transaction;
  /// <summary>
  /// Maps each shown achievement to its row. Rows are added only by SetAchieve, and
  /// CheckAchievesStatus and UpdateAchieve refresh them.
  /// </summary>
  private Dictionary<Achieve, AchieveItemController> _achieveItemControllers = new Dictionary<Achieve, AchieveItemController>();
  /// <summary>
  /// Lets UpdateAchieve start exactly one extra forecast. The first Done handles statuses and
  /// starts a second forecast, then the second Done updates the rows without starting another.
  /// </summary>
  private bool update_achieves_once = true;

  public UILabel CaptionLabel;
  public UISlicedSprite CaptionBg;
  public Transform helpButton;
  public UILabel AchieveLabel;
  public UISlicedSprite AchieveLine;
  public UISprite Tint;
  public UISlicedSprite Bg;
  public UIPanel EnemyWaveContainer;
  public UISlicedSprite EnemyWaveBg;
  public GameObject WaveIconPrefab;
  public GameObject AchieveItemPrefab;

  public Transform hint;
  public UILabel hintLabel;

  public bool isCompactMode;

  public UISprite hintBackground;


  /// <summary>
  /// Raised by ContinueClickHandler before the panel deactivates.
  /// </summary>
  public event EventHandler hideEvent;

  private void Awake()
  {
    // Keeps the wave hint hidden until an icon is hovered or pressed.
    hintLabel.enabled = false;
    hintBackground.enabled = false;
  }
  
  private PadControllerClick padHelpInfoClick = null;
  void Start()
  {
    if (helpButton != null)
    {
      padHelpInfoClick = helpButton.gameObject.AddComponent<PadControllerClick>(); 
      // Either the A or the Y pad key clicks the help button.
      padHelpInfoClick.KeysForClick = new ControllerButtons[]{ControllerButtons.BUTA, ControllerButtons.BUTY};
    }  

    // Overwrites any inspector value, because the mode alone decides the layout.
    isCompactMode = GameModeWithoutAchieves();

    CaptionLabel.text = Localization.instance.Get(LevelManager.Instance.CurrentLevel.LevelSL.name);
    if (!isCompactMode)
      FillAchieves();
    else
    {
      //Adjust Position
      Vector3 pos = Bg.transform.localScale;
      // The compact layout sets the background height to 202 and moves the caption, tint and the
      // panel itself to fixed y positions, so the space for the achievement rows disappears.
      Bg.transform.localScale = new Vector3(pos.x, 202, pos.z);

      pos = CaptionLabel.transform.localPosition;
      CaptionLabel.transform.localPosition = new Vector3(pos.x, -11, pos.z);

      pos = CaptionBg.transform.localPosition;
      CaptionBg.transform.localPosition = new Vector3(pos.x, -16, pos.z);

      pos = Tint.transform.localPosition;
      Tint.transform.localPosition = new Vector3(pos.x, -100, pos.z);

      pos = gameObject.transform.localPosition;
      gameObject.transform.localPosition = new Vector3(pos.x, 100, pos.z);

      AchieveLabel.enabled = AchieveLine.enabled = false; //hide achieve labels
    }
    FillEnemyWaveIcons();
  }
    
  private bool GameModeWithoutAchieves()
  {
    GameModes gameMode = LevelManager.Instance.CurrentLevel.Mode;
    // Random modes, Event and Arena have no achievements, so no rows are built and the forecast is
    // skipped.
    return gameMode.IsRandom() || 
           gameMode == GameModes.Event || 
           gameMode == GameModes.Arena;
  }

  public void CheckAchievesStatus()
  {
    if(GameModeWithoutAchieves())
      return;
    
    // The forecast is built from the session state, so without one only the early exit happens and
    // the rows are not reset.
    if (GameManager.Instance.SessionState == null)
      return;

    
    foreach (KeyValuePair<Achieve, AchieveItemController> pair in _achieveItemControllers)
    {
      Achieve achieve = pair.Key;
      AchieveItemController achieveItemController = pair.Value;
      // Resets each row to the profile's stored completion and progress text before the forecast
      // replaces the progress.
      achieveItemController.InitWithAchievment(achieve, achieve.Completed);
      if (achieve.Params.AchieveSL.targetCount > 1)
        achieveItemController.StringLevel = pair.Key.Params.ProgressString;
    }

    _transaction = ProfileManager.Instance.ForecastAchieves(GameManager.Instance.SessionState.CreateSessionAction());
    _transaction.Done += ForecastAchieves_Done;
  }

  private void ForecastAchieves_Done(ITransaction sender)
  {
    // Unsubscribes and clears _transaction before handling results, so UpdateAchieve can store a
    // new forecast there.
    _transaction.Done -= ForecastAchieves_Done;
    _transaction = null;

    // A failed forecast leaves the rows unchanged.
    if (sender.Error != null)
      return;

    AchieveStatus[] keys = (sender.GetResult() as ForecastAchieveActionResult).Return;

    if (keys != null && keys.Length > 0)
      foreach (AchieveStatus key in keys)
      {
        UpdateAchieve(key);
      }

  }

  private void UpdateAchieve(AchieveStatus achievesStatus)
  {
    // Looks up the profile's achievement for the status key, whose Completed flag decides whether
    // the row is updated.
    Achieve achieve = ProfileManager.Instance.Profile.Achieves[achievesStatus.Key];

    // Completed achievements keep their row as is and do not trigger the extra forecast.
    if (achieve.Completed)
      return;

    AchieveItemController achieveItemController;
    if (_achieveItemControllers.TryGetValue(achieve, out achieveItemController))
    {
      if (achieve.Params.AchieveSL.targetCount > 1)
        achieveItemController.StringLevel = achieve.Params.GetProgressString(achievesStatus.Progress);
    }

    // Only the first incomplete status, in the first Done that reaches this point, starts the
    // follow-up forecast.
    if (update_achieves_once)
    {
      _transaction = ProfileManager.Instance.ForecastAchieves(GameManager.Instance.SessionState.CreateSessionAction());
      _transaction.Done += ForecastAchieves_Done;
      update_achieves_once = false;
    }
  }

  public void ContinueClickHandler(GameObject go)
  {
    if (hideEvent != null)
    {
      hideEvent(this, EventArgs.Empty);
    }

    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
    {
      MessageBoxManager.Instance.HidePadHelper("SessionLevelInfoController");
      // Input is given back to the camera only on continue and only with a pad connected; the help
      // path leaves it as is.
      CameraManager.Instance.EnableInput(true);
    }
    NGUITools.SetActive(gameObject, false);
  }

  public void HelpScreenClickHandler(GameObject go)
  {
    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
    {
      MessageBoxManager.Instance.HidePadHelper("SessionLevelInfoController");
    }
    // The session hints are shown in place of this panel, which deactivates next.
    TutorialManager.Instance.ShowSessionHints();
    NGUITools.SetActive(gameObject, false);
  }



  private void FillAchieves()
  {
    Achieve achieve1 = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 0);
    // Slot 0 and slot 1 sit 109 units apart vertically; a level with no achievement in a slot
    // simply shows no row there.
    SetAchieve(achieve1, new Vector3(-235, 178, -5));

    Achieve achieve2 = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 1);
    SetAchieve(achieve2, new Vector3(-235, 69, -4));
  }

  private void SetAchieve(Achieve achieve, Vector3 position)
  {
    if(achieve == null)
      return;
    
    GameObject achieveItem = NGUITools.AddChild(gameObject, AchieveItemPrefab);
    AchieveItemController achieveItemController = achieveItem.GetComponent<AchieveItemController>();
    achieveItem.transform.localPosition = position;

    achieveItemController.InitWithAchievment(achieve, achieve.Completed);
    if (achieve.Params.AchieveSL.targetCount > 1)
      achieveItemController.StringLevel = achieve.Params.ProgressString;
    // Dictionary.Add throws on a duplicate key, so the same achievement cannot be placed in two
    // slots.
    _achieveItemControllers.Add(achieve, achieveItemController);
  }

  private void FillEnemyWaveIcons()
  {
    string[] waveIconNames = LevelManager.Instance.CurrentLevel.LevelSL.uniqueWaveIcons;
    int waves = waveIconNames.Length;

    // Centres the row of icons spaced 60 apart. For example, 5 waves gives -(4 * 60) / 2 = -120,
    // so the icons span -120 to +120.
    EnemyWaveContainer.gameObject.transform.localPosition = new Vector3(Mathf.Round(-((waves - 1) * 60) / 2), -92, 0);
    // Up to 7 icons fit the default widths, and each extra wave widens both backgrounds by 60. For
    // 8 waves the wave background becomes 490 and Bg becomes 560.
    if (waves > 7)
    {
      EnemyWaveBg.gameObject.transform.localScale = new Vector3((waves - 7) * 60 + 430, 50, 1);
      Bg.gameObject.transform.localScale = new Vector3((waves - 7) * 60 + 500, Bg.gameObject.transform.localScale.y, 1);
    }

    for (int i = 0; i < waves; i++)
    {
      GameObject icongo = NGUITools.AddChild(EnemyWaveContainer.gameObject, WaveIconPrefab);
      // Each icon also sits 10 further toward negative z than the one before it: -10, -20, -30 and
      // so on.
      icongo.transform.localPosition = new Vector3(i * 60, 0, -(i + 1) * 10);
      WaveIconController iconController = icongo.GetComponent<WaveIconController>();
      iconController.sprite.spriteName = waveIconNames[i];
      iconController.sprite.transform.localPosition = Vector3.zero;

      // Hover and press send OnHintShow to this object, while mouse out and release send
      // OnHintHide. The messages go by function name, so those methods must keep their names.
      UIButtonMessage buttonOver = iconController.gameObject.AddComponent<UIButtonMessage>();
      buttonOver.target = this.gameObject;
      buttonOver.trigger = UIButtonMessage.Trigger.OnMouseOver;
      buttonOver.functionName = "OnHintShow";

      UIButtonMessage buttonOut = iconController.gameObject.AddComponent<UIButtonMessage>();
      buttonOut.target = this.gameObject;
      buttonOut.trigger = UIButtonMessage.Trigger.OnMouseOut;
      buttonOut.functionName = "OnHintHide";

      UIButtonMessage buttonPress = iconController.gameObject.AddComponent<UIButtonMessage>();
      buttonPress.target = this.gameObject;
      buttonPress.trigger = UIButtonMessage.Trigger.OnPress;
      buttonPress.functionName = "OnHintShow";

      UIButtonMessage buttonRelease = iconController.gameObject.AddComponent<UIButtonMessage>();
      buttonRelease.target = this.gameObject;
      buttonRelease.trigger = UIButtonMessage.Trigger.OnRelease;
      buttonRelease.functionName = "OnHintHide";
    }
  }
  private void OnHintShow(GameObject go)
  {
    Vector3 pos = go.transform.localPosition;
    // Moves the shared hint to the icon's position, rounded to whole units.
    hint.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);

    hintLabel.enabled = true;
    string key = go.GetComponent<WaveIconController>().sprite.spriteName;    
    // The localization key comes from the icon's sprite name; for example, a sprite named "abc"
    // gives "#CREEP_ABC_HINT".
    hintLabel.text = Localization.instance.Get("#CREEP_" + key.ToUpper() + "_HINT");
    hintBackground.enabled = true;
  }

  private void OnHintHide(GameObject go)
  {
    hintLabel.enabled = false;
    hintBackground.enabled = false;
  }

  private void OnDestroy()
  {
    // Detaches a forecast still pending, so its completion does not call back into a destroyed
    // object.
    if (_transaction != null)
    {
      _transaction.Done -= ForecastAchieves_Done;
      _transaction = null;
    }

    //remove pad helper
    if (MessageBoxManager.Instance != null)
    {
      MessageBoxManager.Instance.HidePadHelper("SessionLevelInfoController");
    }
  }

}
