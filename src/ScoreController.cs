/*
 * Drives a leaderboard screen with a friends tab, a world tab that switches between an overall
 * board and an event board, and a maps tab. When the panel starts activating, it fills the tabs
 * from the local profile and then asks the server for leaderboards, redrawing the world tab when
 * the result arrives. Each page redraw destroys the old rows, creates one row per entry from a
 * prefab and hides the grid. Update counts frames down and re-enables and repositions the grids
 * when the count reaches zero. Swipe and button paging both go through checkPanel, which picks the
 * tab from whichever grid is active, and deactivation resets the page counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.gui;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;

public class ScoreController : MonoBehaviour
{
	private const string SWITCH_MODE_LEADER_BOARD_NAME = "SwitchBox";
	
	public UIGrid FriendsGridPanel;
	public UIGrid WorldGridPanel;
	public GameObject FriendsRowPrefab;
	public UILabel FriendsTotalLabel;
	public UILabel FriendsBonusLabel;
	public UILabel FriendsPlaceLabel;
	public UILabel FriendsScoreLabel;
	public UILabel WorldPlaceLabel;
	public UILabel WorldScoreLabel;
	public UIPanelController uiPanelController;
	public UIImageCheckbox friendsTab;
	public UIImageCheckbox worldTab;
	public UIImageCheckbox mapsTab;
	public UIImageCheckbox leaderBoardModeSwitcher;
	public LevelInfoController levelInfoController;
	public MapScoreController mapScoreController;
	public GameObject prevFiends;
	public GameObject nextFiends;
	public GameObject prevWorld;
	public GameObject nextWorld;
	public GameObject prevMap;
	public GameObject nextMap;
	public ListSlide2 listSlideFriends;
	public ListSlide2 listSlideWorld;
	public BoxCollider friendsPanelDrag;
	public BoxCollider worldPanelDrag;
	/// <summary>
	/// Set on the first slide and cleared by Unpressed, so a single press turns at most one page.
	/// </summary>
	private bool blockSlide;
	/// <summary>
	/// 1 means the friends tab and 2 means the world tab; only checkPanel writes it.
	/// </summary>
	public int currentTab;
	private int currentFriendPage;
	private int totalFriendPages;
	private int currentWorldPage;
	private int totalWorldPages;
	private int currentEventWorldLvlPage;
	private int totalEventWorldLvlPage;
	/// <summary>
	/// Height the panel sits at when shown; it is 0 unless Position4iPhone sets it to 19 on smaller
	/// screens.
	/// </summary>
	private int panelY;
	private PlayerScorePosition[] _friendLeaderboard;
	private PlayerScorePosition[] _worldLeaderboard;
	private PlayerScorePosition[] _eventWorldLvlFriendBoadr;
	/// <summary>
	/// When true, the world tab shows the event board and uses its own page counter instead of the
	/// overall one.
	/// </summary>
	private bool isShowEventLeaderBoard;
	
	private Dictionary<GamePadButtons, string> config;

	/// <summary>
	/// Rows per page for each board; the page totals and the start index of each page are derived
	/// from these.
	/// </summary>
	int friendPerPage = 8;
	int worldPerPage = 8;
	int eventWorldPerPage = 8;

	List<Transform> friendsGridList = new List<Transform>();
	List<Transform> worldGridList = new List<Transform>();
	
	void Awake()
	{	
		uiPanelController.EventStartActivating += OnStartActivating;
		uiPanelController.EventActivated += OnActivated;
		uiPanelController.EventDeactivated += OnDeactivated;
		worldTab.Press += OnTabClick;
		worldTab.Click += OnTabClick;
		mapsTab.Click += ShowHelper;
		friendsTab.Click += friendsTab_Press;
		if (Platforms.LessThen768) Position4iPhone();
		if (leaderBoardModeSwitcher != null) {
			leaderBoardModeSwitcher.Click += leaderBoardModeSwitcher_Click;
		}
		
		config = new Dictionary<GamePadButtons, string>();
	}
	
	private void friendsTab_Press(object sender, EventArgs e)
	{
		if (PadControllerManager.Exists)
			if (PadControllerManager.Instance.PadCount() > 0)
				MessageBoxManager.Instance.ShowPadHelper("ScoreController", GamePadHelpController.GetConfigScore());
	}
	
	private void ShowHelper(object sender, EventArgs e)
	{
		if (PadControllerManager.Exists)
			if (PadControllerManager.Instance.PadCount() > 0)
			{
				config.Clear();
				config = GamePadHelpController.GetConfigScore();
				config.Add(GamePadButtons.Y, Localization.instance.Get("#PAD_CHANGE_MODE"));
				MessageBoxManager.Instance.ShowPadHelper("ScoreController", config);	
			}
	}
	
	private void Position4iPhone()
	{
		panelY = 19;   		
	}
	
	/// <summary>
	/// Frame countdown for Update. It drops by one every frame and acts only on the frame it equals
	/// zero, so it must be reset to a positive whole number to fire again; set to 3, it fires on
	/// the third Update and then goes negative.
	/// </summary>
	float RepositionDelay = 10;
	void Update()
	{
		// Grids are hidden while their rows are replaced, and reactivating and repositioning them
		// here lets the grid lay out the new rows.
		if ((RepositionDelay-=1) == 0)
		{
			FriendsGridPanel.Reposition();
			WorldGridPanel.gameObject.SetActive(true);
			FriendsGridPanel.gameObject.SetActive(true);
			if (WorldGridPanel != null)
			{
				WorldGridPanel.Reposition();
			}			
		}
		// This starts at 0, so it is already negative after the first frame. It fires again only
		// after OnActivated sets it to 15, which moves the panel from its hidden height back to
		// panelY.
		if ((showMapDelay-=1) == 0)
		{
			gameObject.transform.localPosition = new Vector3(0, panelY, 0);
		}
	}

	void EventHadleOn() {
	}
	private void OnTabClick(object sender, EventArgs e)
	{
		if (PadControllerManager.Exists)
			if (PadControllerManager.Instance.PadCount() > 0)
			{
				config.Clear();
				config = GamePadHelpController.GetConfigScore();
				config.Add(GamePadButtons.Y, Localization.instance.Get("#PAD_CHANGE_MODE"));
				MessageBoxManager.Instance.ShowPadHelper("ScoreController", config);	
			}
		WorldGridPanel.repositionNow = true;
		FriendsGridPanel.repositionNow = true;
	}
	
	private void OnStartActivating(object sender, EventArgs e)
	{
		BackButtonsController.Instance.SetHomeButtonKey( ControllerButtons.NONE );
		FriendsTotalLabel.text = string.Empty;
		FriendsBonusLabel.text = string.Empty;
		FriendsPlaceLabel.text = string.Empty;
		FriendsScoreLabel.text = string.Empty;
		FriendsGridPanel.gameObject.SetActive(false);
		RepositionDelay = 10;
		// Parks the panel off screen. It comes back at once unless the previous panel was level
		// select, in which case OnActivated waits showMapDelay frames first.
		gameObject.transform.localPosition = new Vector3(0, 10000, 0);
		if ((sender as UIPanelController).backPanelName != "LevelSelectPanel"){
			gameObject.transform.localPosition = new Vector3(0, panelY, 0);
		}

		// Until the server answers, the world board and the event board each hold only the current
		// player at place 1.
		var currentPlayerData = new PlayerScorePosition(ProfileManager.Instance.Profile);
		currentPlayerData.score = ProfileManager.Instance.Profile.Score;
		currentPlayerData.position = 1;
		_worldLeaderboard = new [] { currentPlayerData };
		currentPlayerData.score = ProfileManager.Instance.Profile.EventScore;
		_eventWorldLvlFriendBoadr = new[] { currentPlayerData };
		
		_friendLeaderboard = ProfileManager.Instance.Profile.GetFriendLeaderboard();
		
		// Page count is the ceiling of entries over page size: 17 entries give 2.125, floored to
		// 2, and the 0.125 remainder adds a third page. 16 entries give exactly 2, and an empty
		// board gives 0.
		totalFriendPages = Mathf.FloorToInt(_friendLeaderboard.Length/(float)friendPerPage);
		if (_friendLeaderboard.Length/(float)friendPerPage - totalFriendPages > 0)
			totalFriendPages ++;
		
		totalWorldPages = Mathf.FloorToInt(_worldLeaderboard.Length/(float)worldPerPage);
		if (_worldLeaderboard.Length/(float)worldPerPage - totalWorldPages > 0)
			totalWorldPages ++;
		
		InitFriendsTab();
		InitWorldTab();

		// The server is asked only when sync reports access; otherwise the provisional boards
		// stay.
		if (SyncManager.Instance != null && SyncManager.Instance.HaveAccessToServer)
		{
			ProfileManager.Instance.GetLeaderboard().Done += GetLeaderboard_Done;
		}
	}

	/// <summary>
	/// Applies the server result; errors and results that arrive after the panel has left the
	/// hierarchy are dropped.
	/// </summary>
	private void GetLeaderboard_Done(ITransaction sender)
	{
		if (sender.Error != null || !gameObject.activeInHierarchy) return;

		var leaderboard = ((sender.GetResult() as LeaderboardActionResult).Leaderboard);
		var eventleaderboard = ((sender.GetResult() as LeaderboardActionResult).EventLeaderboard);

		// An empty or missing board keeps the previous board in place.
		if (leaderboard != null && leaderboard.Length > 0)
		{
			string profileId = ProfileManager.Instance.Profile.Id;
			// The player's own entry takes its name and avatars from the local profile; the loop
			// stops at the first match.
			foreach (PlayerScorePosition score in leaderboard)
				if (score.id == profileId)
				{
					score.name = ProfileManager.Instance.Profile.Name;
					score.avatarURL = ProfileManager.Instance.Profile.AvatarURL;
					score.fbname = ProfileManager.Instance.Profile.FacebookName;
					score.fbavatarURL = ProfileManager.Instance.Profile.FacebookAvatarURL;
					break;
				}

			_worldLeaderboard = leaderboard;
			totalWorldPages = Mathf.FloorToInt(_worldLeaderboard.Length/(float)worldPerPage);
			if (_worldLeaderboard.Length/(float)worldPerPage - totalWorldPages > 0)
				totalWorldPages ++;
			// The page resets to 0 because the old index may lie past the end of the new board.
			currentWorldPage = 0;
		}

		if (eventleaderboard != null && eventleaderboard.Length > 0)
		{
			string profileId = ProfileManager.Instance.Profile.Id;
			foreach (PlayerScorePosition score in eventleaderboard)
				if (score.id == profileId)
				{
					score.name = ProfileManager.Instance.Profile.Name;
					score.avatarURL = ProfileManager.Instance.Profile.AvatarURL;
					score.fbname = ProfileManager.Instance.Profile.FacebookName;
					score.fbavatarURL = ProfileManager.Instance.Profile.FacebookAvatarURL;
					break;
				}
			
			_eventWorldLvlFriendBoadr = eventleaderboard;
			totalEventWorldLvlPage = Mathf.FloorToInt(_eventWorldLvlFriendBoadr.Length/(float)eventWorldPerPage);
			if (_eventWorldLvlFriendBoadr.Length/(float)eventWorldPerPage - totalEventWorldLvlPage > 0)
				totalEventWorldLvlPage ++;
			currentEventWorldLvlPage = 0;
		}

		// Redraws whichever world board is selected; the friends tab is left as it was.
		InitWorldTab();
	}

	/// <summary>
	/// Frames to wait before moving the panel into view; Update counts it down.
	/// </summary>
	int showMapDelay = 0;
	/// <summary>
	/// Picks the starting tab in one of two ways. If the activation args carry a level key, that
	/// key decides; when returning from level select, the level info decides instead. Event and
	/// arena levels open the world tab on the event board, and other levels open the maps tab on
	/// that level's map.
	/// </summary>
	private void OnActivated(object sender, EventArgs e)
	{
		var args = e as ScoreControllerActivatedEventArgs;
		if (e != null && args != null)
		{
			if (args.LevelKey.Contains("Event") || args.LevelKey.Contains("Arena"))
			{
				worldTab.SetState(true);
				
				// Sent only when the event board is not yet shown, because the mode handler
				// toggles the flag.
				if (!isShowEventLeaderBoard) {
					leaderBoardModeSwitcher.gameObject.SendMessage("OnClick");
				}
			}
			else
			{
				mapScoreController.ShowMap(args.LevelKey, args.IsHard);
				mapsTab.SetState(true);
			}
			showMapDelay = 15;
		}
		else if (sender is UIPanelController && (sender as UIPanelController).backPanelName == "LevelSelectPanel")
		{
			if (levelInfoController.LevelStatistic.Mode == com.fenbenix.td.core.GameModes.Event || levelInfoController.LevelStatistic.Mode == com.fenbenix.td.core.GameModes.Arena)
			{
				worldTab.SetState(true);
				
				if (!isShowEventLeaderBoard) {
					leaderBoardModeSwitcher.gameObject.SendMessage("OnClick");
				}
			}
			else
			{
				mapScoreController.ShowMap(levelInfoController.LevelStatistic.LevelKey, GameModesExpansions.IsHard(levelInfoController.LevelStatistic.Mode));
				mapsTab.SetState(true);
			}
			showMapDelay = 15;
		}
		if (PadControllerManager.Exists)
			if (PadControllerManager.Instance.PadCount() > 0)
			{
				MessageBoxManager.Instance.ShowPadHelper("ScoreController", GamePadHelpController.GetConfigScore());
				// While a pad is connected, the back button also answers to the B button; this is
				// cleared on deactivation.
				BackButtonsController.Instance._backButton.KeysForClick = new ControllerButtons[] {ControllerButtons.BUTB};
		}
		// Subscribed here and removed in OnDeactivated, so each activation holds one subscription.
		// Slide-left events turn to the previous page and slide-right events to the next.
		listSlideFriends.SlideLeftEvent += SlideRight;
		listSlideFriends.SlideRightEvent += SlideLeft;
		listSlideWorld.SlideLeftEvent += SlideRight;
		listSlideWorld.SlideRightEvent += SlideLeft;
		listSlideFriends.UnpressedEvent += Unpressed;
		listSlideWorld.UnpressedEvent += Unpressed;
	}
	
	private void OnDeactivated(object sender, EventArgs e)
	{
		MessageBoxManager.Instance.HidePadHelper("ScoreController");
		BackButtonsController.Instance._backButton.KeysForClick = null;	
		// Resets the friends and world pages so the next opening starts on the first page; the
		// event page counter is kept until a server result resets it.
		currentFriendPage = 0;
		currentWorldPage = 0;
		foreach (Transform t in FriendsGridPanel.transform)
		{
			Destroy(t.gameObject);
		}
		gameObject.transform.localPosition = new Vector3(0, 10000, 0);
		RepositionDelay = 10;
		listSlideFriends.SlideLeftEvent -= SlideRight;
		listSlideFriends.SlideRightEvent -= SlideLeft;
		listSlideWorld.SlideLeftEvent -= SlideRight;
		listSlideWorld.SlideRightEvent -= SlideLeft;
		listSlideFriends.UnpressedEvent -= Unpressed;
		listSlideWorld.UnpressedEvent -= Unpressed;
	}
	
	/// <summary>
	/// Called on every activation. It shows currentFriendPage, which OnDeactivated has reset to 0.
	/// </summary>
	public void InitFriendsTab()
	{	
		Transform tg = FriendsGridPanel.transform;
		for(int i=0; i<tg.childCount; i++)
		{
			Transform t = tg.GetChild(i);
			if(t)
			{
				friendsGridList.Add(t);
			}
		}
		
		// The board includes the player's own entry (ShowFriendsPage looks it up by id), so this
		// counts the other entries.
		FriendsTotalLabel.text = (_friendLeaderboard.Length-1).ToString();
		FriendsBonusLabel.text = 1285.ToString("#,##0");
		FriendsPlaceLabel.text = string.Empty;
		FriendsScoreLabel.text = ProfileManager.Instance.Profile.Score.ToString("#,##0");
		
		ShowFriendsPage(currentFriendPage);
	}
	
	public void InitWorldTab()
	{
		if (WorldGridPanel != null)
		{
			Transform tg = WorldGridPanel.transform;
			for(int i=0; i<tg.childCount; i++)
			{
				Transform t = tg.GetChild(i);
				if(t)
				{
					worldGridList.Add(t);
				}
			}
			WorldScoreLabel.text = ProfileManager.Instance.Profile.Score.ToString("#,##0");
			if (isShowEventLeaderBoard) {
				ShowEventLeaderBoardPage(currentEventWorldLvlPage);
			} else {
				ShowWorldPage(currentWorldPage);
			}
		}
	}
	
	/// <summary>
	/// When both grids are active the world tab wins; when neither is, for example during a
	/// rebuild, currentTab keeps its last value.
	/// </summary>
	private void checkPanel()
	{
		if (FriendsGridPanel.gameObject.activeInHierarchy)
		{
			currentTab = 1;
		}
		if (WorldGridPanel.gameObject.activeInHierarchy)
		{
			currentTab = 2;
		}
	}
	
	private void Unpressed(object sender, EventArgs e)
	{
		blockSlide = false;	
	}
	
	/// <summary>
	/// Shared by both lists; checkPanel decides which board is paged.
	/// </summary>
	private void SlideLeft(object sender, EventArgs e)
	{
		if (blockSlide == false)
		{
			blockSlide = true;
			checkPanel();
			if (currentTab == 1)
			{
				FriendsShowNextPage();
			}
			if (currentTab == 2 && !isShowEventLeaderBoard)
			{
				WorldShowNextPage();
			}
			if (currentTab == 2 && isShowEventLeaderBoard)
			{
				EventLeaderBoardNextPage();
			}
		}
	}
	
	private void SlideRight(object sender, EventArgs e)
	{
		if (blockSlide == false)
		{
			blockSlide = true;
			checkPanel();
			if (currentTab == 1)
			{
				FriendsShowPrevPage();
			}
			if (currentTab == 2 && !isShowEventLeaderBoard)
			{
				WorldShowPrevPage();
			}
			if (currentTab == 2 && isShowEventLeaderBoard)
			{
				EventLeaderBoardPrevPage();
			}
		}		
	}
	
	/// <summary>
	/// The page index stays within 0 to totalFriendPages-1, and at either end the call does
	/// nothing.
	/// </summary>
	public void FriendsShowPrevPage()
	{
		checkPanel();
		if (currentTab == 1 && currentFriendPage>0)
		{
			currentFriendPage--;
			ShowFriendsPage(currentFriendPage);	
		}
	}
	
	public void FriendsShowNextPage()
	{
		checkPanel();
		if (currentTab == 1 && currentFriendPage<totalFriendPages-1)
		{
			currentFriendPage++;
			ShowFriendsPage(currentFriendPage);
		}
	}
	
	
	public void WorldShowPrevPage()
	{
		checkPanel();
		// While the event board is shown, world paging calls are passed on to the event paging
		// methods.
		if (!isShowEventLeaderBoard) {
			if (currentTab == 2 && currentWorldPage > 0)
			{
				currentWorldPage--;
				ShowWorldPage(currentWorldPage);	
			}	
		} else {
			EventLeaderBoardPrevPage();
		}
	}
	
	public void WorldShowNextPage()
	{
		checkPanel();
		if (!isShowEventLeaderBoard) {
			if (currentTab == 2 && currentWorldPage<totalWorldPages-1)
			{
				currentWorldPage++;
				ShowWorldPage(currentWorldPage);
			}
		} else {
			EventLeaderBoardNextPage();
		}
	}
	
	public void EventLeaderBoardPrevPage()
	{
		checkPanel();
		if (currentTab == 2 && isShowEventLeaderBoard && currentEventWorldLvlPage > 0) {
			currentEventWorldLvlPage--;
			ShowEventLeaderBoardPage(currentEventWorldLvlPage);	
		}
	}
	
	public void EventLeaderBoardNextPage()
	{
		checkPanel();
		if (currentTab == 2 && isShowEventLeaderBoard && currentEventWorldLvlPage<totalEventWorldLvlPage-1) {
			currentEventWorldLvlPage++;
			ShowEventLeaderBoardPage(currentEventWorldLvlPage);
		}
	}
	
	/// <summary>
	/// Builds one page from index page*8 up to, but not including, page*8+8, stopping at the
	/// board's end. Page 2 of a 17-entry board shows index 16 only.
	/// </summary>
	public void ShowFriendsPage(int page)
	{
		int startId = page*friendPerPage;
		int endId = startId+friendPerPage;
		
		// Arrows are hidden by zero scale rather than by deactivation.
		if(page>0)
		{
			prevFiends.transform.localScale = Vector3.one;
		}
		else
		{
			prevFiends.transform.localScale = Vector3.zero;
		}
		
		if (page<totalFriendPages-1)
		{
			nextFiends.transform.localScale = Vector3.one;
		}
		else
		{
			nextFiends.transform.localScale = Vector3.zero;
		}
		
		// Old rows are destroyed first. The grid is hidden at the end and repositioned by Update
		// after RepositionDelay frames.
		foreach (Transform t in FriendsGridPanel.transform) {
			Destroy(t.gameObject);
		}
		FriendsGridPanel.repositionNow = true;
		
		// The player must be on the friends board, because First throws otherwise.
		var idx = _friendLeaderboard.First(p => p.id == ProfileManager.Instance.Profile.Id).position;
		FriendsPlaceLabel.text = Localization.instance.Get("#YOUR_PLACE") + " [feff83]" + idx;
				
		for(int i=startId; i<endId && i<_friendLeaderboard.Length; i++)
		{
			PlayerScorePosition info = _friendLeaderboard[i];
						
			GameObject friends_row = (GameObject)Instantiate(FriendsRowPrefab, Vector3.zero, Quaternion.identity);
			ScoreFriendsRowController row = friends_row.GetComponentInChildren<ScoreFriendsRowController>();
			row.transform.parent = FriendsGridPanel.transform;
			row.transform.localPosition = Vector3.zero;
			row.transform.localScale = Vector3.one;
			
			if (info.id == ProfileManager.Instance.Profile.Id)
			{
				row.shareSocialButtonController.iconId = "pwd";
				// If the player has a positive score and is not last, the share text names the
				// entry just below; otherwise it uses the text that carries only the place.
				if (info.score > 0 && i < _friendLeaderboard.Length - 1) {
					row.shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_FRIENDS_SCORE"), _friendLeaderboard[i + 1].name, (info.position).ToString());
				} else {
					row.shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_FRIENDS_SCORE2"), (info.position).ToString());
				}
			}
			
			row.InitRow(info, FacebookManager.Instance.IsFBLoggedIn);
			
		}
		// The friends grid waits 30 frames before it is shown again, against 3 frames for the
		// world pages.
		RepositionDelay = 30;
		FriendsGridPanel.gameObject.SetActive(false);//чтобы перестроился
	}
	
	public void ShowWorldPage(int page)
	{
		WorldScoreLabel.text = ProfileManager.Instance.Profile.Score.ToString("#,##0");
		
		// Nothing is drawn while the board holds a single entry, so the provisional board shows no
		// rows until the server answers.
		if(_worldLeaderboard.Length>1)
		{
			int startId = page*worldPerPage;
			int endId = startId+worldPerPage;
			
			if(page>0)
			{
				prevWorld.transform.localScale = Vector3.one;
			}
			else
			{
				prevWorld.transform.localScale = Vector3.zero;
			}
			
			if(page<totalWorldPages-1)
			{
				nextWorld.transform.localScale = Vector3.one;
			}
			else
			{
				nextWorld.transform.localScale = Vector3.zero;
			}
			
			foreach (Transform t in WorldGridPanel.transform)
			{
				Destroy(t.gameObject);
			}					
			
	        // If the player is not on the board, the place label shows 101.
	        int currentPlace = 101;
	        var currentEntry = _worldLeaderboard.FirstOrDefault(p => p.id == ProfileManager.Instance.Profile.Id);
	        if (currentEntry != null)
	        {
	            currentPlace = currentEntry.position;
	        }
			
			//вывод строк с игроками
			for(int i=startId; i<endId && i<_worldLeaderboard.Length; i++)
			{
				PlayerScorePosition info = _worldLeaderboard[i];
				GameObject friends_row = (GameObject)Instantiate(FriendsRowPrefab, Vector3.zero, Quaternion.identity);
				ScoreFriendsRowController row = friends_row.GetComponentInChildren<ScoreFriendsRowController>();
				row.transform.parent = WorldGridPanel.transform;
				row.transform.localPosition = Vector3.zero;
				row.transform.localScale = Vector3.one;

				if (info.id == ProfileManager.Instance.Profile.Id)
				{
					row.shareSocialButtonController.iconId = "pwd";
					row.shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_WORLD_SCORE"), (info.position).ToString());
				}
				
				row.InitRow(info, false);

			}
			
			WorldPlaceLabel.text = Localization.instance.Get("#YOUR_PLACE") + " [feff83]" + currentPlace;
			RepositionDelay = 3;
			WorldGridPanel.gameObject.SetActive(false);//чтобы перестроился
		}
	}
	
	/// <summary>
	/// Stops any pending invoke of itself so it runs once, then unlocks the UI camera.
	/// </summary>
	private void tmrShow_Tick()
	{
		CancelInvoke("tmrShow_Tick");
		GUIUtils.LockUICamera(false);
	}
	
	/// <summary>
	/// Uses the same layout as ShowWorldPage but with the event board and event score. It also
	/// draws a board of one entry, so the provisional board shows the player's own row.
	/// </summary>
	public void ShowEventLeaderBoardPage(int page)
	{
		WorldScoreLabel.text = ProfileManager.Instance.Profile.EventScore.ToString("#,##0");
		
		if(_eventWorldLvlFriendBoadr.Length >= 1)
		{
			int startId = page*eventWorldPerPage;
			int endId = startId+eventWorldPerPage;
			
			if(page>0)
			{
				prevWorld.transform.localScale = Vector3.one;
			}
			else
			{
				prevWorld.transform.localScale = Vector3.zero;
			}
			
			if(page<totalEventWorldLvlPage-1)
			{
				nextWorld.transform.localScale = Vector3.one;
			}
			else
			{
				nextWorld.transform.localScale = Vector3.zero;
			}
			
			foreach (Transform t in WorldGridPanel.transform)
			{
				Destroy(t.gameObject);
			}						
			
	        int currentPlace = 101;
	        var currentEntry = _eventWorldLvlFriendBoadr.FirstOrDefault(p => p.id == ProfileManager.Instance.Profile.Id);
	        if (currentEntry != null)
	        {
	            currentPlace = currentEntry.position;
	        }
			//вывод строк с игроками
			for(int i=startId; i<endId && i<_eventWorldLvlFriendBoadr.Length; i++)
			{
				PlayerScorePosition info = _eventWorldLvlFriendBoadr[i];
				GameObject friends_row = (GameObject)Instantiate(FriendsRowPrefab, Vector3.zero, Quaternion.identity);
				ScoreFriendsRowController row = friends_row.GetComponentInChildren<ScoreFriendsRowController>();
				row.transform.parent = WorldGridPanel.transform;
				row.transform.localPosition = Vector3.zero;
				row.transform.localScale = Vector3.one;
				
				if (info.id == ProfileManager.Instance.Profile.Id)
				{
					row.shareSocialButtonController.iconId = "pwd";
					row.shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_WORLD_SCORE"), (info.position).ToString());
				}
				
				row.InitRow(info, false);
				
			}
			
			WorldPlaceLabel.text = Localization.instance.Get("#YOUR_PLACE") + " [feff83]" + currentPlace;
			RepositionDelay = 3;
			WorldGridPanel.gameObject.SetActive(false);//чтобы перестроился
		}
	}	
	
	/// <summary>
	/// Toggles the world tab between the overall and event boards and redraws the page that the
	/// chosen board was on.
	/// </summary>
	private void leaderBoardModeSwitcher_Click(object sender, EventArgs e)
	{
		isShowEventLeaderBoard = !isShowEventLeaderBoard;
		if (isShowEventLeaderBoard) {			
			ShowEventLeaderBoardPage(currentEventWorldLvlPage);
		} else {
			ShowWorldPage(currentWorldPage);
		}
	}
	
	private string _storedLevelKey;
	public void LeaderboardPlayButtonClick(string levelKey)
	{
		// The level key is kept until the panel change to level select finishes.
		_storedLevelKey = levelKey;
		uiPanelController.Manager.StartSetCurrentPanel("LevelSelectPanel", "PlayMenuPanel");
		uiPanelController.Manager.StopChanging += OnStopChange;
	}
	
	private void OnStopChange(object o, EventArgs args)
	{
		// Unsubscribes first so the handler runs once per click, then opens the stored level's
		// window on the panel that is now current.
		uiPanelController.Manager.StopChanging -= OnStopChange;
		
		var levelSelectPanel = uiPanelController.Manager.CurrentPanel.GetComponent<LevelSelectPanelController>();
		if (levelSelectPanel != null && !string.IsNullOrEmpty(_storedLevelKey)) levelSelectPanel.map.OpenLevelWindow(_storedLevelKey);
	}
}
