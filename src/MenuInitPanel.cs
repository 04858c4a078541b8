using UnityEngine;
using System.Linq;
using com.fenbenix.td.core;
using System;

public class MenuInitPanel : MonoBehaviour
{
    public static MenuInitPanel Instance { get; private set; }

    public UIPanelManager mainMenu;
    public UIPanelManager secondaryMenu;

    private UIImageCheckbox _fullscreenButton;
    private EventArgs _scorePanelActivateArgs;

    void Awake()
    {
        Instance = this;

        if (ScreenResolutionManager.Instance != null)
        {
            //-------- ON ANDROID USER CHOOSE
#if !UNITY_ANDROID
            var fullscreenButtonOld = mainMenu.panels[mainMenu.GetPanelIndexByName("PauseMenuPanel")].GetComponentsInChildren<UIImageCheckbox>(true).First(x=>x.name == "FullscreenButton");
            var parent = fullscreenButtonOld.transform.parent;
            var fullscreenButton = ((UIImageCheckbox)Instantiate(fullscreenButtonOld));
            fullscreenButton.transform.SetParent(parent);
            fullscreenButton.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            fullscreenButtonOld.gameObject.SetActive(false);
            _fullscreenButton = fullscreenButton;

            _fullscreenButton.SetState(ScreenResolutionManager.Instance.targetFullscreen);

            _fullscreenButton.IsCheckedChanged += (s, e) => ToggleFullscreen();
#endif

#if STEAM_ENABLED
            _fullscreenButton.gameObject.SetActive(false);
#endif
        }
		
		if (string.IsNullOrEmpty(LevelManager.Instance.SavePanelState))
		{
			mainMenu.initPanelIndex = mainMenu.GetPanelIndexByName("LevelSelectPanel");
		}
		else
		{

			var initPanelIndex = mainMenu.GetPanelIndexByName(LevelManager.Instance.SavePanelState);
			if (initPanelIndex >= 0)
			{
				mainMenu.initPanelIndex = initPanelIndex;

				if (mainMenu.panels[initPanelIndex].name == "CreditsPanel")
				{
					mainMenu.firstBackPanel = "LevelSelectPanel";
				}
			}
			else
			{
				mainMenu.initPanelIndex = mainMenu.GetPanelIndexByName("LevelSelectPanel");
				var panel = mainMenu.panels[mainMenu.initPanelIndex];
				panel.EventActivated += HandlePanelEventActivated;
			}

		}
        secondaryMenu.initPanelIndex = -1;
        _scorePanelActivateArgs = null;
    }

    void HandlePanelEventActivated(object sender, EventArgs e)
    {
        secondaryMenu.StartSetCurrentPanel(LevelManager.Instance.SavePanelState);
        var panelIndex = mainMenu.GetPanelIndexByName("LevelSelectPanel");
        var panel = mainMenu.panels[panelIndex];
        panel.EventActivated -= HandlePanelEventActivated;
    }

    public void ToggleFullscreen()
    {
        if (TutorialManager.Instance.isShown)
        {
            TutorialManager.Instance.Skip();
        }

#if UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_EDITOR_WIN
        ScreenResolutionManager.Instance.targetFullscreen = !ScreenResolutionManager.Instance.targetFullscreen;
        ScreenResolutionManager.Instance.needSave = true;
#elif UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
		Game.Instance.ToggleFullscreen();
#endif
#if !UNITY_ANDROID
        if (_fullscreenButton)
        {
            _fullscreenButton.SetState(ScreenResolutionManager.Instance.targetFullscreen);
        }
#endif
    }

    public void GoToScorePanel(string levelKey, bool isHard)
    {
        var args = new ScoreControllerActivatedEventArgs { LevelKey = levelKey, IsHard = isHard };
        GoToScorePanel(args);
    }

    void GoToScorePanel(ScoreControllerActivatedEventArgs args)
    {

        if (SyncManager.Instance == null || !SyncManager.Instance.HaveAccessToServer)
        {
            MessageBoxManager.Instance
                .Show(
                    Localization.instance.Get("#LEADERBOARD_CONNECTION_TITLE"),
                    Localization.instance.Get("#LEADERBOARD_CONNECTION_MESSAGE"),
                    null,
                    Localization.instance.Get("#OK"),
                    null,
                    null,
                    true);
        }
        else
        {

            if (mainMenu.CurrentPanel == null)
			{
				mainMenu.StartSetCurrentPanel("ScorePanel", "PlayMenuPanel", args);
			} else
			{
				if (mainMenu.CurrentPanel.name == "LevelSelectPanel")
				{
					if (secondaryMenu.CurrentPanel != null)
					{
						_scorePanelActivateArgs = args;
						secondaryMenu.CurrentPanel.EventDeactivated += HandleSecondaryMenuCurrentPanelEventDeactivated;
						secondaryMenu.CurrentPanel.Close();
					}
					else
					{
						mainMenu.StartSetCurrentPanel("ScorePanel", mainMenu.CurrentPanel.name, args);
					}
				}
				else
				{
					mainMenu.StartSetCurrentPanel("ScorePanel", mainMenu.CurrentPanel.name, args);
				}
			}

        }
    }

    public void ScoreClick()
    {
        GoToScorePanel(null);
    }

    public void OptionsClick()
    {
        MessageBoxManager.Instance.ShowSettings(GlobalModes.Menu);
    }

    void HandleSecondaryMenuCurrentPanelEventDeactivated(object sender, EventArgs e)
    {
        (sender as UIPanelController).EventDeactivated -= HandleSecondaryMenuCurrentPanelEventDeactivated;
        mainMenu.BackBtnImage.spriteName = "exit_button_returne";
        mainMenu.BackBtnImage.MakePixelPerfect();
        
        mainMenu.StartSetCurrentPanel("ScorePanel", "LevelSelectPanel", _scorePanelActivateArgs);

        _scorePanelActivateArgs = null;
    }

    void OnDestroy()
    {
        Instance = null;
    }
}
