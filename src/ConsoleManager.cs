using System.Collections.Generic;
using UnityEngine;
using System.Text;

using Facebook.Unity;

using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.social;
using com.fenbenix.td.utils.system;
using System;
using Logger = com.fenbenix.td.utils.Logger;

/// <summary>
/// Manager to handle cheat-string input.
/// Using as a console to debug.
/// </summary>
public class ConsoleManager : BaseMediator {
    private UIInput _textField;
    /// <summary>
    /// Cheat-string message range.
    /// </summary>
    public UIPopupList popupList;

    /// <summary>
    /// Button to apply cheat-string.
    /// </summary>
    public UIButtonMessage doButton;
    /// <summary>
    /// Close button of console.
    /// </summary>
    public UISprite closeImage;
    public UILabel kontagentLabel;
    public UILabel versionLabel;
    public UILabel offerTimerLabel;
    public UILabel recordingVideoLabel;
    public UILabel facebookLabel;
    /// <summary>
    /// Cheat-string input box state.
    /// </summary>
    public bool isActive;
    public bool openAllPanel;
    /// <summary>
    /// Free camera mode state. In the mode cheat keys are working without selecting the Input box.
    /// </summary>
    public bool freecamera;
    public bool shadow;
    public bool nofx;
    public bool lq;
    public bool ActiveRecharge = true;
    private GameObject _mouseCursorController;
    public static Resolution BaseResolution;

    // By default we don't display information about offer.
    private bool offerStatesVisible = false;
    private bool fbInfoVisible = false;
    static string DebugText = string.Empty;
	
	/// <summary>
	/// Event fired when the print screen mode toggled.
	/// </summary>
	public event EventHandler PrintScreenModeChanged;

    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static ConsoleManager Instance { get; private set; }

    public override void Awake()
    {
        Destroy(gameObject);
    }

    public override void Start()
    {
		base.Start();
        _textField = gameObject.GetComponentInChildren<UIInput>();
        kontagentLabel.text = DebugText;

        versionLabel.text = GlobalPreferences.Instance.GetVersion();
        recordingVideoLabel.text = string.Empty;

        BaseResolution = Screen.currentResolution;

        if (null != _textField)
        {
            Show();
            _mouseCursorController = GameObject.Find("MouseCursor");
        }

		CheckFbInfoState();
    }

    public bool PrintScreenMode { get; private set; }

	public void TogglePrintScreenMode()
	{
		if( GameManager.Exists )
		{
			PrintScreenMode = !PrintScreenMode;

            UnityEngine.Debug.Log("TogglePrintScreenMode: " + PrintScreenMode);

			if( PrintScreenMode )
			{
				// Disable HUD.
				GameObject.Find("HUDRoot").GetComponentInChildren<Camera>().enabled = false;
				// Disable input.
				GameObject.Find("HUDRoot").GetComponentInChildren<UICamera>().rangeDistance = 0.1f;
				// Disable fog of war.
				GameObject.Find("CamContainer").GetComponentInChildren<FogShader>().enabled = false;
				MapManager.Instance.ShowFields(false);
				WavesManager.Instance.RemoveAllHints();
            }
			else
			{
				// Enable HUD.
				GameObject.Find("HUDRoot").GetComponentInChildren<Camera>().enabled = true;
				// Enable input.
				GameObject.Find("HUDRoot").GetComponentInChildren<UICamera>().rangeDistance = -1;
                // Reset camera
                GameObject.Find("CameraManager").GetComponent<CameraManager>().ResetToDefault();
            }
			
			if( PrintScreenModeChanged != null )
				PrintScreenModeChanged( this, EventArgs.Empty );
		}
	}

    public static void SetDebugText(string text)
    {
        DebugText = text;
        if (Instance != null)
        {
            Instance.kontagentLabel.text = DebugText;
        }
    }

    public void DumpLoadedResources()
    {
        Type[] typesToDump = 
        { typeof(Texture), typeof(Material), typeof(Shader), typeof(GameObject), typeof(UIAtlas), typeof(AudioClip) };

        StringBuilder sb = new StringBuilder();
        int count = 0;
        foreach (Type type in typesToDump)
        {
            var objs = Resources.FindObjectsOfTypeAll(type);
            foreach (var obj in objs)
            {
                sb.AppendFormat("new LoadedAssetInfo(){{ Name=\"{0}\", Type=typeof({1})}},\n", obj.name, type.Name);
                count++;
            }
        }
        Debug.Log(sb.ToString());
    }

    public void Show()
    {
        popupList.gameObject.SetActive(!_textField.gameObject.activeSelf);
        doButton.gameObject.SetActive(!_textField.gameObject.activeSelf);
        kontagentLabel.gameObject.SetActive(!_textField.gameObject.activeSelf);
        offerTimerLabel.gameObject.SetActive(!_textField.gameObject.activeSelf && offerStatesVisible);
        recordingVideoLabel.gameObject.SetActive(!_textField.gameObject.activeSelf && !String.IsNullOrEmpty(recordingVideoLabel.text));
        facebookLabel.gameObject.SetActive(!_textField.gameObject.activeSelf && fbInfoVisible);

        closeImage.enabled = !_textField.gameObject.activeSelf;
        _textField.gameObject.SetActive(!_textField.gameObject.activeSelf);
        isActive = _textField.gameObject.activeSelf;
    }

    public override void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.Escape) && freecamera)
        {
            freecamera = false;
            CameraManager.Instance.FreeCamera.enabled = false;

            if (null != _mouseCursorController)
            {
                _mouseCursorController.SetActive(true);
            }

            CameraManager.Instance.ResetToDefault();

            Cursor.visible = true;
        }

        if( PadControllerManager.Exists )
        {
            if( PadControllerManager.Instance.IsUp(ControllerButtons.STICK_LEFT) )
                Show();

            if( PadControllerManager.Instance.IsUp(ControllerButtons.STICK_RIGHT) )
                _textField.selected = !_textField.selected;
        }

        UpdateOfferTimerLog();
    }

    public void OnSelectionChange(string selectedItemName)
    {
        if (null != _textField)
        {
            _textField.text = selectedItemName;
        }
    }

    public void Enter()
    {
        var text = _textField.text;
        var order = Order.MAX;
        var value = 0;
        var textValue = string.Empty;
        for (var iText = 0; iText < (int)Order.MAX; iText++)
        {
            if (text.StartsWith(((Order)iText).ToString()))
            {
                order = (Order)iText;
                if (order!=Order.newname && order!=Order.winlevel && order!=Order.loselevel
                    && order!=Order.saveprofile && order!=Order.killall && order!=Order.restart && order!=Order.standardset
                    && order!=Order.connect  && order!= Order.openallitemencyclopedia && order!= Order.updatespecialoffer
                    && order != Order.fboffer && order != Order.tegraoffer && order != Order.rateme && order != Order.pushmsg
                    && order != Order.pushmsg2 && order != Order.resetfblike && order != Order.openfbpage && order!=Order.fblike 
                    && order != Order.pushon && order!=Order.crash && order != Order.reddiamond && order != Order.fbsharing && order != Order.rdmp
                    && order != Order.debugGamePad)
                {
                    
                        try
                        {
                            textValue = text.Substring(((Order)iText).ToString().Length + 1);
                            value = int.Parse(text.Substring(((Order)iText).ToString().Length + 1));
                        }
                        catch (Exception e)
                        {
                            Logger.LogInfo("Trying to parse console command as a string " + e.Message);
                        }
                }
            }
        }

        switch (order)
        {
            case Order.offerday:
                {
                    var days = value < 1 ? 0 : value - 1;
                    if (ProfileManager.Instance != null)
                    {
                        ProfileManager.Instance.Profile.Offers.LastLoginDay = 0;
                        foreach (var os in ProfileManager.Instance.Profile.Offers.OfferStates.Values)
                        {
                            if (os.AgeCounter < int.MaxValue)
                                os.AgeCounter += days;
                        }
                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Offers);
                    }
                }
                break;
            case Order.shadow:
                {
                    shadow = value > 0 ? true : false;
                }
                break;
            case Order.rateme:
                {
                    if (!Application.isEditor)
                    {
                        var ls = FindObjectOfType(typeof(LevelSelectPanelController)) as LevelSelectPanelController;               
                        if (ls != null)
                        {
                            ls.secondaryMenu.StartSetCurrentPanel("RatePanel");
                        }
                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.Rate, true);
                    }
                }
                break;
            case Order.resetachieves:
                {
                    ProfileManager.Instance.Profile.LockNotification();
                    foreach (Achieve achieve in ProfileManager.Instance.Profile.Achieves.Values)
                    {
                        achieve.Completed = false;
                        achieve.Progress = 0;
                    }
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Achieves);
                    ProfileManager.Instance.Profile.UnlockNotification(true);
                }
                break;
            case Order.fbfriends:
                {
                    FacebookManager.Instance.FriendsRequest.Request();
                }
                break;
            case Order.godmode:
                {
                    MockServer.Instance.defaultProfile = Resources.Load("TextResources/Profiles/profile_god") as TextAsset;
                    ProfileManager.Instance.ResetProfile().Done += ResetProfile_Done;
                }
                break;
            case Order.resetprofile:
                {
                    MockServer.Instance.defaultProfile = Resources.Load("TextResources/Profiles/default_profile") as TextAsset;
                    ProfileManager.Instance.ResetProfile().Done += ResetProfile_Done;
                }
                break;
            case Order.addgold:
                {
                    ProfileHelper.AddMoney(value, Currency.Gold, ProfileManager.Instance.Profile);
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                }
                break;
            case Order.standardset:
                {
                    ProfileParts part = ProfileParts.Main;
                    ProfileHelper.AddMoney(1000, Currency.Gold, ProfileManager.Instance.Profile);
                    ProfileHelper.AddMoney(10000, Currency.Silver, ProfileManager.Instance.Profile);
                    ProfileHelper.AddExp(28000, ProfileManager.Instance.Profile, "Cheat", ref part);
                    ProfileManager.Instance.Profile.openAllPanels = value == 0 ? false : true;
                }
                break;
            case Order.addsilver:
                {
                    ProfileHelper.AddMoney(value, Currency.Silver, ProfileManager.Instance.Profile);
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                }
                break;
            case Order.collectionlimit:
                {
                    ProfileManager.Instance.Profile.CardLimit = value;
                }
                break;
            case Order.addprime:
                {
                    if (GameManager.Exists)
                    {
                        var m = new com.fenbenix.td.affecting.modifiers.Modifier();
                        var mf = new com.fenbenix.td.affecting.modifiers.ModifierField();
                        mf.isApplyToDefault = false;
                        mf.valueType.type = ModifierValueTypes.isRealValue;
                        mf.modType = ModifierFieldTypes.Gold;
                        mf.modValue = value;
                        mf.defaultValue = mf.modValue;
                        mf.applyType = ModifierApplyTypes.Additive;
                        m.AddField(mf);
                        GameManager.Instance.modifierComponent.ApplyModifier(m, false);
                    }
                }
                break;
            case Order.activerecharge:
                {
                    ActiveRecharge = value == 0 ? false : true;
                }
                break;
            case Order.openlevel:
                {
                    if (value == 0)
                    {
                        for (var i = 0; i < ProfileManager.Instance.Profile.StoryLevels.Count; i++)
                        {
                            var level = ProfileManager.Instance.Profile.GetLevelByIndex(i + 1);
                            if (level.Status == LevelStatisticStates.Locked)
                            {
                                level.Status = LevelStatisticStates.Done;
                            }
                        }
                    }
                    else
                    {
                        var levelMain = ProfileManager.Instance.Profile.GetLevelByIndex(value);
                        levelMain.Status = LevelStatisticStates.Done;
                    }
                }
                break;
            case Order.addexpa:
                {
                    ProfileParts part = ProfileParts.Main;
                    ProfileHelper.AddExp(value, ProfileManager.Instance.Profile, "Cheat", ref part);
                }
                break;
            case Order.winlevel:
                {
                    if (GameManager.Exists)
                    {
                        GameManager.Instance.SetState(GameStates.GameOver, EventArgs.Empty);
                        GUIUtils.LockUICamera(true);
                        GameManager.Instance.SetState(GameStates.Win, new GameStateEventArgs(GameStates.Win, GameManager.Instance.gameOverDelay));
                        GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
                    }
                }
                break;
            case Order.loselevel:
                {
                    if (GameManager.Exists)
                    {
                        GameManager.Instance.SetState(GameStates.GameOver, new GameStateEventArgs(GameStates.Lose, 0f));
                        GUIUtils.LockUICamera(true);
                        GameManager.Instance.SetState(GameStates.Lose, new GameStateEventArgs(GameStates.Lose, GameManager.Instance.gameOverDelay));
                        GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
                    }
                }
                break;
            case Order.openallpanel:
                {
                    ProfileManager.Instance.Profile.openAllPanels = value == 0 ? false : true;
                }
                break;
            case Order.connect:
                {
                }
                break;
            case Order.freecamera:
                {
                    freecamera = value == 0 ? false : true;
                    CameraManager.Instance.FreeCamera.enabled = freecamera;

                    if (!freecamera)
                    {
                        if (null != _mouseCursorController)
                        {
                            _mouseCursorController.SetActive(true);
                        }

                        CameraManager.Instance.ResetToDefault();

                        Cursor.visible = true;
                    }
                    else
                    {
                        Cursor.visible = false;

                        if (null != _mouseCursorController)
                        {
                            _mouseCursorController.SetActive(false);
                        }

                        Show();
                    }
                }
            break;
            case Order.nofx:
            {
                nofx = value == 0 ? false : true;
                if ( GameManager.Exists ) GameManager.NoFX = nofx;
            }
            break;
            case Order.lq:
            {
                lq = value == 0 ? false : true;
                if( lq ) QualitySettings.SetQualityLevel( 2, true );
                else QualitySettings.SetQualityLevel( 3, true );

                if( Application.platform == RuntimePlatform.Android ) QualitySettings.vSyncCount = 2;
            }
            break;
            case Order.fboffer:
                {
                    if (ProfileManager.Instance != null)
                    {
                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.FacebookOffer, true);
                    }
                }
                break;
            case Order.tegraoffer:
                {
                    if (ProfileManager.Instance != null)
                    {
                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.TegraOffer, true);
                    }
                }
                break;
            case Order.contextoffer:
                {
                    if (ProfileManager.Instance != null)
                    {
                        ProfileManager.Instance.Profile.CurrentOffer = textValue;
                    }
                }
                break;
            case Order.killall:
                {
                    if (WavesManager.Instance != null)
                    {
                        WavesManager.Instance.AffectAllWithMagic(Cards.Kill_All_magic);
                    }
                }
                break;
            case Order.restart:
                {
                    if (GameManager.Exists)
                    {
                        GameManager.Instance.SetState(GameStates.Reset, EventArgs.Empty);
                        GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
                    }
                }
                break;
            case Order.saveprofile:
                {
                    FileUtils.WriteStringToFile(ProfileStorage.Instance.GetProfileString(ProfileManager.Instance.Profile), "Assets/Resources/TextResources/Profiles/temp_profile.txt");
                }
                break;
            case Order.addcard:
                {
                    if (string.IsNullOrEmpty(textValue))
                    {
                        return;
                    }
                    textValue = textValue.ToUpper();
                    foreach (var cardEnt in ResourceManager.Instance.Cards.items)
                    {
                        if (cardEnt.key.ToString().ToUpper() == textValue)
                        {
                            Card card = ProfileHelper.CreateCard(cardEnt.key);
                            var pp = ProfileParts.Main;
                            ProfileHelper.CollectCard(card, ProfileManager.Instance.Profile, "Cheat", false, ref pp);
                            ProfileStorage.Instance.SaveCurrentProfile(pp);
                        }
                    }
                }
                break;
            case Order.buffercard:
                {
                    if (string.IsNullOrEmpty(textValue))
                    {
                        return;
                    }
                    textValue = textValue.ToUpper();
                    foreach (var cardEnt in ResourceManager.Instance.Cards.items)
                    {
                        if (cardEnt.key.ToString().ToUpper() == textValue)
                        {
                            Card card = ProfileHelper.CreateCard(cardEnt.key);
                            var pp = ProfileParts.Main;
                            ProfileHelper.TryBufferingCard(card, ProfileManager.Instance.Profile, "Cheat", true, ref pp);
                            ProfileStorage.Instance.SaveCurrentProfile(pp);
                        }
                    }
                }
                break;
            case Order.newname:
                {
                }
                break;
            case Order.openallitemencyclopedia:
                {
                    var pe = GameObject.Find("EncyclopediaPanel");
                    if (pe != null)
                    {
                        var p = pe.GetComponent<PanelEncyclopediaController>();
                        p.openAllItems = !p.openAllItems;
                    }
                }
                break;
            case Order.updatespecialoffer:
                {
                    var parts = ProfileParts.PersonalShop;
                    ProfileManager.Instance.Profile.PersonalShop.Clear();
                    ProfileManager.Instance.Profile.PersonalShop.Add("dsd", ProfileHelper.CreateCard(Cards.L_Air_tower));
                    ProfileStorage.Instance.SaveCurrentProfile(parts);
                }
                break;
            case Order.pushmsg:
                {
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        if (!IosNotificationManager.Exists)
                        {
                            return;
                        }

                        var notification = new PushNotificationInfo();
                        notification.Text = "Your friend BLABLA overtook you on level 7 hard";
                        notification.Type = PushNotificationType.Leaderboard;
                        notification.LevelName = "Level07";
                        notification.Difficulty = (int)GameModes.Normal;

                        IosNotificationManager.Instance.DebugQueuePendingNotification(notification);
                    }
                    else if (Application.platform == RuntimePlatform.Android)
                    {
                        AndroidUtils.ShowNotification("Title", "Sample text", "ticker", 5000);
                    }
                }
                break;
            case Order.pushmsg2:
                {
                    if (!IosNotificationManager.Exists)
                    {
                        return;
                    }

                    var notification = new PushNotificationInfo();
                    notification.Text = "Your friend BLABLA overtook you on level 7 hard";
                    notification.Type = PushNotificationType.Leaderboard;
                    notification.LevelName = "Level02";
                    notification.Difficulty = (int)GameModes.Hard;

                    IosNotificationManager.Instance.DebugQueuePendingNotification(notification);
                }
                break;
            case Order.resetfblike:
                {
                    ProfileManager.Instance.Profile.SetFlag(FlagProperties.UserLikedFacebookPage, false);
                    ProfileManager.Instance.Profile.SetFlag(FlagProperties.ShowFacebookLikeOffer, false);
                    ProfileManager.Instance.Profile.Set("FacebookLikeWinsCounter", 0);
                }
                break;
            case Order.fblike:
                {
                    // Shows offer panel regardless of "win" count
                    ProfileManager.Instance.Profile.SetFlag(FlagProperties.ShowFacebookLikeOffer, true);
                }
                break;
            case Order.openfbpage:
                {
                    // Opens facebook page
                    FacebookManager.OpenFacebookURL("fb://profile/000000000000000", "https://www.facebook.com/ExampleGamePage");
                }
                break;
            case Order.fbrequestreset:
            {
                ProfileManager.Instance.Profile.SetFlag(FlagProperties.DailyInviteRewarded, false);
            }
            break;
            case Order.fbrequestoffer:
            {
                var ls = FindObjectOfType(typeof(LevelSelectPanelController)) as LevelSelectPanelController;
                if (ls != null)
                {
                    ls.secondaryMenu.StartSetCurrentPanel("FBInvitePanel");
                }
            }
            break;
            case Order.pushon:
                {
                    if (IosNotificationManager.Exists)
                    {
                        IosNotificationManager.Instance.EnableRemoteNotifications();
                    }
                }
                break;
            case Order.crash:
                {
                    TestFlight.Log("Application crash test #1...");
                    try
                    {
                        List<int> list1 = null;
                        list1.Add(0);
                    }
                    catch (Exception ex)
                    {
                        TestFlight.Log("Test exception: " + ex.ToString());
                    }

                    TestFlight.Log("Application crash test #2...");
                    List<int> list = null;
                    list.Add(0);
                }
                break;
            case Order.startevent:
                {
                    SyncManager.Instance.MockServerEvent(textValue);
                }
                break;
            case Order.reddiamond:
                {
                    // addcard reddiamond
                    var card = ProfileHelper.CreateCard(Cards.Red_Diamond_buff);
                    var pp = ProfileParts.None;
                    ProfileHelper.CollectCard(card, ProfileManager.Instance.Profile, "Cheat", true, ref pp);
                    ProfileStorage.Instance.SaveCurrentProfile(pp);
                }
                break;
            case Order.fbsharing:
                {
                    if (FacebookManager.Instance)
                    {
                        FacebookManager.Instance.DebugSetSharingFlag();
                        PlayerPrefs.DeleteKey("LastReceivedFacebookSharingReward");
                    }
                }
                break;
            case Order.lowres:
                {
                    // resolution/2
                    Screen.SetResolution(Screen.width / 2, Screen.height / 2, true);
                }
                break;
            case Order.restoreres:
                {
                    Screen.SetResolution(BaseResolution.width, BaseResolution.height, true);
                }
                break;
            case Order.rdmp:
                DumpLoadedResources();
                break;
            case Order.dumplaunchinfo:
                Debug.Log(SysUtilsProxy.CheckActivatedByLocalNotification());
                Debug.Log(SysUtilsProxy.CheckActivatedByRemoteNotification());
                break;
            case Order.logger:
                Logger.instance.on = (value != 0);
                break;
            case Order.gpgleaderboards:
                SocialPlatformsController.Instance.ShowLeaderboardsUi(SocialPlatformsController.Platforms.GooglePlayGameServices);
                break;
            case Order.gpgachievments:
                SocialPlatformsController.Instance.ShowAchievementsUi(SocialPlatformsController.Platforms.GooglePlayGameServices);
                break;
            case Order.debugGamePad:
                {
                    if(PadControllerManager.Exists)
                        PadControllerManager.Instance.DEBUG = !PadControllerManager.Instance.DEBUG;
                }
                break;
            case Order.axisChangeSpeed:
                {
                    if(PadControllerManager.Exists && CameraManager.Instance != null)
                        CameraManager.Instance.SetPadSpeed(value);
                }
                break;
            case Order.offertimer:
            {
                offerStatesVisible = value > 0 ? true : false;
                offerTimerLabel.gameObject.SetActive(offerStatesVisible);
            }
            break;
            case Order.fbinfo:
            {
                fbInfoVisible = value > 0 ? true : false;
                facebookLabel.gameObject.SetActive(fbInfoVisible);
            }
            break;
            case Order.xmas:
            {
                PlayerPrefs.SetInt("UseXmas", value);
                PlayerPrefs.Save();
            }
            break;
        }
    }

    void ResetProfile_Done(ITransaction sender)
    {
        ErrorManager.Instance.Reload(true);
    }

    void OnDestroy()
    {
        Instance = null;
    }

    private void UpdateOfferTimerLog()
    {
        if (offerStatesVisible)
        {
            ProfileManager profileManager = ProfileManager.Instance;
            if (profileManager != null && profileManager.Profile != null &&
                profileManager.Profile.Offers != null && profileManager.Profile.Offers.TriggerCounters != null)
            {
                offerTimerLabel.text = string.Empty;

                foreach (TriggerCounter t in profileManager.Profile.Offers.TriggerCounters.Values)
                {
                    AddOfferTimerLog(t.Name + ": " + t.Counter);
                }
            }
        }
    }

    private void AddOfferTimerLog(string log)
    {
        if (offerTimerLabel.text.Length > 0)
        {
            offerTimerLabel.text = offerTimerLabel.text + "\n" + log;
        }
        else
        {
            offerTimerLabel.text = log;
        }
    }

    public static void UpdateRecordingState(bool state)
    {
        if (Instance != null)
        {
			string recorderType = string.Empty;
#if !((UNITY_IPHONE || UNITY_ANDROID || UNITY_TIZEN) && !UNITY_EDITOR) || DISABLE_REPLAY
			recorderType = "Disabled";
#else
			recorderType = "Everyplay";
#endif
            Instance.recordingVideoLabel.text = recorderType + " record: " + state.ToString();
            Instance.recordingVideoLabel.gameObject.SetActive(Instance._textField.gameObject.activeSelf);
        }
    }

    private void CheckFbInfoState()
	{
		int selectedInd = FacebookSettings.SelectedAppIndex;
		string selectedAppLabel = FacebookSettings.AppLabels[selectedInd];
		switch(selectedAppLabel)
		{
		case "defenders_ww":
			facebookLabel.text = "defenders_approve";
			break;
		case "pwdefendersdev":
			facebookLabel.text = "defenders_test";
			break;
		default:
			facebookLabel.text = selectedAppLabel;
			break;
		}
	}
}
