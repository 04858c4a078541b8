/*
 * A two-choice dialog that compares a local and a server profile, showing each side's level, its
 * progress toward the next level as a slider, and its story progress as a localized level name.
 * When a gamepad is connected, Start wires the left and right buttons into a looping pad panel and
 * shows a pad help bar. Close hides that help bar again. SelectDefault focuses the panel in TV
 * mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChoiceProgressDialogController : MessageBoxController {
  public UILabel localLevelLabel;
  public UILabel serverLevelLabel;
  public UILabel localProgressLabel;
  public UILabel serverProgressLabel;

  public UISlider localExpSlider;
  public UISlider serverExpSlider;

  PadPanelController buttonPanel;

  public override void Awake()
  {
    base.Awake();

    isArrange = true;
  }

  void Start()
  {
    // Gamepad wiring happens only when the pad manager exists and at least one pad is connected;
    // otherwise buttonPanel stays null, and SelectDefaultButton then does nothing.
    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
    {
      PadControllerClick padLeftButton = buttonLeft.GetComponent<PadControllerClick>();
      PadControllerClick padRightButton = buttonRight.GetComponent<PadControllerClick>();
      
      // An existing PadPanelController on this object is reused before a new one is added, so a
      // second component is not created.
      buttonPanel = gameObject.GetComponent<PadPanelController>();
      if (buttonPanel == null)
      {
        buttonPanel = gameObject.AddComponent<PadPanelController>();
      }
      
      buttonPanel.SetAllKeysAndStickNavigation();
      buttonPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
      buttonPanel.KeyForInput = ControllerButtons.BUTA;
      
      // Each button's left and right neighbours are both the other button, so moving either way
      // from either button switches between the two.
      padLeftButton.right = padRightButton;
      padLeftButton.left = padRightButton;
      padRightButton.left = padLeftButton;
      padRightButton.right = padLeftButton;
      buttonPanel.firstElement = padLeftButton;

      Dictionary<GamePadButtons, string> messageDictionary = new Dictionary<GamePadButtons, string>();
      messageDictionary.Add(GamePadButtons.DPAD_LEFT, string.Empty);
      messageDictionary.Add(GamePadButtons.DPAD_RIGHT, "MOVE LEFT RIGHT");
      messageDictionary.Add(GamePadButtons.A, "OK");
      messageDictionary.Add(GamePadButtons.X, Localization.instance.Get("#LOCAL_PROFILE"));
      messageDictionary.Add(GamePadButtons.Y, Localization.instance.Get("#SERVER_PROFILE"));
      // The help bar is registered under this key, and Close hides it with the same string, so the
      // two must match.
      MessageBoxManager.Instance.ShowPadHelper("ChoiceProgressDialogController", 
          messageDictionary, 
          MessageBoxManager.PadHelpPriorities.TopMost, 
          true);
    }
  }

  /// <summary>
  /// Each side turns raw experience into a level label and a slider fraction through ProfileHelper;
  /// the local values are written first, and the same percent variable is then reused for the
  /// server side.
  /// </summary>
  public void SetParams ( int localExp, string localProgress, int serverExp, string serverProgress )
	{
		int level = com.fenbenix.td.logic.ProfileHelper.GetLevelForExp(localExp); 
		this.localLevelLabel.text = Localization.instance.Get("#LEVEL") + ": " + level;
		float percent;
		com.fenbenix.td.logic.ProfileHelper.ExpForNextLevel(localExp, out percent);
		this.localExpSlider.sliderValue = percent;
		 
		level = com.fenbenix.td.logic.ProfileHelper.GetLevelForExp(serverExp);
		this.serverLevelLabel.text = Localization.instance.Get("#LEVEL") + ": " + level;
		com.fenbenix.td.logic.ProfileHelper.ExpForNextLevel(serverExp, out percent);
		this.serverExpSlider.sliderValue = percent;

        // Without a ProfileManager, both progress labels keep whatever text they already had.
        if (ProfileManager.Instance != null)
        {
            var levelSt = ProfileManager.Instance.Profile.GetStoryLevel(localProgress);
            // A progress string that matches no story level, or a level without LevelSL, blanks
            // its label instead of showing a stale name.
            if (levelSt != null && levelSt.LevelSL != null)
            {
                localProgressLabel.text = Localization.instance.Get(levelSt.LevelSL.name);
            }
            else
          {
                localProgressLabel.text = string.Empty;
          }

            levelSt = ProfileManager.Instance.Profile.GetStoryLevel(serverProgress);
            if (levelSt != null && levelSt.LevelSL != null)
          {
                serverProgressLabel.text = Localization.instance.Get(levelSt.LevelSL.name);
          }
            else
          {
                serverProgressLabel.text = string.Empty;
            }
          }
	}

  public void SelectDefault()
  {
    // Outside TV mode no button is focused automatically.
    if (AndroidUtils.IsTvMode())
    {
      StartCoroutine(SelectDefaultButton());
    }
  }

  IEnumerator SelectDefaultButton()
  {
    // Activation is delayed by 0.2 seconds rather than done on the same frame as the call.
    yield return new WaitForSeconds(0.2f);

    if (buttonPanel != null)
    {
      buttonPanel.panel_EventActivated(null, null);
    }
  }

  public override void Close(string result)
  {
    MessageBoxManager.Instance.HidePadHelper("ChoiceProgressDialogController");
    base.Close(result);
  }
}
