/*
 * Runs the victory panel shown after a won level. On activation it reads the session reward and
 * the current modifier's Lives and Gold values, then resets every counter. Update then animates
 * the counters frame by frame. Health counts up first, lighting stars and filling the bar. When it
 * finishes, a 30-frame pause follows before the prime counter runs. Coins and experience climb
 * alongside, at rates recomputed each frame so they reach their limits together with the active
 * counter. The panel also shows two achievements with hints, a friend score comparison, gamepad
 * navigation, sharing, a rewarded-video doubling button, and Next/Replay actions that may detour
 * through the reward panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.social;
using com.fenbenix.td.transaction;
using UnityEngine;

public class EndGamePanelController : UIPanelController
{
    #region #%_INSPECTOR_%#

    public SessionRewardPanelController rewardPanel;
    public UIButtonWithImageController achieve1;
    public UIButtonWithImageController achieve2;
    public UILabel hintDescription;
    public UILabel hintTitle;
    public GameObject hint;
    public UISlicedSprite hintBG;

    public UILabel primeLabel;
    public UILabel healthLabel;
    public UILabel waveLabel;
    public UILabel coinsLabel;
    public UILabel expLabel;
    public UILabel scoreLabel;
    public UISlider pbar;
    public UISlider survPbar;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;
    public UIFXComponent star1FX;
    public UIFXComponent star2FX;
    public UIFXComponent star3FX;

    public UILabel friendVersusLabel;
    public GameObject friend1Sprite;
    public UITexture friend1Texture;
    public UILabel friend1ScoreLabel;
    public UILabel friend1PlaceLabel;
    public UILabel friend1NameLabel;
    public UISprite friend1MineSprite;
    public GameObject friend2Sprite;
    public UITexture friend2Texture;
    public UILabel friend2ScoreLabel;
    public UILabel friend2PlaceLabel;
    public UILabel friend2NameLabel;
    public UISprite friend2MineSprite;

    public GameObject friendSingleSprite;
    public UITexture friendSingleTexture;
    public UILabel friendSingleScoreLabel;
    public UILabel friendSinglePlaceLabel;
    public UILabel friendSingleNameLabel;
    public UISprite friendSingleMineSprite;

    public UILabel newHighScoreLabel;
    public UILabel lvlupLabel;
    public UILabel titleLabel;
    public UILabel titleLabelShadow;
    public GameObject replayButton;
    public GameObject x2Button;
    public ShareButtonController shareButton;
    public GameObject KamcordButton;

    public GameObject CommonContainer;
    public GameObject SurvivalContainer;
    public GameObject AchieveContainer;

    /// <summary>
    /// Set by the achievement press handlers and cleared by HideHint.
    /// </summary>
    private bool _achieve1Showing;
    private bool _achieve2Showing;
    /// <summary>
    /// Blocks a second rewarded-video payout; OnActivated resets it, so each activation allows one
    /// payout.
    /// </summary>
    private bool _videoRewardTaken;
    #endregion

    /// <summary>
    /// Each counter keeps three values: Current accumulates fractional per-frame growth, Live is
    /// its rounded value shown in the label, and Target is where the count stops.
    /// </summary>
    private int healthValueLive;
    private float healthValueCurrent;
    private float healthValueTarget;
    /// <summary>
    /// Label scale before the pop effect, restored when the count finishes; set to zero when the
    /// modifier gives no lives.
    /// </summary>
    private Vector3 healthScaleOld;
    private int primeValueLive;
    private float primeValueCurrent;
    private float primeValueTarget;
    private Vector3 primeScaleOld;
    /// <summary>
    /// Captured only while still zero, normally on the first activation, so later activations can
    /// put the labels back in their first positions.
    /// </summary>
    private Vector3 initPrimeLabelPos;
    private Vector3 initHealthLabelPos;
    private int expValueLive;
    private float expValueCurrent;
    private float expValueTarget;
    private int coinsValueLive;
    private float coinsValueCurrent;
    private float coinsValueTarget;

    /// <summary>
    /// Labels start enlarged by this factor and shrink back toward their saved scale as the count
    /// nears its target.
    /// </summary>
    private float animScaleFactor = 1.5f;
    private string deactiveSpriteName = "star_deactiv";
    private string activeSpriteName = "star";
    public Color disabledAchieveColorTint = new Color(0.2f, 0.2f, 0.2f, 1f);

    /// <summary>
    /// The starting value of 48 is above the 36 cap (1.5 × 24) checked by the size setters, so no
    /// scale is applied until Update decays and clamps it.
    /// </summary>
    private float silverScale = 48f;
    private float expScale = 48f;
    private float fontNormalScale;

    public bool RecordedVideo;
    /// <summary>
    /// Frame countdown, decremented on every Update and set to 30 when health finishes. Prime,
    /// coins and experience wait until it is zero or below; otherwise it just keeps going negative.
    /// </summary>
    private int delay;
    /// <summary>
    /// Bounds chased by the experience and coin counters. During the health phase they are base
    /// plus life bonus; during the prime phase they are the session totals.
    /// </summary>
    private float expLimit;
    private float coinsLimit;
    private bool _explicitOpengGraph;

    public SessionReward SessionReward { get; set; }

    /// <summary>
    /// Runs the count-up in phases: health first, then prime once delay has run out. Coins and
    /// experience then advance toward whatever limits the active phase set, and both label sizes
    /// decay toward normal.
    /// </summary>
    public override void Update()
    {        
        // Per-second rates. The 50 defaults for loopExp and loopCoin apply only on frames where
        // neither phase branch runs.
        float HealthSpeed = 10.0f;
        float PrimeSpeed = 100.0f;
        float loopExp = 50.0f;
        float loopCoin = 50.0f;

        if ( healthValueLive < healthValueTarget )
        {
            // At 10 per second, a target of 20 lives takes about two seconds to count.
            healthValueCurrent += HealthSpeed * Time.deltaTime;

            PositionPBar(healthValueCurrent);

            // The label and the stars change only when the rounded value moves up, so several
            // frames can pass between visible ticks.
            if (Math.Round(healthValueCurrent) > healthValueLive)
            {
                healthValueLive = (int)Math.Round(healthValueCurrent);
                healthLabel.text = healthValueLive + string.Empty;
                // Scale falls from animScaleFactor at 0 to 1 at the target. With a target of 20
                // and live 10 it is 1 + 0.5 × 0.5 = 1.25 times the saved scale.
                healthLabel.cachedTransform.localScale = new Vector3(healthScaleOld.x * (1 + (animScaleFactor - 1) * (1.0f - healthValueLive / healthValueTarget)), healthScaleOld.y * (1 + (animScaleFactor - 1) * (1.0f - healthValueLive / healthValueTarget)), 1);

                // The star checks and the completion step below run only while star1 is active in
                // the hierarchy.
                if (star1.gameObject.activeSelf && star1.gameObject.activeInHierarchy)
                {
                    // Stars light at 1, 10 and 20 lives. Comparing sprite names makes each effect
                    // fire once, until OnStartActivating resets the sprites.
                    if (healthValueLive >= 1 && star1.spriteName != activeSpriteName)
                    {
                        star1.spriteName = activeSpriteName;
                        star1.MakePixelPerfect();
                        star1FX.OnAction();

                    }
                    if (healthValueLive >= 10 && star2.spriteName != activeSpriteName)
                    {
                        star2.spriteName = activeSpriteName;
                        star2.MakePixelPerfect();
                        star2FX.OnAction();
                    }
                    if (healthValueLive >= 20 && star3.spriteName != activeSpriteName)
                    {
                        star3.spriteName = activeSpriteName;
                        star3.MakePixelPerfect();
                        star3FX.OnAction();
                    }
                    // On finishing, the label snaps to the exact target and its scale is restored.
                    // The 30-frame pause starts, and both reward labels pop to maximum size.
                    if (healthValueLive >= healthValueTarget)
                    {
                        healthLabel.text = healthValueTarget + string.Empty;
                        healthLabel.cachedTransform.localScale = healthScaleOld;
                        PositionPBar(healthValueTarget);
                        delay = 30;
                        expScale = animScaleFactor * fontNormalScale;
                        silverScale = animScaleFactor * fontNormalScale;
                        healthLabel.MakePixelPerfect();
                    }
                }
            }
            // Coins and experience follow health up to base plus life bonus at rate = bonus /
            // lives × 10. For example, 40 bonus experience over 20 lives gives 20 per second,
            // finishing with the health count.
            coinsLimit = liveMoney;
            expLimit = liveExpa;
            loopExp = ((liveExpa - baseExpa) / healthValueTarget) * HealthSpeed;
            loopCoin = ((liveMoney - baseMoney) / healthValueTarget) * HealthSpeed;
        }
        else if (primeValueLive < primeValueTarget && delay <= 0)
        {
            // Prime counts at 100 per second, ten times the health rate.
            primeValueCurrent += PrimeSpeed * Time.deltaTime;

            if (Math.Round(primeValueCurrent) > primeValueLive)
            {
                primeValueLive = (int)Math.Round(primeValueCurrent);
                primeLabel.text = primeValueLive + string.Empty;
                primeLabel.cachedTransform.localScale = new Vector3(primeScaleOld.x * (1 + (animScaleFactor - 1) * (1.0f - primeValueLive / primeValueTarget)), primeScaleOld.y * (1 + (animScaleFactor - 1) * (1.0f - primeValueLive / primeValueTarget)), 1);

                if (primeValueLive >= primeValueTarget)
                {
                    primeLabel.text = primeValueTarget + string.Empty;
                    primeLabel.cachedTransform.localScale = primeScaleOld;
                    primeLabel.MakePixelPerfect();
                }
            }
            // Now coins and experience chase the session totals at rate = remaining / prime target
            // × 100. For example, 300 remaining over a prime of 150 gives 200 per second, so both
            // end with the prime count.
            coinsLimit = coinsValueTarget;
            expLimit = expValueTarget;
            loopExp = ((expLimit - liveExpa) / primeValueTarget) * PrimeSpeed;
            loopCoin = ((coinsLimit - liveMoney) / primeValueTarget) * PrimeSpeed;
        } 
        
        // Decremented every frame, in every phase.
        delay--;

        if (coinsValueLive < coinsLimit && delay <= 0)
        {
            coinsValueCurrent += loopCoin * Time.deltaTime;
            if (Math.Round(coinsValueCurrent) > coinsValueLive)
            {
                coinsValueLive = (int)Math.Round(coinsValueCurrent);
                coinsLabel.text = coinsValueLive + string.Empty;
                // Each visible tick adds 6 to the size. It decays by 1 per frame and is capped at
                // 1.5 × normal, so fast counting keeps the label enlarged.
                silverScale += 6;

                // Each time a limit is reached the label shows its exact value, plus a green x2
                // marker when the rewarded video is reported visible.
                if (coinsValueLive >= coinsLimit)
                {
                    coinsLabel.text = coinsLimit.ToString();
                    if (MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability)
                    {
                        coinsLabel.text += "[00FF00]x2[-]";
                    }

                    
                }
            }
        }

        if (expValueLive < expLimit && delay <= 0)
        {
            expValueCurrent += loopExp * Time.deltaTime;
            if (Math.Round(expValueCurrent) > expValueLive)
            {
                expValueLive = (int)Math.Round(expValueCurrent);
                expLabel.text = expValueLive + string.Empty;
                expScale += 6;

                if (expValueLive >= expLimit)
                {
                    expLabel.text = expLimit.ToString();
                    if (MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability)
                    {
                        expLabel.text += "[00FF00]x2[-]";
                    }

                }
            }
        }

        // Decays one size unit per frame toward fontNormalScale, never going below it.
        if (silverScale > fontNormalScale)
        {
            silverScale--;
        }
        else
        {
            silverScale = fontNormalScale;
        }

        if (expScale > fontNormalScale)
        {
            expScale--;
        }
        else
        {
            expScale = fontNormalScale;
        }

        // Caps the size at animScaleFactor × normal, which is 36 with the normal size of 24.
        if (silverScale > animScaleFactor * fontNormalScale)
        {
            silverScale = animScaleFactor * fontNormalScale;
        }


        if (expScale > animScaleFactor * fontNormalScale)
        {
            expScale = animScaleFactor * fontNormalScale;
        }

        ExpLabelSize = expScale;
        SilverLabelSize = silverScale;
    }

    

    /// <summary>
    /// Applies the scale only when it is within the cap; the fixed position is reset on every set.
    /// </summary>
    float ExpLabelSize
    {
        set
        {
            if (value <= animScaleFactor * fontNormalScale)
            {
                expLabel.transform.localScale = new Vector3(value, value, 1);
            }
            expLabel.transform.localPosition = new Vector3(-111.5f * 2, -56 * 2, 0);
        }
    }

    float SilverLabelSize
    {
        set
        {
            if (value <= animScaleFactor * fontNormalScale)
            {
                coinsLabel.transform.localScale = new Vector3(value, value, 1);
            }            
            coinsLabel.transform.localPosition = new Vector3(-49.5f * 2, -56 * 2, -2.0f);
        }
    }

    public List<GameObject> _achives;

    public PadPanelController _AchivePanelController;

    [SerializeField]
    private Transform _nextButtonTransform;
    [SerializeField]
    private Transform _restartButtonTransform;
    /// <summary>
    /// Builds gamepad navigation. The achievement icons get a controller bound to the right bumper,
    /// with stick and navigation inputs off. A button controller, when none exists, selects on
    /// hover and uses button A. Each button transform that is present gets a click wrapper.
    /// </summary>
    public override void Awake()
    {
        _achives = new List<GameObject>();
        if (_AchivePanelController == null)
        {
            _AchivePanelController = gameObject.AddComponent<PadPanelController>();            
        }
        _AchivePanelController.KeyForInput = ControllerButtons.NONE;
        _AchivePanelController.ItemSelectedEvent += achiveSelected;
        _AchivePanelController.actionForSelect = AnimationOrTween.Trigger.OnPress;
        _AchivePanelController.DisableAxisNavigation();
        _AchivePanelController.DisableNavigationInputs();
        _AchivePanelController.KeyForMoveRight = ControllerButtons.BUMPER_RIGHT;

        if (_buttonsController == null)
        {
            _buttonsController = gameObject.AddComponent<PadPanelController>();
            _buttonsController.SetAllKeysAndStickNavigation();
            _buttonsController.actionForSelect = AnimationOrTween.Trigger.OnHover;
            _buttonsController.KeyForInput = ControllerButtons.BUTA;
        }
        if (_nextButtonTransform != null)
        {
            _padNextButton = PadControllerClick.CreateGamePadControllerClick(_nextButtonTransform);
            // Next has no direct key; pads reach it through the button circle built in
            // OnActivated.
            _padNextButton.Key = ControllerButtons.NONE;
        }
        if (_restartButtonTransform != null)
        {
            _padRestart = PadControllerClick.CreateGamePadControllerClick(_restartButtonTransform);
        }
        if (shareButton != null)
        {
            _padShare = PadControllerClick.CreateGamePadControllerClick(shareButton.transform);
        }
        // Zero limits keep coins and experience still until a phase in Update sets real limits.
        delay = 0;
        expLimit = 0;
        coinsLimit = 0;

        if (hint != null)
        {
            // Shifts the hint 10 units along z on each Awake; ShowHint keeps this z when it moves
            // the hint.
            hint.transform.localPosition = new Vector3(hint.transform.localPosition.x, hint.transform.localPosition.y, hint.transform.localPosition.z - 10);
        }

        EventActivated += EndGamePanelController_EventActivated;
        EventStartDeactivating += EndGamePanelController_EventStartDeactivating;

    }

    /// <summary>
    /// Each pad selection of an achievement restarts a four-second timer that hides the hint.
    /// StopAllCoroutines also cancels any other coroutine running on this component.
    /// </summary>
    private void achiveSelected(object sender, AnimationOrTween.Trigger e)
    {
        StopAllCoroutines();
        StartCoroutine(HideHints());
    }

    private IEnumerator HideHints()
    {
        yield return new WaitForSeconds(4.0f);
        HideHint();
    }

    /// <summary>
    /// Hides the pad helper registered under this panel's key, only when a pad is connected,
    /// matching the show in the activation handler.
    /// </summary>
    private void EndGamePanelController_EventStartDeactivating(object sender, System.EventArgs e)
    {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            MessageBoxManager.Instance.HidePadHelper("EndGamePanelController");
        }
    }

    private void EndGamePanelController_EventActivated(object sender, System.EventArgs e)
    {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            _buttonsController.panel_EventActivated(null, null);
            MessageBoxManager.Instance.ShowPadHelper("EndGamePanelController", GamePadHelpController.GetConfigWinanel(), MessageBoxManager.PadHelpPriorities.Top, true);
        }            
    }

    /// <summary>
    /// Resets all three stars to the inactive sprite before activation, so Update can light them
    /// again and replay their effects.
    /// </summary>
    protected override void OnStartActivating()
    {
        MessageBoxManager.Instance.CloseSettings();
        HideHint();

        star1.spriteName = deactiveSpriteName;
        star2.spriteName = deactiveSpriteName;
        star3.spriteName = deactiveSpriteName;
        star1.MakePixelPerfect();
        star2.MakePixelPerfect();
        star3.MakePixelPerfect();
    }

    /// <summary>
    /// Both overloads wait, build a localized video title, log it and show the Kamcord button. One
    /// waits a fixed second, the other a given delay.
    /// </summary>
    private IEnumerator DelayStopRecording()
    {
        yield return new WaitForSeconds(1.0f);

        string title = Localization.instance.Get("#KAMCORD_VIDEO_TITLE") + " " + Localization.instance.Get(LevelManager.Instance.CurrentLevel.LevelSL.name);
        Debug.Log("Default kamcord title: " + title);

        KamcordButton.SetActive(true);
    }

    private IEnumerator DelayStopRecording(float delay)
    {
        yield return new WaitForSeconds(delay);

        string title = Localization.instance.Get("#KAMCORD_VIDEO_TITLE") + " " + Localization.instance.Get(LevelManager.Instance.CurrentLevel.LevelSL.name);
        Debug.Log("Default kamcord title: " + title);

        KamcordButton.SetActive(true);
    }

    protected override void OnActivated(EventArgs e)
    {
        _videoRewardTaken = false;
        // The x2 button appears only when the rewarded video is reported visible.
        x2Button.gameObject.SetActive(MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability);

        // Replay is hidden for random, event and arena modes.
        if (GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode) ||
            (LevelManager.Instance.CurrentMode == GameModes.Event) ||
            (LevelManager.Instance.CurrentMode == GameModes.Arena))
        {
            replayButton.SetActive(false);
        }
        else
        {
            replayButton.SetActive(true);
        }

        KamcordButton.SetActive(false);

        // Survival uses explicit Open Graph sharing, which OnShareButton handles by posting an
        // event and moving on. Boss06 on Hard shares as end of game; everything else shares as a
        // level win.
        if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
        {
            shareButton.ShareKey = ShareKeys.WinSurvival;
            shareButton.Style = ShareButtonController.SharingStyle.ExplicitOpenGraph;
        }
        else
        {
            if (LevelManager.Instance.CurrentLevelKey == "Boss06" && LevelManager.Instance.CurrentMode == GameModes.Hard)
            {
                shareButton.ShareKey = ShareKeys.EndGame;
            }
            else
            {
                shareButton.ShareKey = ShareKeys.WinLevel;
            }
        }

        shareButton.IsVisible = true;
        shareButton.IsEnabled = true;

        if (null != titleLabel)
        {
            titleLabel.text = Localization.instance.Get("#VICTORY") + "!";
        }

        AudioManager.Instance.PlayEvent(new GameEntitySFXSL("sfx_win", false, 0, 0.6f, false), null);

        

        if (GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode))
        {
            LevelManager.Instance.CurrentLevelMedal = 0;
            achieve1.isVisible = false;
            achieve2.isVisible = false;
        }

        // Survival, event and arena show the wave container, with slider = Stars / 250, so 125
        // stars fill half the bar.
        if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) ||
           (LevelManager.Instance.CurrentMode == GameModes.Event) ||
           (LevelManager.Instance.CurrentMode == GameModes.Arena))
        {
            SurvivalContainer.SetActive(true);
            CommonContainer.SetActive(false);

            survPbar.sliderValue = SessionReward.Stars / 250.0f;
            waveLabel.text = SessionReward.Stars.ToString();
        }
        else
        {
            SurvivalContainer.SetActive(false);
            CommonContainer.SetActive(true);
        }

        // Record new level medal for current session
        LevelManager.Instance.CurrentLevelMedal = SessionReward.Stars;

        // For each slot, icon and background come from the achievement's params. Incomplete
        // achievements are tinted with disabledAchieveColorTint; a missing one hides its button.
        Achieve achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 0);
        if (achieve != null)
        {
            achieve1.isVisible = true;
            achieve1.image.spriteName = achieve.Params.AchieveSL.icon;
            achieve1.background.spriteName = achieve.Params.BackgroundSpriteKey;
            if (achieve.Completed)
            {
                achieve1.image.color = Color.white;
                achieve1.background.color = Color.white;
            }
            else
            {
                achieve1.image.color = disabledAchieveColorTint;
                achieve1.background.color = disabledAchieveColorTint;
            }
        }
        else
        {
            achieve1.isVisible = false;
        }

        achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 1);
        if (achieve != null)
        {
            achieve2.isVisible = true;
            achieve2.image.spriteName = achieve.Params.AchieveSL.icon;
            achieve2.background.spriteName = achieve.Params.BackgroundSpriteKey;
            if (achieve.Completed)
            {
                achieve2.image.color = Color.white;
                achieve2.background.color = Color.white;
            }
            else
            {
                achieve2.image.color = disabledAchieveColorTint;
                achieve2.background.color = disabledAchieveColorTint;
            }
        }
        else
        {
            achieve2.isVisible = false;
        }

        // The container is shown only when both achievements are visible.
        AchieveContainer.SetActive(achieve1.isVisible && achieve2.isVisible);

        // With a pad connected, Next, Share and Restart form a circular selection; on Android TV,
        // Share is hidden and left out. Both achievement icons form a grid, and HideHint then
        // clears the showing flags set just above.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            if (AndroidUtils.IsTvMode())
            {
                shareButton.gameObject.SetActive(false);
                _buttonsController.firstElement = PadPanelController.CreateCircleForFewControllerClicks(new PadControllerClick[] { _padNextButton, _padRestart });
            }
            else
            {
                _buttonsController.firstElement = PadPanelController.CreateCircleForFewControllerClicks(new PadControllerClick[] { _padNextButton, _padShare, _padRestart });
            }
            _achieve1Showing = true;
            _achieve2Showing = true;
            _achives.Clear();
            _achives.Add(achieve1.gameObject);
            _achives.Add(achieve2.gameObject);
            HideHint();
            _AchivePanelController.firstElement = PadPanelController.CreateNodeGrid(_achives, false, true);
        }

        // Lives drives the health count, bar and star thresholds; Gold drives the prime count.
        float lives = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue;
        float silver = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;

        // The health phase moves coins and experience from base to base plus life bonus; the prime
        // phase carries them on to the totals.
        baseExpa = SessionReward.BaseExp;
        baseMoney = SessionReward.BaseSilver;
        liveExpa = baseExpa + SessionReward.LifeExp;
        liveMoney = baseMoney + SessionReward.LifeSilver;

        if (initPrimeLabelPos == Vector3.zero)
        {
            initPrimeLabelPos = primeLabel.transform.localPosition;
        }

        if (initHealthLabelPos == Vector3.zero)
        {
            initHealthLabelPos = healthLabel.transform.localPosition;
        }

        healthLabel.text = "0";
        primeLabel.text = "0";
        healthValueCurrent = 0.0f;
		healthValueLive = 0;
		primeValueCurrent = 0.0f;
		primeValueLive = 0;
        healthValueTarget = 0.0f;
		primeValueTarget = 0.0f;
        PositionPBar(0);
        // With no lives the health phase is skipped and its saved scale is zero. Otherwise the
        // label starts at 1.5 times its scale and shrinks as it counts.
        if (lives > 0.0f)
		{
			healthScaleOld = healthLabel.cachedTransform.localScale;
            healthLabel.cachedTransform.localScale = new Vector3(healthScaleOld.x * animScaleFactor, healthScaleOld.y * animScaleFactor, 1);
    		healthValueTarget = lives;
		}
        else
        {
            healthScaleOld = new Vector3(0, 0, 0);       
                 
        }
        // The prime label starts at normal size; it is enlarged by the scale formula on its first
        // tick.
        if (silver > 0.0f)
		{
			primeScaleOld = primeLabel.cachedTransform.localScale;
			primeValueTarget = silver;
		}
        else
        {
            primeScaleOld = new Vector3(0, 0, 0);
        }

        primeLabel.transform.localPosition = initPrimeLabelPos;
        healthLabel.transform.localPosition = initHealthLabelPos;

        primeLabel.MakePixelPerfect();
        healthLabel.MakePixelPerfect();

        // Coins and experience count from their base values, not from zero.
        coinsLabel.text = baseMoney.ToString();
        coinsValueCurrent = baseMoney;
        coinsValueLive = (int)baseMoney;
        coinsLabel.MakePixelPerfect();
        // Normal label size; all size math in Update and the setters is relative to it.
        fontNormalScale = 24;

        if (SessionReward.TotalSilver > 0.0f)
        {
            silverScale = animScaleFactor * fontNormalScale;
        }

        SilverLabelSize = silverScale;

        coinsValueTarget = SessionReward.TotalSilver;

        expLabel.text = baseExpa.ToString();
        expValueCurrent = baseExpa;
        expValueLive = (int)baseExpa;
        expLabel.MakePixelPerfect();
        if (SessionReward.TotalExp > 0.0f)
        {
            expScale = animScaleFactor * fontNormalScale;
        }

        ExpLabelSize = expScale;
        expValueTarget = SessionReward.TotalExp;        

        newHighScoreLabel.enabled = SessionReward.NewHighScore;
        scoreLabel.text = SessionReward.TotalScore.ToString();

        // Beating Boss06 on Hard sets the saved panel state to the credits panel.
        if (LevelManager.Instance.CurrentLevelKey == "Boss06" && LevelManager.Instance.CurrentMode == GameModes.Hard)
        {
            LevelManager.Instance.SavePanelState = "CreditsPanel";
        }

        // Force unlock UI, it can be locked
        GUIUtils.LockUICamera(false);

        ShowPlayerVSPlayer();

        // Re-activates pad button navigation now that the button circle has been rebuilt.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            _buttonsController.panel_EventActivated(null, null);
        }

    }

    /// <summary>
    /// The first flag also drives the versus label, so it appears only in the two-entry layout.
    /// </summary>
    private void ShowFriends(bool show1, bool show2, bool show3)
    {
        friend1Texture.enabled = show1;
        friend1Sprite.SetActive(show1);
        friend2Texture.enabled = show2;
        friend2Sprite.SetActive(show2);
        friendSingleTexture.enabled = show3;
        friendSingleSprite.SetActive(show3);
        friendVersusLabel.enabled = show1;
    }

    public void ShowPlayerVSPlayer()
    {
        if (GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode))
        {
            ShowFriends(false, false, false);
            return;
        }

        // Requests up to two entries, keyed by the level key joined with the mode name.
        var friendLeaderboardInStoryLevel = ProfileManager.Instance.Profile.GetFriendLeaderboardInStoryLevel(LevelManager.Instance.CurrentLevelKey + LevelManager.Instance.CurrentMode, 2);

        // A second entry with zero score is dropped, so the layout falls back to the single view.
        if (friendLeaderboardInStoryLevel.Length == 2 &&
            friendLeaderboardInStoryLevel[1].score == 0)
        {
            Array.Resize(ref friendLeaderboardInStoryLevel, 1);
        }

        if (friendLeaderboardInStoryLevel.Length == 1)
        {
            // The single layout always turns on its mine sprite. The two-entry layout marks an
            // entry only when its id matches the current profile.
            PlayerScorePosition single = friendLeaderboardInStoryLevel[0];
            ShowFriends(false, false, true);
            friendSingleNameLabel.text = single.GetName();
            friendSinglePlaceLabel.text = single.position.ToString();
            friendSingleScoreLabel.text = single.score.ToString();
            friendSingleTexture.material = ResourceManager.Instance.GetAvatarMaterial(single.GetAvatarId(), single.GetAvatarURL());
            friendSingleTexture.enabled = true;
            friendSingleScoreLabel.enabled = true;
            friendSingleMineSprite.enabled = true;

        }
        else if (friendLeaderboardInStoryLevel.Length == 2)
        {
            ShowFriends(true, true, false);
            PlayerScorePosition item = friendLeaderboardInStoryLevel[0];
            friend1NameLabel.text = item.GetName();
            friend1PlaceLabel.text = item.position.ToString();
            friend1ScoreLabel.text = item.score.ToString();
            friend1Texture.material = ResourceManager.Instance.GetAvatarMaterial(item.GetAvatarId(), item.GetAvatarURL());
            friend1Texture.enabled = true;
            friend1ScoreLabel.enabled = true;
            if (item.id == ProfileManager.Instance.Profile.Id)
            {
                friend1MineSprite.enabled = true;
            }
            else
            {
                friend1MineSprite.enabled = false;
            }

            item = friendLeaderboardInStoryLevel[1];
            friend2NameLabel.text = item.GetName();
            friend2PlaceLabel.text = item.position.ToString();
            friend2ScoreLabel.text = item.score.ToString();
            friend2Texture.material = ResourceManager.Instance.GetAvatarMaterial(item.GetAvatarId(), item.GetAvatarURL());
            friend2Texture.enabled = true;
            friend2ScoreLabel.enabled = true;
            if (item.id == ProfileManager.Instance.Profile.Id)
            {
                friend2MineSprite.enabled = true;
            }
            else
            {
                friend2MineSprite.enabled = false;
            }
        }
        else
        {
            ShowFriends(false, false, false);
        }
    }

    /// <summary>
    /// The bar is full at 20 lives, the third-star threshold; 10 lives fill half.
    /// </summary>
    private void PositionPBar(float val)
    {
        pbar.sliderValue = val / 20.0f;
    }

    /// <summary>
    /// Base values are the reward before the life bonus, and live values add the bonus. OnActivated
    /// sets them and Update reads them.
    /// </summary>
    private float baseMoney = 0.0f;
    private float baseExpa = 0.0f;
    private float liveMoney = 0.0f;
    private float liveExpa = 0.0f;

    #region #%_INSPECTOR_REFERENCES_%#

    private PadPanelController _buttonsController;

    private PadControllerClick _padNextButton;
    private PadControllerClick _padRestart;
    private PadControllerClick _padShare;

    #endregion

    #region Event's Handlers

    /// <summary>
    /// Fills the hint with slot 0's description and reward text, then sizes its background;
    /// OnAchieve1Over reuses this.
    /// </summary>
    public void OnAchieve1Press()
    {
        _achieve1Showing = true;
        ShowHint(achieve1);

        Achieve achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 0);

        hintTitle.text = string.Empty;
        hintDescription.text = achieve.Params.Description + achieve.Params.RewardString;
        int linesCount;
        Vector3 pScale = hintDescription.transform.localScale;
        // Estimates lines from the printed width of the description alone: width × scale /
        // lineWidth, integer-divided, plus 3. For example, 300 × 1 / 100 + 3 = 6 lines, giving a
        // background 8 font sizes tall, halved on Retina devices that are not Android.
        linesCount = (int)(pScale.x * hintDescription.font.CalculatePrintedSize(achieve.Params.Description, true, UIFont.SymbolStyle.None).x) / hintDescription.lineWidth + 3;
        if (!Platforms.IsRetina || Application.platform == RuntimePlatform.Android)
            hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, hintDescription.font.size * (linesCount + 2), hintBG.transform.localScale.z); //+Padding
        else
            hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, hintDescription.font.size * 0.5f * (linesCount + 2), hintBG.transform.localScale.z); //+Padding
    }

    /// <summary>
    /// Same as OnAchieve1Press for slot 1 and the second button.
    /// </summary>
    public void OnAchieve2Press()
    {
        _achieve2Showing = true;
        ShowHint(achieve2);

        Achieve achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 1);

        hintTitle.text = string.Empty;
        hintDescription.text = achieve.Params.Description + achieve.Params.RewardString;
        int linesCount;
        Vector3 pScale = hintDescription.transform.localScale;
        linesCount = (int)(pScale.x * hintDescription.font.CalculatePrintedSize(achieve.Params.Description, true, UIFont.SymbolStyle.None).x) / hintDescription.lineWidth + 3;
        if (!Platforms.IsRetina || Application.platform == RuntimePlatform.Android)
            hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, hintDescription.font.size * (linesCount + 2), hintBG.transform.localScale.z); //+Padding
        else
            hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, hintDescription.font.size * 0.5f * (linesCount + 2), hintBG.transform.localScale.z); //+Padding
    }

    public void OnAchieve1Over()
    {
        OnAchieve1Press();
    }

    public void OnAchieve2Over()
    {
        OnAchieve2Press();
    }

    public void OnAchieveOut()
    {
        HideHint();
    }

    /// <summary>
    /// Places the hint above the button: y rises by twice the background height minus 10, x and y
    /// are rounded to whole units, and z is kept. Then every widget under the hint is enabled.
    /// </summary>
    public void ShowHint(UIButtonController button)
    {
        Vector3 pos = button.transform.localPosition;
        pos.y += (button.background.transform.localScale.y * 2.0f) - 10.0f;//ofseting to the top
        pos.z = hint.transform.localPosition.z;
        hint.transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);

        UIWidget[] wg = hint.GetComponentsInChildren<UIWidget>();

        foreach (UIWidget w in wg)
        {
            w.enabled = true;
        }
    }

    /// <summary>
    /// Only with a pad connected, it stops coroutines so a pending auto-hide timer is cancelled. It
    /// then disables every widget under the hint.
    /// </summary>
    public void HideHint()
    {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            StopAllCoroutines();
        }
        _achieve1Showing = false;
        _achieve2Showing = false;
        UIWidget[] wg = hint.GetComponentsInChildren<UIWidget>();

        foreach (UIWidget w in wg)
        {
            w.enabled = false;
        }
    }

    public void OnFBButton()
    {
    }

    /// <summary>
    /// If the profile buffer holds simple cards, the reward panel opens first with this method as
    /// its continue action, so continuing re-enters and checks again. Otherwise the game is stopped
    /// and then exited. A level's first win starts the comics; any later win returns to the menu.
    /// </summary>
    public void OnNextButton()
    {
        if (StatisticManager.Exists)
        {
            StatisticManager.Instance.SendTutorialEvent(LevelManager.Instance.CurrentLevel.LevelSL.logName, "_next");
        }

        if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(GameManager.Exists))
        {
            rewardPanel.SetContinueAction(OnNextButton);
            Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
        }
        else
        {
            GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
            GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);

            if (LevelManager.Instance.CurrentLevel.Wins == 1)
            {
                LevelManager.Instance.StartComics(String.Empty);
            }
            else
            {
                LevelManager.Instance.BackToMenu(1.0f);
            }
        }
    }

    /// <summary>
    /// Pays at most once per activation. Without an available video it shows a connection error and
    /// re-initialises, with no payout.
    /// </summary>
    public void OnX2Button()
    {
        if (_videoRewardTaken)
        {
            return;
        }

        if (!MonetizationManager.Instance.SupersonicManager.RewardedVideoAvailability)
        {
            MessageBoxManager.Instance.ShowConnectionError();
            MonetizationManager.Instance.SupersonicManager.TryReinit();
            return;
        }

        MonetizationManager.Instance.SupersonicManager.ShowRewardedVideo("VictoryPlacement", false, null, result =>
        {
            if (result)
            {
                // Passed by ref to AddExp, which may widen the set of profile parts to save.
                ProfileParts parts = ProfileParts.Main;

                // The bonus adds the final session totals, even if the count has not finished.
                // The labels then show twice that value.
                var money = Mathf.RoundToInt(coinsValueTarget);
                var exp = Mathf.RoundToInt(expValueTarget);

                ProfileHelper.AddMoney(money, Currency.Silver, ProfileManager.Instance.Profile);
                ProfileHelper.AddExp(exp, ProfileManager.Instance.Profile, "videoReward", ref parts);

                ProfileStorage.Instance.SaveCurrentProfile(parts);

                // Replaces both labels with the doubled values in green, ending any count still
                // running at that moment.
                this.coinsLabel.text = string.Format("[00FF00]{0}[-]", money * 2);
                this.expLabel.text = string.Format("[00FF00]{0}[-]", exp * 2);

                _videoRewardTaken = true;
                x2Button.SetActive(false );
            }
        });
    }

    public void OnLoginButton()
    {
    }

    /// <summary>
    /// Takes the same reward-panel detour as Next; otherwise it resets the game state to replay.
    /// </summary>
    public void OnReplayButton()
    {
        if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(GameManager.Exists))
        {
            rewardPanel.SetContinueAction(OnReplayButton);
            Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
        }
        else
        {
            GameManager.Instance.SetState(GameStates.Reset, EventArgs.Empty);
        }
    }

    public void OnKamcordButton()
    {
    }

    private ShareSetting _share;

    /// <summary>
    /// Explicit Open Graph style posts the event and goes straight to Next without waiting for the
    /// callback. Otherwise a setting is chosen: survival, then Boss06 on Hard, then any other level
    /// key containing Boss, then a plain level win. The Boss06 test must come first because that
    /// key also contains Boss.
    /// </summary>
    public void OnShareButton()
    {
        _share = null;

        if (shareButton.Style == ShareButtonController.SharingStyle.ExplicitOpenGraph)
        {
            SharingProxy.SendOpenGraphEventForce(FacebookManager.OpenGraphEvents.WIN_STORY_LEVEL,
                LevelManager.Instance.CurrentLevel,
                SessionReward.Stars,
                LoginAndFeedEventCallback);

            OnNextButton();
            return;
        }

        if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
        {
            ShareSettingSL surv = ResourceManager.Instance.FacebookSettings.GetByKey(ShareKeys.WinSurvival);
            if (surv != null)
            {
                _share = surv.GetTargetSetting(LevelManager.Instance.CurrentLevel);
            }
        }
        else
        {
            if (LevelManager.Instance.CurrentLevelKey == "Boss06" && LevelManager.Instance.CurrentMode == GameModes.Hard)
            {
                ShareSettingSL level = ResourceManager.Instance.FacebookSettings.GetByKey(ShareKeys.EndGame);
                if (level != null)
                {
                    _share = level.GetTargetSetting(ProfileManager.Instance.Profile);
                }
            }
            else
            {
                if (LevelManager.Instance.CurrentLevelKey.Contains("Boss"))
                {
                    ShareSettingSL level = ResourceManager.Instance.FacebookSettings.GetByKey(ShareKeys.WinBoss);
                    if (level != null)
                    {
                        _share = level.GetTargetSetting(LevelManager.Instance.CurrentLevel);
                    }
                }
                else
                {
                    ShareSettingSL level = ResourceManager.Instance.FacebookSettings.GetByKey(ShareKeys.WinLevel);
                    if (level != null)
                    {
                        _share = level.GetTargetSetting(LevelManager.Instance.CurrentLevel);
                    }
                }
            }
        }

        // Nothing is posted if no setting was found. The button is disabled while the feed request
        // is pending.
        if (_share != null)
        {
            SharingProxy.LoginAndFeedEvent(_share.link, _share.linkName, _share.linkCaption, _share.linkDescription, _share.picture, LoginAndFeedEventCallback);
            shareButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// Hides the Android navigation panel in every case. On success it keeps the button disabled,
    /// links Facebook if the profile has no id, and records and reports the share when a setting
    /// was chosen. _share is cleared at the end either way.
    /// </summary>
    private void LoginAndFeedEventCallback(bool result)
    {
        AndroidUtils.HideNavigationPanel();
        if (result)
        {
            shareButton.IsEnabled = false;
            if (string.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId))
            {
                ProfileManager.Instance.FacebookConnect(FacebookManager.Instance.UserId);
            }
            if (_share != null)
            {
                ProfileManager.Instance.FacebookShare(_share.key);
                GoogleAnaliticsBinding.ReportSharing(_share.key.ToString());
            }
        }
        _share = null;
    }

    #endregion
}
