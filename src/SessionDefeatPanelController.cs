/*
 * Runs the defeat screen. When its UIPanelController starts to activate, it closes settings,
 * unlocks the UI camera, plays the lose sound and shows a random tip. Once active, it turns on
 * gamepad navigation and the defeat pad helper, which is hidden again when the panel starts to
 * deactivate. Replay resets the game, while Continue stops and exits the session and then goes to
 * comics or the menu.
 */
using System;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

public class SessionDefeatPanelController : MonoBehaviour
{
    [SerializeField]
    Transform _restart;
    [SerializeField]
    Transform _continue;

    UIPanelController _panel;
    PadPanelController _padPanel;
    PadControllerClick _padRestart;
    PadControllerClick _padContinue;

    public UILabel toolTipLabel;
    
    void Awake()
    {
        _panel = GetComponent<UIPanelController>();
        _panel.EventStartActivating += Handle_panelEventStartActivating;
        _panel.EventActivated += panelActivated;
        _panel.EventStartDeactivating += Handle_panelEventStartDeactivating;
        
        // The pad controller is added at runtime; selection follows hover and BUTA confirms.
        _padPanel = gameObject.AddComponent<PadPanelController>();
        _padPanel.SetAllKeysAndStickNavigation();
        _padPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
        _padPanel.KeyForInput = ControllerButtons.BUTA;
        if (_restart != null)
        {
            _padRestart = _restart.GetComponent<PadControllerClick>();
        }
        if (_continue != null)
        {
            _padContinue = _continue.GetComponent<PadControllerClick>(); 
        }
        // Each button points at the other in both directions, so left and right toggle between
        // them. The link is made only when both buttons exist, and Continue is the first element
        // either way.
        if (_padContinue && _padRestart)
        {
            _padContinue.left = _padRestart;
            _padContinue.right = _padRestart;
            _padRestart.left = _padContinue;
            _padRestart.right = _padContinue;
        }
        _padPanel.firstElement = _padContinue;
    }

    void Handle_panelEventStartDeactivating(object sender, EventArgs e)
    {
        MessageBoxManager.Instance.HidePadHelper("SessionDefeatPanelController");
    }

    void panelActivated(object sender, EventArgs e)
    {
        if (_padPanel != null)
        {
            _padPanel.panel_EventActivated(null, null);
        }
        // The helper is registered under this class's name, the same key that is used to hide it.
        MessageBoxManager.Instance.ShowPadHelper("SessionDefeatPanelController", GamePadHelpController.GetConfigDefeat(), MessageBoxManager.PadHelpPriorities.Top, true);
    }

    void Handle_panelEventStartActivating(object sender, EventArgs e)
    {
        MessageBoxManager.Instance.CloseSettings();

        GUIUtils.LockUICamera(false);
        AudioManager.Instance.PlayEvent(new GameEntitySFXSL("sfx_lose", false, 0, 0.5f, false), null);
        // Random.Range with integer bounds excludes the upper bound, so the tip key ends in a
        // digit from 0 to 8.
        toolTipLabel.text = Localization.instance.Get("#DEFEAT_TOOL_TIP_" + UnityEngine.Random.Range(0, 9).ToString());
    }

    void OnReplayClick()
    {
        GameManager.Instance.SetState(GameStates.Reset, EventArgs.Empty);
    }
    
    void OnContinueClick()
    {
        GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
        GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);
        UILoadScreen.Instance.GetReadyToShow(false);
        // Comics start only when this session brought a win and the level now has exactly one win;
        // otherwise the game returns to the menu.
        if (LevelManager.Instance.WithWinInCurrentSession && LevelManager.Instance.CurrentLevel.Wins == 1)
            LevelManager.Instance.StartComics(string.Empty);
        else
            LevelManager.Instance.BackToMenu(1f);
    }
}
