/*
 * Singleton loading screen whose progress bar moves from a start to an end value by a fixed step
 * each frame. A later instance takes over in Awake: it reparents the existing background, bar and
 * tween container under its own hierarchy, adopts the older instance's components, destroys its
 * own duplicates and deactivates the older object. StartLoadScreen or ContinueLoadScreen shows the
 * screen and sets the target, and Update advances the bar until OnComplete stops it and may hide
 * it. Showing and hiding run through tweenContainer, and HideFinished completes a hide and calls
 * GetReadyToShow to prepare the tint.
 */
using UnityEngine;


using JsonFx.Json;

public class UILoadScreen : BaseMediator 
{
	public GameObject loadBG;
	public GameObject loadBar;
	public LoaderPanelController loadPanelController;
	public UISprite localizationLogoText;
	public UIFilledSprite tintSprite;
	
	public UITweenContainer tweenContainer;
	public UITweenContainer tweenContainerShow;
	public UILabel releaseVersionLabel;
	private bool _showed = false;
	private float _end;
	private bool _closeAtEnd;
	private float _speed;

	public bool InProgress { get; set; }
	public bool IsHiden { get; private set; }

	public float CurrentProgress
	{
		get
		{
			if (loadPanelController != null)
			{
				return loadPanelController.ProgressValue;
			}
			return 0;
		}
	}

	public static UILoadScreen Instance { get; private set; }
	
	/// <summary>
	/// Takes the other instance's component and destroys the game object of the one it replaces. A
	/// null newValue leaves ptr and both objects as they are.
	/// </summary>
	private void ChangeAndDestroy<T>(ref T ptr, T newValue) where T : Component
	{
        if (newValue == null)
            return;
            
		T oldValue = ptr;
		ptr = newValue;
		DestroyObject(oldValue.gameObject);
	}
    
	/// <summary>
	/// Unlike the component overload, this has no null check: ptr always takes newValue and the old
	/// object is destroyed.
	/// </summary>
	private void ChangeAndDestroy(ref GameObject ptr, GameObject newValue)
	{
		GameObject oldValue = ptr;
		ptr = newValue;
		DestroyObject(oldValue);
	}

	public override void Awake()
	{
		if (Instance != null)
		{
			// Reparenting first moves the surviving objects under this instance's hierarchy,
			// before the duplicates here are destroyed.
			Instance.loadBG.transform.parent = loadBG.transform.parent;
			Instance.loadBar.transform.parent = loadBar.transform.parent;
            Instance.tweenContainer.transform.parent = tweenContainer.transform.parent;
			
			ChangeAndDestroy(ref loadPanelController, Instance.loadPanelController);
			ChangeAndDestroy(ref localizationLogoText, Instance.localizationLogoText);
			ChangeAndDestroy(ref tintSprite, Instance.tintSprite);
			ChangeAndDestroy(ref tweenContainer, Instance.tweenContainer);
			ChangeAndDestroy(ref tweenContainerShow, Instance.tweenContainerShow);

			ChangeAndDestroy(ref loadBG, Instance.loadBG);
			ChangeAndDestroy(ref loadBar, Instance.loadBar);

			Instance.gameObject.SetActive(false);
			
			// Anchors on the children of the Camera child are pointed at that child's Camera, so
			// the adopted objects follow this instance's camera.
			Transform cameraRoot = transform.FindChild("Camera");
				
			for(int i = 0; i < cameraRoot.childCount; ++i)
			{
				Transform camera = cameraRoot.GetChild(i);
				
				UIAnchor anchor = camera.GetComponent<UIAnchor>();
				if (anchor != null)
				{
					anchor.uiCamera = cameraRoot.GetComponent<Camera>();
				}
			}

			// Scales are reset to one after reparenting, because setting a transform's parent
			// keeps its world scale and can leave a different local scale.
			loadBG.transform.localScale = new Vector3(1f, 1f, 1f);
			loadBar.transform.localScale = new Vector3(1f, 1f, 1f);
            tweenContainer.transform.localScale = new Vector3(1f, 1f, 1f);
		}

		Instance = this;
        
        base.Awake();
	}

	public override void Start()
	{
		base.Start();
		
		if (localizationLogoText != null)
		{
			loadPanelController.LabelText = Localization.instance.Get("#DOWNLOADING");
			
			if(Localization.instance.currentLanguage == "Russian")
			{
				localizationLogoText.spriteName = "Loading_logo_localtext";
			}
			else
				localizationLogoText.spriteName = "Loading_logo_text_eng";
		}

		if (releaseVersionLabel != null)
		{
			releaseVersionLabel.text = GlobalPreferences.Instance.GetVersion();
		}
	}

	public void ContinueLoadScreen(float end, string text, int frameDuration, bool updateHints, bool closeAtEnd)
	{
		StartLoadScreen(loadPanelController.ProgressValue, end, text, frameDuration, updateHints, closeAtEnd);
	}

	public void StartLoadScreen(float start, float end, string text, int frameDuration, bool updateHints = false, bool closeAtEnd = false)
	{
		Show(true);

		loadPanelController.ProgressValue = start;
		_end = end;
		_closeAtEnd = closeAtEnd;
		// Step per Update: start 0.2, end 0.8 and frameDuration 30 give 0.02 per frame, reaching
		// the end after 30 frames.
		_speed = (end - start)/ frameDuration;

		// Text goes to LabelText only when updateHints is set and text is non-null; otherwise it
		// goes to LabelTextNoTooltip.
		if (updateHints && text != null)
		{
			loadPanelController.LabelText = text;
		}
		else
		{
			loadPanelController.LabelTextNoTooltip = text;
		}
	}

	public override void Update()
	{
		if (InProgress)
		{
			float progress = loadPanelController.ProgressValue;
			if (progress < _end)
			{
				// The step is clamped so the bar never passes _end: from 0.79 with step 0.02 and
				// end 0.8, it lands on 0.8.
				if (progress + _speed > _end)
				{
					progress = _end;
				}
				else
				{
					progress += _speed;
				}

				loadPanelController.ProgressValue = progress;
			}
			
			if (progress >= _end)
			{
				OnComplete();
			}
		}
	}

	private void OnComplete()
	{
		InProgress = false;
		loadPanelController.ProgressValue = _end;
		if (_closeAtEnd)
		{
			Show(false);
		}
	}

	public void GetReadyToShow(bool direction)
	{
		// When hiding, nothing is done while the tint is still mostly opaque, with alpha above
		// 0.5.
		if (!direction)
			if (tintSprite.color.a > 0.5f)
				return;
		
		if (null != tintSprite)
		{
			tintSprite.enabled = true;
			tintSprite.cachedTransform.localPosition = Vector3.zero;
		}
		
		if(direction)
		{
			tweenContainerShow.AllTweensFinished -= HideTint;
			tweenContainerShow.AllTweensFinished += HideTint;
		}
		
		if(null != tweenContainerShow)
		{
			// Play(false) runs only when the screen is hidden.
			if (!IsHiden && !direction) return;
			tweenContainerShow.Play(direction);
		}
	}
	
	private void HideTint(object sender, System.EventArgs e)
	{
		if (null != tweenContainerShow)
		{
			tweenContainerShow.AllTweensFinished -= HideTint;
		}
		
		if (null != tintSprite)
		{
			tintSprite.cachedTransform.localPosition = new Vector3(0f, -7000, 0f);
			tintSprite.enabled = false;
		}
	}

	public void Show(bool show)
	{
		InProgress = show;
		IsHiden = !show;
        
        if (show)
        {
			Application.backgroundLoadingPriority = ThreadPriority.High;
        }
        else
        {
			Application.backgroundLoadingPriority = ThreadPriority.Low;
        }
        
		// Showing again while already shown only refreshes the flags and loading priority; the
		// tweens are not replayed.
		if (show && _showed)
			return;
        
		_showed = show;

		if (null != tweenContainer)
		{
			if (show)
			{
				// Removing HideFinished here stops a hide still in progress from deactivating the
				// screen after it has been shown again.
				tweenContainer.AllTweensFinished -= HideFinished;
				tweenContainer.Play(false);
				loadBG.SetActive(show);
				loadBar.SetActive(show);
			}
			else
			{
				tweenContainer.AllTweensFinished -= HideFinished;
				tweenContainer.AllTweensFinished += HideFinished;
				tweenContainer.Play(true);
			}
		}
		else
		{
			loadBG.SetActive(show);
			loadBar.SetActive(show);	
		}
	}
    
    private void HideFinished(object sender, System.EventArgs e)
    {
       	tweenContainer.AllTweensFinished -= HideFinished;
        
        // Runs once the hide tweens finish, so the objects are deactivated only after the
        // animation has played.
        InProgress = false;
        IsHiden = true;
        loadBG.SetActive(false);
        loadBar.SetActive(false);

	 	_showed = false;
		
		if (null != tintSprite)
		{
			tintSprite.cachedTransform.localPosition = Vector3.zero;
		}
		
		GetReadyToShow(true);
    }
	
	void OnDestroy()
	{
		if (null != tweenContainer)
		{
			tweenContainer.AllTweensFinished -= HideFinished;
		}
	}
}
