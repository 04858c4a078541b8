/*
 * Drives scene transitions for a Unity game as a singleton component: it returns to the menu,
 * plays comic scenes and loads a playable level. Each transition is a coroutine that shows a load
 * screen, loads an empty ClearScene, collects garbage, then loads the target scene, advancing
 * load-screen progress at fixed points. LoadLevel stores the chosen LevelStatistic in
 * CurrentLevel, which the Current* properties read, and may play an intro comic first. When
 * called, CheckIntroStart then resumes the level load, plays a second comic or returns to the
 * menu. GlobalState, InSession and LoadingSession record which transition last ran, and the
 * LevelLoaded, LevelUnloading and MenuLoaded events notify listeners.
 */
using System;
using System.Collections;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.level;
using com.fenbenix.td.logic;

public class LevelManager : BaseMediator
{
    /// <summary>
    /// When true, LoadLevel goes straight to the level, even on a first visit that would otherwise
    /// play the intro comic.
    /// </summary>
    public bool goToSession;
    public GameModes gameMode;
    [HideInInspector]
    public string secondPartComics;
    private int _loadedAssetsCounter;
    public static bool isLibraryLoaded;
    public bool WithWinInCurrentSession;
    /// <summary>
    /// Holds whichever scene load is in progress; each coroutine overwrites it and polls isDone
    /// every frame until it finishes.
    /// </summary>
    protected AsyncOperation _asyncLoader;
    private int _currentLevelMedal;
    /// <summary>
    /// Set by LoadLevel when the intro comic is shown first, so that CheckIntroStart knows to load
    /// the level afterwards.
    /// </summary>
    private bool introStart;
    private AssetBundle _assetBundle;
    public UILabel versionLabel;
    private int _bundleVersion;
    public string testLevelName = "Level01";
    private string _panelSave = string.Empty;

    public event EventHandler LevelLoaded;
    public event EventHandler LevelUnloading;
    public event EventHandler MenuLoaded;

    public LevelStatistic CurrentLevel { get; private set; }
    public GameStates LastSessionResult { get; set; }
    public GlobalModes GlobalState { get; private set; }
    public Camera MainCamera { get; private set; }
    public static LevelManager Instance { get; private set; }
    public bool LoadingSession { get; private set; }

    public string CurrentLevelKey
    {
        // Falls back to "unknown" before any level has been loaded; the menu-music check in
        // LoadComicsAsync compares against this key.
        get { return CurrentLevel == null ? "unknown" : CurrentLevel.LevelKey; }
    }

    public GameModes CurrentMode
    {
        get { return CurrentLevel == null ? GameModes.Normal : CurrentLevel.Mode; }
    }

    public RewardSL CurrentLevelReward
    {
        get { return CurrentLevel == null ? null : CurrentLevel.LevelSL.reward; }
    }

    public string CurrentMapFile
    {
        get { return CurrentLevel == null ? null : CurrentLevel.LevelSL.mapFile; }
    }

    public string CurrentWavesFile
    {
        // In Arena mode a non-null randomWavesFiles array overrides wavesFile. With three entries,
        // each read picks a random index from 0 to 2; with one entry, that entry is always used;
        // an empty array falls through to wavesFile. A new Random is created on every read, so two
        // reads can return different files.
        get
        {
            if (CurrentLevel == null)
                return null;
            if (CurrentMode == GameModes.Arena && CurrentLevel.LevelSL.randomWavesFiles != null)
            {
                string[] files = CurrentLevel.LevelSL.randomWavesFiles;
                if (files.Length > 1)
                    return files[new System.Random().Next(files.Length)];
                if (files.Length > 0)
                    return files[0];
            }
            return CurrentLevel.LevelSL.wavesFile;
        }
    }

    public bool InSession { get; private set; }
    public bool AutoDeck { get; set; }

    public string SavePanelState
    {
        get { return _panelSave; }
        set { _panelSave = value; }
    }

    public string ShowLevelInLevelSelect { get; set; }

    public int CurrentLevelMedal
    {
        get { return _currentLevelMedal; }
        set { _currentLevelMedal = value; }
    }

    public override void Awake()
    {
        // Instance is assigned before base.Awake runs, so it is already set for anything
        // base.Awake triggers; versionLabel stays unset if no object named Version exists.
        Instance = this;
        base.Awake();
        secondPartComics = null;
        GameObject version = GameObject.Find("Version");
        if (null != version)
            versionLabel = version.GetComponent<UILabel>();
    }

    public override void Start()
    {
        // Camera.main is cached once here, and the load coroutines reuse this reference on every
        // later transition.
        MainCamera = Camera.main;
    }

    public void versionClickHandler()
    {
        ClipboardHelper.clipBoard = GlobalPreferences.Instance.GetVersion();
    }

    private void OnDestroy()
    {
        // Clearing the static Instance stops later callers from reaching a destroyed manager;
        // Unload(true) also destroys the objects loaded from the bundle.
        Instance = null;
        if (null != _assetBundle)
        {
            _assetBundle.Unload(true);
            _assetBundle = null;
        }
    }

    public void StartComics(string comicsName)
    {
        // A null or empty argument falls back to the current level's comicsName, so CurrentLevel
        // must be set in that case.
        string name = !string.IsNullOrEmpty(comicsName) ? comicsName : CurrentLevel.LevelSL.comicsName;
        StartCoroutine(LoadComicsAsync(name, 1f));
    }

    public void CheckIntroStart()
    {
        // The cases are checked in priority order: a level held back by LoadLevel's intro path,
        // then a queued second comic, then the menu with a half-second delay.
        if (introStart)
        {
            introStart = false;
            StartCoroutine(LoadLevelAsync(CurrentLevel.LevelSL));
        }
        else if (secondPartComics != null)
        {
            StartComics(secondPartComics);
            secondPartComics = null;
        }
        else
        {
            BackToMenu(0.5f);
        }
    }

    public void BackToMenu()
    {
        BackToMenu(1f);
    }

    public void BackToMenu(float delay)
    {
        // The handler is copied to a local before the null check, so a listener removed between
        // the check and the call cannot cause a null invocation; LevelUnloading fires before
        // InSession is cleared.
        EventHandler handler = LevelUnloading;
        if (handler != null)
            handler(this, EventArgs.Empty);
        InSession = false;
        // An empty name makes LoadComicsAsync load the menu scene instead of a comic.
        StartCoroutine(LoadComicsAsync(string.Empty, delay));
    }

    public void ClearCurrentState()
    {
        // Resets the session result and empties the library's pools and resources; audio is
        // stopped only when an AudioManager exists.
        LastSessionResult = GameStates.None;
        Library.Instance.CleanSessionFXPool();
        Library.Instance.CleanUIFXPool();
        Library.Instance.CleanResources();
        if (AudioManager.Instance != null)
            AudioManager.Instance.EndAudio(true, true, true, true);
    }

    private IEnumerator LoadComicsAsync(string levelName, float delay)
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        MessageBoxManager.Instance.ClearPadHelpers();
        LoadingSession = false;
        // An empty levelName selects the menu path at each branch of this coroutine.
        bool menuScene = string.IsNullOrEmpty(levelName);

        // GetReadyToShow is called only when the profile lacks the FirstPlay flag.
        if (!ProfileManager.Instance.Profile.CheckFlag(FlagProperties.FirstPlay))
            UILoadScreen.Instance.GetReadyToShow(false);

        yield return new WaitForSeconds(0.5f);

        GlobalState = GlobalModes.Menu;
        QualitySettings.SetQualityLevel(1, true);
        if (Application.platform == RuntimePlatform.Android)
            QualitySettings.vSyncCount = 2;

        Library.Instance.CleanUIFXPool();
        UILoadScreen.Instance.StartLoadScreen(0f, 0.8f, Localization.instance.Get("#LOADING"), 60, true, false);

        // Waits here, one frame at a time, until every asset bundle has downloaded, passing the
        // download progress as both the start and the end of the bar.
        while (!AssetBundleManager.Instance.IsAllBundlesDownloaded)
        {
            float progress = AssetBundleManager.Instance.OtherBundlesProgress;
            UILoadScreen.Instance.StartLoadScreen(progress, progress, Localization.instance.Get("#DOWNLOADING"), 60, false, false);
            yield return null;
        }

        if (null != MainCamera)
        {
            MainCamera.enabled = true;
            MainCamera.transform.position = Vector3.zero;
            MainCamera.transform.rotation = Quaternion.identity;
        }

        yield return new WaitForSeconds(delay);

        if (AudioManager.Instance != null)
            AudioManager.Instance.EndAudio(true, true, false, false);

        // Loading the empty ClearScene first unloads the previous scene before the target scene
        // loads; a null operation is not waited on.
        _asyncLoader = Application.LoadLevelAsync("ClearScene");
        if (_asyncLoader != null)
        {
            while (!_asyncLoader.isDone)
                yield return null;
        }

        UILoadScreen.Instance.ContinueLoadScreen(0.9f, Localization.instance.Get("#LOADING"), 60, false, false);
        yield return new WaitForEndOfFrame();
        // Collecting after the frame ends lets memory from the unloaded scene be reclaimed before
        // the next scene loads.
        GC.Collect();

        if (menuScene)
        {
            GrindsHelper.UpdateGrinds(ProfileManager.Instance.Profile, true);
            // Menu music restarts unless the player is returning to the level-select panel or the
            // last level was Boss06 in Hard mode; for example, leaving Boss06 in Normal mode
            // restarts it.
            bool keepMusic = Instance.SavePanelState == "LevelSelectPanel"
                || (Instance.CurrentLevelKey == "Boss06" && Instance.CurrentMode == GameModes.Hard);
            if (AudioManager.Instance != null && !keepMusic)
                AudioManager.Instance.StartMusic(MusicList.MENU_MUSIC, null, true);
            _asyncLoader = Application.LoadLevelAsync(Platforms.GetSceneName("MenuScene"));
        }
        else
        {
            AtlasSwitcher.Instance.PrepareAtlasesForComics(levelName);
            _asyncLoader = Application.LoadLevelAsync(Platforms.GetSceneName(levelName));
        }

        if (_asyncLoader != null)
        {
            while (!_asyncLoader.isDone)
                yield return null;
        }

        // References are fixed up under the Root object and under an object named after the loaded
        // scene.
        AssetBundleManager.Instance.FixupReferences(GameObject.Find("Root"));
        AssetBundleManager.Instance.FixupReferences(GameObject.Find(levelName));

        if (menuScene)
        {
            UILoadScreen.Instance.ContinueLoadScreen(1f, Localization.instance.Get("#LOADING"), 3, false, true);
            EventHandler handler = MenuLoaded;
            if (handler != null)
                handler(this, EventArgs.Empty);
            // After the menu loads, the screen is kept awake only while a pad is connected;
            // otherwise the system sleep setting is restored.
            bool padConnected = PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0;
            Screen.sleepTimeout = padConnected ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
        }
        else
        {
            UILoadScreen.Instance.ContinueLoadScreen(1f, Localization.instance.Get("#LOADING"), 2, false, true);
        }

        MainCamera.enabled = true;
    }

    public void LoadLevel(LevelStatistic ls)
    {
        MessageBoxManager.Instance.ClearPadHelpers();
        LoadingSession = true;
        CurrentLevel = ls;

        // A first visit means the level has an intro comic, no recorded wins or losses, and Normal
        // mode; for example, a level with one loss skips the intro.
        bool firstVisit = CurrentLevel.LevelSL.introComicsName != null
            && CurrentLevel.Loses == 0
            && CurrentLevel.Wins == 0
            && CurrentLevel.Mode == GameModes.Normal;

        if (!goToSession && firstVisit)
        {
            introStart = true;
            StartComics(CurrentLevel.LevelSL.introComicsName);
        }
        else
        {
            StartCoroutine(LoadLevelAsync(CurrentLevel.LevelSL));
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    private static void ActivateHierarchy(string objectName)
    {
        GameObject go = GameObject.Find(objectName);
        if (null != go)
        {
            go.SetActive(true);
            NGUITools.SetActiveChildren(go, true);
        }
    }

    private IEnumerator LoadLevelAsync(LevelSL levelSL)
    {
        MessageBoxManager.Instance.ClearPadHelpers();
        // LoadLevel already sets LoadingSession, but LoadComicsAsync clears it while an intro
        // comic plays, so it is set again here.
        LoadingSession = true;

        if (!ProfileManager.Instance.Profile.CheckFlag(FlagProperties.FirstPlay))
            UILoadScreen.Instance.GetReadyToShow(false);

        yield return new WaitForSeconds(1f);

        GlobalState = GlobalModes.Session;
        if (AudioManager.Instance != null)
            AudioManager.Instance.EndAudio(true, true, false, false);
        LastSessionResult = GameStates.None;
        Library.Instance.CleanUIFXPool();

        // With an empty sceneName the coroutine stops here, after GlobalState has already become
        // Session and with LoadingSession still true.
        if (levelSL.sceneName.Length <= 0)
            yield break;

        WithWinInCurrentSession = false;
        MainCamera.enabled = true;
        yield return new WaitForEndOfFrame();

        // The quality level depends on the device: 5 on Tegra 4; 3 in the editor, on NewGen
        // devices or when the console manager's shadow flag is set; 2 otherwise. The menu path
        // uses level 1.
        if (Platforms.IsTegra4)
            QualitySettings.SetQualityLevel(5, true);
        else if (Application.isEditor || Platforms.NewGen || (ConsoleManager.Instance != null && ConsoleManager.Instance.shadow))
            QualitySettings.SetQualityLevel(3, true);
        else
            QualitySettings.SetQualityLevel(2, true);

        if (Application.platform == RuntimePlatform.Android)
            QualitySettings.vSyncCount = 2;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        UILoadScreen.Instance.StartLoadScreen(0f, 0.8f, Localization.instance.Get("#LOADING"), 60, true, false);
        yield return new WaitForSeconds(1f);

        _asyncLoader = Application.LoadLevelAsync("ClearScene");
        if (_asyncLoader != null)
        {
            while (!_asyncLoader.isDone)
                yield return null;
        }

        GC.Collect();
        UILoadScreen.Instance.ContinueLoadScreen(0.9f, Localization.instance.Get("#LOADING"), 20, false, false);
        yield return new WaitForEndOfFrame();

        // The HUD scene replaces ClearScene, and the level scene is then added to it additively,
        // so both stay loaded during the session.
        _asyncLoader = Application.LoadLevelAsync(Platforms.GetSceneName("HUDScene"));
        if (_asyncLoader != null)
        {
            while (!_asyncLoader.isDone)
                yield return null;
        }

        yield return new WaitForEndOfFrame();
        // InSession becomes true once the HUD is loaded, before the level scene has loaded.
        InSession = true;
        UILoadScreen.Instance.ContinueLoadScreen(0.95f, Localization.instance.Get("#LOADING"), 10, false, false);

        _asyncLoader = Application.LoadLevelAdditiveAsync(levelSL.sceneName);
        if (_asyncLoader != null)
        {
            while (!_asyncLoader.isDone)
                yield return null;

            // The named root objects and their children are activated only when the additive load
            // returned an operation.
            ActivateHierarchy("Static");
            ActivateHierarchy("_Lights");
            ActivateHierarchy("_Cameras");
        }

        yield return new WaitForEndOfFrame();
        // GameManager enters Initializing before LevelLoaded fires, so listeners see the new
        // state.
        GameManager.Instance.SetState(GameStates.Initializing, EventArgs.Empty);
        UILoadScreen.Instance.ContinueLoadScreen(1f, Localization.instance.Get("#LOADING"), 30, false, false);

        EventHandler handler = LevelLoaded;
        if (handler != null)
            handler(this, EventArgs.Empty);
    }
}
