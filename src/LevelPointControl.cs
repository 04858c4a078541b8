/*
 * Drives one level marker on the level-select map. From the assigned LevelStatistic and the
 * button's visibility it picks the icon sprite, the star layout, the idle particle effect, the
 * wave-dot colors and an event timer. When the button's visibility or enabled state changes, the
 * view is refreshed or the particle is played or stopped. StartShow and ShowUpdateLevel are timed
 * coroutine sequences that reveal the marker or its completed state, then call
 * map.RemoveAnimObject and refresh. StartFx keeps one pooled effect in currentParticle and swaps
 * it out when a different key is requested. OnPress and OnHover switch to the "_over" sprite
 * variants of the last chosen icon.
 */
using System;
using System.Collections;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class LevelPointControl : MonoBehaviour
{
    #region params
    /// <summary>
    /// levelKey, survival, eventName and useNewLevelAnim are copied in by
    /// LevelPointPlace.CreateLevelPoint; eventName is later handed to the EventLevelTimer that
    /// UpdateView creates.
    /// </summary>
    public string levelKey;
    public bool survival;
    public string eventName;
    public UIButtonWithImageController button;
    public Transform starsContainer;
    public GameObject randomContainer;
    public Animation newLevelAnim;
    public bool useNewLevelAnim = false;
    public GameObjectReusable currentParticle;
    public Transform place;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;
    public UILabel timer;
    /// <summary>
    /// Way dots created by the owning place; they are enabled only while the button is visible.
    /// </summary>
    private UISprite[] _dots;
    /// <summary>
    /// Last base icon chosen by UpdateView or ShowUpdateLevel; OnPress and OnHover append "_over"
    /// to it and do nothing while it is still empty.
    /// </summary>
    private string _levelIcoName;
    public LevelSelectMap map;
    public UISprite open;
        
    /// <summary>
    /// Each pair holds a normal and a hard-mode color; the hard one is used only when the
    /// statistic's mode is hard.
    /// </summary>
    public Color waveDotsNormalColot = Color.white, waveDotsHardColor = Color.white;
    public Color roundNormalColor = Color.white, roundHardColor = Color.white;
        
    public Color CurrentWaveDotsColor
    {
        get
        {
            // A null statistic counts as normal mode.
            return _levelStat != null && GameModesExpansions.IsHard(_levelStat.Mode) ? waveDotsHardColor : waveDotsNormalColot;
        }
    }   
    public UISprite[] Dots
    {
        get
        {
            return _dots;
        }
        // Assigning dots immediately syncs their enabled state with the button's visibility.
        set
        {
            _dots = value;           
            UpdateVisibleDots();
        }
    }
    public LevelStatistic LevelStat 
    {
        get
        {
            return _levelStat;
        }
        // Tints the round image for the mode, recolors the dots and refreshes the whole view.
        set 
        { 
            _levelStat = value;
            button.image.color = _levelStat != null && GameModesExpansions.IsHard(_levelStat.Mode) ? roundHardColor : roundNormalColor;
            if (_dots != null && _dots.Length > 0)
            {
                // Dots are recolored from the first one onward until one is found that already has
                // the current color.
                foreach (UISprite item in _dots)
                {
                    if (item.color != CurrentWaveDotsColor)
                    {
                        item.color = CurrentWaveDotsColor;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // UpdateView shows three stars for a null statistic on a visible button.
            UpdateView();            
        }
    }
    private EventLevelTimer _eventLevelTimer;
    private LevelStatistic _levelStat;
    /// <summary>
    /// starsContainer's position as authored, captured in Awake; ShowStars places the container
    /// relative to it.
    /// </summary>
    private Vector3 _containerPos;
    #endregion

    #region routine methods
    private void UpdateVisibleDots()
    {
        if (Dots != null && Dots.Length > 0)
        {
            foreach (UISprite item in Dots)
            {
                item.enabled = button.isVisible;
            }
        }
    }
    /// <summary>
    /// The position must be captured before any ShowStars call can move the container. The timer
    /// and open marker start hidden until UpdateView decides whether to show them.
    /// </summary>
    private void Awake()
    {
        _containerPos = starsContainer.localPosition;

        button.IsEnabledChanged += HandleButtonIsEnabledChanged;
        button.IsVisibleChanged += HandleButtonIsVisibleChanged;

        timer.enabled = false;

        if (open != null)
        {
            open.enabled = false;
        }
    }
    private void Start()
    {
        UpdateVisibleDots();
        UpdateView();
    }
    private void HandleButtonIsVisibleChanged(object sender, EventArgs e)
    {
        UpdateVisibleDots();
        UpdateView();
    }
    /// <summary>
    /// Has no effect while hidden. Otherwise a disabled button stops the particle and an enabled
    /// one plays it; the particle itself stays attached either way.
    /// </summary>
    private void HandleButtonIsEnabledChanged(object sender, EventArgs e)
    {
        if (!button.isVisible)
        {
            return;
        }
        if (!button.isEnabled)
        {            
            if (currentParticle != null)
            {
                currentParticle.ParticleSystem.Stop();
            }
            return;
        }
        
        if (currentParticle != null)
        {
            currentParticle.ParticleSystem.Play();
        }
    }
    #endregion

    #region pulic and private
    /// <summary>
    /// The total duration is spread over the dots, e.g. 2 s over 4 dots gives 0.5 s per dot; with
    /// no dots the delay is zero.
    /// </summary>
    public void StartShow(float duration)
    {
        button.IsVisible = false;
        StartCoroutine(Showing(_dots.Length == 0 ? 0f : duration / _dots.Length));
    }
    /// <summary>
    /// Enables the dots one per delta, then waits one more delta before showing the button with the
    /// open effect and sound. With 4 dots and a delta of 0.5 s the button appears after 2.5 s. The
    /// view is refreshed one second later.
    /// </summary>
    private IEnumerator Showing(float delta)
    {            
        if (_dots != null && _dots.Length > 0)
        {
            foreach (UISprite dot in Dots)
            {
                dot.enabled = true;
                yield return new WaitForSeconds(delta);
            }
        }
        yield return new WaitForSeconds(delta);

        button.IsVisible = true;
        StartFx("fxItemOpen");
        AudioManager.Instance.PlayGUISound("FlashCard");

        // The map is notified as soon as the button appears, before the delayed refresh.
        map.RemoveAnimObject(this);

        yield return new WaitForSeconds(1f);

        UpdateView();
    }
    public void PlayShowingParticels()
    {
        StartFx("fxItemOpen");
    }
    public void PlayShowingSound()
    {
        AudioManager.Instance.PlayGUISound("FlashCard");
    }
    /// <summary>
    /// With a null or empty key, an existing particle is released. A null key with no particle does
    /// nothing. Otherwise an effect is attached only if background has a child named after the key.
    /// A particle with a different name is released and replaced, and one with the same name is
    /// only resumed. Playback starts only while the button is enabled; otherwise the
    /// enabled-changed handler starts it later.
    /// </summary>
    private void StartFx(string key)
    {
        if (string.IsNullOrEmpty(key) && currentParticle != null)
        {
            currentParticle.Release();
            currentParticle = null;
            return;
        }

        if (currentParticle == null)
        {
            Transform t = key == null ? null : button.background.transform.FindChild(key);
            if (t != null && key != null)
            {
                currentParticle = Library.Instance.GetUIFXObjectByName(key);
                if (!currentParticle.gameObject.activeSelf)
                {
                    currentParticle.gameObject.SetActive(true);
                }
                // Parented to the anchor child with zero offset and unit scale, so the effect sits
                // exactly on that child.
                currentParticle.transform.parent = t;
                currentParticle.transform.localPosition = Vector3.zero;
                currentParticle.transform.localScale = Vector3.one;

                if (button.IsEnabled)
                {
                    currentParticle.ParticleSystem.Play();
                }
            }
        }
        else
        {
            // Names are compared case-insensitively, so a matching effect is kept rather than
            // re-fetched.
            if (!StringUtils.EqualsIgnoreCase(currentParticle.name, key))
            {
                currentParticle.Release();
                currentParticle = null;

                Transform t = button.background.transform.FindChild(key);
                if (t != null)
                {
                    currentParticle = Library.Instance.GetUIFXObjectByName(key);
                    if (!currentParticle.gameObject.activeSelf)
                    {
                        currentParticle.gameObject.SetActive(true);
                    }
                    currentParticle.transform.parent = t;
                    currentParticle.transform.localPosition = Vector3.zero;
                    currentParticle.transform.localScale = Vector3.one;

                    if (button.IsEnabled)
                    {
                        currentParticle.ParticleSystem.Play();
                    }
                }
            }
            else
            {
                if (button.IsEnabled && !currentParticle.ParticleSystem.isPlaying)
                {
                    currentParticle.ParticleSystem.Play();
                }
            }
        }    
    }
    /// <summary>
    /// Requires LevelStat to be set. Plays the open effect and sound, waits 10% of duration, then
    /// switches to the completed icon. For star-based modes it then waits 30% of duration per star
    /// and reveals the stars one by one; with zero stars there is still one 30% wait. For example,
    /// duration 1 with 3 stars takes 0.1 + 0.9 = 1.0 s before UpdateView and the map notification.
    /// </summary>
    public IEnumerator ShowUpdateLevel(float duration)
    {           
        StartFx("fxItemOpen");
        AudioManager.Instance.PlayGUISound("FlashCard");

        yield return new WaitForSeconds(duration * 0.1f);       
        
        // The icon is chosen in this order: event, arena, boss, survival, hard, plain. This is the
        // same order as UpdateView's branch for won levels.
        if (_levelStat.Mode == GameModes.Event)
        {
            _levelIcoName = "icon_paid";                        
        }
        else if (_levelStat.Mode == GameModes.Arena)
        {
            _levelIcoName = "icon_arena_comp";
        }
        else if (_levelStat.LevelSL.IsBossLevel)
        {
            if (_levelStat.Mode.IsHard())
            {
                _levelIcoName = "icon_sword_survival_hard";
            }
            else
            {
                _levelIcoName = "icon_sword_heroic";
            }
        }
        else if (_levelStat.Mode.IsSurvival())
        {
            if (_levelStat.Mode.IsHard())
            {
                _levelIcoName = "icon_survival_hard_comp";
            }
            else
            {
                _levelIcoName = "icon_survival_comp";
            }
        }
        else if (_levelStat.Mode.IsHard())
        {
            _levelIcoName = "icon_sword_survival";
        }
        else
        {
            _levelIcoName = "icon_sword";
        }
        button.background.spriteName = _levelIcoName;
        button.background.MakePixelPerfect();
        button.image.MakePixelPerfect();

        // After the new-level animation is stopped, background is put back at its origin.
        if (useNewLevelAnim && newLevelAnim.isPlaying)
        {
            newLevelAnim.Stop();
            button.background.transform.localPosition = Vector3.zero;
        }

        // Survival, event and arena levels show no stars, so they skip the star reveal.
        if (!_levelStat.Mode.IsSurvival() && 
            _levelStat.Mode != GameModes.Event && 
            _levelStat.Mode != GameModes.Arena)
        {
            if (_levelStat.Stars == 0)
            {
                yield return new WaitForSeconds(duration * 0.3f);
            }       
            if (_levelStat.Stars > 0)
            {
                yield return new WaitForSeconds(duration * 0.3f);
                star1.enabled = true;
            }       
            if (_levelStat.Stars > 1)
            {
                yield return new WaitForSeconds(duration * 0.3f);
                star2.enabled = true;
            }       
            if (_levelStat.Stars > 2)
            {
                yield return new WaitForSeconds(duration * 0.3f);
                star3.enabled = true;
            }
        }             
        
        UpdateView();

        map.RemoveAnimObject(this);
    }            
    /// <summary>
    /// Removes any effect, moves background to y = 18 and places the open marker at (18, -40),
    /// keeping each z.
    /// </summary>
    private void UpdateArenaModeView()
    {
        StartFx(null);

        if (button != null && button.background != null)
        {
            Vector3 p = button.background.transform.localPosition;                            
            p.y = 18f;
            button.background.transform.localPosition = p;                        
        }

        if (open != null)
        {
            Vector3 p = open.transform.localPosition;            
            p = new Vector3(18f, -40f, p.z);
            open.transform.localPosition = p;
        }
    }
    /// <summary>
    /// A hidden button clears the stars, effect, timer, open marker, event timer component and
    /// animation. A visible button with no statistic shows three stars. Otherwise the icon and
    /// effect are chosen by mode and by whether the level has been won, and then the stars or the
    /// event timer are shown.
    /// </summary>
    public void UpdateView()
    {       
        if (!button.isVisible)
        {                        
            ShowStars(0, false);
            StartFx(null);
            timer.enabled = false;
            if (open != null)
            {
                open.enabled = false;
            }
            if (_eventLevelTimer != null)
            {
                UnityEngine.Object.Destroy(_eventLevelTimer);
                _eventLevelTimer = null;
            }       
            
            if (useNewLevelAnim && newLevelAnim.isPlaying)
            {
                newLevelAnim.Stop();
                button.background.transform.localPosition = Vector3.zero;
            }

            return;
        }        
        
        // Stays 0 for levels not yet won, so they lay out no stars.
        int starsCount = 0;
        if (_levelStat != null)
        {            
            // Status Opened is treated like a level never won: it keeps the not-yet-completed
            // icon, effect and new-level animation.
            if(_levelStat.Wins == 0 || _levelStat.Status == LevelStatisticStates.Opened)
            {                    
                // In this branch survival is checked before boss, so a boss level in survival mode
                // gets the survival icon.
                if (_levelStat.Mode == GameModes.Event)
                {
                    _levelIcoName = "icon_paid";
                    StartFx("fxEventIdle");
                }
                else if (_levelStat.Mode == GameModes.Arena)
                {
                    _levelIcoName = "icon_arena_comp";
                    UpdateArenaModeView();
                }
                else if (_levelStat.Mode.IsSurvival())
                {
                    if (_levelStat.Mode.IsHard())
                    {
                        _levelIcoName = "icon_survival_hard";
                    }
                    else
                    {
                        _levelIcoName = "icon_survival_rush";
                    }
                    StartFx("fxBossIdle");
                }
                else if (_levelStat.LevelSL.IsBossLevel)
                {
                    _levelIcoName = "icon_boss";
                    StartFx("fxBossIdle");
                }
                else if (_levelStat.Mode.IsHard())
                {
                    _levelIcoName = "icon_crystal_survival";
                    StartFx("fxCrystalIdleHard");
                }
                else
                {
                    _levelIcoName = "icon_crystal";
                    StartFx("fxCrystalIdle");
                }
                    
                // The new-level animation loops only for levels not yet completed; the won branch
                // stops it.
                if (useNewLevelAnim && !newLevelAnim.isPlaying)
                {
                    newLevelAnim.Play();
                }

                button.background.spriteName = _levelIcoName;
                button.background.MakePixelPerfect();
                button.image.MakePixelPerfect();
            }
            else
            {
                if (useNewLevelAnim && newLevelAnim.isPlaying)
                {
                    newLevelAnim.Stop();
                    button.background.transform.localPosition = Vector3.zero;
                }
                // Only won levels take their star count from the statistic.
                starsCount = _levelStat.Stars;
                if (_levelStat.Mode == GameModes.Event)
                {
                    _levelIcoName = "icon_paid";
                    StartFx("fxEventIdle");
                }
                else if (_levelStat.Mode == GameModes.Arena)
                {
                    _levelIcoName = "icon_arena_comp";
                    UpdateArenaModeView();
                }
                else
                {
                    if (_levelStat.LevelSL.IsBossLevel)
                    {
                        if (_levelStat.Mode.IsHard())
                        {
                            _levelIcoName = "icon_sword_survival_hard";
                        }
                        else
                        {
                            _levelIcoName = "icon_sword_heroic";
                        }
                    }
                    else if (_levelStat.Mode.IsSurvival())
                    {
                        if (_levelStat.Mode.IsHard())
                        {
                            _levelIcoName = "icon_survival_hard_comp";
                        }
                        else
                        {
                            _levelIcoName = "icon_survival_comp";
                        }
                    }
                    else if (_levelStat.Mode.IsHard())
                    {
                        _levelIcoName = "icon_sword_survival";
                    }
                    else
                    {
                        _levelIcoName = "icon_sword";
                    }
                    // Won levels other than event and arena have no idle effect.
                    StartFx(null);
                }
            }

            button.background.spriteName = _levelIcoName;
            button.background.MakePixelPerfect();
            button.image.MakePixelPerfect();
            
            // For event and arena levels the open marker shows whether the profile's
            // EventLevelPermitted allows this statistic.
            if (_levelStat.Mode == GameModes.Event || _levelStat.Mode == GameModes.Arena)
            {
                ProfileManager pm = ProfileManager.Instance;
                if (pm != null && pm.Profile != null && open != null)
                {                                        
                    open.enabled = pm.Profile.EventLevelPermitted(_levelStat);
                }
            }
        }
        else
        {
            starsCount = 3;
            ShowStars(starsCount, true);
            return;
        }            

        if (_levelStat.Mode == GameModes.Event || _levelStat.Mode == GameModes.Arena)
        {            
            ShowStars(0, false);
            // The timer component is added only once per marker. It gets the timer label and
            // eventName, and its EventEnd is handled by EventLevelTimer_EventEnd. Hiding the
            // button destroys it again.
            if (_eventLevelTimer == null)
            {
                _eventLevelTimer = gameObject.AddComponent<EventLevelTimer>();
                _eventLevelTimer.timer = timer;
                _eventLevelTimer.eventName = eventName;
                _eventLevelTimer.EventEnd += EventLevelTimer_EventEnd;
            }
        }
        else if (_levelStat.Mode.IsSurvival() || _levelStat.Mode == GameModes.Event || _levelStat.Mode == GameModes.Arena)
        {           
            ShowStars(0, false);
        }
        else
        {           
            // Stars are laid out by count but only drawn for won levels with status above Opened.
            ShowStars(starsCount, _levelStat.Wins > 0 && _levelStat.Status > LevelStatisticStates.Opened);
        }
    }
    /// <summary>
    /// When the event ends the timer is removed and the marker hidden; a level whose unlock
    /// prerequisite the profile no longer meets gets status Locked.
    /// </summary>
    private void EventLevelTimer_EventEnd(object sender, EventArgs e)
    { 
    // Only the first EventEnd acts, because the field is cleared here.
    if (_eventLevelTimer != null)
        {
        UnityEngine.Object.Destroy(_eventLevelTimer);
            _eventLevelTimer = null;
        button.IsVisible = false;
        
        if(_levelStat != null) {
            if (_levelStat.Mode == GameModes.Event || _levelStat.Mode == GameModes.Arena)
            {
                if (!_levelStat.LevelSL.unlockPrerequisite.Confirm(ProfileManager.Instance.Profile))
                {
                    _levelStat.Status = LevelStatisticStates.Locked;
                }
            }
        }
    }
    }    
    /// <summary>
    /// A count of 1 centers star2. A count of 2 shifts the container by half of star1's local x
    /// scale and shows star1 and star2. A count of 3 shows all three. Any other count, including 0,
    /// hides all three whatever show says. For example, with _containerPos.x 0 and a star scale of
    /// 30, the container moves to x 15.
    /// </summary>
    private void ShowStars(int count, bool show)
    {
        if (count == 1) //center
        {
            starsContainer.localPosition = _containerPos;
            star2.enabled = show;
            star1.enabled = star3.enabled = false;
            return;
        }
        if (count == 2) //left
        {
            starsContainer.localPosition = new Vector3(_containerPos.x + star1.transform.localScale.x / 2f, _containerPos.y, _containerPos.z);
            star1.enabled = star2.enabled = show; 
            star3.enabled = false;
            return;
        }
        if (count == 3)
        {
            starsContainer.localPosition = _containerPos;
            star1.enabled = star2.enabled = star3.enabled = show; 
            return;
        }
        star1.enabled = star2.enabled = star3.enabled = false; 
    }
    /// <summary>
    /// Switches to the "_over" variants while pressed and back to the base icon and "icon_round" on
    /// release.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (!string.IsNullOrEmpty(_levelIcoName))
        {
            button.background.spriteName = (isPressed == false) ? _levelIcoName : _levelIcoName + "_over";
            button.image.spriteName = (isPressed == false) ? "icon_round" : "icon_round_over";
            button.background.MakePixelPerfect();
            button.image.MakePixelPerfect();
        }
    }
    /// <summary>
    /// Hover works like press, using the same "_over" sprite names.
    /// </summary>
    private void OnHover(bool isOver)
    {
        if (!string.IsNullOrEmpty(_levelIcoName))
        {
            button.background.spriteName = (isOver == false) ? _levelIcoName : _levelIcoName + "_over";
            button.image.spriteName = (isOver == false) ? "icon_round" : "icon_round_over";
            button.background.MakePixelPerfect();
            button.image.MakePixelPerfect();
        }
    }
    #endregion
}
