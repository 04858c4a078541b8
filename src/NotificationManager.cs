/*
 * Turns game events into on-screen notifications, queued dialog talks, hints and cutscenes. The
 * events are wave spawns and kills, stage changes, game-state changes and play-state changes. A
 * talk is shown when its trigger matches a map dialog definition. Notification entities come from
 * a pool that is filled when the game enters Initializing, and each request is matched by its
 * prefab name through notificationType. Only one talk is active at a time: its dismiss event runs
 * StartShowNextTalk, which empties the active slot and takes the next talk from the FIFO queue,
 * while creep notifications skip the queue and stack in their own list. Update advances timer
 * dialogs during play and ends cutscenes after their duration, and GameOver, Reset or Exit clear
 * everything that is tracked.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.entities;
using com.fenbenix.td.map;
using com.fenbenix.td.utils.pool;

/// <summary>
/// Derives from GameEntity, so Awake and Update call the base versions before or after their own
/// work.
/// </summary>
public class NotificationManager : GameEntity {

	/// <summary>
	/// Stays null until PrecacheNotifications runs on the Initializing state, so notifications can
	/// only be requested after that state has fired.
	/// </summary>
	private ReusableObjectPool<NotificationEntity> _notificationsPool;
	public ReusableObjectPool<NotificationEntity> notificationsPool{
		get{ return _notificationsPool; }
	}

    /// <summary>
    /// Set at Start to the smallest Timer dialog value. If the map has dialogs but none with a
    /// Timer trigger, it stays float.MaxValue and _playTime never reaches it.
    /// </summary>
    private float _nextDialogTime = -1;
    public float NextDialogTime
    {
        get { return _nextDialogTime; }
    }

	/// <summary>
	/// Both cameras are found lazily from the layer of the first notification's owner and of the
	/// first pooled notification. They are static and OnDestroy does not reset them.
	/// </summary>
	public static Camera GameCamera;
	public static Camera UICamera;
	
	/// <summary>
	/// Holds the owner of the previous notification, or the Destination when that owner was an
	/// Affect. The next call compares its owner with this by reference to choose the ShowWithOwner
	/// flag.
	/// </summary>
	private com.fenbenix.td.affecting.IAffectable _lastOwner;
	/// <summary>
	/// Filled only by the appendText overload of NotifyWithSettingAndEntity, and deactivated by
	/// Clear.
	/// </summary>
	private List<NotificationEntity> _activeNotificationList;
	/// <summary>
	/// Holds talks waiting to be shown in arrival order. Creep notifications are never enqueued.
	/// </summary>
	private Queue<NotificationEntity> _talksQueue;
	/// <summary>
	/// A non-null value makes IsDialog true and stops ShowNextTalkCoroutine from dequeuing, unless
	/// this talk's setting is notModal.
	/// </summary>
	private NotificationEntity _activeTalk;
	/// <summary>
	/// Holds one entry per Timer dialog, so two dialogs with the same time give duplicate values.
	/// </summary>
	private List<float> _timerNotificationsQueue;
	/// <summary>
	/// Holds hints spawned for talks. An entry leaves the list when a matching game or play state
	/// deactivates it and isActive then reads false, or when Clear runs.
	/// </summary>
	private List<NotificationEntity> _activeHints;

	private DialogSL[] _dialogs;
	public DialogSL[] dialogs
	{
		get{ return _dialogs; }
	}

	/// <summary>
	/// Holds creep notifications on screen, newest last. Update dismisses the last entry on the
	/// pad's left button.
	/// </summary>
	private List<CreepNotificationEntity> _activeCreepNotifications;

	/// <summary>
	/// Only names from Constants.HUD_ELEMENT_NAMES that exist in the scene at Awake get an entry.
	/// </summary>
	public Dictionary<string, Transform> hudElements;

	/// <summary>
	/// Counts seconds only while the game state is Play, so paused time does not move timer
	/// dialogs. It is reset at Start and in Clear.
	/// </summary>
	private float _playTime;

	/// <summary>
	/// Counts how many dialogs each play-state trigger type has started. All dialogs of one type
	/// share the count, and it is emptied in Clear.
	/// </summary>
	private Dictionary<DialogTriggerTypes, int> _triggersFireCount;

	/// <summary>
	/// Taken from the "DeckPanel" object at Awake and set to null on Exit. While it is null, card
	/// blocking at Start and unblocking after talks are skipped.
	/// </summary>
	private DeckPanelController _deckController;
	public DeckPanelController DeckController{
		get{ return _deckController; }
	}
	public InfoCardController infoCardController;

	private CutsceneSL _currentCutsceneSL;
	public CutsceneSL CurrentCutsceneSL{
		get{ return _currentCutsceneSL; }
	}

	/// <summary>
	/// Update times the cutscene only while both this object and _currentCutsceneSL are set.
	/// </summary>
	private GameObject _currentCutsceneObject;
    private float _currentCutsceneTimer;
    /// <summary>
    /// Holds objects that a cutscene's destroyObject deactivated. Reset only reactivates them and
    /// does not empty the list.
    /// </summary>
    private List<GameObject> _destoyedObjectsByCutscene;

    public bool IsCutscene
    {
        get { return null != _currentCutsceneSL; }
    }

    public bool IsDialog
    {
        get { return null != _activeTalk; }
    }

	private static NotificationManager _instance;
	public static bool Exists{ get { return _instance != null; } }
	/// <summary>
	/// Falls back to finding a scene object named "NotificationManager" when Awake has not yet set
	/// the instance. Returns null if there is no such object.
	/// </summary>
	public static NotificationManager Instance
    {
		get
        {
			if(_instance == null)
            {
				GameObject go = GameObject.Find("NotificationManager");

				if(go != null)
                {
					_instance = go.GetComponent<NotificationManager>();
				}
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Sets the singleton before base.Awake, builds every collection, then subscribes to wave,
	/// stage and game events. WavesManager.Instance and GameManager.Instance must be reachable at
	/// this point.
	/// </summary>
	public override void Awake()
    {
		_instance = this;
		base.Awake();

		_triggersFireCount = new Dictionary<DialogTriggerTypes, int>();

		_talksQueue = new Queue<NotificationEntity>();

		_activeHints = new List<NotificationEntity>();
		_activeNotificationList = new List<NotificationEntity>();
		_activeCreepNotifications = new List<CreepNotificationEntity>();
		_timerNotificationsQueue = new List<float>();
        _destoyedObjectsByCutscene = new List<GameObject>();

		hudElements = new Dictionary<string, Transform>();
		foreach(string hudName in Constants.HUD_ELEMENT_NAMES)
        {
			GameObject go = GameObject.Find(hudName);

			if(go != null)
            {
				// Dictionary.Add throws if HUD_ELEMENT_NAMES holds the same name twice.
				hudElements.Add(hudName, go.transform);
			}
		}

		GameObject deckPanel = GameObject.Find("DeckPanel");
		if(null != deckPanel)
        {
			_deckController = deckPanel.GetComponent<DeckPanelController>();
		}

		WavesManager.Instance.onWaveChanged += WaveHasChanged;
		WavesManager.Instance.onWaveKilled += WaveHasKilled;
		WavesManager.Instance.onStageChanged += StageHasChanged;

		GameManager.Instance.onStateChanged += GameStateHasChanged;
		GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
	}

	/// <summary>
	/// Clears the singleton only if it still points at this object. The Exists checks stop
	/// unsubscription from touching managers that are already gone.
	/// </summary>
	void OnDestroy()
    {
		if(_instance == this)
        {
			_instance = null;
		}

		if(WavesManager.Exists)
        {
			WavesManager.Instance.onWaveChanged -= WaveHasChanged;
			WavesManager.Instance.onWaveKilled -= WaveHasKilled;
			WavesManager.Instance.onStageChanged -= StageHasChanged;
		}

		if(GameManager.Exists)
        {
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
			GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
		}
	}

    /// <summary>
    /// Shows a transient notification above owner. It takes a pooled entity for the prefab, applies
    /// the setting and shows it, passing true when owner is the same as the last owner. Unlike the
    /// appendText overload, it does not record the notification in _activeNotificationList, so
    /// Clear does not deactivate it.
    /// </summary>
    public void NotifyWithSettingAndEntity(NotificationSL setting, GameEntity owner)
    {
        if(null == GameCamera)
        {
            GameObjectInfo objInfo = owner.info;
            GameCamera = NGUITools.FindCameraForLayer(objInfo.gameObject.layer);
        }

        if(setting != null && null != owner && setting.IsValid)
        {
            // The predicate reuses a free entity of the same type. The prefab name is also the
            // argument handed to the pool's creator, which builds a new entity with
            // CreateNotification when no free one matches.
            NotificationEntity notification =  notificationsPool.GetFreeObject(n => n.notificationType == setting.prefab, setting.prefab);

            if(null == UICamera)
            {
                UICamera = NGUITools.FindCameraForLayer(notification.info.gameObject.layer);
            }

			notification.InitializeWithNotificationSL(setting);
            
			notification.ShowWithOwner(owner, (_lastOwner == owner) ? true: false);

			// For an Affect, its Destination is stored instead, so a later notification on that
			// destination entity counts as the same owner.
			if(owner is Affect){
				_lastOwner = (owner as Affect).Destination;
			}else{
				_lastOwner = owner;
			}
        }
    }
    
    /// <summary>
    /// Works like the overload above, with extra text added before the setting is applied, and
    /// records the result in _activeNotificationList for Clear.
    /// </summary>
    public void NotifyWithSettingAndEntity(NotificationSL setting, GameEntity owner, string appendText)
    {
        if(null == GameCamera)
        {
            GameObjectInfo objInfo = owner.info;
            GameCamera = NGUITools.FindCameraForLayer(objInfo.gameObject.layer);
        }
        
        if(setting != null && null != owner && setting.IsValid)
        {
            NotificationEntity notification = notificationsPool.GetFreeObject(n => n.notificationType == setting.prefab, setting.prefab);

            if(null == UICamera)
            {
                UICamera = NGUITools.FindCameraForLayer(notification.info.gameObject.layer);
            }
			notification.AppendText(appendText);
			notification.InitializeWithNotificationSL(setting);
            
			notification.ShowWithOwner(owner, (_lastOwner != owner) ? false: true);
            
			if(owner is Affect)
			{
				_lastOwner = (owner as Affect).Destination;
			}else
			{
				_lastOwner = owner;
			}
            
			_activeNotificationList.Add(notification);

        }
    }

	/// <summary>
	/// Routes a talk setting into the pipeline. Modal and non-modal talks go into the queue, and
	/// creep notifications are shown at once and stacked. setting must not be null, because its
	/// prefab is read even when the TalkSL checks are skipped.
	/// </summary>
	public void AddTalkWithSetting(NotificationSL setting, DialogSL parentDialog)
	{
		if(setting is TalkSL && null != parentDialog)
		{
			TalkSL talk = setting as TalkSL;

			// Only talks tied to a map dialog are filtered. In hard mode, or once the level has
			// been won, only story talks play. Talks built here with a null parent dialog always
			// pass.
			if((GameModesExpansions.IsHard(LevelManager.Instance.CurrentMode) || (0 < LevelManager.Instance.CurrentLevel.Wins)) && !talk.story)
			{
				return;
			}
			// Talks flagged skipWithController are dropped while at least one pad is connected.
			if(PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0 && talk.skipWithController)
			{
				return;
			}
		}

        NotificationEntity talkNotif = _notificationsPool.GetFreeObject(n => n.notificationType == setting.prefab, setting.prefab);
		if(null != talkNotif)
		{
			talkNotif.parentDialog = parentDialog;
			if(!(talkNotif is CreepNotificationEntity))
			{
				_talksQueue.Enqueue(talkNotif);
			}

            if(null == talkNotif) return;

            talkNotif.InitializeWithNotificationSL(setting);
			if(!(talkNotif is CreepNotificationEntity))
			{
            	// The coroutine shows this talk only if no modal talk is active; otherwise the
            	// talk waits in the queue.
            	StartCoroutine(ShowNextTalkCoroutine());
			}else
			{
				// Existing creep notifications shift down before the new one is appended, so the
				// newest ends up last in the list.
				foreach(var anotherCreepNotif in _activeCreepNotifications)
				{
					anotherCreepNotif.ShiftDown();
				}

				_activeCreepNotifications.Add((CreepNotificationEntity)talkNotif);
				// Dismissing a creep notification runs StartShowNextTalk, which opens its info
				// card and removes it from the list.
				talkNotif.onNotificationDismiss += StartShowNextTalk;
				// When Show returns false, the notification is dismissed at once, which runs the
				// handler just attached.
				if(!talkNotif.Show())
				{
					talkNotif.Dismiss();
				}
			}
		}
	}
	
	/// <summary>
	/// Prepares and shows _activeTalk. For a TalkNotificationEntity it first unblocks the talk's
	/// cards and spawns its hints. It does nothing when no talk is active.
	/// </summary>
	public void ShowNextTalk()
	{
		if(null != _activeTalk)
		{
			if(_activeTalk is TalkNotificationEntity)
			{
				//разлочка карточек/башен после диалога с игроком
				TalkSL currentTalk = (TalkSL)_activeTalk.setting;
				if(currentTalk.unblock_cards != null && currentTalk.unblock_cards.Count() > 0 && null != _deckController)
				{
					// Each card named in unblock_cards was blocked at Start. A button matches when
					// its cardItem key, as a string, equals the name, and the deck's affordable
					// cards are then recomputed against the current gold modifier value.
					foreach(SessionDeckUIPanelController sessionDeck in _deckController.DeckList)
					{
						if(sessionDeck.DeckCards.Count > 0)
						{
							foreach(string cardName in currentTalk.unblock_cards)
							{
								SessionDeckCardUIButton cardButton = sessionDeck.DeckCards.Where(button => button.cardItem != null).Where(button => button.cardItem.Key.ToString() == cardName).FirstOrDefault();
								
								if(null != cardButton)
								{
									cardButton.SetState(StateEnum.Normal);
									sessionDeck.UpdateAvailableCards(GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue, true);
								}
							}
						}
					}
				}

                if(((TalkSL)_activeTalk.setting).hints != null && ((TalkSL)_activeTalk.setting).hints.Length > 0)
				{
					NotificationEntity hintNotif = null;

					foreach(HintSL hintSL in ((TalkSL)_activeTalk.setting).hints)
					{
						// A map hint with a snapObjects tag gets one hint per tagged object whose
						// entitySL name equals snapObjectsName, each shown over that entity. The
						// continue skips the generic Show path below; a map hint without a tag
						// goes through that generic path.
						if(!string.IsNullOrEmpty(hintSL.prefab) && hintSL.type == HintTypes.Map)
						{
                            if(!string.IsNullOrEmpty(hintSL.snapObjects))
                            {
                                GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(hintSL.snapObjects);
                                foreach(GameObject go in gameObjects)
                                {
                                    GameEntity snapEntity = go.GetComponent<GameEntity>();
                                    if(null != snapEntity && snapEntity.entitySL.name == hintSL.snapObjectsName)
                                    {
										hintNotif = _notificationsPool.GetFreeObject(n => n.notificationType == hintSL.prefab, hintSL.prefab) as MapHintNotificationEntity;
										hintNotif.InitializeWithNotificationSL(hintSL);
										hintNotif.ShowWithOwner(snapEntity);
										_activeHints.Add(hintNotif);
										(_activeTalk as TalkNotificationEntity).dependentHints.Add(hintNotif);
                                    }
                                }
                                continue;
                            }
                            else
                            {
                                hintNotif = _notificationsPool.GetFreeObject(n => n.notificationType == hintSL.prefab, hintSL.prefab) as MapHintNotificationEntity;
                            }
						}
						else if(hintSL.type == HintTypes.GUI)
						{
							hintNotif = _notificationsPool.GetFreeObject(n => n.notificationType == hintSL.prefab, hintSL.prefab) as GUIHintNotificationEntity;
						}
						else if(hintSL.type == HintTypes.Camera)
						{
							// Camera hints match on the fixed type "CameraHint", which
							// PrecacheNotifications gives to its bare CameraHint objects. The
							// prefab name is only the argument for creating a new one.
							hintNotif = _notificationsPool.GetFreeObject(n => n.notificationType == "CameraHint", hintSL.prefab) as CameraHintNotificationEntity;
							
							// Switching to TalkNotification and straight back to None raises both
							// play-state changes in turn. The cutscene HUD states use the same
							// pair.
							GameManager.Instance.SetPlayState(GamePlayStates.TalkNotification, System.EventArgs.Empty, false);
							GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty, false);
						}
						
						hintNotif.InitializeWithNotificationSL(hintSL);
						
						// A hint whose Show returns false is deactivated and not tracked, so later
						// state changes never reach it.
						if(!hintNotif.Show())
						{
							hintNotif.Deactivate();
						}
						else
						{
							_activeHints.Add(hintNotif);
							(_activeTalk as TalkNotificationEntity).dependentHints.Add(hintNotif);
						}
					}
				}
			}
			
            // The talk is shown only after its cards and hints are set up.
            _activeTalk.Show();
        }
	}

    public override void Update()
    {
        base.Update();

        if(GameManager.Instance.currentGameState == GameStates.Play)
        {
            // Dismisses the newest creep notification, which is the last entry in the list, on the
            // pad's left button.
            if(PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0 && PadControllerManager.Instance.isPressed(ControllerButtons.LEFT) && _activeCreepNotifications != null && _activeCreepNotifications.Count > 0)
            {
                _activeCreepNotifications[_activeCreepNotifications.Count - 1].Dismiss();
            }

            // Play time grows only in the Play state, so a pause delays every timer dialog.
            _playTime += Time.deltaTime;
			
			// A value of -1 means no timer dialog is pending. Each time one fires, that value is
			// removed and the next is taken from the list.
			if(_nextDialogTime >= 0 && _playTime >= _nextDialogTime)
			{
				// Every entry with this value goes, since DialogTimeDidHappen shows all the dialogs
				// with that time at once.
				_timerNotificationsQueue.RemoveAll(time => time == _nextDialogTime);
				
				DialogTimeDidHappen(_nextDialogTime);
				
				// The next time is the smallest left, whatever the dialog order. Example: timers
				// [30, 10, 20] fire at 10, 20, then 30.
				_nextDialogTime = _timerNotificationsQueue.Count > 0 ? _timerNotificationsQueue.Min() : -1;
			}
        }


        // A cutscene ends on the first frame when the timer, reset to zero in
        // AddCutsceneWithDialog, reaches its duration. For example, a duration of 5 ends it once
        // the frame times add up to at least 5 seconds.
        if(null != _currentCutsceneObject && null != _currentCutsceneSL)
        {
            _currentCutsceneTimer += Time.deltaTime;

            if(_currentCutsceneTimer >= _currentCutsceneSL.duration)
            {
                if(_currentCutsceneSL.hideHUD)
                {
                    GameManager.Instance.SetPlayState(GamePlayStates.CutsceneHUD, System.EventArgs.Empty, false);
                    GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty, false);
                }

                if(!string.IsNullOrEmpty(_currentCutsceneSL.cameraAnimation) && null != CameraManager.Instance)
                {
                    CameraManager.Instance.StopCutsceneAnimation();
                }

                // Cutscenes flagged dontDestroy leave their spawned object in the scene.
                if(!_currentCutsceneSL.dontDestroy)
                {
                    Destroy(_currentCutsceneObject);
                }

                _currentCutsceneSL = null;

                // Resumes only if the game is still paused when the cutscene ends.
                if(GameManager.Instance.currentGameState == GameStates.Pause)
                {
                    GameManager.Instance.SetState(GameStates.Resume);
                }
            }
        }
    }

    /// <summary>
    /// Builds a one-off pausing dialog with an OK button from the entity's localized description.
    /// It is ignored while any talk is active, and its null parent dialog means the skip filters in
    /// AddTalkWithSetting do not apply.
    /// </summary>
    public void ShowEntityDescription(GameEntitySL entityToDescribe)
    {
        if(null != entityToDescribe && null == _activeTalk)
        {
            TalkSL talk = new TalkSL();
            talk.prefab = "dialogNotificationWithOkButton";
            talk.text = Localization.instance.Get(entityToDescribe.descriptionLocKey);
            talk.locKey = entityToDescribe.descriptionLocKey;
            talk.characterIcon = "Dialog_icons_info";
            talk.pauseGameOnAppear = true;
			
            AddTalkWithSetting(talk, null);
        }
    }

    /// <summary>
    /// Opens the enemy info card and pauses the game with TalkNotification arguments, unless it is
    /// already paused. The pause still happens when no infoCardController is assigned.
    /// </summary>
    public void ShowEnemyDescription(GameEntitySL entityToDescribe)
    {
        if(null != entityToDescribe)
        {
			if(null != infoCardController)
			{
				infoCardController.ShowCreep(entityToDescribe.name, InfoCardController.InfoCardModes.InfoMode);
			}
			if(GameManager.Instance.currentGameState != GameStates.Pause)
			{
				GameManager.Instance.SetState(GameStates.Pause, new GamePlayStateEventArgs(GamePlayStates.TalkNotification));
			}
        }
    }
	#region Callbacks

	/// <summary>
	/// Runs as the dismiss handler. For a normal talk it frees the active slot and starts the next
	/// one. For a creep notification it shifts the dismissed entry and every older one up, shows
	/// the creep's info card and removes the entry. Example: with [A, B, C] and B dismissed, B and
	/// A shift up and C stays. Each sender is unsubscribed afterward.
	/// </summary>
	private void StartShowNextTalk(object sender, System.EventArgs e)
	{
		if(!(sender is CreepNotificationEntity))
		{
			_activeTalk = null;
			StartCoroutine(ShowNextTalkCoroutine());
		}else
		{
			CreepNotificationEntity creepNotif = (CreepNotificationEntity)sender;
			if(_activeCreepNotifications.Count > 1)
			{
				for(int i = _activeCreepNotifications.IndexOf(creepNotif); i > -1; i--)
				{
					_activeCreepNotifications[i].ShiftUp();
				}
			}
			ShowCreepDescriptionTalk(creepNotif);
			_activeCreepNotifications.Remove(creepNotif);
		}

		((NotificationEntity)sender).onNotificationDismiss -= StartShowNextTalk;
	}

	/// <summary>
	/// Everything before the yield runs synchronously inside StartCoroutine. A non-modal active
	/// talk is not dismissed here: it is only released from the active slot and unsubscribed, and
	/// the call dequeues the next talk.
	/// </summary>
	private IEnumerator ShowNextTalkCoroutine()
    {
		if(_activeTalk == null)
		{
			if(_talksQueue.Count > 0)
			{
				_activeTalk = _talksQueue.Dequeue();
				_activeTalk.onNotificationDismiss += StartShowNextTalk;
			}
			
			ShowNextTalk();
        }else if(_activeTalk.setting.notModal)
	    {
			StartShowNextTalk(_activeTalk, System.EventArgs.Empty);
		}
        yield return null;
	}

	private void GameStateHasChanged(GameStates gameState, System.EventArgs e)
    {
		if(gameState == GameStates.Initializing)
        {
			// The pool is built here, so every later notification request depends on this state
			// having fired.
			PrecacheNotifications(50); //50 - стандартных нотификаций + по несколько нотификаций других типов
		}

		// Loads the map's dialogs, collects every Timer value and blocks the cards of each talk
		// that will actually play. For example, timers 20 and 10 set the next dialog time to 10.
		if(gameState == GameStates.Start)
        {
			_dialogs = MapManager.Instance.map.dialogs;
            float minTimerDialogValue = float.MaxValue;

            if(_dialogs != null)
			{
                foreach(DialogSL dialog in _dialogs)
                {
                    if(dialog.trigger.type == DialogTriggerTypes.Timer)
                    {
                        if((float)dialog.trigger.value < minTimerDialogValue)
                        {
                            minTimerDialogValue = (float)dialog.trigger.value;
                        }

                        _timerNotificationsQueue.Add((float)dialog.trigger.value);
                    }
    
                    if(dialog.talks != null)
                    {
                        foreach(TalkSL talk in dialog.talks)
                        {
							// Uses the same skip rule as AddTalkWithSetting, so cards named by
							// talks that will never play stay unblocked.
							if((GameModesExpansions.IsHard(LevelManager.Instance.CurrentMode) || (0 < LevelManager.Instance.CurrentLevel.Wins)) && !talk.story)
							{
								continue;
							}

							if(talk.unblock_cards != null && talk.unblock_cards.Count() > 0 && null != _deckController)
							{
								foreach(SessionDeckUIPanelController sessionDeck in _deckController.DeckList)
								{
									if(sessionDeck.DeckCards.Count > 0)
									{
										foreach(string cardName in talk.unblock_cards)
										{
											SessionDeckCardUIButton cardButton = sessionDeck.DeckCards.Where(button => button.cardItem != null).Where(button => button.cardItem.Key.ToString() == cardName).FirstOrDefault();
											
											if(null != cardButton)
											{
												cardButton.SetState(StateEnum.Blocked);
											}
										}
									}
								}
							}
                        }
                    }
                }
                _nextDialogTime = minTimerDialogValue;
            }
			_playTime = 0;
		}

		// Exit also drops the deck controller, because Awake is the only place it is looked up
		// again.
		if(gameState == GameStates.GameOver || gameState == GameStates.Reset || gameState == GameStates.Exit)
        {
			Clear();
		}
		if(gameState == GameStates.Exit)
        {
			_deckController = null;
		}
		
		// Hints whose setting names this game state are deactivated. The i-- keeps the index on
		// the element that slid into the removed slot.
		if(_activeHints != null && _activeHints.Count > 0)
		{
			for(int i = 0; i < _activeHints.Count; i++)
			{
				if(_activeHints[i].setting.dismissOnGameState == gameState)
				{
					_activeHints[i].Deactivate();
					
					if(!_activeHints[i].isActive)
					{
						_activeHints.Remove(_activeHints[i]);
						i--;
					}
				}
			}
		}

		// The handler is removed before Dismiss, so this dismissal does not move the queue on, and
		// queued talks stay waiting. The None state never dismisses a talk.
		if(null != _activeTalk && _activeTalk.setting.dismissOnGameState == gameState && gameState != GameStates.None)
		{
			_activeTalk.onNotificationDismiss -= StartShowNextTalk;
			_activeTalk.Dismiss();
			_activeTalk = null;
		}

        if(gameState == GameStates.Reset)
        {
            // Reset runs Clear first, then also removes any cutscene object.
            if(null != _currentCutsceneObject)
            {
                Destroy(_currentCutsceneObject);
            }

            // A running cutscene is ended as Update ends it: the HUD comes back and the camera
            // animation stops.
            if(null != _currentCutsceneSL)
            {
                if(_currentCutsceneSL.hideHUD)
                {
                    GameManager.Instance.SetPlayState(GamePlayStates.CutsceneHUD, System.EventArgs.Empty, false);
                    GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty, false);
                }

                if(!string.IsNullOrEmpty(_currentCutsceneSL.cameraAnimation) && null != CameraManager.Instance)
                {
                    CameraManager.Instance.StopCutsceneAnimation();
                }

                _currentCutsceneSL = null;
            }

            // Objects that cutscenes hid are turned back on, but the list keeps its entries.
            if(_destoyedObjectsByCutscene != null && _destoyedObjectsByCutscene.Count > 0)
            {
                foreach(GameObject go in _destoyedObjectsByCutscene)
                {
                    go.SetActive(true);
                }
            }
        }
	}

	/// <summary>
	/// Deactivates every tracked hint, queued talk, active talk, creep notification and appendText
	/// notification. It unsubscribes the queued and creep handlers, empties every list, queue and
	/// count, and turns the timer off. _dialogs and cutscene state are left as they are.
	/// </summary>
	private void Clear()
    {
		for(int i = 0; i < _activeHints.Count; i++)
		{
			_activeHints[i].Deactivate();
		}

		foreach(NotificationEntity talk in _talksQueue)
		{
			talk.onNotificationDismiss -= StartShowNextTalk;
			talk.Deactivate();
		}

		if(null != _activeTalk)
		{
			_activeTalk.Deactivate();
			_activeTalk = null;
		}

		foreach(NotificationEntity creepNotif in _activeCreepNotifications)
		{
			creepNotif.onNotificationDismiss -= StartShowNextTalk;
			creepNotif.Deactivate();
		}

		foreach(var note in _activeNotificationList)
		{
			note.Deactivate();
		}

		_activeHints.Clear();
		_talksQueue.Clear();
		_activeNotificationList.Clear();
		_timerNotificationsQueue.Clear();
		_activeCreepNotifications.Clear();
		_triggersFireCount.Clear();

		_playTime = 0;
		_nextDialogTime = -1;
	}

	/// <summary>
	/// Hints are removed as in GameStateHasChanged, but the active talk is dismissed with its
	/// handler still attached, so the queue moves on. After that, only the six tower and magic play
	/// states continue to trigger dialogs.
	/// </summary>
	private void GamePlayStateHasChanged(GamePlayStates playState, System.EventArgs e)
    {
		if(_activeHints != null && _activeHints.Count > 0)
		{
			for(int i = 0; i < _activeHints.Count; i++)
			{
				if(_activeHints[i].setting.dismissOnPlayState == playState)
				{
					_activeHints[i].Deactivate();
					
					if(!_activeHints[i].isActive)
					{
						_activeHints.Remove(_activeHints[i]);
						i--;
					}
				}
			}
		}

		if(null != _activeTalk && _activeTalk.setting.dismissOnPlayState == playState && playState != GamePlayStates.None)
		{
			_activeTalk.Dismiss();
		}

		// The empty cases only let these six states through. Every other play state returns.
		switch(playState)
        {
			case GamePlayStates.BuiltTower:
				
				break;
				
			case GamePlayStates.AlterTower:
				
				break;
			
			case GamePlayStates.SellTower:
				
				break;
			
			case GamePlayStates.ApplyMagic:
				
				break;
				
			case GamePlayStates.ApplyEnchant:
				
				break;
				
			case GamePlayStates.UpgradeTower:
				
				break;
            default:
                return;
		}

        DialogTriggerTypes trigger = DialogTriggerTypes.MAX;
        if(playState == GamePlayStates.SellTower)
        {
            trigger = DialogTriggerTypes.Tower_sell;
        }
        else if(playState == GamePlayStates.ApplyMagic)
        {
            trigger = DialogTriggerTypes.Apply_magic;
        }
        else if(playState == GamePlayStates.ApplyEnchant)
        {
            trigger = DialogTriggerTypes.Apply_enchant;
        }
        else if(playState == GamePlayStates.UpgradeTower)
        {
            trigger = DialogTriggerTypes.Tower_upgrade;
        }
        else if(playState == GamePlayStates.AlterTower)
        {
            trigger = DialogTriggerTypes.Tower_alter;
        }
        else if(playState == GamePlayStates.BuiltTower)
        {
            trigger = DialogTriggerTypes.Tower_built;
        }

		if(null != _dialogs && _dialogs.Length > 0)
		{
			IEnumerable<DialogSL> triggerdDialogs = null;

            // Tower_alter compares valueString with the tower type of the selected entity, and
            // Tower_built compares it with the selected type. Both casts need e to be an
            // EntitySelectedEventArgs, or they throw InvalidCastException.
            if(trigger == DialogTriggerTypes.Tower_alter)
            {
                triggerdDialogs = _dialogs.Where(dialog => dialog.trigger.type == trigger)
                                          .Where(dialog => dialog.trigger.valueString == (((EntitySelectedEventArgs)(e)).selectedEntity as BaseTowerEntity).towerType.ToString());
            }
            else if(trigger == DialogTriggerTypes.Tower_built)
            {
                triggerdDialogs = _dialogs.Where(dialog => dialog.trigger.type == trigger)
                                          .Where(dialog => dialog.trigger.valueString == ((EntitySelectedEventArgs)(e)).selectedType.ToString());
            }
            else
            {
                triggerdDialogs = _dialogs.Where(dialog => dialog.trigger.type == trigger);
            }

			if(null != triggerdDialogs)
            {
				foreach(DialogSL dialog in triggerdDialogs)
				{
                    // trigger.value is compared with the shared fire count of its trigger type.
                    // Example: with value 1, the first event fires (count becomes 1), the second
                    // fires (1 < 1 is false, count becomes 2), and the third stops because 1 < 2.
                    // The break also skips every later matching dialog in that event.
                    if(_triggersFireCount.ContainsKey(trigger) && dialog.trigger != null && dialog.trigger.value < _triggersFireCount[trigger])
                    {
                        break;
                    }

                    // The cutscene starts before the dialog's talks are queued.
                    AddCutsceneWithDialog(dialog);
					foreach(TalkSL talk in dialog.talks)
					{
                        AddTalkWithSetting(talk, dialog);
					}

					if(!_triggersFireCount.ContainsKey(trigger))
					{
						_triggersFireCount.Add(trigger, 1);
					}else
					{
						_triggersFireCount[trigger]++;
					}
				}				
			}
		}
	}

    /// <summary>
    /// Starts every Timer dialog whose value equals dialogTime. The values compared come from the
    /// same trigger values stored at Start, so exact float equality matches.
    /// </summary>
    private void DialogTimeDidHappen(float dialogTime)
    {
        if(null != _dialogs && _dialogs.Length > 0)
        {
            var triggerdDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Timer);

            foreach(DialogSL dialog in triggerdDialogs)
            {
                if((float)dialog.trigger.value == dialogTime)
                {
                    AddCutsceneWithDialog(dialog);

                    foreach(TalkSL talk in dialog.talks)
                    {
                        if(talk.prefab == "SessionHintsPanel" && PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
                        {
                            // This rewrites the prefab on the shared TalkSL inside _dialogs, so
                            // the change outlasts this call.
                            talk.prefab = "SessionHintsPanelShield";
                        }

                        AddTalkWithSetting(talk, dialog);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Anchors the creep info card at the notification's circle transform. It sets the play state
    /// to None before pausing with TalkNotification arguments.
    /// </summary>
    private void ShowCreepDescriptionTalk(CreepNotificationEntity creepNotification)
    {
		if(null != infoCardController)
		{
			infoCardController.ShowCreep(creepNotification.setting.entityType, InfoCardController.InfoCardModes.InfoMode, creepNotification.CircleTransform);
		}
		if(GameManager.Instance.currentGameState != GameStates.Pause)
		{
			GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty, false);
			GameManager.Instance.SetState(GameStates.Pause, new GamePlayStateEventArgs(GamePlayStates.TalkNotification));
		}
    }
    #endregion

    #region WavesChangedCallbac
    /// <summary>
    /// Wave numbers are 1-based, and -1 means there is no current wave. The first matching banner
    /// wins, in this order: survival first wave of stage, survival last wave of stage, first wave,
    /// final wave, boss first wave. After that, Wave_spawned dialogs for the same number start.
    /// Example: with FirstWaveIndexInCurrentStage 4 in survival mode, wave number 5 shows the stage
    /// banner with CurrentSurvivalStage + 1.
    /// </summary>
    private void WaveHasChanged(object state, WaveChangedEventArgs e)
    {
        int currentWaveNumber = e.CurrentWave == null ? -1 : e.CurrentWave.waveIndex + 1;
        string s = string.Empty;
        if(GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) && WavesManager.Instance.FirstWaveIndexInCurrentStage + 1 == currentWaveNumber)
        {
            TalkSL talk = new TalkSL();
            talk.prefab = "textNotification";
            s = Localization.instance.Get("#NOTIFY_FIRST_WAVE_IN_STAGE");
            talk.text = string.Format(s, (WavesManager.Instance.CurrentSurvivalStage + 1));
            talk.locKey = string.Format(s, (WavesManager.Instance.CurrentSurvivalStage + 1));
            talk.showTimer = 3.0f;
            talk.notModal = true;

            AddTalkWithSetting(talk, null);
        }
        else if(GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) && WavesManager.Instance.LastWaveIndexInCurrentStage + 1 == currentWaveNumber)
        {
            TalkSL talk2 = new TalkSL();
            talk2.prefab = "textNotification";
            s = Localization.instance.Get("#NOTIFY_FINAL_WAVE_IN_STAGE");
            talk2.text = string.Format(s, (WavesManager.Instance.CurrentSurvivalStage + 1));
            talk2.locKey = string.Format(s, (WavesManager.Instance.CurrentSurvivalStage + 1));
            talk2.showTimer = 3.0f;
            talk2.notModal = true;

            AddTalkWithSetting(talk2, null);
        }
        else if(currentWaveNumber == 1 && !LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel)
        {
            TalkSL talk = new TalkSL();
            talk.prefab = "textNotification";
            talk.text = Localization.instance.Get("#NOTIFY_FIRST_WAVE");
            talk.locKey = "#NOTIFY_FIRST_WAVE";
            talk.showTimer = 3.0f;
            talk.notModal = true;
            
            AddTalkWithSetting(talk, null);
        }
        else if(currentWaveNumber == e.WaveStates.Count() && !LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel)
        {
            TalkSL talk = new TalkSL();
            talk.prefab = "textNotification";
            talk.text = Localization.instance.Get("#NOTIFY_FINAL_WAVE");
            talk.locKey = "#NOTIFY_FINAL_WAVE";
            talk.notModal = true;
            talk.showTimer = 3.0f;
            
            AddTalkWithSetting(talk, null);
        }
        else if(currentWaveNumber == 1 && LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel)
        {
            TalkSL talk = new TalkSL();
            talk.prefab = "textNotification";
            talk.text = Localization.instance.Get("#NOTIFY_BOSS_INCOMING");
            talk.locKey = "#NOTIFY_BOSS_INCOMING";
            talk.showTimer = 3.0f;
            AddTalkWithSetting(talk, null);
        }

		if(null != _dialogs && _dialogs.Length > 0)
		{
			var triggerdDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Wave_spawned);

			foreach(DialogSL dialog in triggerdDialogs)
			{
				if((int)dialog.trigger.value == (e.CurrentWave == null ? -1 : e.CurrentWave.waveIndex + 1))
				{
					AddCutsceneWithDialog(dialog);
					foreach(TalkSL talk in dialog.talks)
					{
						AddTalkWithSetting(talk, dialog);
					}
				}
			}
		}
	}

    /// <summary>
    /// Starts Wave_killed dialogs whose value equals the killed wave's 1-based number.
    /// </summary>
    private void WaveHasKilled(object state, WaveChangedEventArgs e)
    {
		if(null != _dialogs && _dialogs.Length > 0)
		{
			var triggerdDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Wave_killed);
			
			foreach(DialogSL dialog in triggerdDialogs)
			{
				if((int)dialog.trigger.value == (e.CurrentWave == null ? -1 : e.CurrentWave.waveIndex + 1))
				{
					AddCutsceneWithDialog(dialog);
					foreach(TalkSL talk in dialog.talks)
					{
						AddTalkWithSetting(talk, dialog);
					}
				}
			}
		}
	}

    /// <summary>
    /// Starts Stage_spawned dialogs whose value equals the new stage's 1-based number, or -1 when
    /// there is no current stage.
    /// </summary>
    void StageHasChanged(object state, StageChangedEventArgs e)
    {
        if(null != _dialogs && _dialogs.Length > 0)
        {
            var triggerdDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Stage_spawned);

            foreach(DialogSL dialog in triggerdDialogs)
            {
                if((int)dialog.trigger.value == (e.CurrentStage == null ? -1 : e.CurrentStage.stageIndex + 1))
                {
					AddCutsceneWithDialog(dialog);
                    foreach(TalkSL talk in dialog.talks)
                    {
                        AddTalkWithSetting(talk, dialog);
                    }
                }
            }
        }
    }
    #endregion

    #region Private

	/// <summary>
	/// Pre-builds cacheSize + 1 standard notifications (51 for 50) and two of each other type. The
	/// two camera hints are plain GameObjects with the component added, since no prefab is loaded
	/// for them. Pool matching compares notificationType with ==, so spelling and case here must
	/// equal the prefab names used in requests.
	/// </summary>
	private void PrecacheNotifications(int cacheSize)
	{
		Debug.Log("Precaching notifications...");

		LinkedList<NotificationEntity> cacheList = new LinkedList<NotificationEntity>();
		cacheSize++;

		for(int i = 0; i < cacheSize; i++)
		{
			cacheList.AddLast(CreateNotification("standardNotification", i));
		}
		for(int i = 0; i < 2; i++)
		{
			cacheList.AddLast(CreateNotification("warningNotification", i));
		}
		for(int i = 0; i < 2; i++)
		{
			cacheList.AddLast(CreateNotification("TextNotification", i));
		}
        for(int i = 0; i < 2; i++)
        {
            cacheList.AddLast(CreateNotification("Notification", i));
        }
        for(int i = 0; i < 2; i++)
        {
            cacheList.AddLast(CreateNotification("MapHintNotification", i));
        }
        for(int i = 0; i < 2; i++)
        {
            cacheList.AddLast(CreateNotification("CreepNotification", i));
        }
		for(int i = 0; i < 2; i++)
		{
			cacheList.AddLast(CreateNotification("dialogNotification", i));
		}
		for(int i = 0; i < 2; i++)
		{
			cacheList.AddLast(CreateNotification("DialogNotificationWithOkButton", i));
		}
		for(int i = 0; i < 2; i++)
		{
			GameObject go = new GameObject("CameraHint" + i);
			CameraHintNotificationEntity entity = go.AddComponent<CameraHintNotificationEntity>();
			entity.notificationType = "CameraHint";
			entity.Deactivate();
			cacheList.AddLast(entity);
		}

		// The pool is created last, so its creator lambda reads _notificationsPool.Size only after
		// this assignment. A non-string argument makes the creator return null.
		_notificationsPool = new ReusableObjectPool<NotificationEntity>(
			new DefaultCreator<NotificationEntity>(
			arg => arg is string ? CreateNotification((string)arg, _notificationsPool.Size) : null),
			cacheList);
	}

	/// <summary>
	/// Instantiates the named prefab from Library at the origin, names it with the index, records
	/// its type for pool matching and deactivates it so it starts free. Returns null if the prefab
	/// has no NotificationEntity.
	/// </summary>
	private NotificationEntity CreateNotification(string notType, int i)
	{
		GameObject obj = (GameObject)Instantiate(Library.Instance.GetNotificationByName(notType), Vector3.zero, Quaternion.identity);
		if(null != obj)
		{
			obj.name = notType + "_Notification_" + i;
			NotificationEntity entity = obj.GetComponent<NotificationEntity>();
			if(entity != null)
			{ 
				entity.notificationType = notType;
				entity.Deactivate();
				return entity;
			}
		}
		return null;
	}

	/// <summary>
	/// Starts the dialog's cutscene, if it has one, replacing any that is running. It resumes a
	/// paused game, resets the timer, spawns and places the prefab, hides the HUD, plays the camera
	/// animation and hides a named scene object. Update later ends the cutscene after its duration.
	/// </summary>
	private void AddCutsceneWithDialog(DialogSL parentDialog)
	{
		if(null == parentDialog) return;

        if(null == parentDialog.cutscene) return;

		if(_currentCutsceneObject != null)
		{
			Destroy(_currentCutsceneObject);
		}

		if(GameManager.Instance.currentGameState == GameStates.Pause)
		{
			GameManager.Instance.SetState(GameStates.Resume);
		}

        _currentCutsceneTimer = 0;
        _currentCutsceneSL = parentDialog.cutscene;
		
		if(!string.IsNullOrEmpty(_currentCutsceneSL.prefab))
		{
			_currentCutsceneObject = (GameObject)Instantiate(Library.Instance.GetMapObjectByName(_currentCutsceneSL.prefab), Vector3.zero, Quaternion.identity);
			if(null != _currentCutsceneObject)
			{
                if(_currentCutsceneSL.location != null)
                {
                    if(!string.IsNullOrEmpty(_currentCutsceneSL.location.tile))
                    {
                        // A tile name takes precedence over the explicit position. If the tile is
                        // not found, the object stays at the origin.
                        TileSL cutsceneTile = MapManager.Instance.map.GetTileSLForTile(_currentCutsceneSL.location.tile);
                        
                        if(null != cutsceneTile)
                        {
                            _currentCutsceneObject.transform.position = cutsceneTile.pos.GetPosition();
                        }
                    }
                    else
                    {
					    _currentCutsceneObject.transform.position = _currentCutsceneSL.location.position.GetPosition();
                    }
                }

                if(_currentCutsceneSL.rotation != null)
                {
                    _currentCutsceneObject.transform.rotation = Quaternion.Euler(_currentCutsceneSL.rotation.GetPosition());
                }

				// Audio is ended only when a cutscene prefab was spawned.
				AudioManager.Instance.EndAudio(true, false, false, false);
			}
		}

		if(_currentCutsceneSL.hideHUD)
		{
			GameManager.Instance.SetPlayState(GamePlayStates.CutsceneNoHUD, System.EventArgs.Empty, false);
			GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty, false);
		}

		if(!string.IsNullOrEmpty(_currentCutsceneSL.cameraAnimation) && null != CameraManager.Instance)
		{
			CameraManager.Instance.PlayCutsceneAnimation(_currentCutsceneSL.cameraAnimation);
		}

        // The named object is deactivated, not destroyed, and it comes back only on a Reset.
        if(!string.IsNullOrEmpty(_currentCutsceneSL.destroyObject))
        {
            GameObject targetHud = GameObject.Find(_currentCutsceneSL.destroyObject);
            if(null != targetHud)
            {
                _destoyedObjectsByCutscene.Add(targetHud);
                targetHud.SetActive(false);
            }
        }
	}

    #endregion
}
