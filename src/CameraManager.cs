/*
 * Drives the main camera of a map level. A look-at pivot (_lookAtTransform) sits on the map plane,
 * and the camera is placed a zoom distance behind it along its own view direction: panning moves
 * the pivot, zooming changes the distance, and rotation orbits the pivot. Input comes from three
 * sources: TouchManager finger callbacks (a one-finger drag pans, a two-finger pinch twists and
 * zooms), NGUI fall-through events, and gamepad sticks and buttons polled in Update, which also
 * move an on-screen cursor used to place towers and magic. GameManager state changes load per-map
 * limits and preference sensitivities, restore or save a per-level camera pose in PlayerPrefs, and
 * fade fog and grayscale through iTween callbacks. Focus and cutscene methods tween the camera to
 * an entity and back, and while _focused is set, zooming and the re-enabling of touch listening
 * are blocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.map;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.touch;


/// <summary>
/// Works as a scene singleton: Awake stores itself in _instance, and OnDestroy clears the field
/// only if it still holds this object. As an ITouchable it is registered with TouchManager as an
/// AFTER listener. It only receives finger events while SetReadyToListen(this, true) is in force,
/// and the methods below switch that on and off according to game state and focus.
/// </summary>
public class CameraManager : GameEntity, ITouchable
{
	/// <summary>
	/// Replaces panSpeedForGamePad in Start when the platform is iPhoneRetina. A later SetPadSpeed
	/// call can still overwrite it.
	/// </summary>
	private const float PAD_SPEED_IPHONE_RETINA = 33f;	

	/// <summary>
	/// Serialized switch that turns on the warning logs in the input handlers and the OnGUI text
	/// overlay.
	/// </summary>
	[SerializeField]
	bool isDebug = false;

	/// <summary>
	/// Only used for startDrag moves in OnDragMap. It is overwritten from the panSpeed preference
	/// every time the camera is initialized in GameStateHasChanged, so an Inspector value does not
	/// survive that.
	/// </summary>
	public float panSpeed = 30.0f;
	/// <summary>
	/// UpdateCursorPosition adds stick value × this / 2 to AxisPosition each frame. The default 40
	/// therefore moves the cursor 20 pixels per frame at full deflection.
	/// </summary>
	private float panSpeedForGamePad = 40f;
    private BaseTowerEntity prevTower;
    private bool isShowingInfo = false;
    private GameObject setupPrefab;

    public bool mouseEnabled;

    private bool _moveCameraWithFinger;	

    /// <summary>
    /// Cached from Camera.main in Awake. Every pan, zoom, twist, focus and reset writes this
    /// transform directly.
    /// </summary>
    private Transform _cameraTransform;
    private Camera _camera;
    /// <summary>
    /// Per-map camera settings: clip limits, limit rectangle, start offset, rotate sensitivity and
    /// zoom step count. They are loaded from MapManager on Initialized, Reset or Start, so code
    /// that reads controller values needs that load to have run first.
    /// </summary>
    private MainCameraSL _mainCameraProperties;

	//Default properties:

	private Vector3 _defaultCameraPosition;
	/// <summary>
	/// Together with _defaultCameraPosition, this is the pose applied on initialization, on Start
	/// and by ResetToDefault. SaveCameraPosition overwrites both with the current pose.
	/// </summary>
	private Quaternion _defaultCameraRotation;
    /// <summary>
    /// Where the camera's forward ray last hit the camera-controller layer, as found by
    /// FindLookAtPoint. It keeps its previous value when that ray misses.
    /// </summary>
    private Vector3 _lookAtPoint = Vector3.zero;

    /// <summary>
    /// Distance from the camera to _lookAtPoint. Pan, rotate and focus code rebuild the camera
    /// position as rotation × (0, 0, −_zoomDistance) + pivot, so this value fixes how far back the
    /// camera sits.
    /// </summary>
    private float _zoomDistance;
    /// <summary>
    /// Pivot on the map that panning moves and rotation orbits. It is a standalone scene object
    /// created in Awake and recreated in LateUpdate if it has been destroyed.
    /// </summary>
    private Transform _lookAtTransform;
    private bool _mouseDragged;
    private bool _touched;

    //effects
    private Grayscaler _grayscaler;
    private FogShader _foger;
    /// <summary>
    /// Last intensity given to ChangeFogIntensity, from 0 (no fog) to 1 (full fog). Every fog tween
    /// starts from this value, so a fade that reverses mid-way continues from where the previous
    /// one stopped.
    /// </summary>
    private float _currentFogValue = 0.0f;

    /// <summary>
    /// Plays the idle clip and cutscene clips. Awake fills it with every Animation found under the
    /// camera object.
    /// </summary>
    private AnimatorComponent _cameraAnimator;

    //camera with hands
    private bool _shakingCamera = false;
    /// <summary>
    /// Unscaled seconds since the shake began. The shake ends once this passes 1.
    /// </summary>
    private float _shakerTimer = 0f;
    /// <summary>
    /// Strength passed with the SHAKE_CAMERA event. It is divided by the elapsed time to give each
    /// frame's shake power.
    /// </summary>
    private float _shakeOffset = 0f;
    /// <summary>
    /// Container position restored when the shake ends.
    /// </summary>
    private Vector3 _cameraPositionBeforeShake;

    /// <summary>
    /// Found by the name CamContainer. Shaking moves this object rather than the camera, and reset,
    /// pause and exit paths put it back at the origin.
    /// </summary>
    private GameObject _camContainer;

    /// <summary>
    /// Set during focus, cutscenes and the first second after Start. While it is true, OnZoom and
    /// pad zoom/rotate do nothing, and the touch handlers leave listening off.
    /// </summary>
    private bool _focused = false;
    private Vector3 _focusPosition = Vector3.zero;
    /// <summary>
    /// The pivot and zoom distance recorded before a focus or cutscene, so that Unfocus can tween
    /// back to them.
    /// </summary>
    private Vector3 _unfocusPosition;
    private float _focusZoom;
    private float _unfocusZoom;

    /// <summary>
    /// Raised when a focus starts, when its tween finishes and when an unfocus tween finishes. The
    /// EventArgs are always empty, so handlers cannot tell these three moments apart.
    /// </summary>
    public event EventHandler onCameraFocusEvent;
    /// <summary>
    /// Raised by the parameterless OnClick after a map tap in the Play or Pause state.
    /// </summary>
    public event EventHandler onTouchScreen;
    public bool Focused
    {
        get { return _focused; }
    }

    /// <summary>
    /// Built in Awake as the current level's scene name plus "_camera". This is the idle clip
    /// played on Ready, Win and Lose.
    /// </summary>
    private string animIdleName;

    /// <summary>
    /// Found on the object named DeckPanel. Its DragCard shows whether a card is being dragged;
    /// while one is, a one-finger move never pans the map.
    /// </summary>
    private DeckPanelController _deckController;

	/// <summary>
	/// Build preview for the pad cursor. Its mediator object is created on the tile under
	/// AxisPosition and destroyed by DeletePlaceholder.
	/// </summary>
	public Placeholder _entityPlaceholder;

	/// <summary>
	/// Last AxisPosition whose ray hit a tile.
	/// </summary>
	public Vector2 Prevposition;

	private Vector3 saveTilePosition;
	private bool _isRotate = false;
	private bool isSavedTile;
	/// <summary>
	/// Last ray cast from AxisPosition by UpdateCursorPosition.
	/// </summary>
	public Ray ray;

	/// <summary>
	/// Width over height. It is reset to 1 on every camera initialization and recomputed when the
	/// resolution changes. It divides the pan speed for startDrag moves and the twist sensitivity.
	/// </summary>
	private float _screenRatio;

	/// <summary>
	/// Preference values: _rotateSensitive scales pad and twist rotation, _dragSensitive is the
	/// pixel delta a one-finger move must exceed, _zoomSensitive is the change in finger distance a
	/// pinch must exceed, and _zoomSpeed scales pad zoom.
	/// </summary>
	private float _rotateSensitive;
	private float _dragSensitive;
	private float _zoomSensitive;
	private float _zoomSpeed;
	/// <summary>
	/// Starts from the defaultAngle preference but is replaced by the map controller's own
	/// defaultAngle when the map has a controller. It is used as the yaw of the computed default
	/// pose.
	/// </summary>
	private float _defaultAngle;
	/// <summary>
	/// Camera yaw in degrees. FindLookAtPoint and pad rotation refresh it, and OnMouseRotate
	/// accumulates into it.
	/// </summary>
	private float _yCameraRotation;

    private Transform _rotateTestSprite;

    private Vector3 _lastMousePosition;

    /// <summary>
    /// Screen-space position of the pad cursor, in pixels. Start moves it to the screen centre and
    /// UpdateCursorPosition moves it with the left stick.
    /// </summary>
    public Vector2 AxisPosition = new Vector2(300, 300);

    /// <summary>
    /// Public flag; nothing in this class reads it.
    /// </summary>
    public bool CanMoveCursor = true;

    /// <summary>
    /// Colliders under the mouse at the previous UpdateTileRollover call. Rollover is recomputed
    /// only when this set changes, and Start clears it.
    /// </summary>
    private Collider[] _lastRolloverColliders = new Collider[0];

    // Free Camera
    private MouseLook _freeCamera;

    /// <summary>
    /// The MouseLook component on the main camera. While it is enabled, Update and LateUpdate
    /// return at once and this manager leaves the camera alone.
    /// </summary>
    public MouseLook FreeCamera
    {
        get { return _freeCamera; }
        set { _freeCamera = value; }
    }

    /// <summary>
    /// After rendering, clears colour and depth to black while the game state compares below
    /// Initialized in the GameStates order. This keeps the scene from showing before
    /// initialization.
    /// </summary>
    private void OnPostRender()
    {
        if (GameManager.Exists && GameManager.Instance.currentGameState < GameStates.Initialized)
        {
            GL.Clear(true, true, Color.black);
        }
    }

    // CameraManager singleton
    private static CameraManager _instance;
    /// <summary>
    /// Reads only the stored field, unlike Instance, so it never searches the scene.
    /// </summary>
    public static bool Exists
    {
        get { return (_instance != null); }
    }

    /// <summary>
    /// Overrides the pad cursor speed, including the iPhoneRetina value chosen in Start when called
    /// after it.
    /// </summary>
    public void SetPadSpeed(float value)
    {
        panSpeedForGamePad = value;
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static CameraManager Instance
    {
        // When no instance is stored (before Awake, or after OnDestroy cleared it), looks up a
        // GameObject named CameraManager and caches its component. It returns null if neither
        // exists.
        get
        {
            //Check for instance existence:
            if (_instance == null)
            {
                GameObject managerGameObject = GameObject.Find("CameraManager");
                if (managerGameObject != null)
                {
                    _instance = managerGameObject.GetComponent<CameraManager>();
                }
            }
            return _instance;
        }
    }

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public override void Awake()
	{
		//Init instance:
		_instance = this;

		base.Awake();

        // Most camera setup is driven by game state changes. GameManager, LevelManager,
        // GlobalEventManager and a DeckPanel object must all exist when this runs, because they
        // are used here without checks.
        GameManager.Instance.onStateChanged += this.GameStateHasChanged;

        // Resolution changes update _screenRatio; OnDestroy removes this handler again.
        if (ScreenResolutionManager.Instance != null)
        {
            ScreenResolutionManager.Instance.ChangedResolution += this.Handle_resolutionManagerChangedResolution;
        }

        // Touch manager setup
        if (null != TouchManager.Instance)
		{
			// Registered as an AFTER listener and then immediately marked not ready. No finger
			// events arrive until the Start coroutine, an NGUI drag or click, or a play-state
			// change enables listening.
			TouchManager.Instance.AddListener(this, TouchManager.EnumListenerType.AFTER);

			TouchManager.Instance.SetReadyToListen(this, false);
			TouchManager.Instance.onTouchScreen += this.OnTouchScreenHandler;
		}

        // The camera is taken from Camera.main, so a main camera carrying an AnimatorComponent
        // must exist at this point. The look-at pivot is created as a fresh scene object.
        _camera = Camera.main;
        _camContainer = GameObject.Find("CamContainer");
		_cameraTransform = _camera.transform;
		_lookAtTransform = new GameObject("LookAtTransform").transform;

        _cameraAnimator = _cameraTransform.GetComponent<AnimatorComponent>();
        _cameraAnimator.AddAnimations(_cameraTransform.gameObject.GetComponentsInChildren<Animation>());
        // The idle clip name depends on the level's scene, so LevelManager must already have a
        // current level.
        animIdleName = LevelManager.Instance.CurrentLevel.LevelSL.sceneName + "_camera";

		// On TV platforms the fog, grayscale and bloom components are removed with
		// DestroyImmediate. The GetComponent calls that follow then return null, and every effect
		// method below finds its field null and does nothing.
		if (Platforms.IsTv())
		{
			FogShader fogShader = _cameraTransform.GetComponent<FogShader>();
			DestroyImmediate(fogShader);

			Grayscaler grayscaler = _cameraTransform.GetComponent<Grayscaler>();
			DestroyImmediate(grayscaler);

			MidtonesBloom bloom = _cameraTransform.GetComponent<MidtonesBloom>();
			DestroyImmediate(bloom);
		}

		_grayscaler = _cameraTransform.GetComponent<Grayscaler>();
		_foger = _cameraTransform.GetComponent<FogShader>();

        // Effects start disabled. Grayscale intensity starts at 0 so that a later fade-in begins
        // from full colour.
        if (null != _grayscaler)
        {
            _grayscaler.enabled = false;
            _grayscaler.lumIntensity = 0.0f;
        }
        if (null != _foger)
        {
            _foger.enabled = false;
        }

        // Shaking is driven by the global SHAKE_CAMERA event; OnExit removes this handler.
        GlobalEventManager.Instance.AddEventHandler(com.fenbenix.td.core.GlobalEvents.SHAKE_CAMERA, StartShaking);

        // NGUI's UICamera.fallThrough sends input events that hit no UI widget to this object.
        // This is how OnDrag, OnDrop and OnClick receive map input.
        UICamera.fallThrough = this.info.gameObject;
        _deckController = GameObject.Find("DeckPanel").GetComponent<DeckPanelController>();

        // A MouseLook is added when the camera has none and starts disabled, so FreeCamera holds a
        // component after Awake. Enabling it hands the camera over to MouseLook.
        _freeCamera = _camera.GetComponent<MouseLook>();
        if (null == _freeCamera)
        {
            _freeCamera = _camera.gameObject.AddComponent<MouseLook>();
        }
        if (null != _freeCamera)
        {
            _freeCamera.enabled = false;
        }
    }

    /// <summary>
    /// Centres the pad cursor using integer division: 1920×1080 gives (960, 540), and an odd width
    /// of 1281 gives 640.
    /// </summary>
    private void Start()
    {
        AxisPosition.x = Screen.width / 2;
        AxisPosition.y = Screen.height / 2;

        if(Platforms.platform==Platform.iPhoneRetina)
        {
            panSpeedForGamePad=PAD_SPEED_IPHONE_RETINA;
        }
    }

    /// <summary>
    /// Reads the ratio from ScreenResolutionManager's current resolution, and falls back to
    /// Screen.width and Screen.height when either stored dimension is zero.
    /// </summary>
    void Handle_resolutionManagerChangedResolution(object sender, EventArgs e)
	{
		// Width over height as a float: 1920/1080 gives 1.78, 1080/1920 gives 0.56.
		_screenRatio = (ScreenResolutionManager.Instance.CurrentResolution.width != 0 && ScreenResolutionManager.Instance.CurrentResolution.height != 0) ?
			(float)ScreenResolutionManager.Instance.CurrentResolution.width / ScreenResolutionManager.Instance.CurrentResolution.height:
			(float)Screen.width / Screen.height;

		// The new ratio is logged only on the OSX web player.
		if (Application.platform == RuntimePlatform.OSXWebPlayer)
			Logger.LogInfo("New aspect ratio " + _screenRatio);
	}

	#region ITouchable methods

	/// <summary>
	/// Raises the drag event.
	/// </summary>
	/// <param name="deltaPosition">Delta position.</param>
	private void OnDrag(Vector2 deltaPosition)
	{
        if (isDebug)
        {
            Debug.LogWarning("OnDrag");
        }

        // NGUI map input is only acted on while the game is playing or paused.
        if (GameManager.Instance.currentGameState != GameStates.Play
            && GameManager.Instance.currentGameState != GameStates.Pause)
            return;

		// A drag that falls through the UI turns touch listening on, unless the camera is focused.
		// From then on TouchManager delivers OnMoved calls.
		if (!TouchManager.Instance.IsReadyToListen(this) &&
            !_focused)
		{
			TouchManager.Instance.SetReadyToListen(this, true);
		}						
	}

	/// <summary>
	/// Raises the drop event.
	/// </summary>
	/// <param name="dropGO">Drop G.</param>
	private void OnDrop(GameObject dropGO)
	{
        if (isDebug)
        {
            Debug.LogWarning("OnDrop");
        }

        //
        // Need Drop card into tower selection
        //
        if (
                GameManager.Instance.currentPlayState == GamePlayStates.BuildingTower
                || GameManager.Instance.currentPlayState == GamePlayStates.ApplyingMagic
            )
        {
            // Dropping while building a tower or applying magic cancels the placement by resetting
            // the play state to None. The placement stands only when the placeholder currently
            // sits on a FieldTileEntity.
            Placeholder placeholder = MapManager.Instance.entityPlaceholder;

            if (null == placeholder.entity || !(MapManager.Instance.entityPlaceholder.entity is FieldTileEntity))
            {
                GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
            }
        }
	}

	/// <summary>
	/// Raises the tap event.
	/// </summary>
	private void OnClick()
	{
        if (isDebug)
        {
            Debug.LogWarning("OnClick");
        }
		
		if(GameManager.Instance.currentGameState!=GameStates.Play && GameManager.Instance.currentGameState!=GameStates.Pause)
			return;

		// A map tap closes an open tower menu (AlterTower) before onTouchScreen listeners are
		// notified.
		if(GameManager.Instance.currentPlayState==GamePlayStates.AlterTower)
		{
			GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
		}
		if(onTouchScreen!=null)
			onTouchScreen(this, EventArgs.Empty);

		if (!TouchManager.Instance.IsReadyToListen(this) &&
            !_focused)
		{
			TouchManager.Instance.SetReadyToListen(this, true);
		}
	}

    /// <summary>
    /// This overload ignores the clicked object. It only enables touch listening, under the same
    /// state and focus conditions as OnDrag.
    /// </summary>
    private void OnClick(GameObject go)
    {
        if (isDebug)
        {
            Debug.LogWarning("OnClick go");
        }

        if (GameManager.Instance.currentGameState != GameStates.Play
            && GameManager.Instance.currentGameState != GameStates.Pause)
            return;
        
        if (!TouchManager.Instance.IsReadyToListen(this) &&
            !_focused)
        {
            TouchManager.Instance.SetReadyToListen(this, true);
        }
    }
	#endregion

    //Focus controller

    public void PlayCutsceneAnimation(string animationName)
    {
        // The pivot and zoom from before the cutscene are stored so that StopCutsceneAnimation's
        // Unfocus can tween back to them. _focused is not set here.
        _unfocusZoom = _zoomDistance;
        _unfocusPosition = _lookAtTransform.position;

        _cameraAnimator.PlayAnimation(animationName);
		// With a gamepad connected, pad input stays blocked until UnfocusDone re-enables it.
		if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
            EnableInput(false);
		}
    }

    /// <summary>
    /// Stops all camera clips and tweens back to the pose recorded by PlayCutsceneAnimation or
    /// FocusOnEntity.
    /// </summary>
    public void StopCutsceneAnimation()
    {
        _cameraAnimator.StopAnimations();
        Unfocus();
    }

    public void FocusOnEntity(GameEntity focusEntity)
    {
        // Listening is turned off and stays off while focused. _focused is cleared by UnfocusDone,
        // a CutsceneHUD play state, game Start, and the end of StartTouchManagerReadyCoroutine.
        _focused = true;
        if (TouchManager.Instance.IsReadyToListen(this))
        {
            TouchManager.Instance.SetReadyToListen(this, false);
        }

        if (onCameraFocusEvent != null)
        {
            onCameraFocusEvent(this, EventArgs.Empty);
        }

		if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
			EnableInput(false);
		}

        _focusPosition = focusEntity.info.transform.position;
        // The focus distance is the map's clipNear, the closest zoom the map allows.
        _focusZoom = _mainCameraProperties.controller.clipNear;
        _unfocusZoom = _zoomDistance;
        // These are recorded before the tween so Unfocus can return the camera to the current
        // pivot and distance.
        _unfocusPosition = _lookAtTransform.position;

        float xDistance = Mathf.Abs(_focusPosition.x - _unfocusPosition.x);

        // The target keeps the camera's rotation and sits clipNear units back along the view
        // direction from the entity. With clipNear 20, the camera ends 20 units from the entity's
        // position.
        Vector3 cameraPosition = _cameraTransform.rotation * new Vector3(0, 0, -_focusZoom) + _focusPosition;

        // Any running tween on the camera is stopped first so two moves never overlap. The 1.5 s
        // ease calls FocusDone on info.gameObject when it finishes.
        iTween.Stop(_cameraTransform.gameObject);
        iTween.MoveTo(_cameraTransform.gameObject, iTween.Hash(
            "position", cameraPosition,
            "easeType", iTween.EaseType.easeInOutCubic,
            "time", 1.5f,
            // On complete event
            "oncomplete", "FocusDone", "oncompletetarget", info.gameObject,
            // On update event
            "onupdatetarget", info.gameObject,
            "onupdateparams", xDistance));
    }

    /// <summary>
    /// Tweens the camera back to the recorded pivot over 1 s. UnfocusDone then clears the focus.
    /// </summary>
    public void Unfocus()
    {
        _focusZoom = _zoomDistance;
        // The stored zoom is negated so that rotation × (0, 0, _unfocusZoom) points backwards. A
        // stored zoom of 50 with pivot (10, 0, 5) sends the camera 50 units behind (10, 0, 5)
        // along its current view direction.
        _unfocusZoom = -_unfocusZoom;

        Vector3 cameraPosition = _cameraTransform.rotation * new Vector3(0, 0, _unfocusZoom) + _unfocusPosition;

        iTween.Stop(_cameraTransform.gameObject);
        iTween.MoveTo(_cameraTransform.gameObject, iTween.Hash(
            "position", cameraPosition,
            "easeType", iTween.EaseType.easeOutCubic,
            "time", 1.0f,
            "oncomplete", "UnfocusDone", "oncompletetarget", info.gameObject));
    }

    /// <summary>
    /// Snaps the camera to _zoomDistance behind the current pivot, keeping its rotation. It skips
    /// the move when the pivot is gone.
    /// </summary>
    private void FocusUpdate(float p)
    {
        if (null != _lookAtTransform)
        {
            Vector3 cameraPosition = _cameraTransform.rotation * new Vector3(0, 0, -_zoomDistance) + _lookAtTransform.position;
            _cameraTransform.position = cameraPosition;
        }
    }

    private void FocusDone()
    {
        if (onCameraFocusEvent != null)
        {
            onCameraFocusEvent(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Only this completion callback, not Unfocus itself, clears _focused. Zoom and listening
    /// therefore stay blocked until the return tween has finished.
    /// </summary>
    private void UnfocusDone()
    {
        _focused = false;

		if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
			EnableInput(true);
		}
        if (onCameraFocusEvent != null)
        {
            onCameraFocusEvent(this, EventArgs.Empty);
        }
    }

    private void OnTouchScreenHandler(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Listens to play-state changes only between game Start and GameOver (and OnDestroy removes
    /// it). It turns touch listening on or off around card drags, notifications and cutscenes.
    /// </summary>
    private void GamePlayStateHasChanged(GamePlayStates playState, EventArgs e)
    {
        if ((GameManager.Instance.currentGameState == GameStates.Play
            || GameManager.Instance.currentGameState == GameStates.Pause)
            && (playState == GamePlayStates.BuildingTower
            || playState == GamePlayStates.ApplyingEnchant
            || playState == GamePlayStates.ApplyingMagic
            || playState == GamePlayStates.None))
        {
            // While a card is dragged in a placement state or None, listening is enabled so that
            // OnMoved can show tile rollover under the finger.
            if (!_focused && null != _deckController.DragCard)
            {
                TouchManager.Instance.SetReadyToListen(this, true);
            }
        }

        // Leaving a TalkNotification turns listening off, so input that closed the notification
        // does not reach the map.
        if (e is GamePlayStateEventArgs &&
            (e as GamePlayStateEventArgs).prevState == GamePlayStates.TalkNotification)
        {
            TouchManager.Instance.SetReadyToListen(this, false);
        }

        // A cutscene without HUD blocks camera input through _focused; a cutscene with HUD lifts
        // that block.
        if (playState == GamePlayStates.CutsceneNoHUD)
        {
            _focused = true;
            TouchManager.Instance.SetReadyToListen(this, false);
        }
        else if (playState == GamePlayStates.CutsceneHUD)
        {
            _focused = false;
        }
    }

	#region Camera Shake

    /// <summary>
    /// Ignored outside Play and Pause. A new event restarts the timer, so overlapping shakes
    /// replace each other.
    /// </summary>
    public void StartShaking(object sender, GlobalEventsArgs e)
    {
        if (GameManager.Instance.currentGameState != GameStates.Play
            && GameManager.Instance.currentGameState != GameStates.Pause)
            return;

        // The container is moved to the origin before its position is recorded. The saved position
        // is therefore the origin, and each shake ends with the container there.
        _camContainer.transform.position = Vector3.zero;
        _shakingCamera = true;
        _shakerTimer = 0f;
        _shakeOffset = e.ArgFloatValue;
        _cameraPositionBeforeShake = _camContainer.transform.position;
    }

	#endregion

    /// <summary>
    /// Returns to the stored default pose and recomputes the look point and zoom distance from it.
    /// </summary>
    public void ResetToDefault()
    {
        _cameraTransform.position = _defaultCameraPosition;
        _cameraTransform.localRotation = _defaultCameraRotation;
        FindLookAtPoint();
    }

	/// <summary>
	/// Gamestates listener method.
	/// </summary>
	/// <param name="gameState">Game state.</param>
	private void GameStateHasChanged(GameStates gameState, EventArgs e)
	{
		// On Reset the current pose is saved first, so the initialization block below reuses it as
		// the default. Grayscale and fog, if active, are faded out.
		if (gameState == GameStates.Reset)
		{
            SaveCameraPosition();
            _camContainer.transform.position = Vector3.zero;

            if (null != _grayscaler && _grayscaler.enabled)
            {
                _grayscaler.isRunning = true;
                // Grayscale fades from 1 to 0 over one second. OnCompleteGrayscale then disables
                // it because the intensity ended at 0.
                iTween.ValueTo(info.gameObject, iTween.Hash(
                    "from", 1.0f, "to", 0.0f,
                    "time", 1.0f,
                    "onupdate", "ChangeGrayscaleIntensity",
                    "oncomplete", "OnCompleteGrayscale"));
            }

            if (null != _foger && _foger.enabled)
            {
                iTween.ValueTo(info.gameObject, iTween.Hash(
                    "from", _currentFogValue, "to", 0.0f,
                    "time", _foger.fogTime,
                    "easeType", iTween.EaseType.easeInCubic,
                    "onupdate", "ChangeFogIntensity",
                    "oncomplete", "OnCompleteFoger"));
            }
		}
        
		// Runs on Initialized, on Reset and when Start arrives. It reloads map settings and
		// preferences, places the camera at the default pose, and resets shake and screen ratio.
		if (GameManager.Instance.currentGameState == GameStates.Initialized
			|| GameManager.Instance.currentGameState == GameStates.Reset
			|| gameState == GameStates.Start)
		{
			_mainCameraProperties = MapManager.Instance.map.mainCamera;

            // ToFloat is applied to each preference value, so all six keys must be present in
            // GlobalPreferences.
            _rotateSensitive = GlobalPreferences.Instance.GetValue("rotateSensitive").ToFloat();
			_dragSensitive = GlobalPreferences.Instance.GetValue("dragSensitive").ToFloat();
			_zoomSensitive = GlobalPreferences.Instance.GetValue("zoomSensitive").ToFloat();
			_zoomSpeed = GlobalPreferences.Instance.GetValue("zoomSpeed").ToFloat();
			panSpeed = GlobalPreferences.Instance.GetValue("panSpeed").ToFloat();
			_defaultAngle = GlobalPreferences.Instance.GetValue("defaultAngle").ToFloat();

            if (_mainCameraProperties.controller != null)
            {
                _defaultAngle = _mainCameraProperties.controller.defaultAngle;
            }

            // A new default pose is computed only when neither Reset nor Start is in progress. On
            // those two, the existing default, which Reset may just have updated through
            // SaveCameraPosition, is kept.
            if (
				GameManager.Instance.currentGameState != GameStates.Reset
				&& gameState != GameStates.Start
			)
            {
                // The distance is halfway between clipNear and clipFar (20 and 80 give 50),
                // pitched by −50 degrees and turned by _defaultAngle.
                _defaultCameraPosition = VectorUtils.GetVectorWithMagnitude((_mainCameraProperties.controller.clipNear + (_mainCameraProperties.controller.clipFar - _mainCameraProperties.controller.clipNear) * 0.5f), Quaternion.Euler(-50, _defaultAngle, 0));
                if (!GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode))
                {
                    // Outside random modes, a saved camera position for this level replaces the
                    // computed one, but only when all three coordinates are stored.
                    if (PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraX") &&
                        PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraY") &&
                        PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraZ"))
                    {
                        _defaultCameraPosition = new Vector3(
                            PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraX"),
                            PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraY"),
                            PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraZ")
                        );
                    }
                }
                        
                // By default the camera looks at the world origin; a saved look point, when all
                // three coordinates exist, replaces that target.
                _defaultCameraRotation = Quaternion.LookRotation(Vector3.zero - _defaultCameraPosition);

                if (!GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode))
                {
                    if (PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookX") &&
                        PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookY") &&
                        PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookZ"))
                    {
                        _defaultCameraRotation = Quaternion.LookRotation(
                            new Vector3(
                                PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookX"),
                                PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookY"),
                                PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookZ")
                            ) - _defaultCameraPosition
                        );
                    }
                }
            }

            _cameraTransform.position = _defaultCameraPosition;
            _cameraTransform.localRotation = _defaultCameraRotation;

            FindLookAtPoint();

			// The ratio returns to 1 until the next resolution change, which affects startDrag
			// panning and twist speed.
			_screenRatio = 1f;

			// Listening stays off after initialization; game Start turns it on one second later.
			TouchManager.Instance.SetReadyToListen(this, false);

            _shakingCamera = false;
            _shakerTimer = 0f;
            _shakeOffset = 0.0f;

			// The pivot takes the camera's rotation so that Self-space translations in OnDragMap
			// follow the view direction.
			_lookAtTransform.rotation = _cameraTransform.rotation;

            // The pivot goes to the saved look point for this level when one exists, and to the
            // origin otherwise.
            if (!GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode)
                && PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookX") &&
                PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookY") &&
                PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookZ"))
            {
                _lookAtTransform.position = new Vector3(
                    PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookX"),
                    PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookY"),
                    PlayerPrefs.GetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookZ"));
            }
            else
            {                
                _lookAtTransform.position = Vector3.zero;
            }
		}

		// On Ready, Lose and Win the idle clip plays. If the clip exists, the camera transform is
		// first zeroed so the clip starts from the origin and identity rotation.
		if (GameManager.Instance.currentGameState == GameStates.Ready
			|| GameManager.Instance.currentGameState == GameStates.Lose
			|| GameManager.Instance.currentGameState == GameStates.Win)
		{
            if (_cameraAnimator.HasAnimation(animIdleName))
            {
                _cameraTransform.position = Vector3.zero;
                _cameraTransform.localPosition = Vector3.zero;
                _cameraTransform.localRotation = Quaternion.identity;
            }
            _cameraAnimator.PlayAnimation(animIdleName);
		}

		// Start of play: restore the default pose, apply the map's starting offset on a first
		// visit, listen for play states, stop the idle clip and schedule touch input.
		if (gameState == GameStates.Start)
		{
            _focused = false;
            _cameraTransform.position = _defaultCameraPosition;
            _cameraTransform.localRotation = _defaultCameraRotation;

			// The map offset is applied only when this level has no saved camera position and the
			// offset is non-zero. A returning player keeps their saved view.
			if (!PlayerPrefs.HasKey(LevelManager.Instance.CurrentLevelKey + "_defaultCameraX") &&
				_mainCameraProperties != null &&
				_mainCameraProperties.offset != null &&
				_mainCameraProperties.offset.GetPosition() != Vector2.zero)
			{
				// Passed with startDrag true, so the offset is applied in camera-local axes and
				// scaled by frame time and panSpeed rather than used as a world distance.
				OnDragMap(_mainCameraProperties.offset.GetPosition(), true);
			}
			
			// Play events listener setup.
			GameManager.Instance.onPlayStateChanged += this.GamePlayStateHasChanged;

			// Animation stop.
			StopCurrentAnimation();

            // Rollover history is cleared so the first hover after Start always updates.
            _lastRolloverColliders = new Collider[0];

			FindLookAtPoint();

            //
            // Update touch manage reading mod on a short time
            //
            StartCoroutine(StartTouchManagerReadyCoroutine());
		}
		
		// On GameOver, play-state handling and listening stop. When the next state is Lose,
		// grayscale fades in over the game-over delay.
		if (gameState == GameStates.GameOver)
		{
			// Play events listener setup.
			GameManager.Instance.onPlayStateChanged -= this.GamePlayStateHasChanged;

			TouchManager.Instance.SetReadyToListen(this, false);

            if (e is GameStateEventArgs
                && (e as GameStateEventArgs).nextState == GameStates.Lose
                && null != _grayscaler)
            {
                _grayscaler.enabled = true;
                _grayscaler.isRunning = true;

                iTween.ValueTo(info.gameObject, iTween.Hash(
                    "from", 0.0f, "to", 1.0f,
                    "time", GameManager.Instance.gameOverDelay,
                    "onupdate", "ChangeGrayscaleIntensity",
                    "oncomplete", "OnCompleteGrayscale"));
            }
		}
        else if (gameState == GameStates.StageOver)
        {
            TouchManager.Instance.SetReadyToListen(this, false);
            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
		}
       
		if (gameState == GameStates.Exit)
		{
			OnExit();
		}

        // Pause, GameOver and StageOver fade fog in. They also reset the container, which also
        // stops any visible shake offset.
        if (gameState == GameStates.Pause
           || gameState == GameStates.GameOver
           || gameState == GameStates.StageOver)
        {
            _camContainer.transform.position = Vector3.zero;

            if (e is GamePlayStateEventArgs &&
                (e as GamePlayStateEventArgs).prevState == GamePlayStates.TalkNotification)
            {
                TouchManager.Instance.SetReadyToListen(this, false);
            }

            if (null != _foger)
            {
                _foger.enabled = true;
                // fogFar is set to 5 before the tween starts. The first ChangeFogIntensity call
                // recomputes it from _currentFogValue.
                _foger.fogFar = 5.0f;
                // The tween is named FogShader so that a fade-in and a fade-out can cancel each
                // other before starting.
                iTween.StopByName(info.gameObject, "FogShader");
                iTween.ValueTo(info.gameObject, iTween.Hash(
                    "name", "FogShader",
                    "from", _currentFogValue, "to", 1.0f,
                    "time", _foger.fogTime,
                    "easeType", iTween.EaseType.easeOutCubic,
                    "onupdate", "ChangeFogIntensity",
                    "oncomplete", "OnCompleteFoger"));
            }
		}
        else if (gameState == GameStates.Resume
                || gameState == GameStates.NewStage)
        {
            // Resume and NewStage fade the fog out after a 0.5 s delay, starting from whatever
            // intensity the last fade reached.
            if (null != _foger)
            {
                iTween.StopByName(info.gameObject, "FogShader");
                iTween.ValueTo(info.gameObject, iTween.Hash(
                    "name", "FogShader",
                    "from", _currentFogValue, "to", 0.0f,
                    "delay", 0.5f,
                    "time", _foger.fogTime,
                    "easeType", iTween.EaseType.easeInCubic,
                    "onupdate", "ChangeFogIntensity",
                    "oncomplete", "OnCompleteFoger"));
            }
        }
    }

    /// <summary>
    /// Each frame: pad buttons, cursor and sticks when a gamepad is connected, then the camera
    /// shake. Nothing here runs while the free camera is enabled.
    /// </summary>
    public override void Update()
    {
        Vector2 axis = new Vector2(0, 0); ;
        Vector2 rotate = new Vector2(0, 0);
        Vector2 screen = new Vector2(0, 0);

        if (null != _freeCamera && _freeCamera.enabled)
        {
            return;
        }

        base.Update();

        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            UpdateCursorPosition();

            // Button A, when not in a tower menu and with pad input on, taps the map at the cursor
            // if a tower can be placed, and then enters BuildingTower with the last used tower
            // card.
            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTA) && GameManager.Instance.currentPlayState != GamePlayStates.AlterTower && _enablePadInput)
            {
                if (_deckController.CheckEnableTower())
                {
                    if (OnClickMap(AxisPosition))
                    {
                        if (GameManager.Instance.currentPlayState == GamePlayStates.BuildingTower ||
                                GameManager.Instance.currentPlayState == GamePlayStates.ApplyingEnchant ||
                                GameManager.Instance.currentPlayState == GamePlayStates.ApplyingMagic)
                        {
                            MapManager.Instance.CheckTileRollover(new RaycastHit());
                        }
                    }
                }
                // This runs even when CheckEnableTower fails, so the build state and last tower
                // are always selected on A.
                GameManager.Instance.SetPlayState(GamePlayStates.BuildingTower, EventArgs.Empty, false);
                _deckController.ShowLastUsedTower();
                _deckController.SetLastTower();
            }
            // Button X does the same for the last magic card, and only when one has been used
            // before.
            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTX) && _deckController.lastMagic!=null && GameManager.Instance.currentPlayState != GamePlayStates.AlterTower && _enablePadInput)
            {
                if (_deckController.CheckEnableMagic())
                {
                    if (OnClickMap(AxisPosition))
                    {
                        if (GameManager.Instance.currentPlayState == GamePlayStates.BuildingTower ||
                                GameManager.Instance.currentPlayState == GamePlayStates.ApplyingEnchant ||
                                GameManager.Instance.currentPlayState == GamePlayStates.ApplyingMagic)
                        {
                            MapManager.Instance.CheckTileRollover(new RaycastHit());
                        }
                    }
                }
                GameManager.Instance.SetPlayState(GamePlayStates.BuildingTower, EventArgs.Empty, false);
                _deckController.ShowLastUsedMagic();
                _deckController.SetLastMagic();
            }

            // Zoom & Rotate
            rotate.x = PadControllerManager.Instance.getAnalog(ControllerAnalogs.RIGHTX);
            // The right stick's Y only zooms when its reading is exactly ±1, so partial deflection
            // does nothing.
            if (PadControllerManager.Instance.getAnalog(ControllerAnalogs.RIGHTY) == 1 && _enablePadInput == true)
            {
                axis.x = 0.1f;
            }
            if (PadControllerManager.Instance.getAnalog(ControllerAnalogs.RIGHTY) == -1 && _enablePadInput == true)
            {
                axis.x = -0.1f;
            }
            if (axis != Vector2.zero && _enablePadInput == true && !_focused)
            {
                if (GameManager.Instance.currentGameState == GameStates.Play
                    || GameManager.Instance.currentGameState == GameStates.Pause)
                {
                    // axis.x (±0.1) × _zoomSpeed × 100 is the forward distance per frame. With
                    // _zoomSpeed 0.5, the camera moves 5 units toward the look point on +1 and 5
                    // away on −1, before clamping.
                    OnZoom(axis.x * _zoomSpeed * 100);

                    // Zooming closes an open tower menu, including one interrupted by a
                    // notification.
                    if (GameManager.Instance.currentPlayState == GamePlayStates.AlterTower
                        || (GameManager.Instance.currentPlayState == GamePlayStates.TalkNotification
                            && GameManager.Instance.prevPlayState == GamePlayStates.AlterTower))
                    {
                        GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
                    }
                }
            }

            if (rotate != Vector2.zero && !_focused)
            {
                if (GameManager.Instance.currentGameState == GameStates.Play
                    || GameManager.Instance.currentGameState == GameStates.Pause)
                {
                    // Right-stick X orbits the camera around the pivot about world up by stick ×
                    // _rotateSensitive degrees each frame.
                    _cameraTransform.RotateAround(_lookAtTransform.position, Vector3.up, rotate.x * _rotateSensitive);
                    _yCameraRotation = _cameraTransform.rotation.eulerAngles.y;

                    if (GameManager.Instance.currentPlayState == GamePlayStates.AlterTower
                        || (GameManager.Instance.currentPlayState == GamePlayStates.TalkNotification
                            && GameManager.Instance.prevPlayState == GamePlayStates.AlterTower))
                    {
                        GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
                    }
                }
            }

        }

        if (_shakingCamera)
        {
            // Elapsed time is divided by timeScale to give unscaled time, so the shake lasts about
            // one real second whatever the game speed.
            _shakerTimer += Time.deltaTime / Time.timeScale;

            System.Random r = new System.Random();
            // Power falls with time. With strength 0.5 it is about 31 on a 16 ms first frame, 1 at
            // 0.5 s, and 0.5 when the shake ends.
            float shakePower = _shakeOffset / _shakerTimer;

            // Each axis gets a random offset in [0, power), so the container only moves in the
            // positive direction from its start.
            Vector3 shakeRandomizer =
                _cameraPositionBeforeShake + new Vector3(
                    (float)r.NextDouble() * shakePower,
                    (float)r.NextDouble() * shakePower,
                    (float)r.NextDouble() * shakePower);

            _camContainer.transform.position = shakeRandomizer;

            if (_shakerTimer > 1.0f)
            {
                _shakingCamera = false;
                _camContainer.transform.position = _cameraPositionBeforeShake;
            }
        }
	}

	/// <summary>
	/// Stops the current animation.
	/// </summary>
	public void StopCurrentAnimation()
	{
        // Stops only the idle clip; other clips keep playing.
        _cameraAnimator.StopAnimation(animIdleName);
    }

    /// <summary>
    /// Convert a position vector into a world corresponding position vector.
    /// </summary>
    /// <returns>World position vector.</returns>
    /// <param name="position">Position to be converted.</param>
    public Vector3 RaycastToMap(Vector3 position)
    {
        // Casts the screen point onto the camera-controller layer. A miss returns Vector3.zero.
        Ray ray = _camera.ScreenPointToRay(position);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer(Constants.CAMERA_CONTROLLER_LAYER)))
        {
            return hit.point;
        }

        return Vector3.zero;
    }

    public override void LateUpdate()
    {
        if (null != _freeCamera && _freeCamera.enabled)
        {
            return;
        }

        base.LateUpdate();

        // Recreates the pivot if it has been destroyed. The new pivot starts at the origin.
        if (null == _lookAtTransform)
        {
            _lookAtTransform = new GameObject("LookAtTransform").transform;
        }
    }

    /// <summary>
    /// Update the direction axis according to the platform.
    /// </summary>
    public void UpdateCursorPosition()
    {
        // Moves the pad cursor, scrolls the map when the cursor reaches an edge, and shows the
        // build placeholder or tower menu for the tile under the cursor. With a mouse button held,
        // a touch down, settings open, pad input off, or the state at Win or Ready, it only
        // removes the placeholder.
        if (GameManager.Instance.currentGameState== GameStates.Win
            || GameManager.Instance.currentGameState == GameStates.Ready 
            || MessageBoxManager.Instance.IsSettingsShow()
            || !_enablePadInput
            || Input.GetMouseButton(0) || Input.touchCount > 0)
        {
            DeletePlaceholder();
            return;
        }

        Vector2 oldPoint= AxisPosition;
        if (GameManager.Instance.currentPlayState != GamePlayStates.AlterTower)
        {
            // The cursor is frozen while a tower menu is open.
            AxisPosition.x += PadControllerManager.Instance.getAnalog(ControllerAnalogs.LEFTX) * panSpeedForGamePad / 2f;
            AxisPosition.y += PadControllerManager.Instance.getAnalog(ControllerAnalogs.LEFTY) * panSpeedForGamePad / 2f;
        }
        Vector2 newPoint = AxisPosition;

        // The cursor must stay 50 pixels inside the screen. On 1920 width, moving from x 1860 to
        // 1880 crosses 1870, so both points are cast onto the map and the cursor is put back at
        // 1860.
        if (AxisPosition.x < 50 || AxisPosition.x > Screen.width - 50 || AxisPosition.y < 50 || AxisPosition.y > Screen.height - 50)
        {
            Vector3 oldPosVector = RaycastToMap(oldPoint);
            Vector3 newPosVector = RaycastToMap(newPoint);
            Vector3 deltaPosVector = oldPosVector - newPosVector;
            AxisPosition = oldPoint;
            // The world delta old − new is passed without startDrag. OnDragMap moves the pivot by
            // new − old, so the view scrolls the way the cursor was pushed.
            OnDragMap(new Vector2(deltaPosVector.x, deltaPosVector.z), false);
        }

        // While placing a card, the free placeholder is removed and OnMove shows the rollover of
        // the selected item under the cursor instead.
        if ((GameManager.Instance.currentPlayState == GamePlayStates.BuildingTower ||
            GameManager.Instance.currentPlayState == GamePlayStates.ApplyingMagic ) && MapManager.Instance.SelectedItem!=null)
        {
            if (_entityPlaceholder.area != null)
            {
                GameObject.Destroy(_entityPlaceholder.area);
            }

            if (_entityPlaceholder.mediator != null)
            {
                GameObject.Destroy(_entityPlaceholder.mediator.info.gameObject);
            }

			OnMove(AxisPosition);
            if (null == _camera)
            {
                _camera = Camera.main;
            }
			ray = _camera.ScreenPointToRay(AxisPosition);

            RaycastHit hit;
			LayerMask towerMask = (1 << LayerMask.NameToLayer(Constants.TILES_LAYER));

            // The tile under the cursor is found on the tiles layer only.
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, towerMask))
            {
                Prevposition = AxisPosition;
                FieldTileEntity item = hit.collider.GetComponent<FieldTileEntity>();
                
                if (item != null) {
                    if(item.occupied && item.occupiedBy is BaseTowerEntity)
                    {
                        BaseTowerEntity tow = (BaseTowerEntity)item.occupiedBy;
                        // A tower can be selected with A or Y only when there is no timer stage or
                        // the current stage is a Build stage.
                        if (WavesManager.Instance.CurrentTimerStage==null || WavesManager.Instance.CurrentTimerStage.type == StageType.Build)
                        {
                            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTY) && GameManager.Instance.currentPlayState != GamePlayStates.AlterTower && GameManager.Instance.currentPlayState == GamePlayStates.UpgradeTower)
                            {
                            }
                            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTB) && GameManager.Instance.currentPlayState != GamePlayStates.AlterTower && GameManager.Instance.currentPlayState == GamePlayStates.UpgradeTower)
                            {
                            }
                            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTA) || PadControllerManager.Instance.isPressed(ControllerButtons.BUTY) )
                            {
                                isShowingInfo = true;
                                GameManager.Instance.SetPlayState(GamePlayStates.AlterTower, new EntitySelectedEventArgs(tow), false);
                            }
                        }
                    }
                   
                    // Y on a tile holding exactly one map object taps that object, unless it is a
                    // Totem on an unoccupied tile.
                    if(PadControllerManager.Instance.isPressed(ControllerButtons.BUTY) && item.entitySL.mapObjects.Count() == 1)
                    {
                        if(!(item.entitySL.mapObjects[0].objectType.ToString()=="Totem" && !item.occupied))
                        {
                        MapManager.Instance.TapOnMapObjectHandler(item.entitySL.mapObjects[0].name);
                        }
                    }
                }
            }
        }
        else
        {
            // Without a card selected, a placeholder follows the cursor from tile to tile, and A/Y
            // on a tower opens its menu.
            if (null == _camera)
            {
                _camera = Camera.main;
            }
            ray = _camera.ScreenPointToRay(AxisPosition);
            RaycastHit hit;
            LayerMask towerMask = (1 << LayerMask.NameToLayer(Constants.TILES_LAYER));
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, towerMask))
            {
                Prevposition = AxisPosition;
                FieldTileEntity item = hit.collider.GetComponent<FieldTileEntity>();
                // The tile under the cursor, possibly null if the collider has no FieldTileEntity,
                // is handed to the placeholder and marked as changed.
                _entityPlaceholder.tileMediator = item;
                _entityPlaceholder.IsChangedTile = true;

                if (null == _entityPlaceholder.mediator)
                {
                    // When no mediator exists, one is instantiated from the library tower whose
                    // name is Cards.None in lower case, on the hit tile.
                    GameObject placeholder = (GameObject)GameObject.Instantiate(Library.Instance.GetTowerByName(Cards.None.ToString().ToLower()), hit.transform.position, Quaternion.identity);

                    _entityPlaceholder.mediator = placeholder.GetComponent<BuildPlaceholderMediator>();
                }

                if (item != null)
                {
                    if(item.occupied && item.occupiedBy is BaseTowerEntity)
                    {
                        BaseTowerEntity tow = (BaseTowerEntity)item.occupiedBy;
                        if (WavesManager.Instance.CurrentTimerStage == null || WavesManager.Instance.CurrentTimerStage.type == StageType.Build)
                        {
                            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTY) && GameManager.Instance.currentPlayState != GamePlayStates.AlterTower && GameManager.Instance.currentPlayState == GamePlayStates.UpgradeTower)
                            {
                            }
                            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTB) && GameManager.Instance.currentPlayState != GamePlayStates.AlterTower && GameManager.Instance.currentPlayState == GamePlayStates.UpgradeTower)
                            {
                            }
                            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTA) || PadControllerManager.Instance.isPressed(ControllerButtons.BUTY))
                            {
                                isShowingInfo = true;
                                GameManager.Instance.SetPlayState(GamePlayStates.AlterTower, new EntitySelectedEventArgs(tow), false);
                            }
                        }
                    }
                    else if(PadControllerManager.Instance.isPressed(ControllerButtons.BUTY) && item.entitySL.mapObjects.Count() == 1)
                    {
                        if(!(item.entitySL.mapObjects[0].objectType.ToString()=="Totem" && !item.occupied))
                        {
                        MapManager.Instance.TapOnMapObjectHandler(item.entitySL.mapObjects[0].name);
                        }
                    }

                    // The placeholder snaps to the tile's position each frame the cursor is over a
                    // tile.
                    _entityPlaceholder.mediator.transform.position = item.transform.position;
                }
            }

        }

        // An open tower menu always removes the placeholder, including one opened earlier in this
        // call.
        if (GameManager.Instance.currentPlayState == GamePlayStates.AlterTower)
        {
            DeletePlaceholder();
        }
    }

    /// <summary>
    /// Destroys the placeholder's area and mediator objects if present. Unity destroys objects at
    /// the end of the frame, so the references still read as live within this frame.
    /// </summary>
    private void DeletePlaceholder()
    {
        if (_entityPlaceholder.area != null)
        {
            GameObject.Destroy(_entityPlaceholder.area);
        }

        if (_entityPlaceholder.mediator != null)
        {
            GameObject.Destroy(_entityPlaceholder.mediator.info.gameObject);
        }
    }

	/// <summary>
	/// Sets the axis from mouse position.
	/// </summary>
	public void SetAxisFromMouse()
	{
		// Lets the pad cursor continue from wherever the mouse last was.
		AxisPosition = Input.mousePosition;
	}

	/// <summary>
	/// Sets the axis from 3d world space coordinates into 2d screen coordinates.
	/// </summary>
	/// <param name="o">O.</param>

	public void SetAxisFrom3dObject(GameObject o)
	{

		// Projects a world position to screen pixels and drops the depth. It does nothing when
		// there is no main camera.
		if (Camera.main != null)
		{
			Vector3 v = Camera.main.WorldToScreenPoint(o.transform.position);
			AxisPosition.x = v.x;
			AxisPosition.y = v.y;
		}
	}

	public void SetAxisFrom3dObject(Vector3 o)
	{
		if (Camera.main != null)
		{
			Vector3 v = Camera.main.WorldToScreenPoint(o);
			AxisPosition.x = v.x;
			AxisPosition.y = v.y;
		}
	}

    void OnGUI()
    {
        // Debug overlay, drawn only with isDebug, listing cursor, mouse, states, rotate flag and
        // touch count.
        if (!isDebug)
        {
            return;
        }

        Rect rc = new Rect(600, 400, Screen.width, Screen.height);
        string text = string.Format("Axis position x= {0} y ={1}", AxisPosition.x, AxisPosition.y)+ "\n";

        text += string.Format("Mouse Position x = {0} y ={1}", Input.mousePosition.x, Input.mousePosition.y)+"\n";
        text += string.Format("GamePlayState = "+GameManager.Instance.currentPlayState)+"\n";
        text += string.Format("GameState = "+GameManager.Instance.currentGameState)+"\n";
        text += string.Format("is Rotate = "+_isRotate)+"\n";
        text += string.Format("Touch count = "+Input.touchCount)+"\n";

        GUI.contentColor = Color.green;
        GUI.Label(rc, text);
    }

    /// <summary>
    /// Mouse-hover rollover over tiles and towers. CheckTileRollover is called only when building
    /// is not possible or when the set of colliders under the mouse has changed.
    /// </summary>
    void UpdateTileRollover()
    {
        if (null == _camera)
        {
            _camera = Camera.main;
        }

        Vector3 mousePos = Input.mousePosition;
        Ray ray = _camera.ScreenPointToRay(mousePos);

        LayerMask towerMask = (1 << LayerMask.NameToLayer(Constants.TILES_LAYER));
        // The tower layer index is masked to 0–31 before shifting. An unknown layer name gives −1,
        // which becomes 31.
        towerMask += (1 << (LayerMask.NameToLayer(Constants.TOWERS_LAYER) & 31));

        RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, towerMask);
        Collider[] colliders = hits.Select(h => h.collider).ToArray();

        if (hits.Length > 0)
        {
            // The set comparison ignores order: last {A, B} and now {B, A} give an empty Except
            // with equal lengths, so nothing updates; now {A} differs in length and updates.
            if (!MapManager.Instance.AbleToBuild ||
                (colliders.Except(_lastRolloverColliders).Count() != 0 ||
                colliders.Length != _lastRolloverColliders.Length))
            {
                _lastRolloverColliders = colliders.ToArray();

                // GetCorrectHit picks one hit from all of them; rollover is skipped when it
                // returns no value.
                var hit = MapManager.Instance.GetCorrectHit(hits);
                if (hit.HasValue)
                {
                    MapManager.Instance.CheckTileRollover(hit.Value);
                }
            }
        }

        // With nothing under the mouse, a synthetic hit at Vector3.one with distance 0 is passed
        // to CheckTileRollover in place of a real hit.
        if (hits.Length == 0)
        {
            RaycastHit hit = new RaycastHit();
            hit.point = Vector3.one;
            hit.distance = 0;

            MapManager.Instance.CheckTileRollover(hit);
        }
    }

    /// <summary>
    /// Returns the angle paired with whichever side equals side exactly, checked in the order a, b,
    /// c, and 0 when none is equal. For example, a 3, b 4, c 5 with side 4 returns beta.
    /// </summary>
    private double GetAngleBySide(float a, float b, float c, double alpha, double beta, double gamma, float side)
    {
        if (side == a)
            return alpha;
        if (side == b)
            return beta;
        if (side == c)
            return gamma;
        return 0;
    }

    /// <summary>
    /// Largest of three values. The final 0 is reached only if a comparison fails for every value,
    /// as happens with NaN.
    /// </summary>
    private float GetHigh(float a, float b, float c)
    {
        if (a >= b && a >= c)
            return a;
        if (b >= a && b >= c)
            return b;
        if (c >= a && c >= b)
            return c;
        return 0;
    }
    /// <summary>
    /// Median of three: 3, 9, 5 returns 5. Like the others, it returns 0 only when NaN defeats
    /// every comparison.
    /// </summary>
    private float GetMid(float a, float b, float c)
    {
        if ((a >= b && a <= c) || (a <= b && a >= c))
            return a;
        if ((b >= a && b <= c) || (b <= a && b >= c))
            return b;
        if ((c >= a && c <= b) || (c <= a && c >= b))
            return c;
        return 0;
    }
    /// <summary>
    /// Smallest of three values, with the same 0 fallback.
    /// </summary>
    private float GetLow(float a, float b, float c)
    {
        if (a <= b && a <= c)
            return a;
        if (b <= a && b <= c)
            return b;
        if (c <= a && c <= b)
            return c;
        return 0;
    }
	
	#region ITouchable interface

	/// <summary>
	/// On touch of the finger begun
	/// </summary>
	/// <returns><c>true</c>, if the finger will be holded, <c>false</c> otherwise.</returns>
	/// <param name="finger">Finger.</param>
	public bool OnTouch(Finger finger)
	{
		// Always returns false, so a touch start does not hold the finger here.
		return false;
	}

	/// <summary>
	/// On cancel the event of interception..
	/// </summary>
	/// <returns><c>true</c>, if cancel was successfull, the drop down menu is recalled, <c>false</c> otherwise.</returns>
	public bool OnCancel()
	{
        if (isDebug)
        {
            Debug.LogWarning("OnCancel");
        }

        Logger.LogInfo("OnCancel");

		// Cancels any placement or menu and stops listening. Returns true.
		GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);

        if (TouchManager.Instance.IsReadyToListen(this))
		{
            TouchManager.Instance.SetReadyToListen(this, false);
		}
		return true;
	}

	/// <summary>
	/// On release form all fingers
	/// </summary>
	/// <returns><c>true</c>, if release all is processed, <c>false</c> otherwise.</returns>
	public bool OnReleaseAll()
	{
        if (isDebug)
        {
            Debug.LogWarning("OnReleaseAll");
        }
        
        Logger.LogInfo("OnReleaseAll " + TouchManager.Instance.IsReadyToListen(this));
		
		// A default RaycastHit is passed to clear the rollover before listening stops; returns
		// false.
		MapManager.Instance.CheckTileRollover(new RaycastHit());
		if (TouchManager.Instance.IsReadyToListen(this))
		{
			TouchManager.Instance.SetReadyToListen(this, false);
		}
        return false;
	}

	/// <summary>
	/// On double tap event
	/// </summary>
	/// <returns><c>true</c>, if double tap was processed, <c>false</c> otherwise.</returns>
	/// <param name="finger">Finger.</param>
	public bool OnDoubleTap(Finger finger)
	{
		return true;
	}

	/// <summary>
	/// On tap event
	/// </summary>
	/// <returns><c>true</c>, if tap was success, <c>false</c> otherwise.</returns>
	/// <param name="finger">Finger.</param>
	public bool OnTap(Finger finger)
	{
		// Taps use the finger's touch position and go through the tiles-and-towers raycast of
		// OnTap(Vector2).
		return OnTap(finger.touch.position);
	}

	/// <summary>
	/// On hold the finger.
	/// </summary>
	/// <returns><c>true</c>, if hold was processed, <c>false</c> otherwise.</returns>
	/// <param name="finger">Finger.</param>
	public bool OnHold(Finger finger)
	{
		return true;
	}

	/// <summary>
	/// On moveing event.
	/// </summary>
	/// <returns><c>true</c>, if move was processed, <c>false</c> otherwise.</returns>
	public bool OnMove(Vector3 pos)
	{
        // Shows rollover for the selected card under pos by passing each BoxCollider hit on tiles
        // or towers to CheckTileRollover until one accepts. Every path returns false.
        if ((GameManager.Instance.currentPlayState==GamePlayStates.BuildingTower
			||GameManager.Instance.currentPlayState==GamePlayStates.ApplyingEnchant
			||GameManager.Instance.currentPlayState==GamePlayStates.ApplyingMagic
			) && MapManager.Instance.SelectedItem!=null)
		{
            if (null == _camera)
            {
                _camera = Camera.main;
            }
            
			Ray ray = _camera.ScreenPointToRay(pos);

			// Only hits with a BoxCollider are considered; they are checked in RaycastAll's order,
			// which is not sorted by distance.
			RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, (1 << LayerMask.NameToLayer(Constants.TILES_LAYER)) +(1 << (LayerMask.NameToLayer(Constants.TOWERS_LAYER) & 31)));

            if (hits.Length > 0)
			{
				foreach(RaycastHit hit in hits)
				{
					if (hit.collider is BoxCollider)
					{
						if(MapManager.Instance.CheckTileRollover(hit))
							return false;
					}
				}
			}
			else
			{
				return false;
			}
		}
		return false;
	}
	#endregion

	#region Finger mooved

    /// <summary>
    /// On drag event
    /// </summary>
    /// <returns><c>true</c>, if drag was processed, <c>false</c> otherwise.</returns>
    /// <param name="finger">Finger.</param>
    public bool OnMoved(Finger finger)
	{
        // Any drag first closes a tower menu, including one interrupted by a notification.
        if (GameManager.Instance.currentPlayState == GamePlayStates.AlterTower
            || (GameManager.Instance.currentPlayState == GamePlayStates.TalkNotification
                    && GameManager.Instance.prevPlayState == GamePlayStates.AlterTower))
        {
            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
        }

        // No map movement while a menu is still open or after Win, Lose or StageOver.
        if (GameManager.Instance.currentPlayState == GamePlayStates.AlterTower 
            || GameManager.Instance.currentGameState== GameStates.Win
            || GameManager.Instance.currentGameState == GameStates.Lose
            || GameManager.Instance.currentGameState == GameStates.StageOver)
		{
			return false;
		}

        if (GameManager.Instance.currentPlayState == GamePlayStates.BuildingTower
            || GameManager.Instance.currentPlayState == GamePlayStates.ApplyingEnchant
            || GameManager.Instance.currentPlayState == GamePlayStates.ApplyingMagic)
        {
            // While placing a card, a finger within 20 pixels of a screen edge cancels the
            // placement. On 1920 width, that means x below 20 or above 1900.
            if (finger.touch.position.x < 20
                || finger.touch.position.x > Screen.width - 20
                || finger.touch.position.y < 20
                || finger.touch.position.y > Screen.height - 20)
            {
                GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);

                if (TouchManager.Instance.IsReadyToListen(this))
                {
                    TouchManager.Instance.SetReadyToListen(this, false);
                }
                // Input axes are reset so the cancelled drag leaves no stick or mouse delta
                // behind.
                Input.ResetInputAxes();
            }

            // While a card is dragged, the finger only drives rollover and the map does not move.
            if (null != _deckController.DragCard)
            {
                if (null == _camera)
                {
                    _camera = Camera.main;
                }

                // A zero touch position means mouse input, so the mouse position is used instead.
                Vector3 mousePos = finger.touch.position != Vector2.zero ? finger.touch.position : finger.mouse.position;
                
                Ray ray = _camera.ScreenPointToRay(mousePos);

				RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, (1 << LayerMask.NameToLayer(Constants.TILES_LAYER)) +(1 << (LayerMask.NameToLayer(Constants.TOWERS_LAYER) & 31)));

                if (hits.Length > 0)
				{
					foreach(RaycastHit hit in hits)
					{
						if (hit.collider is BoxCollider)
						{
							if(MapManager.Instance.CheckTileRollover(hit))
								return false;
						}
					}
				}
				else
				{
					return false;
				}
            }
        }

        // Returning here keeps a card drag from panning the map, even when no rollover hit was
        // found.
        if (null != _deckController && null != _deckController.DragCard)
        {
            return false;
        }

        // Map drop
        Vector2 deltaPosition;
		Vector2 position;

		// The same zero test selects touch or mouse delta for panning.
		if(finger.touch.position != Vector2.zero)
		{
			deltaPosition = finger.touchDeltaPosition;
			position = finger.touch.position;
		}
		else
		{
			deltaPosition = finger.mouse.deltaPosition;
			position = finger.mouse.position;
		}
        
		// A move pans only when either axis exceeds _dragSensitive pixels: with 2, a delta of (3,
		// 1) pans and (1, 1) does not.
		if (Mathf.Abs(deltaPosition.x) > _dragSensitive || Mathf.Abs(deltaPosition.y) > _dragSensitive)
        {
            // Both the current and previous finger positions are cast onto the map, so the world
            // delta matches the ground under the finger.
            Vector3 curPosition = RaycastToMap(position);
            Vector3 prevPosition = RaycastToMap(position - deltaPosition);

            Vector3 deltaPositionVector = curPosition - prevPosition;

            // OnDragMap moves the pivot by prev − cur, opposite the finger's world motion, so the
            // ground follows the finger.
            OnDragMap(new Vector2(deltaPositionVector.x, deltaPositionVector.z));

            return false;
		}

		// Returns false after panning and true when the move stayed under the threshold.
		return true;
	}

	/// <summary>
	/// On pinching event
	/// </summary>
	/// <param name="fingerOne">First finger.</param>
	/// <param name="fingerTwo">Second finger.</param>
	public bool OnMoved(Finger fingerOne, Finger fingerTwo)
	{
        // A pinch closes an open tower menu first.
        if (GameManager.Instance.currentPlayState == GamePlayStates.AlterTower)
        {
            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
        }

        if (GameManager.Instance.currentPlayState == GamePlayStates.AlterTower
            || GameManager.Instance.currentGameState == GameStates.Win
            || GameManager.Instance.currentGameState == GameStates.Lose
            || GameManager.Instance.currentGameState == GameStates.StageOver)
		{
			return false;
		}

        // Pinch twist and zoom only apply while playing or paused.
        if (GameManager.Instance.currentGameState != GameStates.Play
            && GameManager.Instance.currentGameState != GameStates.Pause)
            return false;

        // map twist
        Vector2 vecFingers = (fingerOne.touch.position - fingerTwo.touch.position);
		// The vector between the two fingers one frame ago, rebuilt by subtracting each finger's
		// delta from its position.
		Vector2 prevVecFingers = (fingerOne.touch.position - fingerOne.touchDeltaPosition)
			- (fingerTwo.touch.position - fingerTwo.touchDeltaPosition);

		var am = prevVecFingers;
		var bm = vecFingers;
		// Both vectors are normalized. If the fingers coincide, a magnitude is zero, the division
		// yields NaN, the comparison below is false and no twist happens.
		Vector2 Am = am / am.magnitude;
		Vector2 Bm = bm / bm.magnitude;

		var skalyarnoe = Vector2.Dot(Am, Bm);

		// Below 0.9998 the vector has turned by more than about 0.02 radians (about 1.15 degrees).
		// Smaller turns are ignored.
		if (skalyarnoe < 0.9998f)
		{
			var pm = Mathf.Acos(skalyarnoe);

			Vector3 a1 = new Vector3(prevVecFingers.x, prevVecFingers.y, 0);
			Vector3 b1 = new Vector3(vecFingers.x, vecFingers.y, 0);
			Vector3 c1 = Vector3.Cross(a1, b1);
			// The z of the normalized cross product is ±1 and gives the turning direction on
			// screen; −1 makes the angle negative.
			var segment = c1.normalized.z;
			if (segment == -1)
			{
				// pm is in radians and is scaled by _rotateSensitive / _screenRatio: 0.05 × 20 / 1
				// gives 1 before OnTwist applies the map's own sensitivity.
				OnTwist(-1f * pm*(_rotateSensitive / _screenRatio), segment);
			}
			else
			{
				OnTwist(pm*(_rotateSensitive / _screenRatio), segment);
			}
		}

		// map zoom
		var magnDinstansceDelta = vecFingers.magnitude - prevVecFingers.magnitude;
		// The change in finger distance in pixels is the zoom amount. Spreading the fingers gives
		// a positive value and moves the camera forward. Changes up to _zoomSensitive are ignored.
		if (Mathf.Abs(magnDinstansceDelta) > _zoomSensitive)
		{
			OnZoom(magnDinstansceDelta);
			return false;
		}

		// Returns false when a zoom was applied and true otherwise, also after a twist alone.
		return true;
	}
	#endregion




	/// <summary>
	/// Finds the look at point.
	/// </summary>
	void FindLookAtPoint()
	{
		// Casts the camera's forward ray onto the camera-controller layer. On a hit it updates
		// _lookAtPoint and _zoomDistance; on a miss both keep their old values.
		Ray ray = new Ray(_cameraTransform.position, _cameraTransform.forward);

        LayerMask mask = (1 << LayerMask.NameToLayer(Constants.CAMERA_CONTROLLER_LAYER));
		
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, mask))
		{
			_lookAtPoint = hit.point;
			_zoomDistance = (_cameraTransform.position - _lookAtPoint).magnitude;
		}

		// Yaw is refreshed on every call, hit or miss.
		_yCameraRotation = _cameraTransform.rotation.eulerAngles.y;
	}

    #region CameraTween

    /// <summary>
    /// Places info's transform at yaw tValue with its current pitch, _zoomDistance behind
    /// _lookAtPoint. This orbits the look point at a fixed distance.
    /// </summary>
    void CameraTwistActionUpdate( float tValue)
    {
        Vector3 oldPos = info.transform.eulerAngles;

        float fltPitch=oldPos.x;
        Quaternion rotateEuler = Quaternion.Euler(fltPitch, tValue, 0);
        Vector3 vecRotate =  rotateEuler * new Vector3(0, 0, -_zoomDistance)+_lookAtPoint;

        info.transform.rotation = rotateEuler;
        info.transform.position = vecRotate;
    }

    /// <summary>
    /// Wraps the angle by 360 at most once, then clamps it: 370 becomes 10, −400 becomes −40, and
    /// 800 becomes 440 before clamping.
    /// </summary>
    private float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }

    private Vector3 ClampedZoomPosition(Transform transformToClamp, float min, float max, bool zoomIn)
    {
        // Divides the clip range into the controller's zoomStepCount steps. Range 20–80 with 6
        // steps gives 10, and zooming in subtracts one step from _zoomDistance.
        float zoomStepSize = (max - min) / _mainCameraProperties.controller.zoomStepCount;

        float clampedZoomDistance = _zoomDistance - zoomStepSize * (zoomIn ? 1 : -1);

        clampedZoomDistance = Mathf.Clamp(clampedZoomDistance, min, max);

        // The result is the clamped distance back along the camera's forward from the pivot, or
        // from the origin when there is no pivot.
        Vector3 clampedPosition = (null != _lookAtTransform ? _lookAtTransform.position : Vector3.zero) - (_cameraTransform.forward * clampedZoomDistance);

        return clampedPosition;
    }

    /// <summary>
    /// Clamps _zoomDistance into [min, max], stores it, and returns the point that far back along
    /// the camera's forward from _lookAtPoint.
    /// </summary>
    private Vector3 ClampedSmoothZoomPosition(Transform transformToClamp, float min, float max, bool zoomIn)
    {
        float clampedZoomDistance = Mathf.Clamp(_zoomDistance, min, max);

        // With clipNear 20 and clipFar 80, a distance of 15 becomes 20 and the camera is pushed
        // back to 20 units from the look point.
        Vector3 clampedPosition = (null != _lookAtTransform? _lookAtPoint : Vector3.zero) - (_cameraTransform.forward * clampedZoomDistance);

        _zoomDistance = clampedZoomDistance;

        return clampedPosition;
    }

    /// <summary>
    /// Both completion callbacks recompute the look point and zoom distance after a tween has moved
    /// the camera.
    /// </summary>
    public void OnCameraActionDone()
    {
        FindLookAtPoint();
    }

    public void OnCameraZoomActionDone()
    {
        FindLookAtPoint();
    }

    /// <summary>
    /// Grayscale tween update: writes the tweened value into the effect's intensity.
    /// </summary>
    public void ChangeGrayscaleIntensity(float intensity)
    {
        if (null != _grayscaler)
        {
            _grayscaler.lumIntensity = intensity;
        }
    }

    public void ChangeFogIntensity(float intensity)
    {
        if (null != _foger)
        {
            _currentFogValue = intensity;
            // Maps intensity to distance: 0 gives DefaultFar + 5 and 1 gives DefaultFar, so a
            // higher intensity pulls the fog closer.
            _foger.fogFar = 5f - 5f * intensity + _foger.DefaultFar;
        }
    }

    /// <summary>
    /// The effect is disabled only when the tween ended at intensity 0; after a fade-in it stays
    /// on.
    /// </summary>
    public void OnCompleteGrayscale()
    {
        if (null != _grayscaler)
        {
            if (_grayscaler.lumIntensity == 0)
            {
                _grayscaler.enabled = false;
            }
            _grayscaler.isRunning = false;
        }
    }

    /// <summary>
    /// Disables fog once fogFar ≥ DefaultFar + 1, which ChangeFogIntensity produces for intensities
    /// up to 0.8. A finished fade-out to 0 turns fog off, while a finished fade-in to 1 leaves it
    /// on.
    /// </summary>
    public void OnCompleteFoger()
    {
        // reduce effect performance
        if (null != _foger && _foger.fogFar >= _foger.DefaultFar + 1f)
        {
            _foger.enabled = false;
        }
    }

    #endregion

    void OnDrawGizmos()
    {
        // Editor gizmos: a blue line and a radius-5 sphere for the pivot, and the pan limit
        // rectangle in green when MapManager asks for it.
        if (GameManager.Exists && null != _cameraTransform && null != _lookAtTransform)
        {
            // Draw lookAt axis
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(_cameraTransform.position, _lookAtTransform.position);
            Gizmos.DrawSphere(_lookAtTransform.position, 5);

            // Draw limit rectangle
            if (null != MapManager.Instance && MapManager.Instance.drawRectangle && _mainCameraProperties != null)
            {
                Rect r = _mainCameraProperties.limitRectangle.GetRect();

                Gizmos.color = Color.green;
                {
                    // The rectangle lies on the y = 0 plane, with the Rect's y and height mapped
                    // to world z, matching the clamping in OnDragMap.
                    Vector3 p1 = new Vector3(r.x, 0, r.y);
                    Vector3 p2 = new Vector3(r.x, 0, r.y + r.height);
                    Vector3 p3 = new Vector3(r.x + r.width, 0, r.y);
                    Vector3 p4 = new Vector3(r.x + r.width, 0, r.y + r.height);

                    Gizmos.DrawLine(p1, p2);
                    Gizmos.DrawLine(p1, p3);
                    Gizmos.DrawLine(p2, p4);
                    Gizmos.DrawLine(p3, p4);
                }
            }
        }

    }

	/// <summary>
	/// Processes the touching of the field
	/// </summary>
	/// <returns>The process.</returns>
	bool OnTap(Vector2 position)
	{
        if (isDebug)
        {
            Debug.LogWarning("OnTap");
        }

        if (null == _camera)
        {
            _camera = Camera.main;
        }

		// Casts through tiles and towers and hands every hit to CheckRaycastHit with count 1;
		// returns false.
		Ray ray = _camera.ScreenPointToRay(position);
        RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, (1 << LayerMask.NameToLayer(Constants.TILES_LAYER)) + (1 << (LayerMask.NameToLayer(Constants.TOWERS_LAYER) & 31)));
        MapManager.Instance.CheckRaycastHit(hits, 1);
        return false;
	}

    bool OnClickMap(Vector2 position)
    {
        if (isDebug)
        {
            Debug.LogWarning("OnClickMap");
        }

        if (null == _camera)
        {
            _camera = Camera.main;
        }

        Ray ray = _camera.ScreenPointToRay(position);
        // Casts through tiles only and passes a single chosen hit to CheckRaycastHit. It always
        // returns true, whether or not a tile was hit.
        RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, (1 << LayerMask.NameToLayer(Constants.TILES_LAYER)) );

        if (hits.Length > 0)
        {
            RaycastHit[] rh = new RaycastHit[1];
            // GetCorrectHit must return a value whenever hits is non-empty, since .Value on an
            // empty nullable throws InvalidOperationException.
            rh[0] =   MapManager.Instance.GetCorrectHit(hits).Value;
            MapManager.Instance.CheckRaycastHit(rh, 1);
        }
        return true;
    }

	/// <summary>
	/// Processes the doubletap of the field
	/// </summary>
	/// <returns>The double tap.</returns>
	bool OnDoubleTapOrClick(Vector2 position)
	{        
		// Casts against all layers with Camera.main and passes the hits with count 2.
		Ray ray = Camera.main.ScreenPointToRay(position);
        RaycastHit[] hits = Physics.RaycastAll(ray);
		
		MapManager.Instance.CheckRaycastHit(hits, 2);

		return false;
	}

	/// Camera control methods
	#region Move/Rotate/Zoom

	/// <summary>
	/// Processes the displacement of the field
	/// </summary>
	/// <returns>The drag.</returns>
	/// <param name="deltaPosition">Delta position.</param>
	void OnDragMap(Vector2 deltaPosition, bool startDrag = false)
	{
        if (isDebug)
        {
            Debug.LogWarning("OnDragMap");
        }

        if (null != _lookAtTransform)
		{

        	// Pans are clamped to the map's limit rectangle. In print-screen mode the limit
        	// becomes a 10000-unit square centred on the origin.
        	Rect trackingLimits = (ConsoleManager.Instance != null && ConsoleManager.Instance.PrintScreenMode) ?
                new Rect(-5000.0f, -5000.0f, 10000f, 10000f) :
				_mainCameraProperties.limitRectangle.GetRect();

			Quaternion rotateEuler = _cameraTransform.rotation;
			// The pivot copies the camera rotation so that a Self-space move follows the view
			// direction.
			_lookAtTransform.rotation = rotateEuler;
			// With startDrag, the delta is scaled by unscaled frame time and panSpeed, and its x
			// part also by 1 / _screenRatio. The pivot moves in its own axes, so y in the delta
			// becomes forward/back along the view.
			if(startDrag)
			{
				_lookAtTransform.Translate(
					-deltaPosition.x * (Time.deltaTime / Time.timeScale) * (panSpeed / _screenRatio),
					0,
					-deltaPosition.y * (Time.deltaTime / Time.timeScale) * panSpeed, Space.Self);
			}
			else
			{
				// Otherwise the delta is a world distance on the ground plane and the pivot moves
				// by exactly its negation.
				_lookAtTransform.Translate(
					-deltaPosition.x,
					0,
					-deltaPosition.y,
					Space.World);
			}

			// The rectangle's x range clamps world x and its y range clamps world z.
			float clampedX = Mathf.Clamp(_lookAtTransform.position.x, trackingLimits.xMin, trackingLimits.xMax);
			float clampedY = Mathf.Clamp(_lookAtTransform.position.z, trackingLimits.yMin, trackingLimits.yMax);

			// The pivot's height is set to the last look point's height, keeping it on the map
			// surface.
			_lookAtTransform.position = new Vector3(clampedX, _lookAtPoint.y, clampedY);

			if(Screen.fullScreen && Application.platform == RuntimePlatform.OSXWebPlayer)
			{
				Logger.LogInfo("lookAtTransform.position " + _lookAtTransform.position);
			}

			// The camera keeps its rotation and sits _zoomDistance behind the new pivot. With zoom
			// 50, that is 50 units back along its view direction.
			var newCamPos = rotateEuler * new Vector3(0, 0, -_zoomDistance) + _lookAtTransform.position;
			_cameraTransform.position = newCamPos;

			// The look point and zoom distance are recomputed from the moved camera.
			FindLookAtPoint();
		}
	}

	/// <summary>
	/// Processes the zoom of the field according to the sensitive
	/// </summary>
	/// <returns>The zoom.</returns>
	/// <param name="magnDinstansceDelta">Magn dinstance delta.</param>
	void OnZoom(float magnDinstansceDelta)
    {
        // No zooming while focused.
        if (_focused)
            return;

		if(Screen.fullScreen && Application.platform == RuntimePlatform.OSXWebPlayer)
		{
			Logger.LogInfo("OnZoom " + magnDinstansceDelta);
		}

		// The camera first moves along its own forward by the delta. FindLookAtPoint then measures
		// the new distance, and the clamp moves the camera back inside the allowed range.
		_cameraTransform.Translate(Vector3.forward * magnDinstansceDelta);
		FindLookAtPoint();
        Vector3 pos;
        // Print-screen mode allows any distance from 0 to 10000 instead of the map's clip range.
        if (ConsoleManager.Instance != null && ConsoleManager.Instance.PrintScreenMode) {
            pos = ClampedSmoothZoomPosition(_cameraTransform, 0, 10000f, magnDinstansceDelta > 0);
        } else {
		    pos = ClampedSmoothZoomPosition(_cameraTransform, _mainCameraProperties.controller.clipNear, _mainCameraProperties.controller.clipFar, magnDinstansceDelta > 0);
        }

		_cameraTransform.position = pos;
	}


    	/// <summary>
	/// Processes the twist, zoom and displacement of the field
	/// </summary>
	/// <param name="rotAngle">Angle</param>
    void OnTwist(float rotAngle, float fltRotDir)
    {
        if (null != _lookAtTransform)
        {
            // Orbits around the pivot about world up, with the angle scaled again by the map
            // controller's rotateSensitive. The camera is then turned to face the pivot exactly.
            _cameraTransform.RotateAround(_lookAtTransform.position, Vector3.up, rotAngle * _mainCameraProperties.controller.rotateSensitive);
            _cameraTransform.LookAt(_lookAtTransform.position);
        }
    }

    /// <summary>
    /// Rotates the camera around the look at point following the horizontal mouse movement.
    /// </summary>
    void OnMouseRotate()
    {
        if (isDebug)
        {
            Debug.LogWarning("OnMouseRotate");
        }

        if (_lookAtTransform)
        {
            // Horizontal mouse movement below 0.01 is ignored.
            if (Mathf.Abs(Input.GetAxis("Mouse X")) < 0.01f)
                return;

            // Yaw accumulates in _yCameraRotation; the camera's current pitch is kept and roll is
            // zeroed.
            _yCameraRotation += Input.GetAxis("Mouse X") * _rotateSensitive;

            Quaternion rotateEuler = Quaternion.Euler(_cameraTransform.rotation.eulerAngles.x, _yCameraRotation, 0);
            // The camera is rebuilt _zoomDistance behind the pivot at the new rotation, then the
            // distance is remeasured and clamped to the clip range.
            Vector3 newCamPos = rotateEuler * new Vector3(0, 0, -_zoomDistance) + _lookAtTransform.position;

            _cameraTransform.rotation = rotateEuler;
            _cameraTransform.position = newCamPos;

            FindLookAtPoint();

            Vector3 pos = ClampedSmoothZoomPosition(_cameraTransform, _mainCameraProperties.controller.clipNear, _mainCameraProperties.controller.clipFar, false);
            _cameraTransform.position = pos;
        }
    }

    #endregion

    /// <summary>
    /// Blocks the camera for a second, then lets the touch manager deliver events to it.
    /// </summary>
    /// <returns>IEnumerator coroutine</returns>
    IEnumerator StartTouchManagerReadyCoroutine()
    {
        // _focused is held during the wait so that drags and clicks cannot enable listening early.
        // WaitForSeconds counts scaled game time.
        _focused = true;
        yield return new WaitForSeconds(1.0f);
        TouchManager.Instance.SetReadyToListen(this, true);
        _focused = false;
    }  

	/// <summary>
	/// Leaving the level switches effects off, saves the camera pose, drops the shake handler,
	/// resets the container, stops clips and removes the free camera component.
	/// </summary>
	void OnExit()
	{
		if (null != _grayscaler)
		{
			_grayscaler.lumIntensity = 0;
			_grayscaler.enabled = false;
            _grayscaler.isRunning = false;
		}

		if (null != _foger)
		{
			_foger.enabled = false;
		}

		// Save the camera position
        SaveCameraPosition();

		// Listeners destruction
		GlobalEventManager.Instance.RemoveEventHandler(com.fenbenix.td.core.GlobalEvents.SHAKE_CAMERA, StartShaking);

        _camContainer.transform.position = Vector3.zero;
        _cameraAnimator.StopAnimations();

        if (null != _freeCamera)
        {
            Destroy(_freeCamera);
        }
	}

    /// <summary>
    /// Saves the pose only when not focused, not in a random mode, and with no camera clip playing.
    /// This avoids storing a cutscene or focus pose as the player's view.
    /// </summary>
    void SaveCameraPosition()
    {
        if (!_focused
            && !GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode) 
            && !_cameraAnimator.isPlaying)
        {
            FindLookAtPoint();
            // Six floats are stored under the level key plus a suffix. GameStateHasChanged reads
            // back these exact keys and uses them only when all three of a group exist.
            PlayerPrefs.SetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraX", _cameraTransform.position.x);
            PlayerPrefs.SetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraY", _cameraTransform.position.y);
            PlayerPrefs.SetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraZ", _cameraTransform.position.z);
            PlayerPrefs.SetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookX", _lookAtTransform.position.x);
            PlayerPrefs.SetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookY", _lookAtTransform.position.y);
            PlayerPrefs.SetFloat(LevelManager.Instance.CurrentLevelKey + "_defaultCameraLookZ", _lookAtTransform.position.z);

            // The saved pose also becomes the in-memory default, so a following Reset or Start
            // returns to it.
            _defaultCameraPosition = new Vector3(_cameraTransform.position.x, _cameraTransform.position.y, _cameraTransform.position.z);
            _defaultCameraRotation = Quaternion.LookRotation(new Vector3(_lookAtTransform.position.x, _lookAtTransform.position.y, _lookAtTransform.position.z) - _defaultCameraPosition);
        }
    }

	/// <summary>
	/// Unsubscribes from game and play states and resolution changes. The singleton field is
	/// cleared only if it still points to this object.
	/// </summary>
	void OnDestroy () {
        if (null != GameManager.Instance)
        {
            GameManager.Instance.onStateChanged -= this.GameStateHasChanged;
            GameManager.Instance.onPlayStateChanged -= this.GamePlayStateHasChanged;
        }
		if(_instance == this)
			_instance = null;

		if(ScreenResolutionManager.Instance != null)
		{
			ScreenResolutionManager.Instance.ChangedResolution -= this.Handle_resolutionManagerChangedResolution;
		}
	}

	/// <summary>
	/// Serialized gate for pad buttons, zoom and cursor movement. EnableInput switches it off for
	/// cutscenes and focus when a pad is connected, and back on in UnfocusDone.
	/// </summary>
	[SerializeField]
	private bool _enablePadInput = true;
	public void EnableInput( bool value )
	{
		_enablePadInput = value;
	}
}
