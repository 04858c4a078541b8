/*
 * Shows a clickable event button with a countdown while one of the listed event buffs is active
 * and its level has a positive status, and hides it otherwise. The buff-change handler, also
 * called by Start, finds the first active buff and its event level. UpdateView toggles the
 * widgets, collider and particles once per change of _isActive, refreshes the timer, and runs
 * every thirtieth frame. A click opens the level info for the stored level.
 */
using UnityEngine;
using com.fenbenix.td.core;

public class EventButtonController : MonoBehaviour
{
    public UILabel timer;
    public UISprite background;
    public UISprite icon;
    public UISprite glow;
    public ParticleSystem fxGold;

    /// <summary>
    /// Nullable so the first UpdateView with no event still hides everything; null is treated as
    /// shown.
    /// </summary>
    private bool? _isActive;

    private com.fenbenix.td.model.Buff _currentBuff;

    private com.fenbenix.td.model.LevelStatistic _eventLevel;

    private string[] _buffNames;

    public bool IsActive
    {
        get { return _isActive == true; }
    }

    private void Awake()
    {
        // Buff names that mark an event; each carries the login type suffix.
        _buffNames = new string[]{
            "paidLevel1"+ProfileManager.LoginType,
            "paidLevel2"+ProfileManager.LoginType,
            "paidLevel3"+ProfileManager.LoginType,
            "arenaLevel1"+ProfileManager.LoginType,
            "arenaLevel2"+ProfileManager.LoginType,
            "arenaLevel3"+ProfileManager.LoginType};


        ProfileManager.Instance.Profile.Buffs.PropertiesChanged += ProfileBuffs_PropertiesChanged;
    }

    private void ProfileBuffs_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
    {
        var newEventBuff = ProfileManager.Instance.Profile.GetFirstActiveBuff(_buffNames);
        // A reference comparison; the event level is looked up again only when the buff object
        // changes.
        if (newEventBuff != _currentBuff)
        {
            _currentBuff = newEventBuff;
            if (_currentBuff != null)
            {
                _eventLevel = ProfileManager.Instance.Profile.GetEventLevelByBuffName(_currentBuff.Name);
            }
            else
            {
                _eventLevel = null;
            }
        }
        else
        {
            return;
        }

        if (enabled && gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            UpdateView();
        }
    }

    private void Start()
    {
        // Catches a buff already active at load. With none, both values are null and the handler
        // returns early; the first periodic UpdateView then hides the button because _isActive is
        // still null.
        ProfileBuffs_PropertiesChanged(null, null);
    }

    private void Update()
    {
        if (Time.frameCount % 30 == 0)
        {
            UpdateView();
        }
    }

    private void OnClick()
    {
        if (_eventLevel == null) return;

        LevelInfoPanelController.Instance.StartShowLevel(_eventLevel, true);
    }

    private void UpdateView()
    {
        // A buff whose level has status 0 or below keeps the button hidden.
        if (_currentBuff != null && _eventLevel != null && _eventLevel.Status > 0)
        {
            
            
            if (_isActive != true)
            {
                timer.enabled = true;
                background.enabled = true;
                icon.enabled = true;
                glow.enabled = true;
                GetComponent<Collider>().enabled = true;

                if (!fxGold.isPlaying)
                {
                    fxGold.Play();
                }

                _isActive = true;
            }

            // An expired buff is fetched again through the handler; if none remains, that
            // handler's UpdateView hides the button.
            if (!ProfileManager.Instance.Profile.IsActiveBuff(_currentBuff.Name))
            {
                ProfileBuffs_PropertiesChanged(null, null);
            }
            else
            {
                var t = _currentBuff.DtEndTime - System.DateTime.UtcNow;
                timer.text = t.ToTimerString();
            }
        }
        else
        {
            // Hides on the first call while still null, or after being shown.
            if (_isActive == null || _isActive == true)
            {
                timer.enabled = false;
                background.enabled = false;
                icon.enabled = false;
                glow.enabled = false;
                GetComponent<Collider>().enabled = false;

                if (fxGold.isPlaying)
                {
                    fxGold.Stop();
                }

                _isActive = false;
            }
            
        }
    }

    private void OnDestroy()
    {
        if (ProfileManager.Instance != null)
        {
            ProfileManager.Instance.Profile.Buffs.PropertiesChanged -= ProfileBuffs_PropertiesChanged;
        }
    }
}
