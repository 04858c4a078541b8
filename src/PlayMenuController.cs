/*
 * Runs the main play menu. Awake looks up the right-top anchor and reshapes the layout for Android
 * TV. It also subscribes to resolution changes and to this panel's activation events. On
 * activation it refreshes the Facebook label, starts the menu music and can show a gamepad helper,
 * which is hidden again when the panel starts deactivating. Public click handlers switch panels
 * through the panel manager, open settings or leaderboards, log in or out of Facebook, call page
 * share functions, or confirm quitting.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.social;
using UnityEngine;

/// <summary>
/// Контроллер основного меню игры.
/// </summary>
public class PlayMenuController : Mediator
{
    public GameObject facebookButton;
    public UILabel facebookLabel;
    public PadControllerClick playButton;
    public PadControllerClick scoreButton;
    public PadControllerClick achievesButton;
    public PadControllerClick settingsButton;
    public PadControllerClick gameCenterButton;
    public PadControllerClick fbButton;

    public PadControllerClick encyclopediaButton;

    public PadControllerClick googlePlusButton;

    public UITweenContainer TweenContainer;

    public UIButtonChangePanel scoreButtonChangePanel;

    /// <summary>
    /// Контроллер панели.
    /// </summary>
    private UIPanelController _panel;

    /// <summary>
    /// Якорь меню.
    /// </summary>
    protected UIAnchor _menuAnchor;

    /// <summary>
    /// Настройки расположения панели.
    /// </summary>
    protected Vector2 _defaultMenuAnchorOffset;

    /// <summary>
    /// Вызывается Unity при старте сцены.
    /// </summary>
    public override void Awake()
    {
        // TweenContainer is replaced by the component on this object. This has to happen before
        // SetTvMode, which edits that container's tweens.
        TweenContainer = gameObject.GetComponent<UITweenContainer>();
        // The anchor is found by scene object name. If no object has that name, _menuAnchor stays
        // null and Handle_screenResolutionChange does nothing.
        GameObject rta = GameObject.Find("RightTopAnchor");
        if (null != rta)
        {
            _menuAnchor = rta.GetComponent<UIAnchor>();
            // The starting offset is kept as the value for a 1024x768 screen and is rescaled from
            // it on every resolution change.
            _defaultMenuAnchorOffset = _menuAnchor.relativeOffset;
        }

        SetTvMode();

        if (scoreButtonChangePanel)
        {
            scoreButtonChangePanel.enabled = true;
        }

        // _panel must be assigned before its events are hooked and before any click handler
        // reaches _panel.Manager.
        _panel = GetComponent<UIPanelController>();
        // This subscription is removed again in OnDestroy.
        ScreenResolutionManager.Instance.ChangedResolution += Handle_screenResolutionChange;
        _panel.EventActivated += EventActivated;
        _panel.EventStartActivating += EventStartActivating;
        _panel.EventStartDeactivating += _panel_EventDeactivated;
    }

    /// <summary>
    /// Although named for deactivation, this handler is hooked to EventStartDeactivating. It hides
    /// the helper as soon as the panel begins to leave, under the same key and TV-mode check that
    /// EventActivated uses to show it.
    /// </summary>
    private void _panel_EventDeactivated(object sender, EventArgs e)
    {
        if (!AndroidUtils.IsTvMode())
        {
            MessageBoxManager.Instance.HidePadHelper("PlayMenuController");
        }
    }

    /// <summary>
    /// In TV mode the Facebook button is hidden, and the Google Plus button is placed at x = -248.
    /// The gamepad navigation links are rewired so the play, score, achievements and settings
    /// buttons move to the Google Plus button.
    /// </summary>
    private void SetTvMode()
    {
        if (AndroidUtils.IsTvMode())
        {
            Vector3 pos = googlePlusButton.transform.localPosition;
            pos.x = -248;
            googlePlusButton.transform.localPosition = pos;

            TweenContainer.RemoveTween(fbButton.gameObject);
            UITweenContainer.TargetTweenVector3 tween = TweenContainer.GetTweenByTarget(googlePlusButton.gameObject);
            // Vector3 is a value type, so both tween ends are copied, their x is set to the same
            // -248 as the button, and the copies are assigned back. This way the slide animation
            // starts and ends at the new column.
            Vector3 from = tween.from;
            Vector3 tweenTo = tween.to;
            from.x = -248;
            tweenTo.x = -248;
            tween.from = from;
            tween.to = tweenTo;

            fbButton.gameObject.SetActive(false);

            googlePlusButton.right = playButton;
            googlePlusButton.down = playButton;
            playButton.top = googlePlusButton;
            scoreButton.down = googlePlusButton;
            achievesButton.down = googlePlusButton;
            settingsButton.down = googlePlusButton;

            if (AndroidUtils.IsTvMode())
            {
                // The settings button's InputController is switched off only when that component
                // is present.
                InputController ic = settingsButton.gameObject.GetComponent<InputController>();
                if (ic != null)
                {
                    ic.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Обработчик события начала активации панели.
    /// </summary>
    /// <param name="sender">Параметр не используется.</param>
    /// <param name="ar">Параметр не используется.</param>
    private void EventStartActivating(object sender, EventArgs ar)
    {
        // The label is recomputed on every activation so it matches the current login state, which
        // FacebookClick and LoginCallback also change.
        MessageBoxManager.Instance.ResetCameraOffset();
        if (facebookLabel != null)
        {
            facebookLabel.text = FacebookManager.Instance.IsFBLoggedIn ? Localization.instance.Get("#FB_LOGOUT") : Localization.instance.Get("#FB_LOGIN");
        }
    }

    private void EventActivated(object sender, EventArgs ar)
    {
        // Menu music is skipped only when the level key is "Boss06" and the mode is Hard; in any
        // other combination it starts.
        if (LevelManager.Instance.CurrentLevelKey != "Boss06" || LevelManager.Instance.CurrentMode != GameModes.Hard)
        {
            AudioManager.Instance.StartMusic(MusicList.MENU_MUSIC, null, true);
        }

        // The helper is shown only outside TV mode and when at least one gamepad is counted. Its
        // key "PlayMenuController" is the one the deactivation handler hides.
        if (!AndroidUtils.IsTvMode() && PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            MessageBoxManager.Instance.ShowPadHelper("PlayMenuController", GamePadHelpController.getConfigMainMenu(), MessageBoxManager.PadHelpPriorities.Top, true);
        }
    }

    /// <summary>
    /// Обработчик смены разрешения экрана.
    /// </summary>
    /// <param name="sender">Параметр не используется.</param>
    /// <param name="e">Параметр не используется.</param>
    private void Handle_screenResolutionChange(object sender, EventArgs e)
    {
        if (null != _menuAnchor)
        {
            // The fields are written straight into the anchor's offset. Example: a stored x of
            // 0.05 at width 2048 gives 0.05 × 2048 / 1024 = 0.1, and a y of 0.02 at height 1536
            // gives 0.04.
            _menuAnchor.relativeOffset.x = _defaultMenuAnchorOffset.x * ScreenResolutionManager.Instance.CurrentResolution.width / 1024f;
            _menuAnchor.relativeOffset.y = _defaultMenuAnchorOffset.y * ScreenResolutionManager.Instance.CurrentResolution.height / 768f;
        }
    }

    /// <remarks>Заглушка-обработчик.</remarks>
    public void ScoreButtonClickHandler()
    {
    }

    public void OptionsClickHandler()
    {
        MessageBoxManager.Instance.ShowSettings(GlobalModes.Menu);
    }

    public void AchivesClickHandler()
    {
        // Both panel switches pass "PlayMenuPanel" as the second argument next to the target panel
        // name.
        _panel.Manager.StartSetCurrentPanel("AchievesPanel", "PlayMenuPanel", null);
    }

    /// <summary>
    /// Обработчик нажатия на кнопку "Play".
    /// Переключает на панель выбора уровня.
    /// </summary>
    public void PlayButtonClick()
    {
        _panel.Manager.StartSetCurrentPanel("LevelSelectPanel", "PlayMenuPanel", null);
    }

    /// <summary>
    /// Нажать кнопку "лидеры".
    /// </summary>
    public void GameCenterClick()
    {
        // With no network, only a message box with an OK button is shown. When no
        // SocialPlatformsController exists, the click does nothing.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#LEADERBOARD_CONNECTION_TITLE"), Localization.instance.Get("#CHECK_CONNECTION3_SA"), null, Localization.instance.Get("#OK"), null, null, true);
        }
        else
        {
            if (SocialPlatformsController.Exists)
            {
                SocialPlatformsController.Instance.ShowLeaderboardsUi(SocialPlatformsController.Platforms.GameCenter);
            }
        }
    }

    /// <summary>
    /// Нажать кнопку "лидеры".
    /// </summary>
    public void GooglePlusClick(GameObject sender)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#LEADERBOARD_CONNECTION_TITLE"), Localization.instance.Get("#CHECK_CONNECTION3_SA"), null, Localization.instance.Get("#OK"), null, null, true);
        }
        else
        {
            if (SocialPlatformsController.Exists)
            {
                // While signed out, a click only starts an interactive sign-in. The leaderboards
                // open on a later click once the player is signed in.
                if (!SocialPlatformsController.Instance.IsLoggedIn(SocialPlatformsController.Platforms.GooglePlayGameServices))
                {
                    SocialPlatformsController.Instance.NonSilentLogIn(SocialPlatformsController.Platforms.GooglePlayGameServices);
                }
                else
                {
                    SocialPlatformsController.Instance.ShowLeaderboardsUi(SocialPlatformsController.Platforms.GooglePlayGameServices);
                }
            }
        }
    }

    /// <summary>
    /// Логин/логаут в фейсбук.
    /// </summary>
    public void FacebookClick(GameObject btn)
    {
        // HaveTriedLogin is set on every click, whether it leads to login or logout.
        FacebookManager.Instance.HaveTriedLogin = true;
        if (!FacebookManager.Instance.IsFBLoggedIn)
        {
            // The label shows the login text until LoginCallback reports success.
            facebookLabel.text = Localization.instance.Get("#FB_LOGIN");
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#MSGBOX_FACEBOOK_TITLE"), Localization.instance.Get("#NET_ERROR"), null, Localization.instance.Get("#OK"), null, null, true);
            }
            else
            {
                FacebookManager.Instance.FBLogin(LoginCallback);
            }
        }
        else
        {
            FacebookManager.Instance.FBLogout();
            facebookLabel.text = Localization.instance.Get("#FB_LOGIN");
        }
    }

    /// <summary>
    /// Колбэк для авторизации фб.
    /// </summary>
    /// <param name="result">Результат авторизации.</param>
    private void LoginCallback(bool result)
    {
        facebookLabel.text = result ? Localization.instance.Get("#FB_LOGOUT") : Localization.instance.Get("#FB_LOGIN");
        // The profile is linked only after a successful login and only while it has no Facebook id
        // yet, so an existing id is kept.
        if (result && string.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId))
        {
            ProfileManager.Instance.FacebookConnect(FacebookManager.Instance.UserId);
        }
    }

    public void ExitClickHandler()
    {
        // Show returns an index for the dialog. SetRedButtonMSBox uses that index to restyle the
        // buttons of this same dialog.
        int msgIndex = MessageBoxManager.Instance.Show(Localization.instance.Get("#EXIT_TITLE"), Localization.instance.Get("#EXIT_MESSAGE"), Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#EXIT"), DialogExitHandler, false, true, false);
        MessageBoxManager.Instance.SetRedButtonMSBox(msgIndex, false, false, true);
    }

    private void DialogExitHandler(object sender, ResultEventArgs e)
    {
        // Only the right-hand button, which carries the exit label, quits. Any other result leaves
        // the menu open.
        if (e.ClikedButton == "ButtonRight")
        {
            LevelManager.Instance.Quit();
        }
    }

    public void FBShareClickHandler()
    {
        // When the game is fullscreen, TOGGLE_FULLSCREEN is raised before the share call is made.
        if (Screen.fullScreen)
        {
            GlobalEventManager.Instance.InvokeEventHandlers(GlobalEvents.TOGGLE_FULLSCREEN, this, new GlobalEventsArgs());
        }

        // Application.ExternalCall calls a JavaScript function in the web page that hosts the
        // player.
        Application.ExternalCall("addShareFb", "hoobabooba");
    }

    public void TWShareClickHandler()
    {
        if (Screen.fullScreen)
        {
            GlobalEventManager.Instance.InvokeEventHandlers(GlobalEvents.TOGGLE_FULLSCREEN, this, new GlobalEventsArgs());
        }

        Application.ExternalCall("addShareTw", "hoobabooba");
    }

    /// <summary>
    /// Вызывается Unity при уничтожении объекта.
    /// </summary>
    private void OnDestroy()
    {
        // Instance is checked for null first, because the resolution manager may already be gone
        // when this object is destroyed.
        if (ScreenResolutionManager.Instance != null)
        {
            ScreenResolutionManager.Instance.ChangedResolution -= Handle_screenResolutionChange;
        }
    }
}
