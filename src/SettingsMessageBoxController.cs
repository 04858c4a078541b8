/*
 * Runs a settings dialog with music, sound and voice sliders and a set of action buttons, and
 * SwitchMode lays it out either for the main menu or for a running session. Awake links each
 * slider thumb and button into a gamepad focus graph and loads the current audio levels.
 * SwitchMode then chooses which buttons are visible, builds the gamepad help map, pauses a running
 * game and rewires focus for that mode. Clicks go through ButtonClickHandler, which either mutes a
 * channel, opens a confirmation dialog after Show(false), or closes the dialog. Dialog callbacks
 * either call Show(true) or act and then Close, which hides the pad help, may resume the game and
 * destroys the object.
 */
using System.Collections.Generic;

using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.social;
using com.fenbenix.td.transaction;

public class SettingsMessageBoxController : Mediator
{
    /// <summary>
    /// Static flag read elsewhere to tell whether the dialog is on screen; SwitchMode sets it true,
    /// Close sets it false, and Show sets it to its argument.
    /// </summary>
    public static bool IsShowed;

    public UISlicedSprite Bg;
    public GameObject LanguagePanel;
    public GameObject ButtonPanel;

    public UIImageCheckbox fullscreenButton;

    /// <summary>
    /// Strike-through sprites over the channel icons; they are enabled whenever a channel is muted
    /// or its slider sits at zero.
    /// </summary>
    public UISprite lineMusic;
    public UISprite lineVolume;
    public UISprite lineVoice;

    public UISlider sliderMusic;
    public UISlider sliderVolume;
    public UISlider sliderVoice;

    /// <summary>
    /// Public result callback; nothing in the code shown here assigns or raises it.
    /// </summary>
    public System.EventHandler<ResultEventArgs> ReturnResultDelegate;

    public Transform creditsButton;
    public Transform resetButton;

    public Transform exitButton;
    public Transform restartButton;
    public Transform profileButton;

    public Transform continueButton;

    public Transform linkButton;
    public UISprite linkLine;
    public UILabel linkLabel;

    public Transform mailButton;
    public UISprite mailLine;
    public UILabel mailLabel;

    /// <summary>
    /// Game state captured by SwitchMode in Session mode just before pausing. Close uses it to
    /// decide whether to send Resume, so it stays at its default value when the dialog opens from
    /// the menu.
    /// </summary>
    private GameStates _stateBeforeSettings;

    public PadPanelController padPanel;

    public PadControllerClick prev;

    public PadControllerClick clicMusic;
    public PadControllerClick clickVolume;
    public PadControllerClick clickVoice;

    public PadControllerClick _padRestart;
    public PadControllerClick _padExit;
    public PadControllerClick _padCloseOption;
    public PadControllerClick _padCont;
    public PadControllerClick _padResetAcc;
    public PadControllerClick _openCredits;
    public PadControllerClick _padProfile;
    public PadControllerClick _padGoogleSign;

    /// <summary>
    /// Pad click component added to the sign-out button in OnEnable when a pad is present.
    /// SetControllsMode links it into the focus loop only when it is not null.
    /// </summary>
    public PadControllerClick click;

    /// <summary>
    /// Gamepad button to help-text map passed to MessageBoxManager.ShowPadHelper; it is rebuilt
    /// from empty on every SwitchMode call.
    /// </summary>
    Dictionary<GamePadButtons, string> helpConfig;

    /// <summary>
    /// Slider that LateUpdate moves with the pad; set on focus change and null while the focused
    /// item's parent has no UISlider.
    /// </summary>
    UISlider currentSlider;

    [SerializeField]
    private UIButtonController _googleSignOutButton;
    /// <summary>
    /// Set only in OnEnable when both a social controller and a pad exist; SwitchMode reads it to
    /// add the right-bumper help entry, so OnEnable must run before SwitchMode for that entry to
    /// appear.
    /// </summary>
    private bool _enableGoogleSingOut;

    [SerializeField]
    private Transform _tint;
    [SerializeField]
    private InputController _tintInputController;

    /// <summary>
    /// Prepares the pad panel, adds pad click components to the buttons, loads audio levels into
    /// the sliders and builds the default focus graph; SwitchMode later relinks that graph for the
    /// chosen mode.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        helpConfig = new Dictionary<GamePadButtons, string>();

        padPanel = GetComponent<PadPanelController>();
        // A PadPanelController already on the object keeps its own settings; only a newly added
        // one gets these default stick bindings, with both sticks mapped to each direction.
        if (padPanel == null)
        {
            padPanel = gameObject.AddComponent<PadPanelController>();
            padPanel.SetDefaultNavigationInputs();

            padPanel.AnalogClickToDown = ControllerAnalogClick.LEFT_STICK_DOWN;
            padPanel.AnalogClickToUP = ControllerAnalogClick.LEFT_STICK_UP;
            padPanel.KeyForInput = ControllerButtons.BUTA;

            padPanel.AnalogsClickToLeft = new ControllerAnalogClick[] { ControllerAnalogClick.LEFT_STICK_LEFT, ControllerAnalogClick.RIGHT_STICK_LEFT };
            padPanel.AnalogsClickToRight = new ControllerAnalogClick[] { ControllerAnalogClick.LEFT_STICK_RIGHT, ControllerAnalogClick.RIGHT_STICK_RIGHT };
            padPanel.AnalogsClickToUP = new ControllerAnalogClick[] { ControllerAnalogClick.LEFT_STICK_UP, ControllerAnalogClick.RIGHT_STICK_UP };
            padPanel.AnalogsClickToDown = new ControllerAnalogClick[] { ControllerAnalogClick.LEFT_STICK_DOWN, ControllerAnalogClick.RIGHT_STICK_DOWN };
        }

        // Each action button gets a fresh PadControllerClick only when its reference is set, so
        // the matching _pad fields stay null for buttons that are absent.
        if (restartButton != null)
        {
            _padRestart = restartButton.gameObject.AddComponent<PadControllerClick>();
        }

        if (exitButton != null)
        {
            _padExit = exitButton.gameObject.AddComponent<PadControllerClick>();
        }

        if (continueButton != null)
        {
            _padCont = continueButton.gameObject.AddComponent<PadControllerClick>();
        }

        if (resetButton != null)
        {
            _padResetAcc = resetButton.gameObject.AddComponent<PadControllerClick>();
        }

        if (creditsButton != null)
        {
            _openCredits = creditsButton.gameObject.AddComponent<PadControllerClick>();
        }

        // With no AudioManager, or with the channel muted, the slider shows zero and the strike
        // line is shown; otherwise the slider shows the stored volume. The same rule repeats for
        // sound and voice.
        if (AudioManager.Exists && !AudioManager.Instance.MusicMute)
        {
            sliderMusic.sliderValue = AudioManager.Instance.MusicVolume;
        }
        else
        {
            sliderMusic.sliderValue = 0.0f;
            lineMusic.enabled = true;
        }

        if (AudioManager.Exists && !AudioManager.Instance.SoundMute)
        {
            sliderVolume.sliderValue = AudioManager.Instance.SoundVolume;
        }
        else
        {
            sliderVolume.sliderValue = 0.0f;
            lineVolume.enabled = true;
        }

        if (AudioManager.Exists && !AudioManager.Instance.VoiceMute)
        {
            sliderVoice.sliderValue = AudioManager.Instance.VoiceVolume;
        }
        else
        {
            sliderVoice.sliderValue = 0.0f;
            lineVoice.enabled = true;
        }

        // Thumbs grow to 1.5 times their size on hover, and the pad panel selects items by hover,
        // so the focused thumb is enlarged.
        if (sliderMusic.thumb != null)
        {
            UIButtonScale bs = sliderMusic.thumb.gameObject.AddComponent<UIButtonScale>();
            bs.hover = new Vector3(1.5f, 1.5f, 1.5f);
        }

        if (sliderVolume.thumb != null)
        {
            UIButtonScale bs = sliderVolume.thumb.gameObject.AddComponent<UIButtonScale>();
            bs.hover = new Vector3(1.5f, 1.5f, 1.5f);
        }

        if (sliderVoice.thumb != null)
        {
            UIButtonScale bs = sliderVoice.thumb.gameObject.AddComponent<UIButtonScale>();
            bs.hover = new Vector3(1.5f, 1.5f, 1.5f);
        }

        // Reuses a pad click component already on the thumb, or adds one, so each slider thumb
        // becomes a focus node.
        clicMusic = sliderMusic.thumb.GetComponent<PadControllerClick>();
        if (clicMusic == null)
        {
            clicMusic = sliderMusic.thumb.gameObject.AddComponent<PadControllerClick>();
        }

        clickVolume = sliderVolume.thumb.GetComponent<PadControllerClick>();
        if (clickVolume == null)
        {
            clickVolume = sliderVolume.thumb.gameObject.AddComponent<PadControllerClick>();
        }

        clickVoice = sliderVoice.thumb.GetComponent<PadControllerClick>();
        if (clickVoice == null)
        {
            clickVoice = sliderVoice.thumb.gameObject.AddComponent<PadControllerClick>();
        }

        // Music, sound and voice form a vertical loop in both directions. The later assignment of
        // clickVoice.down to _padResetAcc replaces the link back to music, so moving down from
        // voice reaches the reset button.
        clicMusic.down = clickVolume;
        clickVolume.down = clickVoice;
        clickVoice.down = clicMusic;

        clicMusic.top = clickVoice;
        clickVoice.top = clickVolume;
        clickVolume.top = clicMusic;
        clickVoice.down = _padResetAcc;
        _padResetAcc.top = clickVoice;
        _padResetAcc.right = _openCredits;
        _openCredits.left = _padResetAcc;

        _padResetAcc.down = _padExit;

        // Items are selected through the hover trigger, which PadPanel_ItemSelectedEvent receives
        // along with the focused object.
        padPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;

        padPanel.firstElement = clicMusic;

        padPanel.ItemSelectedEvent += PadPanel_ItemSelectedEvent;

        // The fullscreen checkbox is always hidden here, whatever Start later writes into it.
        if (fullscreenButton != null)
        {
            fullscreenButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the focus graph for the given mode and moves focus to the continue button;
    /// SwitchMode calls it only when a pad is connected.
    /// </summary>
    void SetControllsMode(GlobalModes mode)
    {
        switch (mode)
        {
            // Menu layout is one vertical chain: voice leads down to reset and credits side by
            // side, both lead down to continue, and continue leads down to the sign-out button
            // (when present) and then back up to music.
            case GlobalModes.Menu:
                clickVoice.down = _padResetAcc;
                _padResetAcc.top = clickVoice;
                _padResetAcc.down = _padCont;

                _padResetAcc.right = _openCredits;
                _openCredits.top = clickVoice;
                _openCredits.left = _padResetAcc;
                _openCredits.down = _padCont;
                _padResetAcc.down = _padCont;
                _padCont.top = _padResetAcc;

                if (click != null)
                {
                    _padCont.down = click;
                    click.top = _padCont;
                    click.down = clicMusic;
                    clicMusic.top = click;
                }
                else
                {
                    _padCont.down = clicMusic;
                    clicMusic.top = _padCont;
                }
                break;
            // Session layout puts exit, restart and continue in one row. Left and right wrap
            // around: exit goes right to restart, restart to continue, continue back to exit. All
            // three go up to voice, and down to the sign-out button or, without it, back to music.
            case GlobalModes.Session:
                clickVoice.down = _padExit;
                _padExit.top = clickVoice;
                _padExit.right = _padRestart;
                _padExit.left = _padCont;
                
                _padRestart.left = _padExit;
                _padRestart.right = _padCont;
                _padRestart.top = clickVoice;
                
                _padCont.left = _padRestart;
                _padCont.right = _padExit;
                _padCont.top = clickVoice;

                if (click != null)
                {
                    clicMusic.top = click;
                    _padExit.down = click;
                    _padRestart.down = click;
                    _padCont.down = click;
                    click.top = _padRestart;
                    click.down = clicMusic;
                }
                else
                {
                    clicMusic.top = _padRestart;
                    _padExit.down = clicMusic;
                    _padRestart.down = clicMusic;
                    _padCont.down = clicMusic;
                }
                break;
        }

        // Focus starts on the continue button in both modes; the activation call applies the new
        // first element right away.
        padPanel.firstElement = _padCont;
        padPanel.panel_EventActivated(null, null);
    }

    /// <summary>
    /// Assumes the focused object sits under a UISlider, as slider thumbs do. For buttons the
    /// parent has no UISlider, so currentSlider becomes null and LateUpdate stops moving any
    /// slider.
    /// </summary>
    private void PadPanel_ItemSelectedEvent(object sender, AnimationOrTween.Trigger e)
    {
        if (sender != null)
        {
            GameObject focusedButton = sender as GameObject;

            var sliderGW = focusedButton.transform.parent.gameObject;
            currentSlider = sliderGW.GetComponent<UISlider>();
        }
    }

    /// <summary>
    /// Moves the focused slider with the pad every frame while a pad is connected and the panel's
    /// first element is active.
    /// </summary>
    public override void LateUpdate()
    {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0 && padPanel.firstElement.isActive())
        {
            if(currentSlider == null)
            {
                return;
            }
            // Values are changed only while they are in the 0 to 1 range. D-pad input moves the
            // slider at 2 units per second: at 60 frames per second, deltaTime of about 0.0167
            // gives a step of about 0.033 per frame. Left-stick X adds up to the same rate, scaled
            // by how far the stick is pushed.
            if (currentSlider.sliderValue <= 1.0f && currentSlider.sliderValue >= 0.0f)
            {
                if (PadControllerManager.Instance.isDown(ControllerButtons.LEFT))
                {
                    currentSlider.sliderValue -= Time.deltaTime * 2.0f;
                }
                else if (PadControllerManager.Instance.isDown(ControllerButtons.RIGHT))
                {
                    currentSlider.sliderValue += Time.deltaTime * 2.0f;
                }

                currentSlider.sliderValue += PadControllerManager.Instance.getAnalog(ControllerAnalogs.LEFTX) * Time.deltaTime * 2.0f;
            }
        }
    }

    /// <summary>
    /// Syncs the checkbox to an outside fullscreen change. The handler is detached around SetState
    /// so that setting the box does not trigger HandleFullscreenButtonIsCheckedChanged and toggle
    /// the screen back.
    /// </summary>
    void HandleScreenUtilFullscreenChanged(bool fullscreen)
    {
        if (fullscreenButton.isChecked != fullscreen)
        {
            fullscreenButton.IsCheckedChanged -= HandleFullscreenButtonIsCheckedChanged;
            fullscreenButton.SetState(fullscreen);
            fullscreenButton.IsCheckedChanged += HandleFullscreenButtonIsCheckedChanged;
        }
    }

    /// <summary>
    /// Toggles only when the real state differs from the checkbox. The editor uses ScreenUtil's
    /// tracked flag instead of Screen.fullScreen.
    /// </summary>
    void HandleFullscreenButtonIsCheckedChanged(object sender, System.EventArgs e)
    {
        if ((Application.isEditor ? ScreenUtil.FullScreenEditor : Screen.fullScreen) != fullscreenButton.isChecked)
        {
            ScreenUtil.ToggleFullscreen();
        }
    }

    /// <summary>
    /// Finds the Tint child and its input controller, and reloads the slider values. Muted channels
    /// are skipped, so their sliders keep the zero set in Awake.
    /// </summary>
    public override void Start()
    {
        base.Start();

        _tint = gameObject.transform.FindChild("Tint");
        _tintInputController = _tint.gameObject.GetComponent<InputController>();

        if (AudioManager.Exists)
        {
            if (!AudioManager.Instance.SoundMute)
            {
                sliderVolume.sliderValue = AudioManager.Instance.SoundVolume;
            }

            if (!AudioManager.Instance.MusicMute)
            {
                sliderMusic.sliderValue = AudioManager.Instance.MusicVolume;
            }

            if (!AudioManager.Instance.VoiceMute)
            {
                sliderVoice.sliderValue = AudioManager.Instance.VoiceVolume;
            }
        }

        if (fullscreenButton != null)
        {
            fullscreenButton.isChecked = Application.isEditor ? ScreenUtil.FullScreenEditor : Screen.fullScreen;
        }
    }

    /// <summary>
    /// Clears the hotkey of each action button before SwitchMode assigns new ones, so keys from an
    /// earlier mode do not carry over.
    /// </summary>
    private void RemoveHotKey()
    {
        if (_padRestart != null)
        {
            _padRestart.Key = ControllerButtons.NONE;
        }

        if (_padExit != null)
        {
            _padExit.Key = ControllerButtons.NONE;
        }

        if (_padCont != null)
        {
            _padCont.Key = ControllerButtons.NONE;
        }

        if (_padResetAcc != null)
        {
            _padResetAcc.Key = ControllerButtons.NONE;
        }

        if (_openCredits != null)
        {
            _openCredits.Key = ControllerButtons.NONE;
        }
    }

    /// <summary>
    /// Configures the dialog for the menu or a running session and shows the pad help. It must
    /// follow Awake, because it uses the pad click components and helpConfig created there.
    /// </summary>
    public void SwitchMode(GlobalModes mode)
    {
        RemoveHotKey();

        // Dictionary.Add throws on a key it already holds, so clearing first lets SwitchMode run
        // more than once. Each mode then adds each gamepad button only once.
        helpConfig.Clear();

        if (null != ButtonPanel)
        {
            ButtonPanel.transform.localPosition = new Vector3(0.0f, -210.0f, -3.0f);
            Bg.transform.localScale = new Vector3(430.0f, 380.0f, 0.0f);
            Bg.transform.localPosition = new Vector3(0.0f, -9.0f, 0.0f);
        }

        // Sizes the underline to the localized label: the bounds' half-width times two gives the
        // full width, rounded. For example, an extent of 63.4 gives a width of 126.8, which
        // becomes 127.
        if(linkButton != null)
        {
            linkLabel.text = Localization.instance.Get("#DEFENDERS_OFFICIAL_PAGE");
            var linkBounds = NGUIMath.CalculateRelativeWidgetBounds(linkButton, linkLabel.transform);
            var linkLineScale = linkLine.transform.localScale;
            linkLineScale.x = Mathf.Round(linkBounds.extents.x * 2.0f);
            linkLine.transform.localScale = linkLineScale;
        }

        if (mailButton != null)
        {
            mailLabel.text = Localization.instance.Get("#DEFENDERS_SUPPORT");
            var mailBounds = NGUIMath.CalculateRelativeWidgetBounds(mailButton, mailLabel.transform);
            var mailLineScale = mailLine.transform.localScale;
            mailLineScale.x = Mathf.Round(mailBounds.extents.x * 2.0f);
            mailLine.transform.localScale = mailLineScale;
        }

        helpConfig.Add(GamePadButtons.LEFT_STICK, Localization.instance.Get("#PAD_SELECT_SOUND"));
        helpConfig.Add(GamePadButtons.STICK_LEFT_RIGHT, Localization.instance.Get("#PAD_CHANGE_SLIDER_VOLUME"));

        if (_enableGoogleSingOut)
        {
            helpConfig.Add(GamePadButtons.BUMPER_RIGHT, _googleSignOutButton.GetComponentInChildren<UILabel>().text);
        }

        switch (mode)
        {
            // Menu mode shows credits, reset and profile and hides exit and restart. X and Y
            // become hotkeys for reset and credits only when a pad is connected.
            case GlobalModes.Menu:
                creditsButton.gameObject.SetActive(true);
                resetButton.gameObject.SetActive(true);

                if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
                {
                    helpConfig.Add(GamePadButtons.X, Localization.instance.Get("#GAMEPAD_UIHELPER_OPTIONS_RESET"));
                    helpConfig.Add(GamePadButtons.Y, Localization.instance.Get("#CREDITS_TITLE"));

                    _padResetAcc.Key = ControllerButtons.BUTX;
                    _openCredits.Key = ControllerButtons.BUTY;
                }

                if (null != profileButton)
                {
                    profileButton.gameObject.SetActive(true);
                }

                exitButton.gameObject.SetActive(false);
                restartButton.gameObject.SetActive(false);

                if (continueButton != null)
                {
                    continueButton.gameObject.SetActive(true);

                    helpConfig.Add(GamePadButtons.A, Localization.instance.Get("#PAD_BUTTON_SELLECT"));
                    helpConfig.Add(GamePadButtons.B, Localization.instance.Get("#GAMEPAD_UIHELPER_WIN_PANEL_CONT"));
                    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
                    {
                        // B and the pause button both click continue, which closes the dialog.
                        _padCont.KeysForClick = new ControllerButtons[] { ControllerButtons.BUTB, ControllerButtons.PAUSE };
                    }

                    var contPos = continueButton.localPosition;
                    contPos.x = -35.0f;
                    continueButton.localPosition = contPos;
                }

                if (null != LanguagePanel)
                {
                    LanguagePanel.SetActive(false);
                }

                MessageBoxManager.Instance.ShowPadHelper("SettingsMessageBoxController", helpConfig, MessageBoxManager.PadHelpPriorities.TopMost, true);
                break;
            // Session mode hides the menu-only buttons and shows exit and continue. With a pad
            // connected, X exits, and Back or the Escape key activates continue.
            case GlobalModes.Session:
                if (null != LanguagePanel)
                {
                    LanguagePanel.SetActive(false);
                }

                creditsButton.gameObject.SetActive(false);
                resetButton.gameObject.SetActive(false);
                if (null != profileButton)
                {
                    profileButton.gameObject.SetActive(false);
                }
                exitButton.gameObject.SetActive(true);

                continueButton.gameObject.SetActive(true);

                if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
                {
                    helpConfig.Add(GamePadButtons.X, Localization.Localize("#PAD_EXIT_GAME"));
                    helpConfig.Add(GamePadButtons.A, Localization.Localize("#PAD_BUTTON_SELLECT"));

                    _padExit.Key = ControllerButtons.BUTX;
                    _padCont.keyToInput = KeyCode.Escape;
                    _padCont.Key = ControllerButtons.BACK;
                }

                _tint = gameObject.transform.FindChild("Tint");
                _tintInputController = _tint.gameObject.GetComponent<InputController>();
                // The Tint input controller is turned off in a session, so a click on the backdrop
                // does not reach the "Tint" case of ButtonClickHandler.
                _tintInputController.enabled = false;

                // Restarting is not offered in Event, Arena or RandomSurvival modes; in the other
                // modes the restart button is shown, and Y becomes its hotkey when a pad is
                // connected.
                if (LevelManager.Instance.CurrentMode == GameModes.Event || 
                    LevelManager.Instance.CurrentMode == GameModes.Arena ||
                    LevelManager.Instance.CurrentMode == GameModes.RandomSurvival)
                {
                    restartButton.gameObject.SetActive(false);
                }
                else
                {
                    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
                    {
                        helpConfig.Add(GamePadButtons.Y, Localization.Localize("#RESTART_SESSION_TITLE"));
                        _padRestart.Key = ControllerButtons.BUTY;
                    }

                    restartButton.gameObject.SetActive(true);
                }

                // Stores the current state before pausing, so Close can resume only when the game
                // was in Play.
                if (GameManager.Exists)
                {
                    _stateBeforeSettings = GameManager.Instance.currentGameState;

                    GameManager.Instance.SetState(GameStates.Pause, System.EventArgs.Empty);
                }

                // Called after the restart entry may have been added, so the help shown includes Y
                // when it applies.
                MessageBoxManager.Instance.ShowPadHelper("SettingsMessageBoxController", helpConfig, MessageBoxManager.PadHelpPriorities.TopMost, true);
            break;
        }

        IsShowed = true;

        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            SetControllsMode(mode);
        }
    }

    /// <summary>
    /// Slider callback. A value of exactly zero mutes music and stores zero volume; any other value
    /// unmutes and stores that value. It is ignored while the dialog is hidden. The sound and voice
    /// handlers below follow the same rule.
    /// </summary>
    public void OnMusicSliderChange(float val)
    {
        if (!info.gameObject.activeSelf)
        {
            return;
        }

        if (val == 0.0f)
        {
            lineMusic.enabled = true;
            if (AudioManager.Exists)
            {
                AudioManager.Instance.MusicMute = true;
                AudioManager.Instance.MusicVolume = 0.0f;
            }
        }
        else
        {
            lineMusic.enabled = false;
            if (AudioManager.Exists)
            {
                AudioManager.Instance.MusicMute = false;
                AudioManager.Instance.MusicVolume = val;
            }
        }
    }

    public void OnVolumeSliderChange(float val)
    {
        if (!info.gameObject.activeSelf)
        {
            return;
        }

        if (val == 0.0f)
        {
            lineVolume.enabled = true;
            if (AudioManager.Exists)
            {
                AudioManager.Instance.SoundMute = true;
                AudioManager.Instance.SoundVolume = 0.0f;
            }
        }
        else
        {
            lineVolume.enabled = false;
            if (AudioManager.Exists)
            {
                AudioManager.Instance.SoundMute = false;
                AudioManager.Instance.SoundVolume = val;
            }
        }
    }

    public void OnVoiceSliderChange(float val)
    {
        if (!info.gameObject.activeSelf)
        {
            return;
        }

        if (val == 0.0f)
        {
            lineVoice.enabled = true;

            if (AudioManager.Exists)
            {
                AudioManager.Instance.VoiceMute = true;
                AudioManager.Instance.VoiceVolume = 0.0f;
            }
        }
        else
        {
            lineVoice.enabled = false;

            if (AudioManager.Exists)
            {
                AudioManager.Instance.VoiceMute = false;
                AudioManager.Instance.VoiceVolume = val;
            }
        }
    }

    public void PlayTestSound()
    {
        AudioManager.Instance.PlayGUISound("Click_Arrow");
    }

    /// <summary>
    /// Dispatches on the clicked object's name, so scene object names must match these cases
    /// exactly. Clicks are ignored while the dialog is hidden.
    /// </summary>
    public void ButtonClickHandler(GameObject go)
    {
        if (!info.gameObject.activeSelf)
        {
            return;
        }

        switch (go.name)
        {
            case "MusicIco":
                if (AudioManager.Exists)
                {
                    // Unmuting moves the slider back to the stored volume. Muting reads the volume
                    // before the slider goes to zero and writes it back afterwards, so the level
                    // is kept for the next unmute.
                    if (AudioManager.Instance.MusicMute)
                    {
                        lineMusic.enabled = false;
                        AudioManager.Instance.MusicMute = false;
                        sliderMusic.sliderValue = AudioManager.Instance.MusicVolume;
                    }
                    else
                    {
                        var volume = AudioManager.Instance.MusicVolume;
                        lineMusic.enabled = true;
                        AudioManager.Instance.MusicMute = true;
                        sliderMusic.sliderValue = 0.0f;
                        AudioManager.Instance.MusicVolume = volume;
                    }
                }
                break;
            case "VolumeIco":

                if (AudioManager.Exists)
                {
                    if (AudioManager.Instance.SoundMute)
                    {
                        lineVolume.enabled = false;
                        AudioManager.Instance.SoundMute = false;
                        sliderVolume.sliderValue = AudioManager.Instance.SoundVolume;
                    }
                    else
                    {
                        var volume = AudioManager.Instance.SoundVolume;
                        lineVolume.enabled = true;
                        AudioManager.Instance.SoundMute = true;
                        sliderVolume.sliderValue = 0.0f;
                        AudioManager.Instance.SoundVolume = volume;
                    }
                }
                break;
            case "VoiceIco":
                if (AudioManager.Exists)
                {
                    if (AudioManager.Instance.VoiceMute)
                    {
                        lineVoice.enabled = false;
                        AudioManager.Instance.VoiceMute = false;
                        sliderVoice.sliderValue = AudioManager.Instance.VoiceVolume;
                    }
                    else
                    {
                        var volume = AudioManager.Instance.VoiceVolume;
                        lineVoice.enabled = true;
                        AudioManager.Instance.VoiceMute = true;
                        sliderVoice.sliderValue = 0.0f;
                        AudioManager.Instance.VoiceVolume = volume;
                    }
                }
                break;
            // The confirm dialogs follow one pattern: hide the settings with Show(false), then
            // show a dialog whose callback either acts on "ButtonRight" or calls Show(true) on
            // "ButtonLeft".
            case "ResetButton":
                Show(false);
                MessageBoxManager.Instance.Show(Localization.instance.Get("#RESET_PROGRESS_TITLE"),
                    Localization.instance.Get("#RESET_PROGRESS_MESSAGE"),
                    Localization.instance.Get("#CANCEL"),
                    null,
                    Localization.instance.Get("#YES"),
                    ResetProfile_DialogResult,
                    true);
                break;
            case "RestoreButton":
                Show(false);
                MessageBoxManager.Instance.Show(Localization.instance.Get("#RESTORE_PURCHASES_TITLE"),
                    Localization.instance.Get("#RESTORE_PURCHASES_MESSAGE"),
                    Localization.instance.Get("#CANCEL"),
                    null,
                    Localization.instance.Get("#YES"),
                    RestorePurchases_DialogResult,
                    true);
                break;
            case "ProfileButton":
            {
                Show(false);
                MessageBoxManager.Instance.Show(Localization.instance.Get("#CHANGE_PROFILE_TITLE"),
                                                    Localization.instance.Get("#CHANGE_PROFILE_MESSAGE"),
                                                    Localization.instance.Get("#CANCEL"), null,
                                                    Localization.instance.Get("#YES"),
                                                    ChangeProfile_DialogResult,
                                                    true);
            }
            break;
            case "CreditsButton":
                Show(false);
                // Which credits view opens depends on Init.isLocaleNeedSDL, and both paths look up
                // fixed object paths under 01_MainMenu_animation. The scroller path closes through
                // Close(GameObject), while the panel path passes the button name to Close(string).
                if(Init.isLocaleNeedSDL)
                {
                    SimpleScroller ss = GameObject.Find("01_MainMenu_animation").transform.FindChild("Credits_SDL3/CreditsScroller").GetComponent<SimpleScroller>();
                    ss.Init();
                    ss.ChangeState(SimpleScroller.ScrollState.playing);

                    Close(gameObject);
                }
                else
                {
                    UIPanelManager csc = GameObject.Find("01_MainMenu_animation").transform.FindChild("Credits/CreditsController").GetComponent<UIPanelManager>();
                    csc.StartSetCurrentPanel("CreditsPanel", "PlayMenuPanel");
                    Close(go.name);
                }

                break;
            // Clicking the backdrop closes the dialog like continue does; a name other than
            // "ButtonRight" lets a paused game resume.
            case "Tint":
                Close(go.name);
                break;
            case "RestartButton":
                Show(false);
                MessageBoxManager.Instance.Show(Localization.instance.Get("#RESTART_SESSION_TITLE"),
                    Localization.instance.Get("#RESTART_SESSION_MESSAGE"),
                    Localization.instance.Get("#CANCEL"),
                    null, Localization.instance.Get("#YES"),
                    Reload_DialogResult,
                    true);
                break;
            case "ExitButton":
                Show(false);
                // This dialog gets an extra true argument, and its returned id is used to restyle
                // that message box's buttons.
                int id = MessageBoxManager.Instance.Show(Localization.instance.Get("#EXIT_TITLE"),
                    Localization.instance.Get("#EXIT_MESSAGE_GAME"),
                    Localization.instance.Get("#CANCEL"),
                    null,
                    Localization.instance.Get("#EXIT_MENU_BTN"),
                    Exit_DialogResult,
                    true, true);
                MessageBoxManager.Instance.SetRedButtonMSBox(id, false, true, false);
                break;
            case "ContinueButton":
                Close(go.name);
                break;
            // Each flag sets a language and closes with "ButtonRight", so no resume is sent, then
            // calls ErrorManager to reload and apply it.
            case "flag1":
                Localization.instance.currentLanguage = "English";
                Close("ButtonRight");
                ErrorManager.Instance.Reload(true);
                break;
            case "flag2":
                Localization.instance.currentLanguage = "Russian";
                Close("ButtonRight");
                ErrorManager.Instance.Reload(true);
                break;
            case "flag3":
                Localization.instance.currentLanguage = "Ukrainian";
                Close("ButtonRight");
                ErrorManager.Instance.Reload(true);
                break;
            case "flag4":
                Localization.instance.currentLanguage = "German";
                Close("ButtonRight");
                ErrorManager.Instance.Reload(true);
                break;
            case "flag5":
                Localization.instance.currentLanguage = "French";
                Close("ButtonRight");
                ErrorManager.Instance.Reload(true);
                break;
            case "LinkButton":
            {
                FacebookManager.OpenFacebookApplicationPage();
            }
            break;
            case "MailButton":
            {
                OnMailButtonClick();
            }
            break;
        }
    }

    /// <summary>
    /// Builds a mailto URI whose subject and body go through EscapeURL, then hands it to the system
    /// via Application.OpenURL.
    /// </summary>
    void OnMailButtonClick()
    {
        string mailto = "support@studio.example";
        string subject = "[Defenders Issue] Fill in an issue type";
        string body = "Your nickname:\r\nPlease describe your problem in detail:";

        string mailFormat = string.Format("mailto:{0}?subject={1}&body={2}", mailto, EscapeURL(subject), EscapeURL(body));
        Application.OpenURL(mailFormat);
    }

    string EscapeURL(string url)
    {
        string s = WWW.EscapeURL(url);
        s = s.Replace("+", "%20");
        s = s.Replace("\r\n", "%0D%0A");
        return s;
    }

    public void ToggleFullscreen()
    {
        if (!info.gameObject.activeSelf)
        {
            return;
        }
    }

    /// <summary>
    /// Brings the dialog back when the credits dialog reports a result.
    /// </summary>
    public void Credits_DialogResult(object sender, ResultEventArgs e)
    {
        Show(true);
    }

    private void ResolutionChange_DialogResult(object sender, ResultEventArgs e)
    {
    }

    /// <summary>
    /// Only the cancel result is handled here: it shows the settings again.
    /// </summary>
    private void RestorePurchases_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
    }

    /// <summary>
    /// Confirming starts an asynchronous profile reset and waits for its Done event; cancelling
    /// shows the settings again.
    /// </summary>
    private void ResetProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            // reset
            ProfileManager.Instance.ResetProfile().Done += ResetProfile_DoneHandle;

        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
    }

    /// <summary>
    /// On a failed transaction this returns without further action. On success it closes without
    /// resuming and reloads through ErrorManager.
    /// </summary>
    private void ResetProfile_DoneHandle(ITransaction sender)
    {
        if (sender.Error != null)
        {
            return;
        }

        Close("ButtonRight");
        ErrorManager.Instance.Reload(true);
    }

    private void ChangeProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            Close(string.Empty);
        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
    }

    /// <summary>
    /// Closes with "ButtonRight" so Close sends no Resume. The game is reset only if it has not
    /// already reached GameOver, Win, Lose or StageOver.
    /// </summary>
    private void Reload_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            Close(e.ClikedButton);
            if (GameManager.Instance.currentGameState != GameStates.GameOver &&
                GameManager.Instance.currentGameState != GameStates.Win &&
                GameManager.Instance.currentGameState != GameStates.Lose &&
                GameManager.Instance.currentGameState != GameStates.StageOver)
            {
                GameManager.Instance.SetState(GameStates.Reset, System.EventArgs.Empty);
                GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty);
            }
        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
    }

    /// <summary>
    /// Confirming restores time scale 1, clears the play state and sends Stop then Exit before
    /// leaving. After a win in this session it starts comics, otherwise it calls BackToMenu. The
    /// center button calls LevelManager.Quit; cancelling shows the settings again.
    /// </summary>
    private void Exit_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            Close(string.Empty);

            Time.timeScale = 1f;
            GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty);

            GameManager.Instance.SetState(GameStates.Stop, System.EventArgs.Empty);
            GameManager.Instance.SetState(GameStates.Exit, System.EventArgs.Empty);
            
            UILoadScreen.Instance.GetReadyToShow(false);

            if (LevelManager.Instance.WithWinInCurrentSession)
            {
                LevelManager.Instance.StartComics(string.Empty);
            }
            else
            {
                LevelManager.Instance.BackToMenu(1.0f);
            }
        }
        else if (e.ClikedButton == "ButtonLeft")
        {
            Show(true);
        }
        else if (e.ClikedButton == "ButtonCenter")
        {
            LevelManager.Instance.Quit();
        }
    }

    /// <summary>
    /// Hides or shows the dialog without destroying it. Showing again reactivates pad focus and
    /// shows the pad help again with the current helpConfig.
    /// </summary>
    public void Show(bool show)
    {
        IsShowed = show;
        info.gameObject.SetActive(show);

        if (show)
        {
            padPanel.panel_EventActivated(null, null);

            MessageBoxManager.Instance.ShowPadHelper("SettingsMessageBoxController", helpConfig, MessageBoxManager.PadHelpPriorities.TopMost, true);
        }
    }

    /// <summary>
    /// Hides the pad help and sends Resume when the result is not "ButtonRight", a GameManager
    /// exists and the game was in Play before SwitchMode paused it. It then clears IsShowed, raises
    /// the close event and destroys the dialog object, which Unity completes at the end of the
    /// frame.
    /// </summary>
    public void Close(string resultButton)
    {
        MessageBoxManager.Instance.HidePadHelper("SettingsMessageBoxController");

        if (resultButton != "ButtonRight" && 
            GameManager.Exists && 
            _stateBeforeSettings == GameStates.Play)
        {
            GameManager.Instance.SetState(GameStates.Resume, System.EventArgs.Empty);
        }

        IsShowed = false;

        MessageBoxManager.Instance.OnCloseEvent(this, System.EventArgs.Empty);

        if (null != gameObject)
        {
            GameObject.Destroy(gameObject);
        }
    }

    /// <summary>
    /// "RightButton" is not equal to "ButtonRight", so a game that was in Play gets a Resume
    /// through Close(string).
    /// </summary>
    public void Close(GameObject go)
    {

        if (GameManager.Exists && _stateBeforeSettings == GameStates.Play)
        {
            Close("RightButton");
        }
        else
        {
            MessageBoxManager.Instance.OnCloseEvent(this, System.EventArgs.Empty);
            
            Close(string.Empty);
        }
    }

    /// <summary>
    /// Removes this dialog's fullscreen handler from ScreenUtil when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        ScreenUtil.FullscreenChanged -= HandleScreenUtilFullscreenChanged;
    }

    /// <summary>
    /// When a social platform controller exists, shows the sign-out button and subscribes to its
    /// clicks and to login changes. With a pad, the button also gets a pad click bound to the right
    /// bumper and right trigger. A coroutine with zero delay sets its label at once.
    /// </summary>
    void OnEnable()
    {
        if(SocialPlatformsController.Exists)
        {
            if(_googleSignOutButton != null)
            {
                if(PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
                {
                    _enableGoogleSingOut = true;
                    click = _googleSignOutButton.gameObject.AddComponent<PadControllerClick>();
                    click.Key = ControllerButtons.BUMPER_RIGHT;
                    click.AxisToClick = ControllerAnalogClick.RIGHT_TRIGGER;
                }

                _googleSignOutButton.gameObject.SetActive(true);
                _googleSignOutButton.Click += GoogleLogOutClick;
            }

            SocialPlatformsController.Instance.LoginStateChanged += UpdateGoogleLoginState;

            StartCoroutine(UpdateLoginState(SocialPlatformsController.Platforms.GooglePlayGameServices, 0.0f));
        }
        else if(_googleSignOutButton != null)
        {
            _googleSignOutButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unsubscribes what OnEnable subscribed; the pad click component added there stays on the
    /// button.
    /// </summary>
    void OnDisable()
    {
        if(SocialPlatformsController.Exists)
        {
            SocialPlatformsController.Instance.LoginStateChanged -= UpdateGoogleLoginState;
            if(_googleSignOutButton != null)
            {
                _googleSignOutButton.Click -= GoogleLogOutClick;
            }
        }
    }

    /// <summary>
    /// Login changes refresh the label after a 0.1 second wait.
    /// </summary>
    private void UpdateGoogleLoginState(SocialPlatformsController.Platforms platform)
    {
        StartCoroutine(UpdateLoginState(platform, 0.1f));
    }

    /// <summary>
    /// Handles only Google Play Game Services. It sets the button label to the login text when
    /// logged out and the logout text when logged in, and updates the right-bumper help entry while
    /// the dialog is shown with a pad connected.
    /// </summary>
    System.Collections.IEnumerator UpdateLoginState(SocialPlatformsController.Platforms platform, float delay)
    {
        yield return new WaitForSeconds(delay);
        if(SocialPlatformsController.Exists && platform == SocialPlatformsController.Platforms.GooglePlayGameServices)
        {
            bool loggedIn = SocialPlatformsController.Instance.IsLoggedIn(platform);
            if(_googleSignOutButton != null)
            {
                UILabel label = _googleSignOutButton.GetComponentInChildren<UILabel>();
                if(label != null)
                {
                    label.text = !loggedIn ? TextUtils.ToCamel(Localization.Localize("#LOGIN_LABEL")) : TextUtils.ToCamel(Localization.Localize("#BUTTON_LOGOUT"));

                    if(PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0 && IsShowed)
                    {
                        MessageBoxManager.Instance.GetGamePadHelper().ChangeInfo(GamePadButtons.BUMPER_RIGHT, label.text);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the Google Play Game Services session: logs out when logged in, otherwise starts a
    /// login.
    /// </summary>
    private void GoogleLogOutClick(object sender, System.EventArgs e)
    {
        if(SocialPlatformsController.Exists)
        {
            if(SocialPlatformsController.Instance.IsLoggedIn(SocialPlatformsController.Platforms.GooglePlayGameServices))
            {
                SocialPlatformsController.Instance.LogOut(SocialPlatformsController.Platforms.GooglePlayGameServices);
            }
            else
            {
                SocialPlatformsController.Instance.LogIn(SocialPlatformsController.Platforms.GooglePlayGameServices);
            }
        }
    }
}
