/*
 * Runs the tutorial overlay around the target that TutorialManager.Instance describes through x,
 * y, sizeX, sizeY and maskType. Start finds the named scene widgets, builds the tint texture,
 * creates a plain and a sliced tint mesh controller, then subscribes to the manager's animation
 * events. AnimationStart hides the hint, arrow and click-here label. AnimationEnd localizes labels
 * once and places the hint, arrow and skip button for CurrentAction. Update keeps visibility and
 * colliders in step with isShown and re-lays the tint mask when the target or screen size changes,
 * rerunning the AnimationEnd layout for 50 frames after a resize.
 */
using UnityEngine;
using System;

public class TutorialPanelController : MonoBehaviour 
{
	public Material		tintMaterial;
	
	private UILabel 	_topAnchor;
	private UILabel 	_rightAnchor = null;
	private BoxCollider _animCollider;
	private UISprite 		_mid;
	private UISlicedSprite 	_midRect;
	
	private UILabel		_clickHere;
	
	private UIPanel 		_arrowContainer;
	private GameObject 	_hint;
	private GameObject 	_hintButton = null;
	private GameObject 	_skipButton;
	private UISlicedSprite	_hintBG;
	private UILabel 	_hintLabel;
	
	private UISprite 	_hintIcon;
	private UISprite 	_hintImage;
	
	private BoxCollider _hintButtonCollider;
	private UILabel 	_hintButtonLabel;
	private UILabel 	_skipButtonLabel;
	
	private UISlicedSprite _hintButtonBG;
	private UISlicedSprite _skipButtonBG;
	
	
	private bool bLocalized = false;
	
	private bool isRequiresArrange = false;
	
	public float arrowAnimTime = 0.3f;
	
	/// <summary>
	/// These hold the values from the last applied layout. The -1 start guarantees the first shown
	/// frame differs and gets laid out.
	/// </summary>
	private float prevX = -1;
    private float prevY = -1;
    private float prevSizeX = -1;
    private float prevSizeY = -1;
    private float prevScreenW = -1;
    private float prevScreenH = -1;
	
	/// <summary>
	/// Update counts this down once per frame. A screen size change resets it to 50, and until it
	/// drops below 0 isRequiresArrange stays set, forcing a full relayout every frame.
	/// </summary>
	private int arrangeDelay = 50; // in frames
	
	private TintMeshController _midMeshController;
	private TintMeshControllerSliced _midRectMeshController;
	
	private GameObject plusButton;
	
	private UIRoot _root = null;
	private Camera _uiCamera = null;
	
	#region Start
	/// <summary>
	/// Every widget is looked up by GameObject name, so each named object must exist and be active
	/// when Start runs; otherwise GetComponent on the null result throws.
	/// </summary>
	private void DoStart()
	{
		_root = NGUITools.FindInParents<UIRoot>(gameObject);
		_uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		
		_animCollider = GameObject.Find("TutorialPrefab").GetComponent<BoxCollider>();
		
		_mid = GameObject.Find("TutorialMid").GetComponent<UISprite>();
		_midRect = GameObject.Find("TutorialMidRect").GetComponent<UISlicedSprite>();
		
		_topAnchor = GameObject.Find("TutorialTopAnchor").GetComponent<UILabel>();
		_rightAnchor = GameObject.Find("TutorialRightAnchor").GetComponent<UILabel>();
		
		_hint = GameObject.Find("TutorialHint");
		
		_hintBG = GameObject.Find("TutorialHintBG").GetComponent<UISlicedSprite>();
		_hintLabel = GameObject.Find("TutorialHintLabel").GetComponent<UILabel>();
		_hintIcon = GameObject.Find("TutorialHintIcon").GetComponent<UISprite>();
		_hintImage = GameObject.Find("TutorialImage").GetComponent<UISprite>();
		_hintButton = GameObject.Find("TutorialHintButton");
		_hintButtonCollider = _hintButton.GetComponent<BoxCollider>();
		_hintButtonLabel = _hintButton.GetComponentInChildren<UILabel>();
		_hintButtonBG = _hintButton.GetComponentInChildren<UISlicedSprite>();
		
		_skipButton = GameObject.Find("TutorialSkipButton");
		_skipButtonLabel = _skipButton.GetComponentInChildren<UILabel>();
		_skipButtonBG = _skipButton.GetComponentInChildren<UISlicedSprite>();
		
		
		_arrowContainer = GameObject.Find("ArrowPanel").GetComponent<UIPanel>();
		_clickHere = GameObject.Find("TutorialClickHere").GetComponent<UILabel>();
		
		// A 1x1 opaque black texture becomes the tint's main texture, and the material colour is
		// set to black with alpha 125 of 255, about 0.49.
		Texture2D t = new Texture2D(1,1);
		t.SetPixel(0, 0, new Color(0,0,0, 1/1));
		t.Apply();
		tintMaterial.mainTexture = t;
		tintMaterial.color = new Color32(0, 0, 0, 125);
		
		// Both controllers share tintMaterial and SetMesh is called once on each. Afterwards only
		// the one chosen by maskType is enabled.
		_midMeshController = new TintMeshController(transform, _mid, tintMaterial, _uiCamera, _root);
		_midMeshController.SetMesh();
		
		_midRectMeshController = new TintMeshControllerSliced(transform, _midRect, tintMaterial, _uiCamera, _root);
		_midRectMeshController.SetMesh();
		
		// On the Windows web player, standalone and editor, the panel is moved half a unit left
		// and up, and to z 2.
		if ((Application.platform == RuntimePlatform.WindowsWebPlayer) || (Application.platform == RuntimePlatform.WindowsPlayer) || (Application.platform == RuntimePlatform.WindowsEditor))
		{
			gameObject.transform.localPosition = new Vector3(-0.5f, 0.5f, 2.0f);
		}
	}
	#endregion

	#region MonoBehaviour

	private void Start()
	{
		// DoStart runs before subscribing, so the handlers always find the looked-up references.
		DoStart();
		
		TutorialManager.Instance.AnimationStart += OnAnimationStarted;
		
		TutorialManager.Instance.AnimationEnd += OnAnimationComplete;
	}
	
	#endregion
	
	/// <summary>
	/// Hides the hint, button, arrow and click-here label and enables _animCollider. maskType 0
	/// selects the plain mask and 1 the sliced one; any other value leaves both controllers as they
	/// were.
	/// </summary>
	private void OnAnimationStarted(object sender, EventArgs e)
	{
		_hintBG.enabled = false;
		_hintLabel.enabled = false;
		_hintIcon.enabled = false;
		_hintImage.enabled = false;
		
		_hintButtonCollider.enabled = false;
		_hintButtonLabel.enabled = false;
		_hintButtonBG.enabled = false;
		
		_animCollider.enabled = true;
		_arrowContainer.enabled = false;
		_clickHere.enabled = false;
		
		if (TutorialManager.Instance.maskType == 0)
		{
			_midRectMeshController.enabled = false;
			_midMeshController.enabled = true;
		}
		else if (TutorialManager.Instance.maskType == 1) 
		{
			_midMeshController.enabled = false;
			_midRectMeshController.enabled = true;
		}
	}
	
	private void OnAnimationComplete(object sender, EventArgs e)
	{
		// Localization uses each label's current text as the key, so this runs only once; a second
		// pass would look up text that is already translated.
		if (!bLocalized)
		{
			_clickHere.text = Localization.instance.Get(_clickHere.text);
			_skipButtonLabel.text = Localization.instance.Get(_skipButtonLabel.text);
			_hintButtonLabel.text = Localization.instance.Get(_hintButtonLabel.text);

			bLocalized = true;
		}

		// With no current action, nothing is laid out.
		if (TutorialManager.Instance.CurrentAction != null)
		{
			_animCollider.enabled = TutorialManager.Instance.CurrentAction.isLock;
			
			_hintBG.enabled = TutorialManager.Instance.CurrentAction.isHint;
			_hintIcon.enabled = TutorialManager.Instance.CurrentAction.isHint;
			_hintLabel.enabled = TutorialManager.Instance.CurrentAction.isHint;
			
			// The hint button needs both isHint and hintModal.
			_hintButtonCollider.enabled = TutorialManager.Instance.CurrentAction.isHint && TutorialManager.Instance.CurrentAction.hintModal;
			_hintButtonLabel.enabled = TutorialManager.Instance.CurrentAction.isHint && TutorialManager.Instance.CurrentAction.hintModal;
			_hintButtonBG.enabled = TutorialManager.Instance.CurrentAction.isHint && TutorialManager.Instance.CurrentAction.hintModal;
			
			_skipButton.gameObject.SetActive(!TutorialManager.Instance.CurrentAction.hideSkip);
			
			// The click-here label shows only for non-modal actions whose trigger is Level01 or
			// Level02, and only while PadControllerManager.ContollerEnabled is false.
			_clickHere.enabled = !TutorialManager.Instance.CurrentAction.hintModal
								&& (TutorialManager.Instance.CurrentAction.triggerValue == "Level01" || TutorialManager.Instance.CurrentAction.triggerValue == "Level02")
								&& PadControllerManager.ContollerEnabled == false;
			
			_arrowContainer.enabled = TutorialManager.Instance.CurrentAction.arrow;
			
			_hintLabel.text = Localization.instance.Get(TutorialManager.Instance.CurrentAction.hint);
			
			_hintIcon.spriteName = TutorialManager.Instance.CurrentAction.dialogIcon;
			_hintIcon.MakePixelPerfect();
			
			// The background height is the label's relativeSize.y times its x scale, plus 70 when
			// the button shows or 50 otherwise. Example: 3 and 20 with the button give 60 + 70 =
			// 130.
			_hintBG.cachedTransform.localScale = new Vector3(_hintBG.cachedTransform.localScale.x, 
				_hintLabel.relativeSize.y * _hintLabel.cachedTransform.localScale.x + (_hintButtonLabel.enabled ? 70 : 50), 
			             			                 _hintBG.cachedTransform.localScale.z);
			
			// When the background is taller, the icon is top-aligned inside it; otherwise the icon
			// is centred at 0. Example: background 130 and icon 64 give y = 65 - 32 = 33.
			_hintIcon.cachedTransform.localPosition = new Vector3(_hintIcon.cachedTransform.localPosition.x,
				_hintBG.cachedTransform.localScale.y > _hintIcon.cachedTransform.localScale.y ? _hintBG.cachedTransform.localScale.y / 2 - _hintIcon.cachedTransform.localScale.y / 2 : 0,
				             			_hintIcon.cachedTransform.localPosition.z);

			// When dialogImage is null, the image keeps its current state, which
			// OnAnimationStarted sets to disabled.
			if (TutorialManager.Instance.CurrentAction.dialogImage != null) {
				_hintImage.spriteName = TutorialManager.Instance.CurrentAction.dialogImage;
				_hintImage.MakePixelPerfect();
				
				// The image's top edge sits 40 units below the background's top edge.
				_hintImage.cachedTransform.localPosition = new Vector3(_hintImage.cachedTransform.localPosition.x,
					_hintBG.cachedTransform.localScale.y / 2 - _hintImage.cachedTransform.localScale.y / 2 - 40,
				             			_hintImage.cachedTransform.localPosition.z);

				_hintImage.enabled = true;
			}
			
			// sX and sY are the target centre plus the action's offset. dX and dY are half the
			// target size only on axes with no offset, so an offset point is used as is rather
			// than the target's edge.
			float sX = TutorialManager.Instance.x + TutorialManager.Instance.CurrentAction.targetOffsetX;
			float sY = TutorialManager.Instance.y + TutorialManager.Instance.CurrentAction.targetOffsetY;
			
			float dX = TutorialManager.Instance.CurrentAction.targetOffsetX == 0 ? TutorialManager.Instance.sizeX / 2 : 0;
			float dY = TutorialManager.Instance.CurrentAction.targetOffsetY == 0 ? TutorialManager.Instance.sizeY / 2 : 0;
			
			// The button is centred on the background's bottom edge, 56 units right of the hint
			// origin.
			_hintButton.transform.localPosition = new Vector3(56,
				-1 * _hintBG.cachedTransform.localScale.y / 2,
				                                                   _hintButton.transform.localPosition.z);
			
			float _posX;
			float _posY;
			
			// Actions without objectName get a fixed place: the hint is shown at y 20 and then
			// tweened to y 0.
			if (string.IsNullOrEmpty(TutorialManager.Instance.CurrentAction.objectName))
			{
				_hint.transform.localPosition = new Vector3(-100, 20, _hint.transform.localPosition.z);
				_posX = -100;
				_posY = 0;
				
				//не ставишь координаты диалогу? тогда ставлю в дефолт
			}
			else
			{
				Rect screenSize = GUIUtils.GetScreenSize(_uiCamera, _root);
				int screenWidth = (int)screenSize.width;
				int screenHeight = (int)screenSize.height;
				

				// The hint goes on the side of the target facing the screen centre, with its near
				// edge on the target's edge. Example: x 200, sizeX 100, no offset and background
				// width 300 give 200 - 50 - 150 = 0.
				_posX = TutorialManager.Instance.x > 0 ?
					sX - dX - _hintBG.cachedTransform.localScale.x / 2 :
					sX + dX + _hintBG.cachedTransform.localScale.x / 2;
				
				// The same rule applies vertically, with an extra 30-unit gap.
				_posY = TutorialManager.Instance.y > 0 ?
					sY - dY - _hintBG.cachedTransform.localScale.y / 2 - 30:
					sY + dY + _hintBG.cachedTransform.localScale.y / 2 + 30;
				
				// The hint is first shown 20 units farther from the target than _posY, so the
				// tween below slides it toward the target.
				int height = 20;
				if (TutorialManager.Instance.y > 0)
				{
					height = -height;
				}

				// Coming within 120 units of a side edge triggers the clamp, which then sets the
				// hint 150 units from that edge. Example: width 1024 and background 300 turn any
				// _posX below -242 into -212. The right-edge check runs last, so it wins when the
				// hint fits neither side.
				if (_posX < -screenWidth / 2f + _hintBG.cachedTransform.localScale.x / 2 + 120)
				{
					_posX = -screenWidth / 2f + _hintBG.cachedTransform.localScale.x / 2 + 150;
				}
				if (_posX > screenWidth / 2f - _hintBG.cachedTransform.localScale.x / 2 - 120)
				{
					_posX = screenWidth / 2f - _hintBG.cachedTransform.localScale.x / 2 - 150;
				}
				
				// The bottom margin is 100. The top margin is 100, or 40 when
				// Platforms.LessThen768 is true, and because it is checked last it overrides the
				// bottom one.
				if (_posY < -screenHeight / 2f + _hintBG.cachedTransform.localScale.y / 2 + 100)
				{
					_posY = -screenHeight / 2f + _hintBG.cachedTransform.localScale.y / 2 + 100;
				}
				int borderInt = 100;
				if (Platforms.LessThen768)
				{
					borderInt = 40;
				}
				if (_posY > screenHeight / 2f - _hintBG.cachedTransform.localScale.y / 2 - borderInt) 
				{
					_posY = screenHeight / 2f - _hintBG.cachedTransform.localScale.y / 2 - borderInt;
				}
				_hint.transform.localPosition = new Vector3(_posX, _posY + height, _hint.transform.localPosition.z);
				
			}
			
			// This sets a static iTween default as well as passing islocal, so other iTween calls
			// that omit islocal are affected too. The tween ends at the rounded, unshifted
			// position after 0.6 seconds.
			iTween.Defaults.isLocal = true;
			iTween.MoveTo(_hint.gameObject, iTween.Hash("x", Mathf.RoundToInt(_posX), 
				"y", Mathf.RoundToInt(_posY), 
				"time", 0.6f, "islocal", true));
			
			if (TutorialManager.Instance.CurrentAction.arrow)
			{
			 	// This writes -366 into the action object itself, so the value stays for later
			 	// layouts of that action.
			 	if (Platforms.IsRetina &&  
			        TutorialManager.Instance.CurrentAction.triggerValue.Equals("TalentsBuyButton")) {
					TutorialManager.Instance.CurrentAction.arrowOffsetY= -366;
				}

				
				// Horizontally the arrow sits on the target's edge nearest the screen centre.
				// Vertically it moves from sY toward the centre by dY/2, a quarter of the target
				// height.
				float _arrowPosX = sX > 0 ? sX - dX : sX + dX;
				float _arrowPosY = sY > 0 ? sY - dY / 2 : sY + dY / 2;
				
				// The angle depends on the signs of x and y: (+,+) gives 105, (+,-) 75, (-,+) 255
				// and (-,-) 285. The container is rotated by angle - 90, for example 15 degrees
				// when both are positive.
				float _arrowAngle = TutorialManager.Instance.x > 0 ?
					(TutorialManager.Instance.y > 0 ? 105 : 75) :
					(TutorialManager.Instance.y > 0 ? 255 : 285);
				
				_arrowPosX += TutorialManager.Instance.CurrentAction.arrowOffsetX;
				_arrowPosY += TutorialManager.Instance.CurrentAction.arrowOffsetY;

				// For TalentsBuyButton, the arrow's y follows PlusButton instead. Its origin goes
				// to world space and then into TutorialManager._prefab's local space, and the
				// lookup is cached after the first find.
				if (TutorialManager.Instance.CurrentAction.triggerValue.Equals("TalentsBuyButton"))
				{
					if (plusButton == null)
					{
						plusButton = GameObject.Find("PlusButton");
					}

					Vector3 temp =  plusButton.transform.TransformPoint(new Vector3(0,0,0));
					temp = TutorialManager.Instance._prefab.transform.InverseTransformPoint(temp);

					_arrowPosY = temp.y;
				}
					
				_arrowContainer.cachedTransform.localPosition = new Vector3(_arrowPosX, _arrowPosY, _arrowContainer.cachedTransform.localPosition.z);
				_arrowContainer.cachedTransform.localEulerAngles = new Vector3(0, 0, _arrowAngle - 90);
				
				// The label sits at the target's x, 20 units above its bottom edge.
				_clickHere.cachedTransform.localPosition = new Vector3(TutorialManager.Instance.x, TutorialManager.Instance.y - TutorialManager.Instance.sizeY / 2 + 20, _clickHere.cachedTransform.localPosition.z);
			}
			
			// The skip button's corner is kept 10 units inside the top and right anchors, offset
			// by half its background size.
			_skipButton.transform.localPosition = new Vector3(_rightAnchor.cachedTransform.localPosition.x - 10 - _skipButtonBG.cachedTransform.localScale.x / 2, 
			                                                       _topAnchor.cachedTransform.localPosition.y - 10 - _skipButtonBG.cachedTransform.localScale.y / 2,
			                                                       _skipButton.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Runs every frame. It keeps visibility in step with TutorialManager.isShown, and while the
	/// tutorial is shown it re-lays the tint mask only when the target rectangle or screen size
	/// changed or the rearrange window is open.
	/// </summary>
	private void Update()
	{
		// prevScreenW and prevScreenH are refreshed only after a shown layout, so a size change
		// while hidden re-arms the 50-frame window every frame until the tutorial shows.
		if (Screen.width != prevScreenW || Screen.height != prevScreenH)
		{
			isRequiresArrange = true;
			arrangeDelay = 50;
		}

		if (--arrangeDelay < 0)
		{
			isRequiresArrange = false;
		}
		
		// This acts only when the selected controller's enabled state differs from isShown; the
		// other controller is then switched off.
		if ((TutorialManager.Instance.maskType == 0 && _midMeshController.enabled != TutorialManager.Instance.isShown) 
			|| (TutorialManager.Instance.maskType == 1 && _midRectMeshController.enabled != TutorialManager.Instance.isShown))
		{
			if (TutorialManager.Instance.maskType == 0)
			{
				_midRectMeshController.enabled = false;
				_midMeshController.enabled = TutorialManager.Instance.isShown;
			}
			else if (TutorialManager.Instance.maskType == 1) 
			{
				_midMeshController.enabled = false;
				_midRectMeshController.enabled = TutorialManager.Instance.isShown;
			}
		}

		if (_hintBG.enabled && !TutorialManager.Instance.isShown)
		{
			_hintBG.enabled = false;
			_hintLabel.enabled = false;
			_hintIcon.enabled = false;
			_hintImage.enabled = false;
			_hintButtonCollider.enabled = false;
			_hintButtonLabel.enabled = false;
			_hintButtonBG.enabled = false;
		}
		
		if (!TutorialManager.Instance.isShown)
		{
			_skipButton.gameObject.SetActive(false);
		}

		// While hidden, _animCollider follows isCollider. While shown, isCollider is cleared every
		// frame.
		if (!TutorialManager.Instance.isShown && _animCollider.enabled != TutorialManager.Instance.isCollider)
		{
			_animCollider.enabled = TutorialManager.Instance.isCollider;
		}

		if (TutorialManager.Instance.isShown)
		{
			TutorialManager.Instance.isCollider = false;
		}
		
		// Unity's bool conversion makes this false once the panel object is destroyed.
		if (_arrowContainer && !TutorialManager.Instance.isShown)
		{
			_arrowContainer.enabled = false;
			_clickHere.enabled = false;
		}
		
		if (!TutorialManager.Instance.isShown) return;
		
		// Skips the relayout when nothing it depends on has changed.
		if (TutorialManager.Instance.x == prevX && TutorialManager.Instance.y == prevY && TutorialManager.Instance.sizeX == prevSizeX && TutorialManager.Instance.sizeY == prevSizeY && Screen.width == prevScreenW && Screen.height == prevScreenH && !isRequiresArrange)
		{
			return;
		}
		
		// Coordinates are prepared again before x, y, sizeX and sizeY are read below.
		if (Screen.width != prevScreenW || Screen.height != prevScreenH || isRequiresArrange)
		{
			TutorialManager.Instance.PrepareCurrentActionCoords();
		}
		
		if (TutorialManager.Instance.maskType == 0)
		{
			_midRectMeshController.enabled = false;
			_midMeshController.enabled = true;
			
			_midMeshController.SetAlpha(_mid.color.a);
			_midMeshController.SetTintPosition(
				new Vector3(TutorialManager.Instance.x, TutorialManager.Instance.y, _mid.cachedTransform.localPosition.z), 
				new Vector3(TutorialManager.Instance.sizeX, TutorialManager.Instance.sizeY, 1));
		}
		else if (TutorialManager.Instance.maskType == 1) 
		{
			_midMeshController.enabled = false;
			_midRectMeshController.enabled = true;
			_midRectMeshController.SetAlpha(_midRect.color.a);
			Vector3 pos = new Vector3(TutorialManager.Instance.x, TutorialManager.Instance.y, _midRect.cachedTransform.localPosition.z);
			// The sliced mask is one unit taller than sizeY, and _midRect is scaled to the same
			// size as the tint opening.
			Vector3 scale = new Vector3(TutorialManager.Instance.sizeX, TutorialManager.Instance.sizeY + 1, 1);
			_midRect.cachedTransform.localScale = scale;
			_midRectMeshController.SetTintPosition(pos,scale);
		}
		
		// These are stored only after a layout; the early return above compares against them.
		prevX = TutorialManager.Instance.x;
        prevY = TutorialManager.Instance.y;
        prevSizeX = TutorialManager.Instance.sizeX;
        prevSizeY = TutorialManager.Instance.sizeY;
        prevScreenW = Screen.width;
        prevScreenH = Screen.height;

		_skipButton.transform.localPosition = new Vector3(_rightAnchor.cachedTransform.localPosition.x - 10 - _skipButtonBG.cachedTransform.localScale.x / 2, 
		                                                       _topAnchor.cachedTransform.localPosition.y - 10 - _skipButtonBG.cachedTransform.localScale.y / 2,
		                                                       _skipButton.transform.localPosition.z);


		// During the rearrange window, the hint and arrow layout runs again too;
		// OnAnimationComplete does not read its arguments.
		if (isRequiresArrange)
		{
			OnAnimationComplete(null, null);
		}
	}
	#region EVENTS
	/// <summary>
	/// Reports the hint button press as a HintModal trigger with an empty value.
	/// </summary>
	public void OnHintButton()
	{
		TutorialManager.Instance.OnTrigger(TutorialTrigger.HintModal, string.Empty);
	}
	
	public void OnClick()
	{
	}
	
	public void OnSkip()
	{
		TutorialManager.Instance.Skip();
	}
	#endregion
}
