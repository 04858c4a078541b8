/*
 * Drives the in-session HUD buttons for speed, pause, settings and level info, turning their
 * clicks and gamepad presses into GameManager state changes and Time.timeScale values. Awake finds
 * the buttons by child name under the info transform and wires their events and the GameManager
 * callbacks. Those callbacks then push each new game state back onto the button visuals, the pause
 * tweener and audio. The speed and pause buttons are briefly disabled after use by coroutines that
 * wait on buttonActiveDelay. With a gamepad connected, LateUpdate maps up and down presses onto a
 * ladder of paused, normal and double speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;

public class SessionControlsPanelController : Mediator {

    #region Public properties
    /// <summary>
    /// Seconds the speed button stays disabled after a toggle; the pause button waits half of it,
    /// so the default 1 gives 0.5 s.
    /// </summary>
    [HideInInspector]
    public float buttonActiveDelay = 1f;
    public GameObject SessionLevelInfoPrefab = null;
    /// <summary>
    /// Current time scale, either 1 or 2, written to Time.timeScale at each change.
    /// </summary>
    private float _speed;
    #endregion

    #region Private properties
    // Speed button
    private UIImageCheckbox _btnSpeed;
    // Pause Button
    private UIImageCheckbox _stbPause;
    // Options Button
    private UIImageCheckbox _optionsBtn;
    // Info Button
    private UIImageCheckbox _infoBtn;

    /// <summary>
    /// Tweener taken from the pause button's children; it is played while paused and reset when
    /// play resumes.
    /// </summary>
    private UITweener _pauseTweener;
    [SerializeField]
    private int _pauseClickCounter;

    private bool _isShowingInfo = false;
    /// <summary>
    /// Set by OnOptions so settings open only once, and cleared only in OnSettingsClose.
    /// </summary>
    [SerializeField]
    private bool _isOptionShowing = false;

    /// <summary>
    /// SessionLevelInfoController of the info window, fetched again each time OnInfo runs.
    /// </summary>
    private SessionLevelInfoController lic = null;

    /// <summary>
    /// Set in Start only when a gamepad is connected; disabled while settings are open and
    /// re-enabled when they close.
    /// </summary>
    public PadControllerClick _optControllerClick = null;
    private bool _isSettingOpened = false;
    #endregion

    #region Mono events
    public override void Awake() {
        base.Awake();

        _speed = 1f;

        _optionsBtn = SearchForGameObject(info.transform, "SettingsButton").GetComponent<UIImageCheckbox>();
        _infoBtn = SearchForGameObject(info.transform, "InfoButton").GetComponent<UIImageCheckbox>();
        _btnSpeed = SearchForGameObject(info.transform, "SpeedButton").GetComponent<UIImageCheckbox>();
        if (null != _btnSpeed)
            _btnSpeed.IsCheckedChanged += (o, e) => ChangeSpeed();
        _stbPause = SearchForGameObject(info.transform, "PauseButton").GetComponent<UIImageCheckbox>();
        if (null != _stbPause)
        {
            // Each pause toggle passes the new checked value to SetPause, then logs the atlas
            // instance ID of the play icon sprite.
            _stbPause.IsCheckedChanged += (o, e) =>
            {
                this.SetPause(this._stbPause.isChecked);
                Debug.LogWarning("Pause: " + this._stbPause.transform.FindChild("Sprite (playIco)").GetComponent<UISprite>().atlas.GetInstanceID());
            };
            _pauseTweener = _stbPause.GetComponentInChildren<UITweener>();
        }
        if (null != _optionsBtn)
            _optionsBtn.Click += (o, e) => OnOptions();
        // Both handlers are removed in OnDestroy, guarded there by GameManager.Exists.
        GameManager.Instance.onStateChanged += GameStateHasChanged;
        GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
        if (null != _infoBtn)
            _infoBtn.Click += (o, e) => OnInfo();

        // Copies the profile's deck card count into the tutorial manager each time this HUD wakes.
        TutorialManager.Instance.CardsCountInDeck = ProfileManager.Instance.Profile.GetCardsCountInDeck();
    }

    /// <summary>
    /// Runs when the info window hides, but only with a gamepad connected does it resume the game
    /// and clear _isShowingInfo; without pads the flag stays true.
    /// </summary>
    private void lic_hideEvent(object sender, EventArgs e) {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
            GameManager.Instance.SetState(GameStates.Resume);
            this._isShowingInfo = false;
        }
    }

    void OnDestroy() {
        if (GameManager.Exists) {
            GameManager.Instance.onStateChanged -= this.GameStateHasChanged;
            GameManager.Instance.onPlayStateChanged -= this.GamePlayStateHasChanged;
        }
    }

    public override void Start() {
        base.Start();
        // Starts every session at normal speed, overwriting any time scale left at 2.
        this._speed = 1f;
        Time.timeScale = _speed;
        // With a gamepad, the options button's InputController is turned off and its
        // PadControllerClick kept for OnOptions; in TV mode the children of the options and info
        // buttons are deactivated.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
            if (this._optionsBtn != null) {
                InputController inputController = this._optionsBtn.GetComponent<InputController>();
                if (inputController != null) {
                    inputController.enabled = false;
                }
                this._optControllerClick = this._optionsBtn.GetComponent<PadControllerClick>();
            }
            if (AndroidUtils.IsTvMode()) {
                NGUITools.SetAllChildrenActive(this._optionsBtn.transform, false);
                NGUITools.SetAllChildrenActive(this._infoBtn.transform, false);
            }
        }
    }

    /// <summary>
    /// Polls the gamepad each frame; B or Pause closes an open settings box, and Up and Down step
    /// the game along paused, normal and double speed.
    /// </summary>
    public override void LateUpdate() {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTB) || PadControllerManager.Instance.isPressed(ControllerButtons.PAUSE)) {
                if (SettingsMessageBoxController.IsShowed) {
                    MessageBoxManager.Instance.CloseSettings();
                }
            }
            // Up from paused unchecks the pause box; from normal it checks speed and calls
            // ChangeSpeed for 2x; at double speed it does nothing.
            if (PadControllerManager.Instance.isPressed(ControllerButtons.UP) && NGUITools.CheckAvtiveForGamePad(this._stbPause, false)
                && !SettingsMessageBoxController.IsShowed) {
                if (this._stbPause.isChecked) {
                    this._stbPause.isChecked = false;

                } else if (!this._btnSpeed.isChecked) {
                    this._btnSpeed.isChecked = true;
                    ChangeSpeed();
                }
            }
            // Down mirrors Up: double speed drops to normal through ChangeSpeed, and normal speed
            // checks the pause box.
            if (PadControllerManager.Instance.isPressed(ControllerButtons.DOWN) && NGUITools.CheckAvtiveForGamePad(this._stbPause, false)
                && !SettingsMessageBoxController.IsShowed) {
                if (this._btnSpeed.isChecked) {
                    this._btnSpeed.isChecked = false;
                    ChangeSpeed();
                } else {
                    this._stbPause.isChecked = true;
                }
            }
        }
    }
    #endregion

    #region Game events
    #region Game State
    /// <summary>
    /// The info button is hidden by zero scale on every state change and shown again only for Pause
    /// and StageOver.
    /// </summary>
    private void GameStateHasChanged(GameStates gameState, EventArgs e) {
        this._infoBtn.transform.localScale = Vector3.zero;
        if (gameState == GameStates.Initializing) {
            AudioManager.Instance.RemoveAllSounds();
        } else if (gameState == GameStates.Play) {
            // Play clears the pause visuals, stops the pause tweener, re-enables the speed button
            // and unpauses audio.
            this._stbPause.isChecked = false;

            _pauseTweener.Reset();
            this._stbPause.SetState(false);
            this._pauseTweener.enabled = false;
            this._btnSpeed.IsEnabled = true;
            AudioManager.Instance.PauseAudio(false, false, false, false);
        } else if (gameState == GameStates.Pause || gameState == GameStates.StageOver) {
            // Pause and StageOver show the checked pause button with its tweener restarted from
            // the start.
            this._stbPause.isChecked = true;
            this._pauseTweener.enabled = true;
            _pauseTweener.Reset();
            _pauseTweener.Play(true);
            AudioManager.Instance.PauseAudio(false, false, true, false);
            this._infoBtn.transform.localScale = Vector3.one;

        } else if (gameState == GameStates.GameOver || gameState == GameStates.Reset) {
            // GameOver and Reset return the HUD to defaults: unpaused, time scale 1, speed and
            // options unchecked, all sounds removed.
            this._stbPause.isChecked = false;
            this._stbPause.SetState(false);
            _pauseTweener.Reset();

            this._speed = 1f;
            Time.timeScale = _speed;

            this._btnSpeed.isChecked = false;
            this._btnSpeed.SetState(false);
            this._optionsBtn.isChecked = false;
            this._optionsBtn.SetState(false);
            AudioManager.Instance.RemoveAllSounds();
        } else if (gameState == GameStates.Resume) {
            // Resume only unchecks the options button; the pause visuals are reset by SetPause.
            this._optionsBtn.isChecked = false;
            this._optionsBtn.SetState(false);
        }
    }

    private void GamePlayStateHasChanged(GamePlayStates playState, System.EventArgs e) {
        // A cutscene without HUD resets pause, speed and options just as GameOver does, but leaves
        // sounds alone.
        if (playState == GamePlayStates.CutsceneNoHUD) {
            this._stbPause.isChecked = false;
            this._stbPause.SetState(false);
            _pauseTweener.Reset();

            this._speed = 1f;
            Time.timeScale = _speed;

            this._btnSpeed.isChecked = false;
            this._btnSpeed.SetState(false);
            this._optionsBtn.isChecked = false;
            this._optionsBtn.SetState(false);
        }
    }
    #endregion

    public void SetPause(bool state) {
        // Acts only on a real transition: true only when not yet paused, false only when paused,
        // so a repeated value does nothing.
        if (state && GameManager.Instance.currentGameState != GameStates.Pause) {
            GameManager.Instance.SetPlayState(GamePlayStates.None);
            _stbPause.SetState(true);
            this._pauseTweener.enabled = true;
            _pauseTweener.Reset();
            _pauseTweener.Play(true);
            GameManager.Instance.SetState(GameStates.Pause);
            if (_stbPause.isChecked) {
                this._pauseTweener.enabled = true;
                _pauseTweener.Reset();
                _pauseTweener.Play(true);
            }
            // The pause button stays disabled until PauseButtonDelay re-enables it, which is only
            // scheduled while the info object is active.
            _stbPause.isEnabled = false;
            if (info.gameObject.activeSelf)
                StartCoroutine(PauseButtonDelay());
        }
        // Unpausing restores the button visuals before GameManager switches to Resume.
        if (!state && GameManager.Instance.currentGameState == GameStates.Pause) {
            GameManager.Instance.SetPlayState(GamePlayStates.None);
            _stbPause.SetState(false);
            _pauseTweener.Reset();
            this._pauseTweener.enabled = false;
            GameManager.Instance.SetState(GameStates.Resume);
        }
    }

    public void SwitchPause() {
        // Inverts the current GameManager pause state; OnApplicationPause relies on it.
        this.SetPause(GameManager.Instance.currentGameState != GameStates.Pause);
    }

    private void OnOptions() {
        // Opens settings once until OnSettingsClose runs; onClose is removed before it is added,
        // so it is subscribed once.
        if (!_isOptionShowing) {
            _isOptionShowing = true;
            if (this._optControllerClick != null) {
                this._optControllerClick.enabled = false;
            }
            GameManager.Instance.SetPlayState(GamePlayStates.None);
            MessageBoxManager.Instance.ShowSettings(GlobalModes.Session);
            MessageBoxManager.Instance.onClose -= OnSettingsClose;
            MessageBoxManager.Instance.onClose += OnSettingsClose;
        }
    }

    private GameObject infoGO;

    /// <summary>
    /// Instantiates the level info prefab under GUICamera on first use and reactivates that same
    /// object on later calls.
    /// </summary>
    private void OnInfo() {
        _isShowingInfo = true;
        if (infoGO == null) {
            GameObject cameraGo = GameObject.Find("GUICamera");
            this.infoGO = NGUITools.AddChild(cameraGo, this.SessionLevelInfoPrefab);
            this.infoGO.transform.localPosition = new Vector3(0f, 0f, -150f);
        } else {
            NGUITools.SetActive(this.infoGO, true);
        }
        // With a gamepad connected, the pad helper is shown on top and camera input is turned off
        // while the window is open.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
            MessageBoxManager.Instance.ShowPadHelper("SessionLevelInfoController",
                                                     GamePadHelpController.GetConfigCombatHelp(), MessageBoxManager.PadHelpPriorities.Top, true);
            CameraManager.Instance.EnableInput(false);
        }
        this.lic = this.infoGO.GetComponent<SessionLevelInfoController>();
        lic.CheckAchievesStatus();
        // Removing before adding keeps exactly one subscription however often the window opens.
        lic.hideEvent -= this.lic_hideEvent;
        lic.hideEvent += this.lic_hideEvent;
    }

    /// <summary>
    /// Undoes OnOptions: clears the guard, unsubscribes itself, unchecks the options button and
    /// re-enables the pad click.
    /// </summary>
    private void OnSettingsClose(object sender, EventArgs e) {
        this._isOptionShowing = false;
        MessageBoxManager.Instance.onClose -= OnSettingsClose;
        this._optionsBtn.isChecked = false;
        this._optionsBtn.SetState(false);
        if (this._optControllerClick != null) {
            this._optControllerClick.enabled = true;
        }
    }

    private void ChangeSpeed() {
        // Resets the play state to None, then maps checked to 2x and unchecked to 1x before
        // locking the button for buttonActiveDelay seconds.
        GameManager.Instance.SetPlayState(GamePlayStates.None);

        if (_btnSpeed.isChecked) {
            _speed = 2f;
            Time.timeScale = _speed;
        } else {
            _speed = 1f;
            Time.timeScale = _speed;
        }
        _btnSpeed.isEnabled = false;
        StartCoroutine(SpeedButtonDelay());
    }

    private IEnumerator SpeedButtonDelay() {
        yield return new WaitForSeconds(buttonActiveDelay);
        _btnSpeed.isEnabled = true;
    }

    private IEnumerator PauseButtonDelay() {
        // With the default delay of 1 this waits 0.5 s, then re-enables the button and restarts
        // the tweener only if it is still checked.
        yield return new WaitForSeconds(buttonActiveDelay * 0.5f);
        _stbPause.isEnabled = true;
        _pauseTweener.Reset();
        if (_stbPause.isChecked) {
            this._pauseTweener.enabled = true;
            _pauseTweener.Reset();
            _pauseTweener.Play(true);
        }
    }

    private void OnApplicationPause(bool pause) {
        // When the app is backgrounded during Play and is not already paused, SwitchPause pauses
        // the game.
        if (pause && !_stbPause.isChecked && GameManager.Instance.currentGameState == GameStates.Play) {
            this.SwitchPause();
        }
    }
}

#endregion
