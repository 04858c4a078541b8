/*
 * Detects a sped-up game clock by comparing, every 60 frames, the time Unity reports against the
 * time that passed on the system clock. Each check compares two timestamps against the baselines
 * taken at the previous check. Five failed checks in a row ban the profile, show an exit dialog,
 * pause gameplay and stop all further checking.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;

public class SpeedHackManager : BaseMediator
{
    public static SpeedHackManager Instance { get; private set; }

    private int _speedHackAttempts;

    /// <summary>
    /// Largest allowed gap, in seconds, between Unity time and system time over one check interval.
    /// </summary>
    public const float SH_THRESHOLD = 0.5f;

    private float _timeUnity;

    private DateTime _timeSystem;

    /// <summary>
    /// Set to false after a ban so Update stops checking for the rest of this instance's life.
    /// </summary>
    private bool _checkSpeedHack = true;

    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public override void Start()
    {
        // The first check measures from these baselines taken in Start.
        _timeUnity = Time.realtimeSinceStartup;
        _timeSystem = DateTime.Now;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public override void Update()
    {
        if (!_checkSpeedHack)
        {
            return;
        }
        float _mycur = Time.realtimeSinceStartup;

        // Checks once every 60 frames, not every frame.
        if (Time.frameCount % 60 == 0)
        {
            float _timeUnityDelta = _mycur - _timeUnity;
            float _timeSystemDelta = (float)(DateTime.Now - _timeSystem).TotalSeconds;

            // Example: system clock advanced 1.0 s while Unity time advanced 2.0 s, so the gap of
            // 1.0 exceeds 0.5 and counts as an attempt. A zero system delta or a gap within the
            // threshold resets the streak to zero.
            if (_timeSystemDelta != 0 && Mathf.Abs(_timeSystemDelta - _timeUnityDelta) > SH_THRESHOLD)
            {
                _speedHackAttempts++;
                if (_speedHackAttempts >= 5)
                {
                    ProfileManager.Instance.DoBan("speed hack");

                    MessageBoxManager.Instance.Show(Localization.instance.Get("#EXIT_TITLE"),
                        Localization.instance.Get("#SPEEDHACK_MESSAGE"), null, Localization.instance.Get("#EXIT"), null, DialogExitHandler, true);
                    if (GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play)
                    {
                        GameManager.Instance.SetState(GameStates.Pause);
                    }

                    _checkSpeedHack = false;
                }
            }
            else
            {
                _speedHackAttempts = 0;
            }
            // The baselines move forward after every check, so each check measures only the last
            // 60 frames.
            _timeSystem = DateTime.Now;
            _timeUnity = _mycur;
        }
    }

    void DialogExitHandler(object sender, ResultEventArgs e)
    {
        // Only the center button quits the level. Any other result leaves the game paused with the
        // dialog closed.
        if (e.ClikedButton == "ButtonCenter")
        {          
            LevelManager.Instance.Quit();
        }
    }
}
