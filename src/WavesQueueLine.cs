/*
 * Lays out wave icons in a horizontal queue and scrolls a child "Mover" transform so the queue
 * slides past a fixed view. Each wave gets one slot, plus one extra slot per included wave.
 * Setting WaveStates packs the slots end to end. Each change to CurrentPosition then takes pooled
 * icons for slots entering the view and returns icons for slots leaving it. BlinkIcon marks a wave
 * as spawning, animates its icons and scrolls toward it, with timing and tween machinery chosen by
 * mode. Awake creates the pool, the Mover and the start offset, so it must run before WaveStates
 * or WavesShown is set.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils.pool;
using UnityEngine;

public class WavesQueueLine : MonoBehaviour
{
    /// <summary>
    /// Selects the blink and scroll behaviour. JinnMode drives both with iTween and is the only
    /// mode whose spawn line WavesShown can show. SamMode plays the icon's tweener and scrolls only
    /// after it finishes. EldetraMode scrolls with a fixed 0.5 s move and no blink animation.
    /// </summary>
    [Serializable]
    public enum Modes
    {
        JinnMode,
        EldetraMode,
        SamMode
    }

    public UILabel hintLabel;
    public UISprite spawnLine;
    /// <summary>
    /// Width of the visible strip in local units; it also sizes the gizmo and centres the Mover.
    /// </summary>
    public float viewWidth;
    public Modes mode;

    public GameObject waveIconPrefab;
    /// <summary>
    /// Slot width, read from the prefab's WaveIconController.width in Awake.
    /// </summary>
    private float _iconWidth;

    private WaveState[] _waveStates;
    public WaveState[] WaveStates
    {
        get { return _waveStates; }
        set
        {
            _waveStates = value;
            OnSetWaveStates();
            // The field is assigned directly rather than through the property, so the view is
            // re-evaluated exactly once, after the slots are rebuilt.
            _currentPosition = 0;
            OnSetCurrentPosition();
        }
    }

    private ReusableObjectPool<WaveIconController> _iconsPool;

    private float _currentPosition;
    private Transform _mover;
    private GameEntitiesSL _enemiesSL;

    /// <summary>
    /// One wave's slot in the queue. pos is its start offset and width covers the main icon plus
    /// one icon per included wave. The icon fields hold pooled icons only while the slot is active.
    /// </summary>
    private class WaveIconPos
    {
        public float pos;
        public WaveState waveState;
        public WaveIconController icon;
        public WaveIconController[] includedIcons;
        public float width;

        private float _iconWidth;

        public WaveIconPos(float position, WaveState ws, float iconWidth)
        {
            pos = position;
            waveState = ws;
            icon = null;
            width = iconWidth;
            _iconWidth = iconWidth;
            // A wave with no included waves gets an empty array rather than null, so callers can
            // test Length directly.
            includedIcons = new WaveIconController[(ws.Wave.includedWaves == null) ? 0 : ws.Wave.includedWaves.Length];
            for (int i = 0; i < includedIcons.Length; i++)
            {
                // Example: iconWidth 40 with two included waves gives a width of 120.
                width += iconWidth;
                includedIcons[i] = null;
            }
        }

        public Vector3 GetIconLocalPosition(int index)
        {
            // Icons stack leftward from the slot start. With pos 100 and _iconWidth 40, index 0
            // centres at x = -120 and index 1 at x = -160 in Mover space.
            return new Vector3(-(pos + _iconWidth / 2) - _iconWidth * index, 0, 0);
        }
    }

    private WaveIconPos[] _wavePositions;
    private bool _wavesShown;
    /// <summary>
    /// Offset of the first slot. In JinnMode and EldetraMode it puts the first slot's right edge on
    /// the spawn line's x when CurrentPosition is 0.
    /// </summary>
    private float _startPosition;

    /// <summary>
    /// Scroll offset in the same units as slot positions; each set re-checks which slots are in
    /// view and moves the Mover.
    /// </summary>
    public float CurrentPosition
    {
        get { return _currentPosition; }
        set
        {
            _currentPosition = value;
            OnSetCurrentPosition();
        }
    }

    public bool WavesShown
    {
        get
        {
            return _wavesShown;
        }

        set
        {
            _wavesShown = value;
            if (mode == Modes.JinnMode)
            {
                if (spawnLine != null)
                    spawnLine.enabled = _wavesShown;
            }
            else
            {
                if (spawnLine != null)
                    spawnLine.enabled = false;
            }
            
            // Only busy icons are touched here; idle pooled icons pick up the flag later, when
            // ActivateIcon copies _wavesShown.
            if (_iconsPool.BusyCount > 0)
            {
                foreach (WaveIconController wic in _iconsPool.BusyObjects)
                {
                    wic.IsVisible = _wavesShown;
                }
            }
        }
    }

    void Awake()
    {
        // The creeps catalogue is loaded only when GlobalEventManager exists. Otherwise _enemiesSL
        // stays null, so every wave shown must carry its own icon name.
        if(GlobalEventManager.Instance != null)
            _enemiesSL = ResourceManager.Instance.Creeps;
        
        _iconWidth = waveIconPrefab.GetComponent<WaveIconController>().width;

        // The pool builds new icons on demand through CreateWaveIcon.
        _iconsPool = new ReusableObjectPool<WaveIconController>(new DefaultCreator<WaveIconController>((obj) => CreateWaveIcon(obj)));
        // Every icon is parented to this Mover, so scrolling moves one transform instead of each
        // icon.
        _mover = (new GameObject("Mover")).transform;
        _mover.parent = transform;
        _mover.transform.localScale = Vector3.one;
        
        if (spawnLine != null)
 		{
             if (mode == Modes.JinnMode || mode == Modes.EldetraMode)
             {
                 // Example: viewWidth 400 with the spawn line at x = 150 gives 50. Icons sit at
                 // -(pos + w/2) inside a Mover placed at viewWidth/2, so a slot at pos 50 ends
                 // exactly at x = 150.
                 _startPosition = viewWidth/2 - spawnLine.transform.localPosition.x;
             }
             else
  			{
                 _startPosition = 0;
 		    }
 		}
 		else
 		{
 			_startPosition = 0;
 		}
        // This is the Mover position that OnSetCurrentPosition gives for CurrentPosition 0.
        _mover.transform.localPosition = new Vector3(viewWidth / 2, 0, 0);
        
        if (spawnLine != null)
            spawnLine.enabled = _wavesShown;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1, 0, 0.5f, 1);
        Vector3 scale = transform.lossyScale;
        Gizmos.DrawWireCube(transform.position, new Vector3(viewWidth * scale.x, 20 * scale.y, 0));
    }

    WaveIconController CreateWaveIcon(object obj)
    {
        GameObject go = Instantiate(waveIconPrefab) as GameObject;
        WaveIconController wi = go.GetComponent<WaveIconController>();
        wi.transform.parent = _mover;
        wi.transform.localScale = wi.transform.lossyScale;
        // Strips any collider, so queue icons take no raycast hits.
        Collider cc = wi.GetComponent<Collider>();
        if (cc != null)
            Destroy(cc);
        return wi;
    }

    private void OnSetWaveStates()
    {
        // Old slots hand their icons back to the pool before they are replaced; otherwise those
        // icons would stay busy and on screen.
        if (_wavePositions != null)
        {
            foreach (WaveIconPos wp in _wavePositions)
            {
                DeactivateIcon(wp);
            }
        }
        
        // Null or empty input leaves no slots, and later position updates and blinks then do
        // nothing.
        if (_waveStates == null || _waveStates.Length == 0)
        {
            _wavePositions = null;
            return;
        }
        
        List<WaveIconPos> wps = new List<WaveIconPos>();
        // Slots are packed end to end. With _startPosition 0 and iconWidth 40, a first wave with
        // one included wave makes the second slot start at 80.
        float pos = _startPosition;
        foreach (WaveState ws in _waveStates)
        {
            WaveIconPos wp = new WaveIconPos(pos, ws, _iconWidth);
            wps.Add(wp);
            pos += wp.width;
        }
        _wavePositions = wps.ToArray();
    }

    private void OnSetCurrentPosition()
    {
        if (_wavePositions == null)
            return;

        foreach (WaveIconPos wp in _wavePositions)
        {
            // Icons are fetched or released only when a slot crosses a view edge, so slots that
            // stay in or out cause no pool traffic.
            if (wp.icon != null)
            {
                if (!InViewArea(wp))
                    DeactivateIcon(wp);
            }
            else
            {
                if (InViewArea(wp))
                    ActivateIcon(wp);
            }
        }

        // Moving the Mover right by the offset brings slots with larger pos, which sit further
        // left, into view.
        _mover.localPosition = new Vector3(viewWidth/ 2 + _currentPosition, 0, 0);

    }

    private bool InViewArea(WaveIconPos wavePos)
    {
        // A slot counts as in view if any part of it overlaps [current, current + viewWidth]. With
        // current 100 and viewWidth 400, a slot at pos 60 with width 40 is in view (60 + 40 >=
        // 100), and a slot at pos 501 is out.
        return wavePos.pos + wavePos.width >= _currentPosition && wavePos.pos <= _currentPosition + viewWidth;
    }

    /// <summary>
    /// Finds the slot by reference, so the state must be one of those passed to WaveStates; any
    /// other state is ignored.
    /// </summary>
    public void BlinkIcon(WaveState waveState)
    {
        if (_wavePositions == null)
        {
            return;
        }

        foreach (WaveIconPos wp in _wavePositions)
        {
            if (wp.waveState == waveState)
            {
                // The blink and the JinnMode scroll last count × spawnTimer seconds; for example,
                // 10 enemies every 1.5 s give 15 s.
                float time = wp.waveState.Wave.count * wp.waveState.Wave.spawnTimer;
                // Ensures the slot has icons even if it was scrolled out of view.
                ActivateIcon(wp);
                wp.icon.Spawn = true;
                if (wp.includedIcons.Length > 0)
                {
                    foreach (WaveIconController wic in wp.includedIcons)
                    {
                        wic.Spawn = true;
                    }
                }

                if (mode == Modes.JinnMode)
                {
                    iTween.Stop(wp.icon.gameObject);
                    // The target is the icon's own local position, so the icon does not move. The
                    // tween acts as a timer that calls StopBlink with this slot when the time runs
                    // out, and Pause, Resume and Stop act on it.
                    iTween.MoveTo(wp.icon.gameObject,
                                  iTween.Hash("time", time, "position", wp.icon.transform.localPosition, "islocal",
                                              true, "oncomplete", "StopBlink", "oncompletetarget", gameObject,
                                              "oncompleteparams", wp));
                    wp.icon.tween.enabled = true;
                    if (wp.includedIcons.Length > 0)
                    {
                        foreach (WaveIconController wic in wp.includedIcons)
                        {
                            wic.tween.enabled = true;
                        }
                    }
                }
                else if (mode == Modes.SamMode)
                {
                    // A tweener that is already playing is stopped and unhooked first, so the
                    // finish handler is subscribed only once.
                    if (wp.icon.tweener.Playing)
                    {
                        wp.icon.tweener.AllTweensFinished -= HandleWavePosicontweenerAllTweensFinished;
                        wp.icon.tweener.StopTweens();
                    }
                    wp.icon.tweener.AllTweensFinished += HandleWavePosicontweenerAllTweensFinished;
                    wp.icon.tweener.Play();
                    wp.icon.tweener.enabled = true;
                    if (wp.includedIcons.Length > 0)
                    {
                        foreach (WaveIconController wic in wp.includedIcons)
                        {
                            wic.tweener.Play();
                            wic.tweener.enabled = true;
                        }
                    }
                }

                // If a scroll is already running, the view first eases over 0.2 s to this slot's
                // start and then StartMove runs the long scroll. Otherwise the long scroll starts
                // at once.
                if (mode == Modes.JinnMode)
                {
                    if (iTween.Count(gameObject) > 0)
                    {
                        iTween.Stop(gameObject);
                        iTween.ValueTo(gameObject,
                                       iTween.Hash("time", 0.2f, "from", CurrentPosition, "to",
                                                   wp.pos - _startPosition, "onupdate",
                                                   "MoverUpdate", "onupdatetarget", gameObject, "oncomplete",
                                                   "StartMove", "oncompletetarget", gameObject, "oncompleteparams",
                                                   wp));
                    }
                    else
                    {
                        StartMove(wp);
                    }
                }
                else if (mode == Modes.EldetraMode)
                {
                    StartMove(wp);
                }
                // Only the first matching slot is handled.
                break;
            }
        }
    }

    /// <summary>
    /// JinnMode only: pauses the scroll and the timer tweens of blinking icons. It does nothing
    /// while the object is inactive.
    /// </summary>
    public void Pause()
    {
        if (mode == Modes.JinnMode && gameObject.activeSelf)
        {
            iTween.Pause(gameObject);
            if (_wavePositions != null)
            {
                foreach (WaveIconPos wp in _wavePositions)
                {
                    if (wp.icon != null && wp.icon.tween.enabled)
                    {
                        iTween.Pause(wp.icon.gameObject);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Mirror of Pause: resumes the same tweens, under the same mode and active checks.
    /// </summary>
    public void Resume()
    {
        if (mode == Modes.JinnMode && gameObject.activeSelf)
        {
            iTween.Resume(gameObject);
            if (_wavePositions != null)
            {
                foreach (WaveIconPos wp in _wavePositions)
                {
                    if (wp.icon != null && wp.icon.tween.enabled)
                    {
                        iTween.Resume(wp.icon.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works in any mode: stops the scroll and, for icons whose tween is enabled, the timer tween,
    /// then restores full alpha through StopBlink. SamMode never enables tween, so its icons are
    /// not touched here.
    /// </summary>
    public void Stop()
    {
        if (gameObject.activeSelf)
        {
            iTween.Stop(gameObject);
            if (_wavePositions != null)
            {
                foreach (WaveIconPos wp in _wavePositions)
                {
                    if (wp.icon != null && wp.icon.tween.enabled)
                    {
                        iTween.Stop(wp.icon.gameObject);
                        StopBlink(wp);
                    }
                }
            }
        }
    }

    /// <summary>
    /// After a SamMode blink ends, scrolls over 0.2 s to the end of that slot and unhooks itself,
    /// so each BlinkIcon produces one scroll.
    /// </summary>
    private void HandleWavePosicontweenerAllTweensFinished(object sender, EventArgs e)
    {
        if (mode == Modes.SamMode)
        {
            UITweenContainer tween = sender as UITweenContainer;
            
            foreach (WaveIconPos wp in _wavePositions)
            {
                // The slot is matched by comparing its tweener with the sender by reference.
                if (wp.icon != null && wp.icon.tweener == tween)
                {
                    iTween.Stop(gameObject);
                    iTween.ValueTo(gameObject,
                                       iTween.Hash("time", 0.2f, "from", CurrentPosition, "to",
                                                   wp.pos + wp.width - _startPosition, "onupdate",
                                                   "MoverUpdate", "onupdatetarget", gameObject));
                    wp.icon.tweener.AllTweensFinished -= HandleWavePosicontweenerAllTweensFinished;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// iTween ValueTo callback. Each tweened value goes through CurrentPosition, so slots activate
    /// as they scroll into view.
    /// </summary>
    void MoverUpdate(float f)
    {
        CurrentPosition = f;
    }

    /// <summary>
    /// Scrolls to the end of the wave's span; JinnMode takes the full spawn time, EldetraMode a
    /// fixed 0.5 s.
    /// </summary>
    void StartMove(WaveIconPos wavePos)
    {
        if (mode == Modes.JinnMode)
        {
            float time = wavePos.waveState.Wave.count * wavePos.waveState.Wave.spawnTimer;
            // The target pos + width - _startPosition puts the slot's left end on the spawn line;
            // for example, pos 100, width 80 and start 60 give 120.
            iTween.ValueTo(gameObject,
                       iTween.Hash("time", time, "from", CurrentPosition, "to",
                                   wavePos.pos + wavePos.width - _startPosition, "onupdate",
                                   "MoverUpdate", "onupdatetarget", gameObject)); 
        }
        else if (mode == Modes.EldetraMode)
        {
            iTween.ValueTo(gameObject,
                       iTween.Hash("time", 0.5f, "from", CurrentPosition, "to",
                                   wavePos.pos + wavePos.width - _startPosition, "onupdate",
                                   "MoverUpdate", "onupdatetarget", gameObject));
        }
    }

    /// <summary>
    /// Ends a blink by disabling the tweens and resetting alpha to 1 on the main icon and every
    /// live included icon. It does nothing if the slot's main icon has already been released.
    /// </summary>
    void StopBlink(WaveIconPos wavePos)
    {
        if (wavePos.icon != null)
        {
            wavePos.icon.tween.enabled = false;
            wavePos.icon.sprite.alpha = 1;
            foreach (WaveIconController wic in wavePos.includedIcons)
            {
                if (wic != null)
                {
                    wic.tween.enabled = false;
                    wic.SetAlpha(1);
                }
            }
        }
    }

    /// <summary>
    /// Halts a slot's animation, returns its icons to the pool and clears its references so that
    /// ActivateIcon fetches fresh ones.
    /// </summary>
    private void DeactivateIcon(WaveIconPos wp)
    {
        if (wp.icon != null)
        {
            if (mode == Modes.JinnMode || mode == Modes.EldetraMode)
            {
                iTween.Stop(wp.icon.gameObject);
                wp.icon.tween.enabled = false;
            }
            else
            {
                if (wp.icon.tweener.Playing)
                {
                    // Unhooking first keeps the finish handler from firing for an icon that is
                    // being released.
                    wp.icon.tweener.AllTweensFinished -= HandleWavePosicontweenerAllTweensFinished;
                    wp.icon.tweener.StopTweens();
                }
            }

            // Released icons are hidden and lose their Spawn flag; ActivateIcon does not reset
            // Spawn, so this is what keeps a reused icon from looking like it is spawning.
            _iconsPool.ReleaseObject(wp.icon);
            wp.icon.IsVisible = false;
            wp.icon.Spawn = false;
            wp.icon = null;
        }
        if (wp.includedIcons.Length > 0)
        {
            for (int i = 0; i < wp.includedIcons.Length; i++)
            {
                if (wp.includedIcons[i] != null)
                {
                    if (mode == Modes.SamMode)
                    {
                        if (wp.includedIcons[i].tweener.Playing)
                        {
                             wp.includedIcons[i].tweener.StopTweens();   
                        }
                    }
                    else
                    {
                        wp.includedIcons[i].tween.enabled = false;    
                    }
                    
                    _iconsPool.ReleaseObject(wp.includedIcons[i]);
                    wp.includedIcons[i].IsVisible = false;
                    wp.includedIcons[i].Spawn = false;
                    wp.includedIcons[i] = null;
                }
            }
        }
    }

    /// <summary>
    /// Fills only the empty parts of a slot from the pool; icons the slot already holds are left
    /// untouched, so repeated calls change nothing.
    /// </summary>
    private void ActivateIcon(WaveIconPos wp)
    {
        if (wp.icon == null)
        {
            wp.icon = _iconsPool.GetFreeObject();
            // Every fetched icon starts with its blink tween off.
            wp.icon.tween.enabled = false;
            // Re-parents only when needed, because the local position set next is in Mover space.
            if (wp.icon.transform.parent != _mover)
            {
                wp.icon.transform.parent = _mover;
            }
            wp.icon.transform.localPosition = wp.GetIconLocalPosition(0);
            wp.icon.IsVisible = _wavesShown;
            
            // An explicit icon name wins; otherwise the enemy type's default icon from the creeps
            // catalogue is used.
            if (wp.waveState.Wave.icon != null)
            {
                wp.icon.sprite.spriteName = wp.waveState.Wave.icon;
            }
            else
            {
                wp.icon.sprite.spriteName = _enemiesSL.GetEntityWithName(wp.waveState.Wave.enemyType).defaultIcon;
            }

            wp.icon.SetAlpha(1);
        }
        if (wp.includedIcons.Length > 0)
        {
            for (int i = 0; i < wp.includedIcons.Length; i++)
            {
                if (wp.includedIcons[i] == null)
                {
                    WaveIconController wi = _iconsPool.GetFreeObject();
                    wi.tween.enabled = false;
                    if (wi.transform.parent != _mover)
                    {
                        wi.transform.parent = _mover;
                    }
                    // Included icon i takes index i + 1, so each one sits one slot width further
                    // left.
                    wi.transform.localPosition = wp.GetIconLocalPosition(i + 1);
                    wi.IsVisible = _wavesShown;
                    wp.includedIcons[i] = wi;
                    var wave = wp.waveState.Wave.includedWaves[i];
                    if (wave.icon != null)
                    {
                        wi.sprite.spriteName = wave.icon;
                    }
                    else
                    {
                        wi.sprite.spriteName = _enemiesSL.GetEntityWithName(wave.enemyType).defaultIcon;
                    }
                    wi.SetAlpha(1);
                }
            }
        }
    }
}
