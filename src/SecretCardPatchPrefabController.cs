/*
 * Drives one card slot in a card-choice UI. Its setters switch groups of sprites, colliders and
 * child objects for enabled, blocked, chest and cost-type states. NGUI's OnClick is re-raised as
 * the Click event. Update raycasts the mouse only when no gamepad is connected and resets the
 * hover look. PlayFX and PlayUseFx start the particle effects that Awake stops.
 */
using UnityEngine;
using System;

public class SecretCardPatchPrefabController : MonoBehaviour {
	public int count = 0;
	
	public Transform block;
	public Transform back;
	public UnityEngine.ParticleSystem fxOpen;
	public UnityEngine.ParticleSystem fxUse;

	public UISlicedSprite card;
	public UISlicedSprite checkSprite;
	public UISprite bg;
	public BoxCollider colliderBox;
	public UILabel price;
	public UISprite blockerSprite;          // спрайт - темная полупрозрачная "загородка" - от кликов и для заблокированных
	public UISprite chest; // спрайт ларца (спрайт или картинка)
	public GameObject moreLabel;
	
	public UISlicedSprite rubashka; //"рубашка" для сундука
	
	public UISprite silverSprite; //спрайт сребра для стоимости
	public UISprite videoSprite; //спрайт видео для стоимости
	
	Camera cam;
	RaycastHit hit;
	Ray ray;

	private readonly string SILVER_ICON_GAMEOBJ_NAME = "silverIcon";

	bool _allowRollOverSprite;
	/// <summary>
	/// This property can only be written. False shows the blocker sprite over the card and true
	/// hides it.
	/// </summary>
	public bool AllowRollOverSprite
	{
		set
		{
			_allowRollOverSprite = value;
			
			if (_allowRollOverSprite == false)
			{
				blockerSprite.enabled = true;
			}
			else
			{
				blockerSprite.enabled = false;
			}
		}
	}
	
	bool _allowedOpenForVideo;
	/// <summary>
	/// A video cost shows the video icon and hides the silver icon and the more label. Otherwise
	/// the reverse applies.
	/// </summary>
	public bool AllowedOpenForVideo
	{
		get {return _allowedOpenForVideo;}
		set
		{
			_allowedOpenForVideo = value;
			videoSprite.gameObject.SetActive(value);
			silverSprite.gameObject.SetActive(!value);
			moreLabel.SetActive(!value);
		}
	}
	
	public bool Enabled {
		get { return card.enabled; }
		set {
			card.enabled = value;
			colliderBox.enabled = value;
			// The chest is always hidden here, so ShowChest sets Enabled before turning the chest
			// back on.
			chest.enabled = false;
		}
	}

	bool isBlocked;
	public bool IsBlocked
	{
		get {return isBlocked;}
		set
		{
			isBlocked = value;
			block.gameObject.SetActive (isBlocked);
			bg.enabled = isBlocked;
			chest.enabled = false;
			
			// The silver icon shows only on a blocked slot that is not opened by video.
			if (_allowedOpenForVideo)
			{
				silverSprite.gameObject.SetActive(false);
			}
			else
			{
				silverSprite.gameObject.SetActive(isBlocked);
			}
		}
	}
	
	
	public void ShowChest(bool blocked, string spriteName) {
        chest.spriteName = spriteName;
		// A blocked chest shows at half alpha with the card and collider disabled, under the
		// blocker and the cover sprite. An unblocked chest enables the card and hides both
		// overlays.
		if (blocked) {
			Enabled = false;
			chest.enabled = true;
			chest.alpha = 0.5f;
			blockerSprite.enabled = true;
			rubashka.enabled = true;
		} else {
			Enabled = true;
			chest.enabled = true;
			blockerSprite.enabled = false;
			rubashka.enabled = false;
		}
	}
	
	// Use this for initialization
	void Awake () {
		// A scene object named "GUICamera" with a Camera component must exist when this wakes.
		GameObject controlObject = GameObject.Find("GUICamera");
		cam = controlObject.GetComponent<Camera>();
		
		// The effects are stopped at start, so they run only after PlayFX or PlayUseFx.
		if (fxOpen != null && fxOpen.isPlaying)
		{
			fxOpen.Stop();
		}
		
		if (fxUse != null && fxUse.isPlaying)
		{
			fxUse.Stop();
		}
		
		if (videoSprite != null)
		{
			videoSprite.gameObject.SetActive (false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Mouse hover is checked only when no pad manager exists or it reports no pads.
		if (PadControllerManager.Exists == false || PadControllerManager.Instance.PadCount () <= 0)
		{
			ray = cam.ScreenPointToRay(Input.mousePosition);
			// The hit must be this object's own BoxCollider and the GUI must not be locked. Any
			// other result counts as an exit.
			if (Physics.Raycast(ray, out hit) && hit.collider.Equals(gameObject.GetComponent<BoxCollider>()) && !GUIUtils.IsLocked)
			{
				onMouseOver();
			}
			else
			{
				onMouseExit();
			}
			
			// Holding the left button forces the exit look every frame, even over the card.
			if (Input.GetMouseButton (0)) {
				onMouseExit();
			}
		}
	}
	
	public event EventHandler Click;

	void OnClick() {
		// This checks the component's own enabled flag, not the Enabled property that tracks the
		// card sprite.
		if (enabled) {
			if (Click != null) {
				Click(this, EventArgs.Empty);
			}
		}
	}
	
	public void PlayFX() {
		if (fxOpen != null && !fxOpen.isPlaying)
		{
			fxOpen.Play();
		}
	}

	public void PlayUseFx() {
		if (fxOpen != null && !fxOpen.isPlaying)
		{
			fxOpen.Play();
		}
		if (fxUse != null && !fxUse.isPlaying)
		{
			fxUse.Play();
		}
	}
	
	public void onMouseOver ()
	{
	}
	
	public void onMouseExit ()
	{
		// The guard makes the repeated per-frame calls change nothing once the check sprite is
		// already transparent.
		if (checkSprite.spriteName != "Transparent")
		{
			checkSprite.spriteName = "Transparent";
			block.gameObject.GetComponent<UIPanelAlpha>().alpha = 0.6f;
		}
	}
}
