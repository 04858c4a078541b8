/*
 * Builds and tears down on-screen tutorial hints over a tinted overlay. ShowHints looks up a
 * screen's hints by key and spawns, for each hint, an arrow prefab: a trail of dots running from
 * the hint's end point back toward its start, plus a big and a small text label. CloseHint
 * destroys all of those again. CreateUnlockHint and CloseUnlockHint manage a single unlock popup
 * the same way. HashArrow builds hint objects named after their key and keeps them in a second
 * list, and ShowHashHint reactivates and replays them. The tint's visibility and its collider are
 * always switched on or off together.
 */
using UnityEngine;
using System.Collections;
using com.fenbenix.td.hints;
using System.Collections.Generic;

public class HintManager : BaseMediator 
{
	public UISprite tint;
	public LockVisibleArray[] lockArray;
	
	/// <summary>
	/// Loaded in Awake from ResourceManager, so ResourceManager.Instance must already exist when
	/// this object wakes.
	/// </summary>
	private HintsSL _hintsSL;
	/// <summary>
	/// Hint roots spawned by ShowHints; CloseHint empties this list and destroys its contents.
	/// </summary>
	private List<GameObject> _currentHints = new List<GameObject>();
	/// <summary>
	/// Hint roots built by HashArrow, each named with its screen key so ShowHashHint can find it;
	/// CloseHint leaves these alone.
	/// </summary>
	private List<GameObject> _hashHints = new List<GameObject>();
	/// <summary>
	/// Reference view size; each hint root is shifted by minus half of it, so hint coordinates are
	/// offsets from that corner of the view.
	/// </summary>
	private Vector2 sizeView;
    private float SpeedAnim = 0.01f;
    /// <summary>
    /// Total spread of the reveal delays along a dot trail, in seconds.
    /// </summary>
    private float ArrowTime = 1.0f;
	
	public GameObject arrowPref;
	
	public static HintManager Instance;
	
	public GameObject hintUnlockPref;
	private GameObject currentUnlockHint;
	
	private bool _hintIsHidden = true;
	public bool HintIsHidden
	{
		get
		{
			return _hintIsHidden;
		}
	}
	
	public override void Awake()
	{
		// Instance is set before base.Awake so the singleton is available as early as possible;
		// OnDestroy clears it again.
		Instance = this;
		base.Awake();
		tint.enabled = false;
		tint.GetComponent<Collider>().enabled = false;
		_hintsSL = ResourceManager.Instance.Hints;
		sizeView = new Vector2(1024,768);
	}
	
	public override void Start()
	{
		base.Start();
	}
	
	public void ShowUnlockScreen(UnlockScreen element)
	{
	}
	
	/// <summary>
	/// The popup reference is kept in currentUnlockHint so CloseUnlockHint can destroy it. The OK
	/// button's message target is this object, and the two labels are looked up by child name in
	/// the prefab.
	/// </summary>
	public void CreateUnlockHint(string imageKey, string bigText, string smallText)
	{
        tint.enabled = true;
		tint.GetComponent<Collider>().enabled = true;
        tint.GetComponent<UITweenContainer>().Play(false);

        currentUnlockHint = Instantiate( hintUnlockPref ) as GameObject;
        currentUnlockHint.transform.parent = gameObject.transform;
        currentUnlockHint.transform.localPosition = new Vector3(0, 0, -488);
        currentUnlockHint.transform.localScale = new Vector3(1, 1, 1);

        UIButtonMessage button = currentUnlockHint.transform.FindChild("OkBtn").GetComponent<UIButtonMessage>();
        button.target = gameObject;

        UILabel topLabel = currentUnlockHint.transform.FindChild( "Top_label" ).GetComponent<UILabel>();
        topLabel.text = bigText;

        UILabel bottomLabel = currentUnlockHint.transform.FindChild("Bot_label").GetComponent<UILabel>();
        bottomLabel.text = smallText;
	}
    public void CloseUnlockHint()
    {
        Destroy(currentUnlockHint);
        tint.enabled = false;
        tint.GetComponent<Collider>().enabled = false;
    }

	public void CloseHint()
	{
		tint.enabled = false;
		tint.GetComponent<Collider>().enabled = false;
		// Destroys every hint from the end of the list, removing each entry before destroying it,
		// so the list is empty afterwards.
		while (_currentHints.Count > 0)
		{
			GameObject go = _currentHints[_currentHints.Count-1];
			_currentHints.RemoveAt(_currentHints.Count-1);
			Destroy(go);
		}
		_hintIsHidden = true;
	}
	
	/// <summary>
	/// Builds each hint of the screen with this key, so visibleScreen.hint must not be null. A
	/// hint's trail is laid out in one of two ways: by a fixed number of dots (steps) or by a fixed
	/// spacing between dots (vectorSteps). If both are zero, only the end dot is shown.
	/// </summary>
	public void ShowHints(string keyScreen)
	{
		
		tint.enabled = true;
		tint.GetComponent<Collider>().enabled = true;
		tint.GetComponent<UITweenContainer>().Play(false);
		_hintIsHidden = false;

		ScreenHintsSL visibleScreen = _hintsSL.GetHintWithKey(keyScreen);

		for (int i = 0; i<visibleScreen.hint.Length; i++)
		{
			HintArrowSL currentHint = visibleScreen.hint[i];

			GameObject hintGO = Instantiate(arrowPref) as GameObject;
			hintGO.transform.parent = gameObject.transform;
			// Shifts the root to (-512, -384), so coords and text positions read from hint data
			// are measured from that corner.
			hintGO.transform.localPosition = new Vector3(-sizeView.x/2, -sizeView.y/2, 0);
			hintGO.transform.localRotation = Quaternion.identity;
			hintGO.transform.localScale = new Vector3(1,1,1);
			_currentHints.Add(hintGO);
			
			Vector2 startP = new Vector2(currentHint.coords.startX, currentHint.coords.startY);
			Vector2 endP = new Vector2(currentHint.coords.endX, currentHint.coords.endY);
			
			Vector2 vector = new Vector2(endP.x - startP.x, endP.y - startP.y);

            // The prefab's own "dot" child becomes the end-point dot. It is drawn at z -1, in
            // front of the copies placed at z 0.
            GameObject arrow = hintGO.transform.FindChild("dot").gameObject;
            arrow.transform.localPosition = new Vector3(endP.x, endP.y, -1 );
			arrow.transform.localScale = new Vector3( 6, 7, 1 );

            StartCoroutine(StartAnim(0.1f, arrow));

            //Instantiate arrows
			if (currentHint.coords.steps != 0)
			{	
				// Places steps-1 copies evenly from the end point back toward the start, without
				// putting one on the start. For example, with end (100,0), start (0,0) and steps
				// 4, copies go at x 75, 50 and 25.
				for (int x = 1; x < currentHint.coords.steps; x+=1)
				{
                    GameObject goArrow = Instantiate(arrow) as GameObject;
					goArrow.transform.parent = hintGO.transform;
					goArrow.transform.localPosition = new Vector3(endP.x - vector.x / currentHint.coords.steps * x,
					                                               endP.y - vector.y / currentHint.coords.steps * x,
					                                            0);
					goArrow.transform.localRotation = Quaternion.identity;
					goArrow.transform.localScale = new Vector3( 6, 7, 1 );
				}
			}
			else if (currentHint.coords.vectorSteps != 0)
			{

				Vector2 tempP = endP;
				vector.Normalize();
				int jj = 0;
				float vectorLength = Vector2.Distance(endP, startP);
				// Walks from the end toward the start in vectorSteps-sized strides while more than
				// one stride remains. For a length of 100 and a spacing of 30, dots land 70, 40
				// and 10 units from the start.
				while (Vector2.Distance(tempP, startP) > currentHint.coords.vectorSteps)
				{
					Vector2 posNew = tempP - (vector * currentHint.coords.vectorSteps);
					tempP = posNew;
					jj++;
                    GameObject arrowNew = Instantiate(arrow) as GameObject;
					arrowNew.transform.parent = hintGO.transform;
					arrowNew.transform.localScale = new Vector3( 6, 7, 1 );
					arrowNew.transform.localPosition = new Vector3(posNew.x, posNew.y, 0);
					arrowNew.transform.localRotation = Quaternion.identity;
                    // The delay grows as the dot nears the start, so dots appear from the end
                    // backward. In the example above, the delays are 0.3, 0.6 and 0.9 seconds.
                    float time = ArrowTime - Vector2.Distance(tempP, startP) / vectorLength * ArrowTime;
                    StartCoroutine(StartAnim(time, arrowNew));
                }
                
			}

            //Create Text
			GameObject bigT = hintGO.transform.FindChild( "BigText" ).gameObject;
			bigT.transform.localPosition = new Vector3(currentHint.text.x, currentHint.text.y, 0);
			UILabel labelBigText = bigT.GetComponent<UILabel>();
			// "Right" gives a top-right pivot, "Center" gives top-center, and any other value
			// gives top-left. aligment must not be null, because Equals is called on it.
			if (currentHint.text.aligment.Equals("Right"))
			{
				labelBigText.pivot = UIWidget.Pivot.TopRight;
			}
			else if (currentHint.text.aligment.Equals("Center"))
			{
				labelBigText.pivot = UIWidget.Pivot.Top;
			}
			else
			{
				labelBigText.pivot = UIWidget.Pivot.TopLeft;
			}
			
			labelBigText.lineWidth = currentHint.text.max;
			labelBigText.text = currentHint.text.bigText;
			
			GameObject smallT = hintGO.transform.FindChild( "SmallText" ).gameObject;
			// The small text uses the same x and pivot as the big text and sits 30 units below it.
			smallT.transform.localPosition = new Vector3(currentHint.text.x, currentHint.text.y - 30, 0);
			UILabel labelSmallText = smallT.GetComponent<UILabel>();
			if (currentHint.text.aligment.Equals("Right"))
			{
				labelSmallText.pivot = UIWidget.Pivot.TopRight;
			}
			else if (currentHint.text.aligment.Equals("Center"))
			{
				labelSmallText.pivot = UIWidget.Pivot.Top;
			}
			else
			{
				labelSmallText.pivot = UIWidget.Pivot.TopLeft;
			}
			
			labelSmallText.lineWidth = currentHint.text.max;
			labelSmallText.text = currentHint.text.smallText;
		}
	}

    /// <summary>
    /// Waits for the given delay, then adds a TweenColor to the object with the from and to colours
    /// set below.
    /// </summary>
    IEnumerator StartAnim(float delay, GameObject go)
    {
        yield return new WaitForSeconds(delay);

        TweenColor tc = go.AddComponent<TweenColor>();
        tc.from = new Color(255,255,255,0);
        tc.to = new Color(255,255,255,255);
    }

	/// <summary>
	/// Builds the same layout as ShowHints, but the dots' delays are set on the UITweenContainer
	/// already on each dot instead of being driven by coroutines. Each root is named with keyScreen
	/// and kept in _hashHints rather than _currentHints.
	/// </summary>
	private void HashArrow(string keyScreen)
	{
		ScreenHintsSL visibleScreen = _hintsSL.GetHintWithKey(keyScreen);
		for (int i = 0; i<visibleScreen.hint.Length; i++)
		{
			HintArrowSL currentHint = visibleScreen.hint[i];
			GameObject hintGO = Instantiate(arrowPref) as GameObject;
			hintGO.name = keyScreen;
			hintGO.transform.parent = gameObject.transform;
			hintGO.transform.localPosition = new Vector3(-sizeView.x/2, -sizeView.y/2, 0);
			hintGO.transform.localRotation = Quaternion.identity;
			hintGO.transform.localScale = new Vector3(1,1,1);
			_hashHints.Add(hintGO);
			
			Vector2 startP = new Vector2(currentHint.coords.startX, currentHint.coords.startY);
			Vector2 endP = new Vector2(currentHint.coords.endX, currentHint.coords.endY);
			float arrows = 1;
			Vector2 vector = new Vector2(endP.x - startP.x, endP.y - startP.y);
			GameObject arrow = hintGO.transform.FindChild("dot").gameObject;
			arrow.transform.localPosition = new Vector3(endP.x, endP.y, -1);
			arrow.transform.localScale = new Vector3( 6, 7, 1);
			
			UITweenContainer tw = arrow.GetComponent<UITweenContainer>();
			// The end dot fades first, with no delay, and each dot fades over SpeedAnim seconds.
			tw.colorTweens[0].duration = SpeedAnim;
			tw.colorTweens[0].delay = 0;

			//Instantiate arrows
			if (currentHint.coords.steps != 0)
			{
				arrows = currentHint.coords.steps;
				for (int x = 1; x < currentHint.coords.steps; x+=1)
				
				{
					GameObject goArrow = Instantiate(arrow) as GameObject;
					goArrow.transform.parent = hintGO.transform;
					goArrow.transform.localPosition = new Vector3(endP.x - vector.x / currentHint.coords.steps * x,
					                                              endP.y - vector.y / currentHint.coords.steps * x,
					                                              0);
					goArrow.transform.localRotation = Quaternion.identity;
					goArrow.transform.localScale = new Vector3( 6, 7, 1);
					
					UITweenContainer tw1 = goArrow.GetComponent<UITweenContainer>();
					tw1.colorTweens[0].duration = SpeedAnim;
					// This reduces to ArrowTime * x / steps. With steps 4, the copies get delays
					// of 0.25, 0.5 and 0.75 seconds.
					tw1.colorTweens[0].delay = ArrowTime - (ArrowTime / arrows) * (arrows - x);
				}
			}
			else
			{
				if (currentHint.coords.vectorSteps != 0)
				{
					
					Vector2 tempP = endP;
					vector.Normalize();
					int jj = 0;
					float vectorLength = Vector2.Distance(endP, startP);
					while (Vector2.Distance(tempP, startP) > currentHint.coords.vectorSteps)
					{
						Vector2 posNew = tempP - (vector * currentHint.coords.vectorSteps);
						tempP = posNew;
						jj++;
						GameObject arrowNew = Instantiate(arrow) as GameObject;
						arrowNew.transform.parent = hintGO.transform;
						arrowNew.transform.localScale = new Vector3( 6, 7, 1 );
						arrowNew.transform.localPosition = new Vector3(posNew.x, posNew.y, 0);
						arrowNew.transform.localRotation = Quaternion.identity;
						
						UITweenContainer tw2 = arrowNew.GetComponent<UITweenContainer>();
						tw2.colorTweens[0].duration = SpeedAnim;
						// This uses the same distance-based delay as ShowHints: a dot's delay is
						// ArrowTime times the fraction of the trail already covered from the end.
						tw2.colorTweens[0].delay = ArrowTime  - (Vector2.Distance(tempP, startP) / vectorLength) * ArrowTime;
					}
					// Records how many spaced dots were created.
					arrows = jj;
					
				}
			}
			
			GameObject bigT = hintGO.transform.FindChild( "BigText" ).gameObject;
			bigT.transform.localPosition = new Vector3(currentHint.text.x, currentHint.text.y, 0);
			UILabel labelBigText = bigT.GetComponent<UILabel>();
			if ( currentHint.text.aligment.Equals( "Right") )
			{
				labelBigText.pivot = UIWidget.Pivot.TopRight;
			}
			else if (currentHint.text.aligment.Equals("Center"))
			{
				labelBigText.pivot = UIWidget.Pivot.Top;
			}
			else
			{
				labelBigText.pivot = UIWidget.Pivot.TopLeft;
			}
			
			labelBigText.lineWidth = currentHint.text.max;
			labelBigText.text = currentHint.text.bigText;
			
			GameObject smallT = hintGO.transform.FindChild( "SmallText" ).gameObject;
			smallT.transform.localPosition = new Vector3(currentHint.text.x, currentHint.text.y - 30, 0);
			UILabel labelSmallText = smallT.GetComponent<UILabel>();
			if ( currentHint.text.aligment.Equals( "Right") )
			{
				labelSmallText.pivot = UIWidget.Pivot.TopRight;
			}
			else if (currentHint.text.aligment.Equals("Center"))
			{
				labelSmallText.pivot = UIWidget.Pivot.Top;
			}
			else
			{
				labelSmallText.pivot = UIWidget.Pivot.TopLeft;
			}
			
			labelSmallText.lineWidth = currentHint.text.max;
			labelSmallText.text = currentHint.text.smallText;
		}	
	}
	
	public void ShowHashHint(string keyScreen)
	{
		// Compares by object name, so every stored root built for this key is shown, and each of
		// its tween containers is replayed from the start.
		foreach (GameObject go in _hashHints)
		{
			if (go.name.Equals(keyScreen))
			{
				go.SetActive(true);
				UITweenContainer[] tws = go.GetComponentsInChildren<UITweenContainer>();
				foreach(UITweenContainer tw in tws)
					tw.Play(false);
			}
		}
	}
	
	private void OnDestroy()
	{
		Instance = null;
	}
}
