/*
 * Drives the app's boot sequence from a persistent object. Awake picks the language, Start logs
 * in, and the loaded resources, local profile and library scene follow. The InitScene then loads
 * while an offline login and profile sync with the server runs alongside it. Scene loads are
 * tracked in _asyncLoader and polled by Update, and the server exchange holds _waitingServer true
 * until one of its branches settles. WaitingServerAndBundles waits for that flag and for the asset
 * bundles before opening the first level or the menu, and the object destroys itself once the menu
 * reports loaded.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class LaunchManager : MonoBehaviour {
	public LoginTypes editorLoginType;
	public string editorSnid;
	public string editorToken;
    /// <summary>
    /// Read only in the editor, where Awake copies it straight into Localization instead of mapping
    /// the system language.
    /// </summary>
    public string editorLanguage;
	public bool goToSession;
	public string testLevelName;
	public GameModes testMode;
    /// <summary>
    /// When set, AppsFlyerStartup moves the stored last-played time back 31 days, so a recent
    /// player appears to be returning after more than a month.
    /// </summary>
    public bool testMonthlyRelogin = false;

    /// <summary>
    /// Passed to LoadLevelAsync, but the operation is always tagged "InitScene", so Update
    /// dispatches it correctly whatever scene name is set here.
    /// </summary>
    public string initScene = "InitScene";
    
    /// <summary>
    /// Returns Android in every case, so in Start the branch taken depends only on
    /// Application.isEditor.
    /// </summary>
    public LoginTypes LoginType {
        get { 
			return LoginTypes.Android;
		}
    }

    /// <summary>
    /// Tracks at most one scene load at a time; each completion handler sets it to null first, so
    /// Update does not dispatch the same finished operation on the next frame.
    /// </summary>
    private NamedAsyncOperation _asyncLoader;
    /// <summary>
    /// True while the offline login, sync or profile-choice dialogs are still pending;
    /// WaitingServerAndBundles will not leave the load screen until it is false, so every finishing
    /// branch of that exchange must clear it.
    /// </summary>
    private bool _waitingServer = false;
	/// <summary>
	/// Holds the WaiterWWW timeout while the offline login runs with a 5-second limit;
	/// OfflineLogin_Done writes it back, so the initial 20 is overwritten before it is read.
	/// </summary>
	private float _backupTimeout = 20f;
    public GameObject LoadingScreen;
	
	/// <summary>
	/// Server reply from the offline login; the sync and choice dialogs read its Exp, ProgressLevel
	/// and Profiles, and Profiles is set to null after a profile has been set successfully.
	/// </summary>
	private LoginReturn _loginReturn;
    /// <summary>
    /// Runs before Start, so the language and the asset bundle manager are ready before any login
    /// call uses them.
    /// </summary>
    private void Awake() {
        Platforms.CheckTegra();
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (AssetBundleManager.Instance == null) {
            AssetBundleManager.Init(false);
        }

        // Keeps this component alive when LoadLevelAsync replaces the scene, so Update polling and
        // the waiting coroutines keep running into InitScene.
        DontDestroyOnLoad(this);

        if (Application.isEditor) {
            Localization.instance.currentLanguage = editorLanguage;
        } else {
            switch (Application.systemLanguage) {
                case SystemLanguage.English:
                    Localization.instance.currentLanguage = "English";
                    break;
                case SystemLanguage.French:
                    Localization.instance.currentLanguage = "French";
                    break;
                case SystemLanguage.German:
                    Localization.instance.currentLanguage = "German";
                    break;
                case SystemLanguage.Russian:
                    Localization.instance.currentLanguage = "Russian";
                    break;
                case SystemLanguage.Ukrainian:
                    Localization.instance.currentLanguage = "Ukrainian";
                    break;
                case SystemLanguage.Spanish:
                    Localization.instance.currentLanguage = "Spanish";
                    break;
                case SystemLanguage.Chinese:
                    Localization.instance.currentLanguage = "Chinese";
                    break;
                default:
                    // Any other system language falls back to the stored "locale" preference, and
                    // to "English" when none is stored; a Japanese device with no preference
                    // therefore gets "English".
                    Localization.instance.currentLanguage = GlobalPreferences.Instance.GetValue("locale", "English").ToString();
                    break;
            }
        }

		Debug.Log ("Language is: " + Localization.instance.currentLanguage);
    }

    /// <summary>
    /// TimeLastPlayed is kept as a DateTime.ToBinary string. MonthlyRelogin fires only when the
    /// previous play was between 0 and 30 days ago: 12 days qualifies, while 12 days shifted by the
    /// test flag to 43 does not, and a negative gap after a clock change is ignored. The timestamp
    /// is refreshed on every call, including the first one.
    /// </summary>
    private void AppsFlyerStartup() {
        if (AppsFlyerBinding.Instance != null) {
            AppsFlyerBinding.Instance.Login();

            if (PlayerPrefs.HasKey("TimeLastPlayed")) {
                long temp = Convert.ToInt64(PlayerPrefs.GetString("TimeLastPlayed"));
                DateTime lastplayed = DateTime.FromBinary(temp);

                if (testMonthlyRelogin) {
                    lastplayed = lastplayed.AddDays(-31);
                }

                TimeSpan ts = DateTime.Now - lastplayed;
                Debug.Log(string.Format("Last login {0} days ago", ts.TotalDays));

                if (ts.TotalDays < 30 && ts.TotalDays >= 0) {
                    AppsFlyerBinding.Instance.MonthlyRelogin();
                }
            }
            else {
                Debug.Log("First-time login");
            }

            PlayerPrefs.SetString("TimeLastPlayed", DateTime.Now.ToBinary().ToString());
        }
    }

    private void InitUnityAdvertisements() {
    }

    #region Load

    /// <summary>
    /// Runs as a coroutine. It waits one frame end, and on TV it spawns the safe-area prefab and
    /// polls each frame until that prefab reports it has adjusted, then removes it. Every login
    /// branch routes its result to Login_Done, which continues the boot chain.
    /// </summary>
    IEnumerator Start() {
        yield return new WaitForEndOfFrame();
        if (Platforms.IsTv() && !AdjustSafeArea.Adjusted) {
            var saRes = Resources.Load("AdjustSafeArea");
            GameObject sa = Instantiate(saRes) as GameObject;
            while (!AdjustSafeArea.Adjusted) {
                yield return null;
            }
            DestroyImmediate(sa);
        }

        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);        
        // Stopped again in AfterLoadInitScene, once the whole boot has finished.
        Handheld.StartActivityIndicator();

        Debug.Log("Login type: " + LoginType);
        
        if(LoginType == LoginTypes.Facebook)
        {
            StartCoroutine(WaitFacebookLogin());
        }
		else if (LoginType == LoginTypes.Kongregate)
		{
            ProfileManager.Instance.DoLogin(LoginType, KongregateManager.Instance.GameAuthToken, (KongregateManager.Instance.IsGuest ? KeychainUUID.GetUUID() : KongregateManager.Instance.UserId), Localization.instance.currentLanguage).Done += Login_Done;
        }
		else if(LoginType == LoginTypes.WebPlayerStandalone)
        {
            Debug.Log("Standalone WebPlayer login, language: " + Localization.instance.currentLanguage);
            ProfileManager.Instance.DoLogin(LoginTypes.Editor, KeychainUUID.GetUUID(), string.Empty, Localization.instance.currentLanguage).Done += Login_Done;
            if (StatisticManager.Exists) {
                StatisticManager.Instance.SetSocialId(KeychainUUID.GetUUID());
            }
		}
		else if (Application.isEditor)
        {
			Debug.Log("KeychainUUID: "+KeychainUUID.GetUUID());
			// In the editor the device UUID serves as the first identifier and the same UUID
			// prefixed with "GC_" as the second.
			ProfileManager.Instance.DoLogin(LoginType, KeychainUUID.GetUUID(), "GC_" + KeychainUUID.GetUUID(), Localization.instance.currentLanguage).Done += Login_Done;

            StatisticManager.Instance.SetSocialId(KeychainUUID.GetUUID());
        }
        else
        {
            // On devices the second identifier is the stored PrimarySocialPlayerId, or an empty
            // string when none has been saved.
            ProfileManager.Instance.DoLogin(LoginType, KeychainUUID.GetUUID(), PlayerPrefs.HasKey("PrimarySocialPlayerId") ? PlayerPrefs.GetString("PrimarySocialPlayerId") : string.Empty, Localization.instance.currentLanguage).Done += Login_Done;
        }
    }

    /// <summary>
    /// Polls every 0.1 seconds until the Facebook SDK reports initialized, then either reuses an
    /// existing session or asks the user to log in; a failed login only shows a message box.
    /// </summary>
    IEnumerator WaitFacebookLogin()
    {
        while (!FacebookManager.Instance.IsFBInitialized)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (FacebookManager.Instance.IsFBLoggedIn)
        {
            FBLoggedIn();
            yield break;
        }
        else
        {
            FacebookManager.Instance.FBLogin(isLogined =>
            {
                if (isLogined)
                {
                    FBLoggedIn();
                }
                else
                {
                    MessageBoxManager.Instance.Show(Localization.instance.Get("#AUTH_ERROR"),
                        Localization.instance.Get("Facebook not logined"), null,
                        Localization.instance.Get("#RETRY"), null,
                        FacebookLogin_DialogResult, true);
                }
            });
        }
    }

    /// <summary>
    /// Replaces the current language with the Facebook locale before DoLogin, so the server request
    /// and the library scene chosen later both use that locale.
    /// </summary>
    void FBLoggedIn()
    {
        StatisticManager.Instance.SetSocialId(FacebookManager.Instance.UserId);
        FacebookManager.Instance.GetUserLocale(locale =>
                                                   {
                                                       Localization.instance.currentLanguage = locale;
                                                       ProfileManager.Instance.DoLogin(LoginType, FacebookManager.Instance.UserId, string.Empty, Localization.instance.currentLanguage).Done += Login_Done;
                                                   });
    }

    void FacebookLogin_DialogResult(object sender, ResultEventArgs e)
    {
    }

    void HandleTransactionError(ITransaction sender) {

    }

    /// <summary>
    /// On a login error the chain stops here with no retry; the Kongregate statistic is submitted
    /// whether or not the login failed.
    /// </summary>
    void Login_Done(ITransaction sender) {
        if (LoginType == LoginTypes.Kongregate) {
            KongregateManager.SubmitStatistics("initialized", 1);
        }
        if (sender.Error == null) {
            StartLoadResources();
        }
    }
    
    /// <summary>
    /// Installs the server-provided strings as an alternative localization for the current
    /// language, then continues with resource loading; on error nothing further happens.
    /// </summary>
    void LoadLocalization_Done(ITransaction sender) {
        if (sender.Error != null) {
            return;
        }

        var locale = sender.GetResult() as LocalizationSL;

        ((LocalizationExt)Localization.instance).SetAltLocalization(Localization.instance.currentLanguage, locale);
        
        StartLoadResources();
    }
    
    /// <summary>
    /// Subscribes before starting the load, and the handler unsubscribes itself, so a later load
    /// does not run LoadProfile a second time.
    /// </summary>
    void StartLoadResources() {
        ResourceManager.Instance.LoadCompleted += ResourceManager_LoadCompleted;
        ResourceManager.Instance.StartLoad();
    }
    
    void ResourceManager_LoadingProgressChanged(string resourceName, float currentProgress, float nextProgress) {
    }
    
    void ResourceManager_LoadCompleted(object sender, EventArgs e) {
        ResourceManager.Instance.LoadCompleted -= ResourceManager_LoadCompleted;
        ResourceManager.Instance.LoadingProgressChanged -= ResourceManager_LoadingProgressChanged;
        Logger.LogInfo("ResourceManager_LoadCompleted");
        LoadProfile();
    }
    
    /// <summary>
    /// Resets ProfileManager to an empty profile, then asks it to load the stored one;
    /// LoadProfile_Done continues the chain.
    /// </summary>
    void LoadProfile() {
        ProfileManager.Instance.SetupEmptyProfile();

        Logger.LogInfo("SetupEmptyProfile");

        ProfileManager.Instance.LoadProfile().Done += LoadProfile_Done;
    }

    /// <summary>
    /// Only a ServerActionException with Id 1488 shows a dialog, and its OK button retries
    /// LoadProfile. Any other error ends the boot chain here without a message.
    /// </summary>
    void LoadProfile_Done(ITransaction sender) {
        if (sender.Error != null) {

            var error = sender.Error as ServerActionException;

            if (error != null && error.Id == 1488) {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#TRANSACTION_ERROR"),
                                                Localization.instance.Get("#LOAD_LOCAL_PROFILE_ERROR"), null,
                                                Localization.instance.Get("#OK"), null,
                                                LoadLocalProfileError_DialogResult, true);
            }
        }
        else {
            Logger.LogInfo("LoadProfile_Done");
            StartLoadLibrary();
        }
    }

    /// <summary>
    /// Re-subscribes LoadProfile_Done, so the error dialog and retry can repeat for as long as the
    /// same error comes back.
    /// </summary>
    void LoadLocalProfileError_DialogResult(object sender, ResultEventArgs e) {
        ProfileManager.Instance.LoadProfile().Done += LoadProfile_Done;
    }

    void StartLoadLibrary() {
        Debug.Log(Localization.instance.currentLanguage == null);
        // The scene name joins the voice locale in lower case; a locale of "Ru" would load
        // "LibraryScene_ru". The load is additive, so the current scene stays in place.
        _asyncLoader = new NamedAsyncOperation("LibraryScene", Application.LoadLevelAdditiveAsync("LibraryScene_" + AudioManager.GetVoiceLocale(Localization.instance.currentLanguage).ToLower()));
    }

    /// <summary>
    /// Checks the tracked scene load every frame and routes its completion by the name it was
    /// given.
    /// </summary>
    void Update() {
        if (_asyncLoader != null && _asyncLoader.Operation != null && _asyncLoader.Operation.isDone)
        {
            switch (_asyncLoader.Name)
            {
                case "LibraryScene":
					LoadLibrary_Done();
					break;
            	case "InitScene":
					LoadInitScene_Done();
					break;
            }
        }
    }
    
    /// <summary>
    /// When online or in a web player, the offline login starts with a 5-second timeout, while the
    /// InitScene load begins right away in parallel. With no connection _waitingServer stays false,
    /// so the boot does not wait for the server.
    /// </summary>
    void LoadLibrary_Done() {
        _asyncLoader = null;
        Shader.WarmupAllShaders();
        Logger.LogInfo("LoadLibrary_Done");
        if(Application.isWebPlayer || Application.internetReachability != NetworkReachability.NotReachable) {
			_waitingServer = true;
			_backupTimeout = WaiterWWW.Instance.timeout;
			WaiterWWW.Instance.timeout = 5f;
			ProfileManager.Instance.OfflineLogin(Localization.instance.currentLanguage).Done += OfflineLogin_Done;
        }
        StartLoadInitScene();
    }
    
    /// <summary>
    /// Restores the normal timeout first, so any retry or later request runs without the 5-second
    /// limit.
    /// </summary>
    void OfflineLogin_Done(ITransaction sender) {
		WaiterWWW.Instance.timeout = _backupTimeout;
		if (sender.Error != null) {
			var error = sender.Error as ServerActionException;
			if (error != null && error.Id == 3) {
				// Switches from "Offline" to "AltOffline" settings and tries once more, only for
				// error Id 3 whose Context is null or sorts before "014" ("013" qualifies, "014"
				// does not). The second attempt no longer finds "Offline" settings, so it cannot
				// retry again.
				if (error.Context == null || string.Compare(error.Context, "014") < 0)
				{
					if (TransactionManager.Instance.settingsName == "Offline")
					{
						TransactionManager.Instance.SetSettings("AltOffline");
						_waitingServer = true;
						ProfileManager.Instance.OfflineLogin(Localization.instance.currentLanguage).Done += OfflineLogin_Done;
						return;
					}
				}
			}
			_waitingServer = false;
		} else {
			// The shop is requested only while SyncManager.ExternalResourcesLoaded is false, and
			// that flag is set once a shop load succeeds.
			SyncManager.StartIsLogin = true;
            
            if (!SyncManager.ExternalResourcesLoaded)
            {
                ProfileManager.Instance
                              .LoadResource("shop", typeof(ShopCardsSL), "server")
                              .Done += LoadShop_Done;
            }

            var shopRequest = sender.GetResult() as OfflineLoginActionResult;
            _loginReturn = shopRequest.Return;
			// When the server reports the data out of sync, four cases apply in order. A local
			// profile with no SyncHash and no Level01 wins is replaced by the server copy. A
			// higher nonzero server Exp opens the progress dialog: local 500 against server 1200
			// asks the user, while local 1500 against server 1200 falls through. A returned
			// profile list leads to sync and the choice dialog. Otherwise the code syncs in the
			// background and stops waiting.
			if (_loginReturn.Unsync) {
				if (string.IsNullOrEmpty(ProfileManager.Instance.Profile.SyncHash) && ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal).Wins == 0) {
					Debug.Log("OfflineLogin_Done Unsync => OfflineGetProfile_Done");
					if (LevelManager.Instance != null) {
						LevelManager.Instance.ClearCurrentState();
						LevelManager.Instance.SavePanelState = "LevelSelectPanel";
					}
					ProfileManager.Instance.SetupEmptyProfile();
					ProfileManager.Instance.OfflineGetProfile().Done += OfflineGetProfile_Done;
				} else if (_loginReturn.Exp != 0 && _loginReturn.Exp > ProfileManager.Instance.Profile.Exp){
					Debug.Log("OfflineLogin_Done Unsync => WaitingInitSceneForSync");
					StartCoroutine(WaitingInitSceneForSync());
				} else if (_loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0) {
					Debug.Log("OfflineLogin_Done Unsync => Sync_Done");
					ProfileManager.Instance.SyncProfile().Done += Sync_Done;
				} else {
					Debug.Log("OfflineLogin_Done Unsync => _waitingServer = false");
					_waitingServer = false;
                    ProfileManager.Instance.SyncProfile();
				}
			} else if (_loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0) {
				Debug.Log("OfflineLogin_Done => Sync_Done");
				ProfileManager.Instance.SyncProfile().Done += Sync_Done;
			} else {
				Debug.Log("OfflineLogin_Done => _waitingServer = false");
				_waitingServer = false;
                ProfileManager.Instance.SyncProfile();
			}
		}
    }

	/// <summary>
	/// Puts the current profile, with its up-to-date Exp and level, into the server list and sorts
	/// it with int.MaxValue as the current profile's key, so that profile leads and the others
	/// follow by Exp. For current "a" (Exp 100), "b" (900) and "c" (300), the order is a, b, c. On
	/// an error or an empty list the code just stops waiting.
	/// </summary>
	void Sync_Done(ITransaction sender) {
        if (sender.Error == null && _loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0) {
			var profiles = _loginReturn.Profiles.ToList();
			var currentProfile = profiles.FirstOrDefault(p => p.Id == ProfileManager.Instance.Profile.Id);
			if (currentProfile == null) {
                currentProfile = new ProfileDescription();
                profiles.Add(currentProfile);
			}
			currentProfile.Id = ProfileManager.Instance.Profile.Id;
			currentProfile.Exp = ProfileManager.Instance.Profile.Exp;
			currentProfile.ProgressLevel = ProfileManager.Instance.Profile.ProgressLevel;
			currentProfile.Type = ProfileManager.LoginType.ToString();
			_loginReturn.Profiles = profiles.OrderByDescending(p => p.Id == ProfileManager.Instance.Profile.Id ? int.MaxValue : p.Exp).ToArray();
            AndroidUtils.BugSenceSetUserId(currentProfile.Id);
			Debug.Log("Sync_Done => WaitingInitSceneForChoice");
			StartCoroutine(WaitingInitSceneForChoice());
		} else {
			Debug.Log("Sync_Done => _waitingServer = false");
			_waitingServer = false;
        }
    }
	
	/// <summary>
	/// Polls every 0.5 seconds until LevelManager exists, which means the InitScene has loaded,
	/// then disables the load-screen tint collider and asks the user to compare local and server
	/// progress.
	/// </summary>
	IEnumerator WaitingInitSceneForSync() {
		Debug.Log("waiting InitScene");
		while (LevelManager.Instance == null) {
			yield return new WaitForSeconds(0.5f);
		}
		UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = false;
		Debug.Log("WaitingInitSceneForSync");
		MessageBoxManager.Instance.ShowChoiceProgressDialog(ProfileManager.Instance.Profile.Exp, ProfileManager.Instance.Profile.ProgressLevel, _loginReturn.Exp, _loginReturn.ProgressLevel, HandleSync_DialogResult);
	}

	/// <summary>
	/// Same wait as WaitingInitSceneForSync, but it offers the sorted profile list for the user to
	/// choose from.
	/// </summary>
	IEnumerator WaitingInitSceneForChoice() {
		Debug.Log("waiting InitScene");
		while (LevelManager.Instance == null) {
			yield return new WaitForSeconds(0.5f);
		}
		UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = false;
		Debug.Log("WaitingInitSceneForChoice");
		MessageBoxManager.Instance.ShowChoiceProfileDialog(_loginReturn.Profiles, HandleChoice_DialogResult);
	}
	
	/// <summary>
	/// If the server profile cannot be fetched, the code falls back to loading the local profile.
	/// On success it ends the wait and rebinds achievement hints to the new profile.
	/// </summary>
	void OfflineGetProfile_Done(ITransaction sender) {
		Debug.Log("OfflineGetProfile_Done");
		if (sender.Error != null) {
			ProfileManager.Instance.LoadProfile().Done += LoadProfileAfterError_Done;
			return;
		}
		Debug.Log("OfflineGetProfile_Done => _waitingServer = false");
		_waitingServer = false;
		if (AchieveHintsManager.Instance != null) {
			AchieveHintsManager.Instance.BindToProfileAchieves();
		}
		if (_loginReturn != null && _loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0) {
			SyncManager.StartIsLogin = false;
		}
	}

    /// <summary>
    /// Ends the wait and rebinds achievement hints whether or not the local load succeeded.
    /// </summary>
    void LoadProfileAfterError_Done(ITransaction sender) {
        SyncManager.StartIsLogin = false;
        _waitingServer = false;

        if (AchieveHintsManager.Instance != null)
        {
            AchieveHintsManager.Instance.BindToProfileAchieves();
        }
    }
	
	/// <summary>
	/// Asks for confirmation of the chosen profile; AcceptProfile_DialogResult then reads the
	/// selected profile id from e.Content.
	/// </summary>
	void HandleChoice_DialogResult(object sender, ResultEventArgs e) {
		Debug.Log("HandleChoice_DialogResult");
		MessageBoxManager.Instance.Show(Localization.instance.Get("#ACCEPT_PROFILE_DIALOG_TITLE"),
                                        Localization.instance.Get("#ACCEPT_PROFILE_MESSAGE"),
                                        Localization.instance.Get("#CANCEL"), null,
                                        Localization.instance.Get("#OK"),
                                        AcceptProfile_DialogResult, true, e.ClikedButton, false);
	}
	
	/// <summary>
	/// The left button leads to the confirmation handled by SaveLocalProfile_DialogResult and the
	/// right button to the one handled by SaveSeverProfile_DialogResult; any other result leaves
	/// the dialog closed with nothing pending.
	/// </summary>
	void HandleSync_DialogResult(object sender, ResultEventArgs e) {
		Debug.Log("HandleSync_DialogResult");
		if (e.ClikedButton == "ButtonLeft") {
			MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"),
                                            Localization.instance.Get("#SAVE_LOCAL_PROFILE_MESSAGE"),
                                            Localization.instance.Get("#CANCEL"), null,
                                            Localization.instance.Get("#OK"),
                                            SaveLocalProfile_DialogResult, true);
		} else if (e.ClikedButton == "ButtonRight") {
			MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"),
                                            Localization.instance.Get("#SAVE_SERVER_PROFILE_MESSAGE"),
                                            Localization.instance.Get("#CANCEL"), null,
                                            Localization.instance.Get("#OK"),
                                            SaveSeverProfile_DialogResult, true);
		}
	}
	
	/// <summary>
	/// The left button reopens the profile list. The right button sets the chosen profile: a
	/// different id reloads everything from the server, while the current id only ends the wait
	/// after SetProfile.
	/// </summary>
	void AcceptProfile_DialogResult(object sender, ResultEventArgs e) {
		Debug.Log("AcceptProfile_DialogResult");
		if (e.ClikedButton == "ButtonLeft") {
			Debug.Log("AcceptProfile_DialogResult => ShowChoiceProfileDialog");
			MessageBoxManager.Instance.ShowChoiceProfileDialog(_loginReturn.Profiles, HandleChoice_DialogResult);
		} else if (e.ClikedButton == "ButtonRight") {
			UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = true;
			string profileId = e.Content.ToString();
			if (profileId != ProfileManager.Instance.Profile.Id) {
	            Debug.Log("AcceptProfile_DialogResult => SetProfile_Done");
	            ProfileManager.Instance.SetProfile(profileId).Done += SetProfile_Done;
			} else {
	            Debug.Log("AcceptProfile_DialogResult => SetMyProfile_Done");
	            ProfileManager.Instance.SetProfile(profileId).Done += SetMyProfile_Done;
			}
		}
	}
	
	/// <summary>
	/// Profiles is cleared only on success, but the level state reset and the server profile fetch
	/// run even when SetProfile failed.
	/// </summary>
	void SetProfile_Done(ITransaction sender) {
        if (sender.Error == null)
        {
            _loginReturn.Profiles = null;
        }
		Debug.Log("SetProfile_Done");
		UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = true;
		if (LevelManager.Instance != null) {
			LevelManager.Instance.ClearCurrentState();
		    LevelManager.Instance.SavePanelState = "LevelSelectPanel";
		}
		ProfileManager.Instance.SetupEmptyProfile();
        ProfileManager.Instance.OfflineGetProfile().Done += OfflineGetProfile_Done;
    }
	
	void SetMyProfile_Done(ITransaction sender) {
        if (sender.Error == null)
        {
            _loginReturn.Profiles = null;
        }
		Debug.Log("SetMyProfile_Done");
		_waitingServer = false;
	}
	
	/// <summary>
	/// The left button returns to the progress comparison. The right button keeps the local data:
	/// with a profile list it syncs and then shows the choice dialog, and without one it ends the
	/// wait and syncs without a callback.
	/// </summary>
	void SaveLocalProfile_DialogResult(object sender, ResultEventArgs e) {
		if (e.ClikedButton == "ButtonLeft") {
			MessageBoxManager.Instance.ShowChoiceProgressDialog(ProfileManager.Instance.Profile.Exp, ProfileManager.Instance.Profile.ProgressLevel, _loginReturn.Exp, _loginReturn.ProgressLevel, HandleSync_DialogResult);
		} else if (e.ClikedButton == "ButtonRight") {
			if (_loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0) {
				ProfileManager.Instance.SyncProfile().Done += Sync_Done;
			} else {
				_waitingServer = false;
				UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = true;
                ProfileManager.Instance.SyncProfile();
			}
		}
	}
	
	/// <summary>
	/// The left button returns to the progress comparison. The right button discards the local
	/// profile, resets the saved level state and fetches the server profile.
	/// </summary>
	void SaveSeverProfile_DialogResult(object sender, ResultEventArgs e) {
		if (e.ClikedButton == "ButtonLeft") {
			MessageBoxManager.Instance.ShowChoiceProgressDialog(ProfileManager.Instance.Profile.Exp, ProfileManager.Instance.Profile.ProgressLevel, _loginReturn.Exp, _loginReturn.ProgressLevel, HandleSync_DialogResult);
		} else if (e.ClikedButton == "ButtonRight") {
			UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = true;
            if (LevelManager.Instance != null)
            {
                LevelManager.Instance.ClearCurrentState();
                LevelManager.Instance.SavePanelState = "LevelSelectPanel";
            }
            ProfileManager.Instance.SetupEmptyProfile();
			ProfileManager.Instance.OfflineGetProfile().Done += OfflineGetProfile_Done;
		}
	}
    
    /// <summary>
    /// Marks external resources as loaded so later offline logins skip the request. The shop cards
    /// are replaced only when premiumShop is present, but products are requested from billing
    /// either way.
    /// </summary>
    void LoadShop_Done(ITransaction sender) {
        if (sender.Error != null) {
            return;
        }
        
        SyncManager.ExternalResourcesLoaded = true;
        var shopCards = sender.GetResult() as ShopCardsSL;
        if (shopCards.premiumShop != null) {
            ResourceManager.Instance.ShopCards = shopCards;
            ProfileManager.Instance.Profile.UpdateShop();
        }
        BillingController.Instance.RequestProducts();
    }

    void StartLoadInitScene() {
        // Non-additive load, so it replaces the loaded scenes; this object survives through
        // DontDestroyOnLoad.
        _asyncLoader = new  NamedAsyncOperation("InitScene", Application.LoadLevelAsync(initScene));
    }
    
    /// <summary>
    /// Depends on InitScene creating LevelManager and UILoadScreen. MenuLoaded is hooked here,
    /// before the waiting coroutine can call BackToMenu, so the handler is in place when the menu
    /// finishes.
    /// </summary>
    void LoadInitScene_Done() {
	   _asyncLoader = null;
        Logger.LogInfo("LoadInitScene_Done");
		UILoadScreen.Instance.StartLoadScreen(0f, 0.1f, Localization.instance.Get("#LOADING"), 60, false, false);
        LevelManager.Instance.MenuLoaded += LevelManager_MenuLoaded;
        StartCoroutine(WaitingServerAndBundles());
    }
    
    /// <summary>
    /// A profile flagged FirstPlay goes straight into Level01 in Normal mode with no saved panel to
    /// restore; any other profile goes to the menu.
    /// </summary>
    void AfterLoadInitScene() {
        Handheld.StopActivityIndicator();
        AndroidUtils.HideNavigationPanel();
		if (ProfileManager.Instance != null) {
			ProfileManager.Instance.TransactionError -= HandleTransactionError;
		}
        if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.FirstPlay)) {
            LevelManager.Instance.SavePanelState = null;
            LevelManager.Instance.LoadLevel(ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal));
        }
        else {
            LevelManager.Instance.BackToMenu();
        }
    }

    /// <summary>
    /// Checks once a second. Bundles are waited for only when the profile is not on its first play,
    /// and the load screen shows their progress, so 0.4 fills it to 40% with the downloading label.
    /// The loop ends only when the server exchange has settled and no bundles are pending.
    /// </summary>
    IEnumerator WaitingServerAndBundles() {
        while (true) {
            var waitingForBundles = !ProfileManager.Instance.Profile.CheckFlag(FlagProperties.FirstPlay)
                && !AssetBundleManager.Instance.IsAllBundlesDownloaded;
            if (waitingForBundles)
            {
                Debug.Log("Progress(1): " + AssetBundleManager.Instance.OtherBundlesProgress);
                UILoadScreen.Instance.StartLoadScreen(AssetBundleManager.Instance.OtherBundlesProgress, AssetBundleManager.Instance.OtherBundlesProgress, Localization.instance.Get("#DOWNLOADING"), 60, false, false);
            }
            
            if (_waitingServer || waitingForBundles) {
                yield return new WaitForSeconds(1f);
            }
            else {
                break;
            }
        }
        
        AfterLoadInitScene();
    }

    /// <summary>
    /// Runs once the menu is up. It enables syncing and removes ProcessFinished before adding it,
    /// so billing is attached exactly once, then destroys this boot object, which triggers
    /// OnDestroy.
    /// </summary>
    void LevelManager_MenuLoaded(object sender, EventArgs e) {
        LevelManager.Instance.MenuLoaded -= LevelManager_MenuLoaded;

        if (SyncManager.Instance != null) {
            SyncManager.Instance.enabled = true;
            if (BillingController.Instance != null)
            {
                SyncManager.Instance.PurchasesFinished -= BillingController.Instance.ProcessFinished;
                SyncManager.Instance.PurchasesFinished += BillingController.Instance.ProcessFinished;
            }
        }
        Destroy(gameObject);
	}

    #endregion

    /// <summary>
    /// Detaches from the singletons, which outlive this object, so they do not call back into a
    /// destroyed component.
    /// </summary>
    void OnDestroy() {
        if (ProfileManager.Instance != null) {
            ProfileManager.Instance.TransactionError -= HandleTransactionError;
        }

        if (ResourceManager.Instance != null) {
            ResourceManager.Instance.LoadCompleted -= ResourceManager_LoadCompleted;
            ResourceManager.Instance.LoadingProgressChanged -= ResourceManager_LoadingProgressChanged;
        }
    }
}
