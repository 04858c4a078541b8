/*
 * Draws a map point for a level as a button whose icon and idle effect come from the level's map
 * pattern. It links the point to the level point it is placed under with a dotted path. Update
 * detects reparenting, mirrors the visibility of that level point's button and rebuilds the dots.
 * A New level stays hidden until the map allows new points. The Showing coroutine then reveals the
 * dots one by one and moves the status from Opened to Done. The map tracks the point in its
 * animation list until the sequence ends.
 */
using com.fenbenix.td.level;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomLevelController : MonoBehaviour {
	public UnityEngine.GameObject		wayDotPrefab;
	public UIButtonWithImageController	button;
	public float						delta = 5;
	public Transform					place;
    public GameObjectReusable			currentParticle;
	public Animation					newLevelAnim;
    string								_levelIcoName;
	com.fenbenix.td.model.LevelStatistic	_levelStat;
	Transform							_transform;
	Transform							_parent;
    private LevelPointControl			_levelPointControl;
    private LevelSelectMap				_map;
	private List<UISprite>				_dots = new List<UISprite>();

	private string _normalfxName = "fxShipIdle";
    /// <summary>
    /// Setting this first reruns the visibility check. It then picks the icon and idle effect from
    /// the map pattern and queues or settles the level's status.
    /// </summary>
    public com.fenbenix.td.model.LevelStatistic LevelStat
    {
        get { return _levelStat; }
        set
        {
            _levelStat = value;
			
			HandleButtonIsVisibleChanged(button, EventArgs.Empty);
            
		    if (_levelStat != null) {
				// Patterns not listed leave the icon name and effect name as they were. The icon
				// starts null, which turns off the press and hover sprite swaps.
				switch (_levelStat.LevelSL.mapPattern) {
				case MapPatterns.Health1: 
				case MapPatterns.Health:
					// Ma - ваши предметы/артефакты
					_levelIcoName = "icon_artefact";
					_normalfxName = "fxArtefactIdle";
					break;
				case MapPatterns.Health2:
					// Me - Ваш флот
					_levelIcoName = "icon_ship";
					_normalfxName = "fxShipIdle";
					break;
				case MapPatterns.Prime1:
				case MapPatterns.Prime:
					// C - ваши уровни в Кампании
					_levelIcoName = "icon_chud";
					_normalfxName = "fxChudIdle";
					break;
				case MapPatterns.Prime2:
					// Mt - Ваши базы
					_levelIcoName = "icon_primetower";
					_normalfxName = "fxPrimetowerIdle";
					break;
				case MapPatterns.SurvivalHealth:
				case MapPatterns.SurvivalPrime:
					//St - ваша эволюция (звезд)
					_levelIcoName = "icon_survival";
					_normalfxName = "fxChudIdle";
					break;
				}

				// Only a New level is queued for the appear animation; any other status is
				// forced to Done, so it shows without animating.
				if (_levelStat.Status == (int)com.fenbenix.td.model.LevelStatisticStates.New) {
					_map.AddAnimObject(this);
				} else {
					_levelStat.Status = (int)com.fenbenix.td.model.LevelStatisticStates.Done;
				}
			}
        }
    }

	// Use this for initialization
    void Awake()
    {
	    // The parent is cached so that Update can detect reparenting by comparing references each
	    // frame.
	    _transform = transform;
	    _parent = _transform.parent;
		button.IsVisibleChanged += HandleButtonIsVisibleChanged;
		button.IsEnabledChanged += HandleButtonIsEnabledChanged;
		button.background.MakePixelPerfect();
		button.image.MakePixelPerfect();

        // The LevelStat setter and Update both call into _map, so it must be found here.
        _map = NGUITools.FindInParents<LevelSelectMap>(gameObject);
	}

	// Use this for initialization
	void Start()
    {
		HandleButtonIsVisibleChanged(button, EventArgs.Empty);
    }

	void HandleButtonIsEnabledChanged(object sender, EventArgs e)
	{
		// The particle follows the button's enabled state, and a missing particle is skipped.
		if (button.IsEnabled) {
            if (currentParticle != null)
                currentParticle.ParticleSystem.Play();
		} else {
            if (currentParticle != null)
                currentParticle.ParticleSystem.Stop();
		}
	}

	void HandleButtonIsVisibleChanged(object sender, EventArgs e)
	{
		// While the level is New, any visible state is forced back to hidden. The early return
		// skips UpdateView, so no icon or effect shows before the reveal.
		if (_levelStat != null && _levelStat.Status == (int)com.fenbenix.td.model.LevelStatisticStates.New && button.isVisible) {
			// если уровень новый, то ставим видимость на фолс(до анимации будет установлен в тру)
			button.IsVisible = false;
			return;
		}
        UpdateView();
	}

	void ShowDots(bool show)
	{
		foreach (UISprite dot in _dots)
			_dots[_dots.IndexOf(dot)].enabled = show;
	}

	public void Update()
	{
		if (_parent != _transform.parent) {
			_parent = _transform.parent;
			
			// A parent named "Map" means the point is not under a level point, so it is hidden and
			// unlinked.
			if (_parent.name != "Map")
			{
			    LevelPointPlace lpp = NGUITools.FindInParents<LevelPointPlace>(gameObject);
			    if (lpp != null)
				{
					LevelPointControl lpc = lpp.GetComponentInChildren<LevelPointControl>();
					// This detaches from the previous level point first, so an old point's
					// visibility no longer drives this button.
					if (_levelPointControl != null) {
						_levelPointControl.button.IsVisibleChanged -= Handle_levelPointControlbuttonIsVisibleChanged;
					}
					_levelPointControl = lpc;
			       	
			        // The current visibility is copied before subscribing. The handler only
			        // reports later changes.
			        button.IsVisible = _levelPointControl.button.isVisible;

					_levelPointControl.button.IsVisibleChanged += Handle_levelPointControlbuttonIsVisibleChanged;
			        UpdateDots();
			    }
				else
				{
					if (_levelPointControl != null) {
						_levelPointControl.button.IsVisibleChanged -= Handle_levelPointControlbuttonIsVisibleChanged;
					}
					button.IsVisible = false;
					_levelPointControl = null;
				}
			}
			else
			{
				if (_levelPointControl != null) {
					_levelPointControl.button.IsVisibleChanged -= Handle_levelPointControlbuttonIsVisibleChanged;
				}
				button.IsVisible = false;
				_levelPointControl = null;
			}
		}

		// Animation starts only once the map allows new points and the source level point is
		// visible. The inner New check is always true here, so the Done branch never runs.
		if (_levelStat != null && _levelStat.Status == (int)com.fenbenix.td.model.LevelStatisticStates.New && _map.canShowNewPoints && _levelPointControl != null && _levelPointControl.button.isVisible) {
			// если уровень новый, но появилась возможность для анимации, анимируем
			if (_levelStat.Status == (int)com.fenbenix.td.model.LevelStatisticStates.New) {
				_map.AddAnimObject(this);
				// StartShow hides the button and starts the coroutine; Showing sets the status to
				// Opened at once, so this block does not fire again on later frames.
				StartShow(.5f);
			} else {
				_levelStat.Status = (int)com.fenbenix.td.model.LevelStatisticStates.Done;
			}
		}
	}

	void Handle_levelPointControlbuttonIsVisibleChanged (object sender, EventArgs e)
	{
		// A source that becomes visible still keeps a New level hidden. Otherwise the button
		// copies the source's visibility and refits its sprites.
		bool visible = (sender as UIControl).isVisible;
		if (visible && _levelStat != null && _levelStat.Status == (int)com.fenbenix.td.model.LevelStatisticStates.New) {
			// анимацию запускает Update, не меняем видимость здесь
			button.IsVisible = false;
		} else {
			button.IsVisible = visible;
			button.background.MakePixelPerfect();
			button.image.MakePixelPerfect();
		}
	}
	
	public void UpdateDots() {
		// Both ends are converted into this transform's local space, because the dots are children
		// positioned with localPosition.
		Vector3 wayStartPoint = _levelPointControl.place.transform.position;
		wayStartPoint = _transform.InverseTransformPoint(wayStartPoint);
		Vector3 wayEndPoint = place.position;
		wayEndPoint = _transform.InverseTransformPoint(wayEndPoint);
		
	    Vector3[] dotsPos = WaySpline.FindSplineDots(new Vector3[] {wayStartPoint, wayEndPoint}, delta);
		
        // Existing dot sprites are reused and missing ones are made from the prefab. For example,
        // 7 positions with 4 dots creates 3 more, and 2 positions trims the list to 2.
        for (int i = 0; i < dotsPos.Length; i++) {
            if (_dots.Count <= i) {
				UnityEngine.GameObject obj = UnityEngine.Object.Instantiate(wayDotPrefab) as UnityEngine.GameObject;
				UISprite sprite = obj.GetComponent<UISprite>();
				sprite.transform.parent = transform;
				// Parenting keeps the world scale, so the instance's world scale is reapplied as
				// its local scale under this point.
				sprite.transform.localScale = sprite.transform.lossyScale;
				
		        _dots.Add(sprite);
			}
			_dots[i].transform.localPosition = dotsPos[i];
        }
		
		while (_dots.Count > dotsPos.Length) {
			UnityEngine.Object.Destroy(_dots[_dots.Count - 1]);
			_dots.RemoveAt(_dots.Count - 1);
		}
		
		// Rechecking visibility lets newly made dots take the button's current shown or hidden
		// state.
		HandleButtonIsVisibleChanged(button, EventArgs.Empty);
	}
	
    private void StartShow(float duration) {
		button.IsVisible = false;
		// The total duration is split across the dots. For example, 0.5 s over 10 dots gives 0.05
		// s per dot.
		StartCoroutine(Showing(duration / _dots.Count));
    }

    IEnumerator Showing(float delta) {
		if (_levelStat != null) {
			// Leaving New at once stops Update and the visibility handlers from treating the point
			// as new on the next frame.
			_levelStat.Status = (int)com.fenbenix.td.model.LevelStatisticStates.Opened;
		}
        // Each dot is shown and then followed by one step of wait. With no dots there is a single
        // wait.
        if (_dots != null && _dots.Count != 0) {
            foreach (UISprite dot in _dots) {
                dot.enabled = true;
    			yield return new WaitForSeconds(delta);
            }
		} else {
			yield return new WaitForSeconds(delta);
		}
		if (_levelStat != null) {
			// Opened makes UpdateView play the open effect; one second later Done switches to the
			// idle effect.
			_levelStat.Status = (int)com.fenbenix.td.model.LevelStatisticStates.Opened;
		}
		
		// The button appears only after every dot is shown, while the status is Opened.
		button.IsVisible = true;
		
		button.background.MakePixelPerfect();
		button.image.MakePixelPerfect();
		
		yield return new WaitForSeconds(1);

		if (_levelStat != null) {
			_levelStat.Status = (int)com.fenbenix.td.model.LevelStatisticStates.Done;
		}
		UpdateView();
		
		// The map drops this point from its animation list only after the status reaches Done and
		// the view is refreshed.
		_map.RemoveAnimObject(this);
    }

    /// <summary>
    /// Keeps at most one particle effect under the background child named by key. A null or empty
    /// key releases it. A key matching the current name ignores case and only resumes playback. A
    /// different key releases the current effect and attaches the new one, but only if a child with
    /// that name exists. For example, "fxItemOpen" is swapped for the idle effect once the status
    /// turns Done.
    /// </summary>
    void StartFx(string key)
    {
        if (String.IsNullOrEmpty(key) && currentParticle != null)
        {
            currentParticle.Release(false);
            currentParticle = null;
        }
        else
        {
            if (currentParticle == null)
            {
                // A null or empty key with no current particle falls through here and leaves
                // nothing attached.
                Transform trans = String.IsNullOrEmpty(key) ? null : button.background.transform.FindChild(key);
                if (trans != null && key != null)
                {
                    // The effect is parented to the named child and reset to zero position and
                    // unit scale, so it sits on that child.
                    currentParticle = Library.Instance.GetUIFXObjectByName(key);
                    if (!currentParticle.gameObject.activeSelf)
                    currentParticle.gameObject.SetActive(true);
                    currentParticle.transform.parent = trans;
                    currentParticle.transform.localPosition = Vector3.zero;
                    currentParticle.transform.localScale = Vector3.one;

                    if (button.IsEnabled)
                        currentParticle.ParticleSystem.Play();
                }
            }
            else
            {
                if (StringUtils.EqualsIgnoreCase(currentParticle.name, key))
                {
                    if (button.IsEnabled && !currentParticle.ParticleSystem.isPlaying)
                        currentParticle.ParticleSystem.Play();
                }
                else
                {
                    currentParticle.Release(false);
                    currentParticle = null;
                    Transform trans = button.background.transform.FindChild(key);
                    if (trans != null)
                    {
                        currentParticle = Library.Instance.GetUIFXObjectByName(key);
                        if (!currentParticle.gameObject.activeSelf)
                            currentParticle.gameObject.SetActive(true);
                        currentParticle.transform.parent = trans;
                        currentParticle.transform.localPosition = Vector3.zero;
                        currentParticle.transform.localScale = Vector3.one;
                        if (button.IsEnabled)
                            currentParticle.ParticleSystem.Play();
                    }
                }
            }
        }
    }

	void UpdateView() {
		// A hidden button hides the dots and releases the effect. If the appear animation is
		// playing, it is stopped and the background is moved back to zero.
		if (!button.isVisible)
		{
			ShowDots(false);
			if (newLevelAnim != null && newLevelAnim.isPlaying) {
				newLevelAnim.Stop();
				button.background.transform.localPosition = Vector3.zero;
			}
            StartFx(null);
        }
        else
        {
			ShowDots(true);
			if (newLevelAnim != null && !newLevelAnim.isPlaying) {
				newLevelAnim.Play();
			}
			// While visible, Opened plays the open effect, Done plays the idle effect, and any
			// other status plays none.
			if (_levelStat != null) {
	            button.background.spriteName = _levelIcoName;
	            button.background.MakePixelPerfect();
				if (_levelStat.Status == (int)com.fenbenix.td.model.LevelStatisticStates.Opened) {
		            StartFx("fxItemOpen");
				} else if (_levelStat.Status == (int)com.fenbenix.td.model.LevelStatisticStates.Done) {
		            StartFx(_normalfxName);
				} else {
		            StartFx(null);
				}
			}
        }
	}
	
	void OnPress (bool isPressed)
	{
		// Both handlers swap to the "_over" sprites while pressed or hovered, and do nothing until
		// LevelStat has set an icon name.
		if (!String.IsNullOrEmpty(_levelIcoName)) {
			button.background.spriteName = (!isPressed ? _levelIcoName : _levelIcoName+"_over");
			button.image.spriteName = (!isPressed ? "icon_round" : "icon_round_over");
			button.background.MakePixelPerfect();
			button.image.MakePixelPerfect();
		}
	}
		
	void OnHover (bool isOver)
	{
		if (!String.IsNullOrEmpty(_levelIcoName)) {
			button.background.spriteName = (!isOver ? _levelIcoName : _levelIcoName+"_over");
			button.image.spriteName = (!isOver ? "icon_round" : "icon_round_over");
			button.background.MakePixelPerfect();
			button.image.MakePixelPerfect();
		}
	}
}
