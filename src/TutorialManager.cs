using JsonFx.Json;
using System.Linq;
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using System.Xml.Serialization;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Класс, управляющий анимацией и юи-блоком обучения.
/// </summary>
public class TutorialManager : Mediator {
	/// <summary>
	/// Признак, показывающий, что обучение показывается.
	/// </summary>
	[HideInInspector]
	public bool isShown;
	
	
	[HideInInspector]
	public bool isCollider = false;
	
	
	[HideInInspector]
	public float targetOffsetX;
	
	[HideInInspector]
	public float targetOffsetY;

	
	// Тип затенения
	[HideInInspector]
	public int maskType = 0;
	
	/// <summary>
	/// Тип анимации.
	/// </summary>
	public iTween.EaseType easeType = iTween.EaseType.easeOutSine;
	/// <summary>
	/// Время в секундах.
	/// </summary>
	public float time = 1;
	/// <summary>
	/// Координата X (центра).
	/// </summary>
	[HideInInspector]
	public float x = -1;
	/// <summary>
	/// Координата Y (центра).
	/// </summary>
	[HideInInspector]
	public float y = -1;
	/// <summary>
	/// Ширина.
	/// </summary>
	[HideInInspector]
	public float sizeX = -1;
	/// <summary>
	/// Высота.
	/// </summary>
	[HideInInspector]
	public float sizeY = -1;
	
	/// <summary>
	/// Блок.
	/// </summary>
	private TutorialBlock _block;
	
	/// <summary>
	/// Индекс текущего действия.
	/// </summary>
	private int curActionIndex = -1;
	
	/// <summary>
	/// Найстройки обучения.
	/// </summary>
	private TutorialSL _tutorial;
	
	/// <summary>
	/// Флажок, сигнализирующий, что сейчас идет анимация.
	/// </summary>
	private bool animationInProgress=false;
	/// <summary>
	/// Анимация началась.
	/// </summary>
	public event EventHandler AnimationStart;
	/// <summary>
	/// Анимация закончилась.
	/// </summary>
	public event EventHandler AnimationEnd;

	public int CardsCountInDeck = 3;

    /// <summary>
    /// Префаб сесионных подсказок . Привязывается через файл prefabs_data
    /// </summary>
	public GameObject SessionHintsPanelPrefab;
	/// <summary>
    /// Префаб сесионных подсказок для пад контроллера. Привязывается через файл prefabs_data
    /// </summary>
	public GameObject SessionHintPalenShieldPrefab;
	
	
	/// <summary>
	/// Выводится ли сейчас сесионная подсказка.
	/// </summary>
	public bool isSessiontHintShow { get; private set; }
	/// <summary>
	/// Префаб обучения.
	/// </summary>
	public GameObject _prefab { get; private set;}
	/// <summary>
	/// Выводится ли сейчас сесионная подсказка.
	/// </summary>
	private bool isSessionHintShow = false;
	/// <summary>
	/// Тестовая книга действий.
	/// </summary>
	public bool isTest = false;
	/// <summary>
	/// Тестовая книга действий.
	/// </summary>
	public bool isSessionTest = false;

	/// <summary>
	/// Отображаемый объект панели сесионной подсказки.
	/// </summary>
	private GameObject hintsGO;
	
	/// <summary>
	/// Экземпляр объекта, определяющего панель обучения
	/// </summary>
	public static TutorialManager Instance;

	public override void Awake()
	{
		Instance = this;
		base.Awake();
		_prefab = GameObject.Find("TutorialPrefab");
		isSessionHintShow = false;
		_tutorial =  ResourceManager.Instance.Tutorial; 
	}
	
	public override void Update()
	{
		if (GameManager.Exists && isSessionHintShow)
		{
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.anyKeyDown)
			{
				isSessionHintShow = false;
				RemoveSessionHints();
				if (GameManager.Instance.currentGameState == GameStates.Pause)
				{
					GameManager.Instance.SetState(GameStates.Resume);
				}
				else
				{
					GameManager.Instance.SetState(GameStates.Play);
				}
			}
		}
	}
	
	/// <summary>
	/// Проверяет, стоит ли проигрывать сесионный туториал
	/// </summary>
	public void CheckSessionHint()
	{
	}
	
	
	#region Работа с префабом
	
	public void PrefabColliderOn()
	{
		isCollider = true;
	}
	public void PrefabColliderOff()
	{
		isCollider = false;
	}
	public void PrefabShow()
	{
		_prefab.SetActive(true);
	}
	/// <summary>
	/// Скрываем / показываем префаб, чтобы иметь доступ к игровым объектам в зоне видимости затенения
	/// </summary>
	public void PrefabHide()
	{
		_prefab.SetActive(false);
	}
	#endregion
	
	
	/// <summary>
	/// Обработка тригерра
	/// </summary>
	/// <param name="trigger"></param>
	public bool OnTrigger(TutorialTrigger trigger, string triggerValue)
	{
		// Triggers that arrive while the highlight is moving are dropped, not queued; the caller
		// sees false.
		if (animationInProgress)
		{
			return false;
		}
		// A step already in progress takes priority: a trigger matching the current action's
		// trigger (and value, unless the action's value is empty) advances it instead of starting
		// a new block.
		if (_block != null && _block.actions[curActionIndex].trigger == trigger)
		{
			if (string.IsNullOrEmpty( _block.actions[curActionIndex].triggerValue) || _block.actions[curActionIndex].triggerValue == triggerValue)
			{
				StartCoroutine(NextTutorialStep());
				return true;
			}
		}
		if (_tutorial == null || _tutorial.blocks == null) 
		{
			return false;
		}
		for (int i = 0; i < _tutorial.blocks.Length; i++) 
		{
			if (_tutorial.blocks[i].trigger == trigger) 
			{
				if (string.IsNullOrEmpty(_tutorial.blocks[i].triggerValue) || _tutorial.blocks[i].triggerValue == triggerValue) 
				{
					// In test mode a block replays even if the profile marks it done, and it is
					// not written back to the profile.
					if (ProfileManager.Instance.Profile.IsComletedTutorial(_tutorial.blocks[i].id) == false || isTest)
					{
						// Finishing the tutorial is reported to the external analytics services
						// when the block with this id starts, not when it ends.
						if (_tutorial.blocks[i].id == "step9")
						{
							if (AppsFlyerBinding.Instance != null)
							{
								AppsFlyerBinding.Instance.TutorialComplete();
							}
                            
                            GoogleAnaliticsBinding.ReportTutorialComplete();
                            
							PlayhavenPlugin.SendContentRequest(PlayhavenPlugin.PlacementId.FullComplete);
						}
						if (StatisticManager.Exists)
						{
							StatisticManager.Instance.SendTutorialEvent(_tutorial.blocks[i].id, string.Empty);
						}
						if (isTest == false)
						{
							// The block is marked complete as soon as it starts, so quitting or
							// skipping midway never shows it again.
							ProfileManager.Instance.Profile.SetComleteTutorial(_tutorial.blocks[i].id, true); // Помечаем блок обучения как пройденный
							ProfileManager.Instance.FixTutorialStep(_tutorial.blocks[i].id); // записываем прохождение обучения.
						}
						_block = _tutorial.blocks[i]; // Запоминаем его
						// -1 because NextTutorialStep increments before reading, so the first
						// action shown is index 0.
						curActionIndex = -1; // Ставим его на -1.
						StartCoroutine(NextTutorialStep()); // Переходим на следующее действие.
						return true;
					} 
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike OnTrigger, an empty triggerValue on a block matches only an empty argument, and test
	/// mode is ignored.
	/// </summary>
	public bool checkTrigger(TutorialTrigger trigger, string triggerValue)
	{
		if (_tutorial == null || _tutorial.blocks == null) 
		{
			return false;
		}
		for (int i = 0; i < _tutorial.blocks.Length; i++) 
		{
			if (_tutorial.blocks[i].trigger == trigger) 
			{
				if (_tutorial.blocks[i].triggerValue == triggerValue || _tutorial.blocks[i].triggerValue == triggerValue) 
				{
					if (!ProfileManager.Instance.Profile.IsComletedTutorial(_tutorial.blocks[i].id)) 
					{
						return true;
					} 
				}
			}
		}
		return false;
	}
		
	
	private IEnumerator NextTutorialStep()
	{
		curActionIndex++;
		// Running past the last action ends the block; the UI camera lock is not touched on this
		// path.
		if (curActionIndex >= _block.actions.Length) // Если шаги кончились
		{ 
			isShown = false; // Скрываем туториал
			_block = null; // Обнуляем текущий блок
			yield break;
		}
		AudioManager.Instance.PlayGUISound("DialogWindow"); // подгружаем новый звук открытия окна
		string actionLogName = _block.actions[curActionIndex].logName;
		if (!string.IsNullOrEmpty(actionLogName) && StatisticManager.Exists) 
		{
			StatisticManager.Instance.SendTutorialEvent(actionLogName, string.Empty);
		}
		// UI input stays locked through any delay and animation until CheckAnimationComplete
		// unlocks it.
		GUIUtils.LockUICamera(true);
		
		if (_block.actions[curActionIndex].delay > 0) 
		{
			// delay is an int, so step delays are whole seconds.
			yield return new WaitForSeconds(_block.actions[curActionIndex].delay);
		}
		isShown = true; // Показываем блок обучения.
		animationInProgress = true;
		
		if (AnimationStart != null) AnimationStart(this, EventArgs.Empty); // Анимация началась.
		

		if (_block.actions[curActionIndex].trigger == TutorialTrigger.SelectCard)
		{
			_block.actions[curActionIndex].PrepareCardCoords(_prefab); // Готовим координаты целевого объекта
		}
		else
		{
			_block.actions[curActionIndex].PrepareCoords(_prefab); // Готовим координаты целевого объекта
		}
		// Without an object name the frame jumps to the configured position and size with no
		// tween, and the step completes at once.
		if (string.IsNullOrEmpty(_block.actions[curActionIndex].objectName)) 
		{
			
			x = _block.actions[curActionIndex].x;//Скажем чему присвоить
			y =  _block.actions[curActionIndex].y;
			sizeX =  _block.actions[curActionIndex].sizeX;//Скажем чему присвоить
			sizeY =  _block.actions[curActionIndex].sizeY;
			maskType = _block.actions[curActionIndex].maskType;
			targetOffsetX = _block.actions[curActionIndex].targetOffsetX;
			targetOffsetY = _block.actions[curActionIndex].targetOffsetY;
			
			CheckAnimationComplete();
			yield break;
		} 
		// On the first action, or after an action with no target object, the frame starts at
		// 1500x1500 centred on the target, so it shrinks from full screen onto the object instead
		// of sliding from the old spot.
		if (curActionIndex == 0 || string.IsNullOrEmpty(_block.actions[curActionIndex -1].objectName)) 
		{
			
			x = _block.actions[curActionIndex].x;//Скажем чему присвоить
			y =  _block.actions[curActionIndex].y;
			sizeX =  1500f;//Скажем чему присвоить
			sizeY =  1500f;
			
		} else 
		{
			// Если координаты x не равны
			if (x != _block.actions[curActionIndex].x )
			{
				// Each ValueTo drives one field through an On... update callback; the matching
				// OnComplete callback snaps it to the exact target so CheckAnimationComplete's
				// equality test can pass.
				//Запускаем анимашку для блока, где присваемая перемененная будет x, начальное значение from, конечное to, сама ани-я будет мен-ся за time секунд. по ходу анимации сработает Changex, по окончанию oncomplete.
				iTween.ValueTo(info.gameObject, iTween.Hash(
					"from", x,  
					"to", _block.actions[curActionIndex].x, 
					"time", time, 
					"easeType", easeType, 
					"onupdate", "ChangeX", 
					"oncomplete", "OnCompleteChangeX"
					));
			}
			// Если координаты y не равны
			if (y != _block.actions[curActionIndex].y) 
			{

				iTween.ValueTo(info.gameObject, iTween.Hash(
					"from", y, 
					"to", _block.actions[curActionIndex].y, 
					"time", time, 
					"easeType", easeType, 
					"onupdate", "ChangeY", 
					"oncomplete", "OnCompleteChangeY"
					));
			}
		}
		
		// The size tweens run in both branches; after a jump the size always animates down from
		// 1500.
		if (sizeX != _block.actions[curActionIndex].sizeX) 
		{
			iTween.ValueTo(info.gameObject, iTween.Hash(
				"from", sizeX, 
				"to", _block.actions[curActionIndex].sizeX, 
				"time", time, 
				"easeType", easeType, 
				"onupdate", "ChangeSizeX", 
				"oncomplete", "OnCompleteChangeSizeX"
				));
		}
		if (sizeY != _block.actions[curActionIndex].sizeY) 
		{
			iTween.ValueTo(info.gameObject, iTween.Hash(
				"from", sizeY, 
				"to", _block.actions[curActionIndex].sizeY, 
				"time", time, 
				"easeType", easeType, 
				"onupdate", "ChangeSizeY", 
				"oncomplete", "OnCompleteChangeSizeY"
				));
		}
		
		maskType = _block.actions[curActionIndex].maskType;
		
		// Covers the case where nothing needed animating; otherwise the last OnComplete callback
		// ends the animation.
		CheckAnimationComplete(); // Проверяем, не закончилась ли анимация - вызываем окончание.
		
	}
	
	/// <summary>
	///Изменение ширины блока.
	/// </summary>
	/// <param name="val"></param>
	private void ChangeSizeX(float val)
	{
		sizeX = val;
	}
	/// <summary>
	///Изменение высоты блока.
	/// </summary>
	/// <param name="val"></param>
	private void ChangeSizeY(float val)
	{
		sizeY = val;
	}
	
	/// <summary>
	/// Изменение X блока.
	/// </summary>
	/// <param name="val"></param>
	private void ChangeX(float val)
	{
		x = val;
	}
	
	/// <summary>
	/// Изменение Y блока.
	/// </summary>
	/// <param name="val"></param>
	private void ChangeY(float val)
	{
		y = val;
	}
	
	/// <summary>
	/// Окончание анимации изменения ширины блока.
	/// </summary>
	private void OnCompleteChangeSizeX()
	{
		// If Skip cleared the block mid-tween, the value is left as is and the animation is still
		// ended, which unlocks the UI camera.
		if (_block != null) 
		{
			sizeX = _block.actions[curActionIndex].sizeX;
		}
		CheckAnimationComplete();
	}
	
	/// <summary>
	/// Окончание анимации изменения высоты блока.
	/// </summary>
	private void OnCompleteChangeSizeY()
	{
		if (_block != null) 
		{
			sizeY = _block.actions[curActionIndex].sizeY;
		}
		CheckAnimationComplete();
	}

	/// <summary>
	/// Окончание анимации изменения X блока.
	/// </summary>
	private void OnCompleteChangeX()
	{
		if (_block != null) 
		{
			x = _block.actions[curActionIndex].x;
		}
		CheckAnimationComplete();
	}
	
	/// <summary>
	/// Окончание анимации изменения Y блока.
	/// </summary>
	private void OnCompleteChangeY()
	{
		if (_block != null) 
		{
			y = _block.actions[curActionIndex].y;
		}
		CheckAnimationComplete();
	}
	
	/// <summary>
	/// Проверка, закончилась ли анимация.
	/// </summary>
	private void CheckAnimationComplete()
	{
		// Floats are compared exactly; this works because the OnComplete handlers and the direct
		// assignments copy the target values unchanged.
		if (_block != null) 
		{
			//Пока одна из координат не равна целевой - выходим из метода и ждем дальше.
			if (x != _block.actions[curActionIndex].x
			    || y != _block.actions[curActionIndex].y
			    || sizeX != _block.actions[curActionIndex].sizeX
			    || sizeY != _block.actions[curActionIndex].sizeY)
			{
				return;
			}
		}
		if (AnimationEnd != null) AnimationEnd(this, EventArgs.Empty);
		GUIUtils.LockUICamera(false);
		animationInProgress = false;
	}
	
	#region сесионное обучение
	/// <summary>
	/// Возвращает текущщее действие
	/// </summary>
	public TutorialAction CurrentAction
	{
		get
		{
			if (_block == null)
			{
				return null;
			}
			// Between OnTrigger and the first NextTutorialStep the index is -1, and this indexer
			// would throw.
			return _block.actions[curActionIndex];
		}
	}

	/// <summary>
	/// Получает актуальные координаты объекта из текущего шага обучения (если они изменились)
	/// </summary>
	public void PrepareCurrentActionCoords()
	{
		// Guards only the upper bound; with index -1 this still indexes the array.
		if (_block != null && _block.actions.Length > curActionIndex)
		{
			if (_block.actions[curActionIndex].trigger == TutorialTrigger.SelectCard)
			{
				_block.actions[curActionIndex].PrepareCardCoords(_prefab); // Готовим координаты целевого объекта
			}
			else
			{
				_block.actions[curActionIndex].PrepareCoords(_prefab); // Готовим координаты целевого объекта
			}
			// Unlike NextTutorialStep, this moves the frame straight to the refreshed position
			// with no tween and leaves the size alone.
			x = _block.actions[curActionIndex].x;//Скажем чему присвоить
			y = _block.actions[curActionIndex].y;
		}
	}

	/// <summary>
	/// Выводит сесионные подсказки
	/// </summary>
	public void ShowSessionHints()
	{
		// Camera input stays off until RemoveSessionHints, which Update calls on the first click
		// or key press.
		CameraManager.Instance.EnableInput(false);
		
		GameObject guiRoot = GameObject.Find("GUICamera");
		
		if(PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
            // The pad variant is activated explicitly; the touch variant keeps whatever active
            // state its prefab has.
            hintsGO = NGUITools.AddChild(guiRoot, SessionHintPalenShieldPrefab);
            hintsGO.SetActive(true);
		}
		else
		{
			hintsGO = NGUITools.AddChild(guiRoot, SessionHintsPanelPrefab);
		}
		
		SessionHintPanelController hintController = hintsGO.GetComponent<SessionHintPanelController>();
		isSessionHintShow = true;

		hintController.Reposition(CardsCountInDeck);
		
		// Negative z moves the panel toward the GUI camera, in front of the other UI.
		hintsGO.transform.localPosition = new Vector3(0, 0, - 150);
		isSessionHintShow = true;
	}

	/// <summary>
	/// Удаляет сесионные подсказки
	/// </summary>
	public void RemoveSessionHints()
	{
		CameraManager.Instance.EnableInput(true);
		isSessionHintShow = false;
		Destroy(hintsGO);
	}
	#endregion //сесионное обучение

	/// <summary>
	/// Скипает текущее обучение.
	/// </summary>
	public void Skip()
	{
		// Analytics report the nearest action at or before the current one that has a logName,
		// falling back to the block id.
		if (_block != null && curActionIndex >= 0 && curActionIndex < _block.actions.Length)
		{
			int tutorialActionIndex = curActionIndex;
			while (tutorialActionIndex >= 0 && string.IsNullOrEmpty(_block.actions[tutorialActionIndex].logName))
			{
				--tutorialActionIndex;
			}
			string tutorialActionLogName =  (tutorialActionIndex != -1 ? _block.actions[tutorialActionIndex].logName : _block.id);
			if (!string.IsNullOrEmpty(tutorialActionLogName) && StatisticManager.Exists)
			{
				StatisticManager.Instance.SendCustomEvent("step", "Tutorial", "SkipTutorial", "--", "1", ProfileManager.Instance.Profile.Level.ToString(), new Dictionary<string, string>(1) { {"last_action", tutorialActionLogName} });
			}
		}
		else
		{
			Logger.LogWarning("Tutorial skip: unable to determine current action");
		}
	
		
		// Stops a pending NextTutorialStep, including one waiting on a step delay. Running iTween
		// tweens are not stopped here.
		StopAllCoroutines();
		// A step stopped before its animation began (e.g. during its delay) still holds the UI
		// lock NextTutorialStep took; a running animation unlocks through its OnComplete callbacks.
		if (_block != null && !animationInProgress)
		{
			GUIUtils.LockUICamera(false);
		}
		// Must be read before the block and index are cleared.
		bool startSleepTimer = (_block != null && _block.id == "step8" && curActionIndex == 0);
		curActionIndex = -1;
		_block = null; 
		isShown = false;
		
		if (startSleepTimer)
		{
			GUIUtils.LockUICamera(true);
			// After one second tmrShow_Tick cancels itself, unlocks the UI and fires the OpenLevel
			// trigger with this value. The repeat rate of 0 is never used because of that cancel.
			InvokeRepeating("tmrShow_Tick", 1f, 0f);
			//Скроем панель выбора уровней для иллюзии того, что ее не было.
			GameObject panel_2 = GameObject.Find("02_SecondaryMenu");
			// If the menu is missing, the timer above still runs.
			if (panel_2 == null) return;
			
			UIPanelManager panel2Manager = panel_2.GetComponent<UIPanelManager>();
			if (panel2Manager == null) return;
			
			panel2Manager.SetDefaultPanel();
		}
	}
	
	//Таймер на показ туторишки
	void tmrShow_Tick()
	{
		CancelInvoke("tmrShow_Tick");
		GUIUtils.LockUICamera(false);
		OnTrigger(TutorialTrigger.OpenLevel, "Boss01");
	}
	
	
	/// <summary>
	/// Checks the lock.
	/// </summary>
	/// <returns><c>true</c>, if lock was checked, <c>false</c> otherwise.</returns>
	/// <param name="key">Key.</param>
	public bool CheckLock(string key)
	{
		bool result = false;
		switch (key)
		{
		case "BackButton":
			// The back button is locked while any tutorial step is showing; other keys are never
			// locked.
			result = isShown;
			break;
		}
		return result;
	}

	private void OnDestroy() {
		// Clears the static reference so nothing calls into a destroyed manager after a scene
		// change.
		Instance = null;
	}
}
