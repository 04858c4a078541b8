/*
 * Drives the in-session HUD by reacting to GameManager state and play-state events, switching
 * UIPanelManager panels by index and ending sessions through ProfileManager. On Reset, Exit, Win
 * and Lose it turns the current session state into a SessionAction, clears that state and passes
 * the action to ProfileManager. Win, and Lose in some modes, then wait for the transaction's Done
 * callback to choose a reward panel. It also places the tower upgrade menu over a selected tower
 * by mapping the tower's position from the game camera to the UI camera. It parks that menu off
 * screen when the selection ends, the resolution changes or the game is over, and OnDestroy
 * removes the subscriptions made in Awake.
 */
using System;
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;

public class SessionHUDController : Mediator {

	/// <summary>
	/// Panels are switched by index: 0 on Ready and Reset, 1 on Start and NewStage, 2 for the
	/// end-game panel, 5 for the loot mini game, and 6 when a session ends with no reward to show.
	/// </summary>
	protected UIPanelManager _panelManager;

	/// <summary>
	/// An open tower menu is marked by a non-null alteringTower; every close path clears it and
	/// moves the panel off screen.
	/// </summary>
	private SessionTowerMenuUIPanelController _towerMenu;
	private String _keyReward;

	/// <summary>
	/// Handed to EndGamePanelController with the session reward when the end-game panel opens.
	/// </summary>
	private Boolean RecordingVideo = false;

	/// <summary>
	/// Resolved on first use from the selected tower's layer, then kept for later placements.
	/// </summary>
	private Camera _gameCamera;
	private Camera _uiCamera;

	private Boolean _isHUDVisible = true;

	#region Unity Event Functions

	public override void Awake() {
		base.Awake();

        _panelManager = this.GetComponent <UIPanelManager>();
		GameManager.Instance.onStateChanged += GameStateHasChanged;
		GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;

		if (ScreenResolutionManager.Instance != null)
		{
			ScreenResolutionManager.Instance.ChangedResolution += Handle_resolutionManagerChangedResolution;
		}

		// The panel must exist under info.transform with the name "TowerUpgradePanel", because the
		// result is used without a null check.
		_towerMenu = SearchForGameObject(info.transform, "TowerUpgradePanel").GetComponent <SessionTowerMenuUIPanelController>();

		_uiCamera = IngameCameraInfo.GetCurrent();
	}

	public override  void Update() {
		base.Update();

		// The H key toggles the HUD only on the StandaloneDebug platform.
		if (Platforms.platform == Platform.StandaloneDebug) {
			if (Input.GetKeyDown(KeyCode.H)) {
				this.ShowHUD(!_isHUDVisible);
			}
		}
	}

	#endregion

	/// <summary>
	/// The menu's position was computed for the old screen size, so it is closed: the tower's range
	/// is hidden and the panel moves to twice the screen height, above the visible area.
	/// </summary>
	private void Handle_resolutionManagerChangedResolution(object sender, EventArgs e)
	{
		if (null != _towerMenu && null != _towerMenu.alteringTower)
		{
			_towerMenu.alteringTower.ShowArea(false);
			_towerMenu.alteringTower = null;
			_towerMenu.info.transform.position = new Vector3(0.0f, Screen.height * 2.0f, _towerMenu.startPosition.z);
		}
	}

	#region Session State

	/// <summary>
	/// Each state is tested by its own if, so GameOver runs both the audio block and the later
	/// tower-menu block.
	/// </summary>
	private void GameStateHasChanged(GameStates state, EventArgs e) {
		if (state == GameStates.Ready) {
			if (_panelManager != null) {
				_panelManager.StartSetCurrentPanel(0);
			}

			this.RecordingVideo = false;
			this.RecordingVideo &= LevelManager.Instance.CurrentMode == GameModes.Hard || LevelManager.Instance.CurrentMode == GameModes.Normal;
		}

		if (state == GameStates.Reset) {

			// The session state is cleared right after the action is built, so a Reset following a
			// Win or Lose finds null and does not report the session twice.
			if (GameManager.Instance.SessionState != null) {
				SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
				GameManager.Instance.SessionState = null;

				ProfileManager.Instance.SessionOver (action);
			}

			if (_panelManager != null) {
				_panelManager.StartSetCurrentPanel(0);	
			}
		}

		if (state == GameStates.Start) {
			if (_panelManager != null) {
				_panelManager.StartSetCurrentPanel(1);
			}
		}
		
		if (state == GameStates.Exit) {
			ShowHUD(false);

			if (GameManager.Instance.SessionState != null) {
				SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
				GameManager.Instance.SessionState = null;

				ProfileManager.Instance.SessionOver (action);
			}

			if (ScreenResolutionManager.Instance != null)
			{
				ScreenResolutionManager.Instance.ChangedResolution -= Handle_resolutionManagerChangedResolution;
			}
		}
		
		if (state == GameStates.GameOver) {
			AudioManager.Instance.EndAudio(true, true, false, false);
		}

		if (state == GameStates.NewStage) {
			if (_panelManager != null) {
				_panelManager.StartSetCurrentPanel (1);
			}
		}
		else if (state == GameStates.StageOver)
		{
			// The transaction's Done opens the loot panel through SurvivalStageOver_Done.
			ProfileManager.Instance.SurvivalStageOver(LevelManager.Instance.CurrentLevel, WavesManager.Instance.CurrentSurvivalStage).Done += this.SurvivalStageOver_Done;
		}
		else if (state == GameStates.Win) {
			LevelManager.Instance.WithWinInCurrentSession = true;

			SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
			
			GameManager.Instance.SessionState = null;
			ProfileManager.Instance.SessionOver(action).Done += SessionWinTransaction_Done;
		}
		else if (state == GameStates.Lose) {
			SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
			
			GameManager.Instance.SessionState = null;
			// Survival, Event and Arena modes wait for the transaction to pick a reward panel,
			// while other modes show panel 6 at once without waiting.
			ITransaction sessionLoseTransaction = ProfileManager.Instance.SessionOver(action);
			if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode)
				|| LevelManager.Instance.CurrentMode == GameModes.Event
				|| LevelManager.Instance.CurrentMode == GameModes.Arena) {
				sessionLoseTransaction.Done += SessionWinTransaction_Done;
			} else {
				this._panelManager.StartSetCurrentPanel(6);
			}
		}

		if (state == GameStates.GameOver)
		{
			if (null != this._towerMenu && null != this._towerMenu.alteringTower)
			{
				this._towerMenu.alteringTower.ShowArea(false);
				this._towerMenu.alteringTower = null;
				this._towerMenu.info.transform.position = new Vector3(0.0f, Screen.height * 2.0f, this._towerMenu.startPosition.z);
			}
		}
	}

	/// <summary>
	/// The loot mini game receives a new SessionReward rather than the transaction's result, and an
	/// error leaves the panels unchanged.
	/// </summary>
	private void SurvivalStageOver_Done(ITransaction sender)
	{
		if (sender.Error != null)
			return ;

		SessionReward reward = new SessionReward();

		this._panelManager.panels[5].GetComponent<LootMiniGameManager>().SessionReward = reward;
		this._panelManager.StartSetCurrentPanel(5);
	}

	private void SessionWinTransaction_Done(ITransaction sender) {
		// Unsubscribing first means this handler runs at most once per transaction, even if Done
		// is raised again.
		sender.Done -= this.SessionWinTransaction_Done;

		if (sender.Error == null)
		{
			SessionReward reward = (sender.GetResult() as SessionActionResult).Return;

			if(reward == null)
				this._panelManager.StartSetCurrentPanel(6);
			else
			{
				if (GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode))
				{
					this._panelManager.panels[5].GetComponent<LootMiniGameManager>().SessionReward = reward;
					
					// If the loot panel is already current, it is refreshed to show the new reward
					// instead of being switched to again.
					if (this._panelManager.CurrentPanelIndex == 5)
						this._panelManager.RefreshCurrentPanel();
					else
						this._panelManager.StartSetCurrentPanel(5);
				}
				else 
				{
					EndGamePanelController panel = this._panelManager.panels[2].GetComponent<EndGamePanelController>();
					
					panel.SessionReward = reward;
					panel.RecordedVideo = this.RecordingVideo;
					this._panelManager.StartSetCurrentPanel(2);
				}
			}
		}
	}
	#endregion

	#region Play State

	/// <summary>
	/// AlterTower with a tower as the selected entity opens the menu over that tower; any other
	/// selection hides the menu at twice the screen width.
	/// </summary>
	private void GamePlayStateHasChanged (GamePlayStates playState, EventArgs e) {
		if (playState == GamePlayStates.AlterTower)
		{
				if (null != _towerMenu)
				{
						if (e is EntitySelectedEventArgs &&
						    ((EntitySelectedEventArgs)e).selectedEntity is BaseTowerEntity)
						{
								_towerMenu.alteringTower = ((EntitySelectedEventArgs)e).selectedEntity as BaseTowerEntity;

								// alteringTower has to be set before this call, because
								// PlaceTowerMenu reads its position.
								PlaceTowerMenu();
								
								_towerMenu.InitPanel ();
						}
						else
						{
								_towerMenu.alteringTower = null;
								
								_towerMenu.info.transform.position = new Vector3(Screen.width * 2.0f, 0.0f, 0.0f);
						}
				}
		}
		else if (playState == GamePlayStates.None || playState == GamePlayStates.BuildingTower || playState == GamePlayStates.ApplyingEnchant || playState == GamePlayStates.ApplyingMagic)
		{
				if (null != _towerMenu && null != _towerMenu.alteringTower)
				{
						_towerMenu.alteringTower.ShowArea(false);
						_towerMenu.alteringTower = null;
						
						_towerMenu.info.transform.position = new Vector3(0.0f, Screen.height * 2.0f, _towerMenu.startPosition.z);
				}
		}
		else if (playState == GamePlayStates.TalkNotification)
		{
				if (null != _towerMenu && null != _towerMenu.alteringTower)
				{
						_towerMenu.alteringTower.ShowArea(false);
						_towerMenu.alteringTower = null;
						
						_towerMenu.info.transform.position = new Vector3(0.0f, Screen.height * 2.0f, _towerMenu.startPosition.z);
				}
		}
		else if (playState == GamePlayStates.CutsceneNoHUD)
		{
				ShowHUD(false);
		}
		else if (playState == GamePlayStates.CutsceneHUD)
		{
				ShowHUD(true);
		}
	}

	/// <summary>
	/// The tower's world position goes to a viewport point on the game camera, and then back to a
	/// world point on the UI camera. For example, viewport (0.5, 0.25) lands at the horizontal
	/// centre, a quarter of the way up. The menu keeps its starting z, and its local x and y are
	/// rounded, so (120.6, -33.4) becomes (121, -33, 0).
	/// </summary>
	private void PlaceTowerMenu()
	{
		if (null == _towerMenu)
			return ;
		
		if (_gameCamera == null)
			this._gameCamera = NGUITools.FindCameraForLayer(_towerMenu.alteringTower.info.gameObject.layer);

		Vector3 pos = _gameCamera.WorldToViewportPoint(_towerMenu.alteringTower.info.transform.position);

		pos =  _uiCamera.ViewportToWorldPoint(pos);

		pos.z = _towerMenu.startPosition.z;

		_towerMenu.info.transform.position = pos;

		Vector3 v = _towerMenu.info.transform.localPosition;

		_towerMenu.info.transform.localPosition = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), 0);

		AudioManager.Instance.PlayGUISound("Click_Back");
	}

	#endregion

	#region Button Handler
	
	public void StartGameButtonHandler() {
		GameManager.Instance.SetState(GameStates.Start, EventArgs.Empty);
	}

	#endregion

	/// <summary>
	/// Switches between the panels named PANEL_Empty and PANEL_InPlay. It returns early, leaving
	/// _isHUDVisible unchanged, when the target panel is already current or there is no panel
	/// manager.
	/// </summary>
	public void ShowHUD(Boolean show)
	{
		if (_panelManager == null)
			return;

		if (!show)
		{
			if (_panelManager.CurrentPanelIndex == _panelManager.GetPanelIndexByName("PANEL_Empty"))
				return;

		    _panelManager.StartSetCurrentPanel(_panelManager.GetPanelIndexByName("PANEL_Empty"));
		    _isHUDVisible = false;
		}
		else
		{
			if (_panelManager.CurrentPanelIndex == _panelManager.GetPanelIndexByName("PANEL_InPlay"))
				return;

		    _panelManager.StartSetCurrentPanel(_panelManager.GetPanelIndexByName("PANEL_InPlay"));
		    _isHUDVisible = true;
		}
	}
		
	void OnDestroy() {
		if (ScreenResolutionManager.Instance != null)
		{
			ScreenResolutionManager.Instance.ChangedResolution -= Handle_resolutionManagerChangedResolution;
		}

	  // Handlers are removed only while a GameManager still exists during teardown.
	  if (GameManager.Exists)
		{
      GameManager.Instance.onStateChanged -= GameStateHasChanged;
      GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
    }

		_panelManager = null;
	}
}
