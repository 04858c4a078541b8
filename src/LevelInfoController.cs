/*
 * Fills a level-information window for one level and keeps its panels, labels and buttons in step
 * with that level's game mode. Assigning LevelStatistic first picks which panels are visible for
 * event/arena, regular or random modes and sets the level and pattern icons. It then calls
 * UpdateView, which writes the title, description, score, reward and drop figures, stars and
 * featured achievements, and the play price. UpdateView ends with CheckEventTypeLevel, which sets
 * up the play button for event and arena levels and can swap the description for an arena
 * mini-game. Achievement hints open on press or hover and close on release, or after four seconds
 * when a gamepad selects an achievement through the pad panel that Awake configures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.gui;
using com.fenbenix.td.level;
using com.fenbenix.td.model;
using com.fenbenix.td.social;
using UnityEngine;

using AnimationOrTween;

public class LevelInfoController : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Panel around the whole window; the end of UpdateView briefly clears its static-widget
        /// flag so the new content is redrawn.
        /// </summary>
        public UIPanel windows;

        public UILabel title;

        public UILabel description;

        public UILabel score;

        public UILabel waves;

        public UISprite levelIcon;

        public IconEnemiesController enemies;

        /// <summary>
        /// Shows the first entry of the level's featuredAchieves; achieve2 shows the second when
        /// there is one.
        /// </summary>
        public UIButtonWithImageController achieve1;

        public UIButtonWithImageController achieve2;

        public UILabel hintTitle;

        public UILabel hintDescription;

        public UISlicedSprite hintBG;

        /// <summary>
        /// Hint bubble for achievements; it is shown and hidden by enabling or disabling all of its
        /// child widgets, and ShowHint moves it above the pressed button.
        /// </summary>
        public GameObject hint;

        public GameObject stars;

        public UISprite star1;

        public UISprite star2;

        public UISprite star3;

        /// <summary>
        /// Play button; CenterPrice measures the price container relative to it, and
        /// CheckEventTypeLevel hides it while the arena mini-game is active.
        /// </summary>
        public UIButtonController play;

        public UIButtonController next;

        public UIButtonController prev;

        public GameObject achivePanel;

        public GameObject rewardPanel;

        public GameObject grindRewardPanel;

        public GameObject difficultyPanel;

        public GameObject scorePanel;

        public GameObject patternPanel;

        public GameObject eventPanel;

        public GameObject descriptionPanel;

        public UILabel difficultyLabel;

        public UISprite grindDrop;

        public UILabel grindDropLabel;

        public UISprite drop;

        public UILabel dropLabel;

        public UILabel eventDropLabel;

        public UILabel grindExpLabel;

        public UILabel grindMoneyLabel;

        public UILabel expLabel;

        public UILabel moneyLabel;

        public UILabel eventExpLabel;

        public UILabel eventMoneyLabel;

        public UISprite patternIcon;

        /// <summary>
        /// Holds the currency sprite and price label; CenterPrice shifts it horizontally so its
        /// content sits centred on the play button.
        /// </summary>
        public Transform priceContainer;

        public UISprite currencySprite;

        public UILabel priceLabel;

        public UILabel playLabel;

        public UIButtonController leaderboardButton;

        public UIButtonController playReal;

        public UILabel priceLabelReal;

        /// <summary>
        /// Activated by CheckEventTypeLevel for arena levels whose deck is not prepared; the
        /// LevelStatistic setter deactivates it on every assignment.
        /// </summary>
        public ArenaMiniGameManager arenaMiniGame;

        #endregion

        /// <summary>
        /// Level currently shown; it stays null until the setter runs, and UpdateView fills nothing
        /// while it is null.
        /// </summary>
        private LevelStatistic _levelStatistic;

        [SerializeField]
        private GameObject _gpgAchiveButton;

        /// <summary>
        /// Set when a hint opens for the matching achievement and cleared again by HideHint.
        /// </summary>
        private bool _achieve1Showing;
        private bool _achieve2Showing;
        public bool isActive;

        /// <summary>
        /// Raised by arrow clicks with true when the next button was pressed and false for the
        /// previous button.
        /// </summary>
        public event Action<Boolean> ArrowClick;

        public LevelStatistic LevelStatistic
        {
            get { return _levelStatistic; }
            // The value must not be null, because its Mode is read straight after it is stored.
            set
            {
                // The next three checks undo what CheckEventTypeLevel does for an arena level with
                // an unprepared deck, so a newly assigned level starts with the description and
                // play button shown and the mini-game hidden.
                _levelStatistic = value;
                if (!descriptionPanel.activeSelf)
                {
                    descriptionPanel.SetActive(true);
                }
                if (!play.gameObject.activeSelf)
                {
                    play.gameObject.SetActive(true);
                }
                if (arenaMiniGame.gameObject.activeSelf)
                {
                    arenaMiniGame.gameObject.SetActive(false);
                }
                // Event and arena levels show only the score, event and description panels.
                if (_levelStatistic.Mode == GameModes.Event || _levelStatistic.Mode == GameModes.Arena)
                {
                    // Show only score and description board.
                    if (difficultyPanel.activeSelf)
                    {
                        difficultyPanel.SetActive(false);
                    }
                    if (patternPanel.activeSelf)
                    {
                        patternPanel.SetActive(false);
                    }
                    if (grindRewardPanel.activeSelf)
                    {
                        grindRewardPanel.SetActive(false);
                    }
                    if (achivePanel.activeSelf)
                    {
                        achivePanel.SetActive(false);
                    }
                    if (rewardPanel.activeSelf)
                    {
                        rewardPanel.SetActive(false);
                    }

                    if (!scorePanel.activeSelf)
                    {
                        scorePanel.SetActive(true);
                    }
                    if (!eventPanel.activeSelf)
                    {
                        eventPanel.SetActive(true);
                    }
                    // Every branch sets the level icon from the scene name, so each level scene
                    // needs a sprite of the same name in the atlas.
                    levelIcon.spriteName = _levelStatistic.LevelSL.sceneName;
                }
                else if (!GameModesExpansions.IsRandom(_levelStatistic.Mode))
                {
                    // Show achievements, rewards, score and description board.
                    if (difficultyPanel.activeSelf)
                    {
                        difficultyPanel.SetActive(false);
                    }
                    if (patternPanel.activeSelf)
                    {
                        patternPanel.SetActive(false);
                    }
                    if (grindRewardPanel.activeSelf)
                    {
                        grindRewardPanel.SetActive(false);
                    }
                    if (!achivePanel.activeSelf)
                    {
                        achivePanel.SetActive(true);
                    }
                    if (!rewardPanel.activeSelf)
                    {
                        rewardPanel.SetActive(true);
                    }
                    if (!scorePanel.activeSelf)
                    {
                        scorePanel.SetActive(true);
                    }
                    if (eventPanel.activeSelf)
                    {
                        eventPanel.SetActive(false);
                    }
                    levelIcon.spriteName = _levelStatistic.LevelSL.sceneName;
                }
                else
                {
                    // Show difficulty, pattern and description board.
                    if (!difficultyPanel.activeSelf)
                    {
                        difficultyPanel.SetActive(true);
                    }
                    if (!patternPanel.activeSelf)
                    {
                        patternPanel.SetActive(true);
                    }
                    if (!grindRewardPanel.activeSelf)
                    {
                        grindRewardPanel.SetActive(true);
                    }
                    if (achivePanel.activeSelf)
                    {
                        achivePanel.SetActive(false);
                    }
                    if (rewardPanel.activeSelf)
                    {
                        rewardPanel.SetActive(false);
                    }
                    if (scorePanel.activeSelf)
                    {
                        scorePanel.SetActive(false);
                    }
                    if (eventPanel.activeSelf)
                    {
                        eventPanel.SetActive(false);
                    }
                    levelIcon.spriteName = _levelStatistic.LevelSL.sceneName;
                    // Paired patterns share one icon. A pattern not listed here leaves the icon
                    // from the previous level in place.
                    switch (_levelStatistic.LevelSL.mapPattern)
                    {
                        case MapPatterns.Health:
                        case MapPatterns.Health1:
                            {
                                patternIcon.spriteName = "icon_big_artefact";
                                break;
                            }
                        case MapPatterns.Health2:
                            {
                                patternIcon.spriteName = "icon_big_raid";
                                break;
                            }
                        case MapPatterns.Prime:
                        case MapPatterns.Prime1:
                            {
                                patternIcon.spriteName = "icon_big_chud";
                                break;
                            }
                        case MapPatterns.Prime2:
                            {
                                patternIcon.spriteName = "icon_big_praim";
                                break;
                            }
                        case MapPatterns.SurvivalPrime:
                        case MapPatterns.SurvivalHealth:
                            {
                                patternIcon.spriteName = "icon_big_Survival";
                                break;
                            }
                    }
                }
                // Runs after the visibility switches so it fills panels that are already active.
                UpdateView();
            }
        }

        /// <summary>
        /// Cuts a reward by a percentage for every full block of wins. With stepWin 5, stepPenalty
        /// 10, 12 wins and a target of 200, count is 12 / 5 = 2, removeValue is 200 * 20 / 100 =
        /// 40, and the target becomes 160.
        /// </summary>
        private void CalcPenalty(ref float targetScore)
        {
            var stepPenalty = GlobalPreferences.Instance.GetValue("stepWin").ToInt();
            float decreaseStepInPercent = GlobalPreferences.Instance.GetValue("stepPenalty").ToFloat();

            var wins = _levelStatistic.Wins;
            // Integer division, so only completed blocks of wins count; with 0 wins the count is 0
            // and nothing is removed.
            int count = wins / stepPenalty;
            float removeValue = targetScore * (decreaseStepInPercent * count) / 100.0f;
            // Clamps at zero: with 60 wins in the example above, removeValue is 240, which exceeds
            // 200, so the whole 200 is subtracted.
            targetScore -= targetScore > removeValue ? removeValue : targetScore;
        }

        /// <summary>
        /// Timer used after a gamepad selection. achiveSelected restarts it, and HideHint stops it
        /// while a pad is connected.
        /// </summary>
        private IEnumerator HideHints()
        {
            yield return new WaitForSeconds(4.0F);
            HideHint();
        }

        /// <summary>
        /// Rebuilt by UpdateView from the two achievement buttons whenever a gamepad is connected.
        /// </summary>
        public List<GameObject> _achives;
        public PadPanelController _AchivePanelController;

        private void UpdateView()
        {
            // With a gamepad, the achievement buttons become a navigation grid, and any open hint
            // is closed before the new level is shown.
            if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
            {
                _achieve1Showing = true;
                _achieve2Showing = true;
                _achives.Clear();
                _achives.Add(achieve1.gameObject);
                _achives.Add(achieve2.gameObject);
                // HideHint also stops a pending HideHints timer here, because a pad is connected.
                HideHint();
                _AchivePanelController.firstElement = PadPanelController.CreateNodeGrid(_achives);
            }
            if (_levelStatistic != null)
            {
                if (!GameModesExpansions.IsRandom(_levelStatistic.Mode))
                {
                    // Hard modes add the localized heroic suffix after the level name.
                    if (GameModesExpansions.IsHard(_levelStatistic.Mode))
                    {
                        title.text = string.Format("{0} {1}", Localization.instance.Get(_levelStatistic.LevelSL.name),
                            Localization.instance.Get("#HEROIC_S"));
                    }
                    else
                    {
                        title.text = Localization.instance.Get(_levelStatistic.LevelSL.name);
                    }
                    
                    // A positive Status shows the level's own description; otherwise the text
                    // comes from the unlock prerequisite. An empty source string shows the literal
                    // "Empty".
                    if (_levelStatistic.Status > 0)
                    {
                        if (String.IsNullOrEmpty(_levelStatistic.LevelSL.description))
                        {
                            description.text = "Empty";
                        }
                        else
                        {
                            description.text = Localization.instance.Get(_levelStatistic.LevelSL.description);
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(_levelStatistic.LevelSL.unlockPrerequisite.Description))
                        {
                            description.text = "Empty";
                        }
                        else
                        {
                            // The localization key is built from the level key and mode. A level
                            // key "abc" with a mode whose text is "normal" gives
                            // "#ABC_NORMAL_UNLOCK_PREREQUISITE".
                            description.text =
                                Localization.instance.Get("#" + _levelStatistic.LevelSL.key.ToUpper() + "_" +
                                                          _levelStatistic.LevelSL.mode.ToString().ToUpper() +
                                                          "_UNLOCK_PREREQUISITE");
                        }
                    }
                    score.text = _levelStatistic.Score.ToString();
                    leaderboardButton.IsVisible = true;
                    // Event and arena levels replace the stars with a wave counter out of 250 and
                    // show open-ended reward figures.
                    if (_levelStatistic.Mode == GameModes.Event || _levelStatistic.Mode == GameModes.Arena)
                    {
                        if (stars.activeSelf) {
                            stars.SetActive(false);
                        }
                        waves.enabled = true;
                        waves.text = _levelStatistic.Stars + "/250";
                        enemies.Icons = _levelStatistic.LevelSL.uniqueWaveIcons;

                        // Both values are scaled by the player's silver and experience talents and
                        // then floored. The "+" suffix marks them as minimum amounts.
                        float expValue = _levelStatistic.LevelSL.GetEventRewardExp();
                        float moneyValue = _levelStatistic.LevelSL.GetEventRewardMoney();
                        moneyValue = BaseTalent.Instance.ModFloatType(moneyValue, TalentsNameTypes.IncreaseSilverBonus);
                        expValue = BaseTalent.Instance.ModFloatType(expValue, TalentsNameTypes.IncreaseExpBonus);
                        eventExpLabel.text = Mathf.FloorToInt(expValue) + "+";
                        eventMoneyLabel.text = Mathf.FloorToInt(moneyValue) + "+";
                        // Drop count is the number of stages, so a level with 4 stages shows "x4".
                        eventDropLabel.text = "x" + _levelStatistic.LevelSL.stages.Length;

                        // The Google Play achievements button is hidden here, because event and
                        // arena levels show no featured achievements.
                        if (_gpgAchiveButton != null) {
                            _gpgAchiveButton.SetActive(false);
                        }
                    }
                    else
                    {
                        // Setup Reward and Drop spitefull positions
                        if (GameModesExpansions.IsSurvival(_levelStatistic.Mode))
                        {
                            float expValue = _levelStatistic.LevelSL.GetSurvivalRewardExp();
                            float silverValue = _levelStatistic.LevelSL.GetSurvivalRewardMoney();
                            silverValue = BaseTalent.Instance.ModFloatType(silverValue, TalentsNameTypes.IncreaseSilverBonus);
                            expValue = BaseTalent.Instance.ModFloatType(expValue, TalentsNameTypes.IncreaseExpBonus);

                            expLabel.text = Mathf.FloorToInt(expValue) + "+";
                            moneyLabel.text = Mathf.FloorToInt(silverValue) + "+";

                        }
                        else
                        {
                            // Talent scaling comes before the first-win bonus, so the bonus itself
                            // is never scaled. For example, base 100 scaled to 110 plus a bonus of
                            // 50 gives 160 on the first win.
                            float expValue = _levelStatistic.LevelSL.reward.rewardXP.baseXP;
                            float silverValue = _levelStatistic.LevelSL.reward.rewardMoney.baseMoney;
                            silverValue = BaseTalent.Instance.ModFloatType(silverValue, TalentsNameTypes.IncreaseSilverBonus);
                            expValue = BaseTalent.Instance.ModFloatType(expValue, TalentsNameTypes.IncreaseExpBonus);
                            if (_levelStatistic.Wins == 0)
                            {
                                expValue += _levelStatistic.LevelSL.reward.rewardXP.bonus;
                                silverValue += _levelStatistic.LevelSL.reward.rewardMoney.bonus;
                            }
                            // Applied last, so repeated wins shrink the scaled figure. With Wins 0
                            // the penalty count is 0 and the first-win total is unchanged.
                            CalcPenalty(ref expValue);
                            CalcPenalty(ref silverValue);
                            expLabel.text = Mathf.FloorToInt(expValue).ToString();
                            moneyLabel.text = Mathf.FloorToInt(silverValue).ToString();
                        }

                        // Setup Chest kind or hide Chest fully
                        if (GameModesExpansions.IsSurvival(_levelStatistic.Mode))
                        {
                            drop.enabled = true;
                            drop.spriteName = "chest_small_08_survival";
                            drop.MakePixelPerfect();
                            dropLabel.enabled = true;
                            dropLabel.text = "x" + _levelStatistic.LevelSL.stages.Length;
                        }
                        else if (_levelStatistic.Wins == 0)
                        {
                            dropLabel.enabled = false;
                            if (
                                (_levelStatistic.LevelSL.reward.rewardCards != null &&
                                 _levelStatistic.LevelSL.reward.rewardCards.Length > 0)
                                || (_levelStatistic.LevelSL.reward.rewardDrop != null &&
                                    _levelStatistic.LevelSL.reward.rewardDrop.rg > 0)
                                )
                            {
                                drop.enabled = true;
                                drop.spriteName = "card_deck_big";
                                drop.MakePixelPerfect();
                            }
                            else
                            {
                                drop.enabled = false;
                            }
                        }
                        else
                        {
                            dropLabel.enabled = false;
                            drop.enabled = false;
                        }

                        // The reward rows take one position when a drop icon sits beside them and
                        // another when it is hidden.
                        if (drop.enabled)
                        {

                            expLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                            moneyLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                        }
                        else
                        {
                            expLabel.transform.parent.GetComponent<PositionMover>().Move();
                            moneyLabel.transform.parent.GetComponent<PositionMover>().Move();
                        }
                        // Setup Unique waves and level stars
                        enemies.Icons = _levelStatistic.LevelSL.uniqueWaveIcons;
                        // Survival uses the same wave counter out of 250 as event levels. Other
                        // modes light one star per earned star.
                        if (GameModesExpansions.IsSurvival(_levelStatistic.Mode))
                        {
                            if (stars.activeSelf) {
                                stars.SetActive(false);
                            }
                            waves.enabled = true;
                            waves.text = _levelStatistic.Stars + "/250";
                        }
                        else
                        {
                            if (!stars.activeSelf) {
                                stars.SetActive(true);
                            }
                            waves.enabled = false;
                            // Each star lights once Stars reaches its index. With Stars 2, star1
                            // and star2 use "star_big" and star3 uses "star_big_deactive".
                            star1.spriteName = _levelStatistic.Stars < 1 ? "star_big_deactive" : "star_big";
                            star2.spriteName = _levelStatistic.Stars < 2 ? "star_big_deactive" : "star_big";
                            star3.spriteName = _levelStatistic.Stars < 3 ? "star_big_deactive" : "star_big";
                        }

                        if (_levelStatistic.LevelSL.featuredAchieves != null
                            && _levelStatistic.LevelSL.featuredAchieves.Length > 0)
                        {
                            if (_gpgAchiveButton != null) {
                                // On Android the button appears only when the player is signed in
                                // to Google Play Game Services. It is hidden on every other
                                // platform.
                                if (Application.platform == RuntimePlatform.Android) {
                                    _gpgAchiveButton.SetActive(SocialPlatformsController.Instance.IsLoggedIn(SocialPlatformsController.Platforms.GooglePlayGameServices));
                                } else {
                                    _gpgAchiveButton.SetActive(false);
                                }
                            }

                            // Looks up the player's progress for the featured achievement key, so
                            // each featured key must exist in the profile's Achieves.
                            var achieve =
                                ProfileManager.Instance.Profile.Achieves[_levelStatistic.LevelSL.featuredAchieves[0]];
                            achieve1.isVisible = true;
                            achieve1.image.spriteName = achieve.Params.AchieveSL.icon;
                            achieve1.background.spriteName = achieve.Params.BackgroundSpriteKey;
                            // Completed achievements show at full colour; others are tinted with
                            // disableAcheiveColor.
                            if (achieve.Completed)
                            {
                                achieve1.image.color = Color.white;
                                achieve1.background.color = Color.white;
                            }
                            else 
                            {
                                achieve1.image.color = disableAcheiveColor;
                                achieve1.background.color = disableAcheiveColor;
                            }
                            if (_levelStatistic.LevelSL.featuredAchieves.Length > 1)
                            {
                                achieve =
                                    ProfileManager.Instance.Profile.Achieves[
                                        _levelStatistic.LevelSL.featuredAchieves[1]];
                            
                                achieve2.isVisible = true;
                                // With two featured achievements, achieve1 is sent "MoveBack" to
                                // make room for achieve2. With one, achieve2 is hidden and
                                // achieve1 is sent "Move".
                                achieve1.SendMessage("MoveBack");
                                achieve2.image.spriteName = achieve.Params.AchieveSL.icon;
                                achieve2.background.spriteName = achieve.Params.BackgroundSpriteKey;
                                if (achieve.Completed)
                                {
                                    achieve2.image.color = Color.white;
                                    achieve2.background.color = Color.white;
                                }
                                else 
                                {
                                    achieve2.image.color = disableAcheiveColor;
                                    achieve2.background.color = disableAcheiveColor;
                                }
                            }
                            else
                            {
                                achieve2.isVisible = false;
                                achieve1.SendMessage("Move");
                            }
                        }
                        else
                        {
                            // Neither button shows when the level has no featured achievements.
                            achieve1.isVisible = achieve2.isVisible = false;
                            if (_gpgAchiveButton != null) {
                                _gpgAchiveButton.SetActive(false);
                            }
                        }
                    }
                }
                else
                {
                    // Random modes show no leaderboard. Their difficulty label is the localized
                    // key "#" plus the upper-cased mode name.
                    leaderboardButton.IsVisible = false;
                    title.text = Localization.instance.Get(_levelStatistic.LevelSL.name);
                    description.text = Localization.instance.Get(_levelStatistic.LevelSL.description);
                    // Setup Unique waves and level stars
                    enemies.Icons = _levelStatistic.LevelSL.uniqueWaveIcons;
                    difficultyLabel.text = Localization.instance.Get("#" + _levelStatistic.Mode.ToString().ToUpper());
                    // Setup Reward and Drop
                    if (GameModesExpansions.IsSurvival(_levelStatistic.Mode))
                    {
                        // Survival in random modes shows the chest with the stage count and
                        // talent-scaled minimum rewards, as in the regular branch.
                        grindDrop.enabled = true;
                        grindDrop.spriteName = "chest_small_08_survival";
                        grindDrop.MakePixelPerfect();
                        grindDropLabel.enabled = true;
                        grindDropLabel.text = "x" + _levelStatistic.LevelSL.stages.Length;

                        float expValue = _levelStatistic.LevelSL.GetSurvivalRewardExp();
                        float silverValue = _levelStatistic.LevelSL.GetSurvivalRewardMoney();
                        silverValue = BaseTalent.Instance.ModFloatType(silverValue, TalentsNameTypes.IncreaseSilverBonus);
                        expValue = BaseTalent.Instance.ModFloatType(expValue, TalentsNameTypes.IncreaseExpBonus);

                        grindExpLabel.text = Mathf.FloorToInt(expValue) + "+";
                        grindMoneyLabel.text = Mathf.FloorToInt(silverValue) + "+";
                    }
                    else if (_levelStatistic.LevelSL.reward != null)
                    {
                        // Random non-survival rewards use the talent-scaled base values only, with
                        // no first-win bonus and no win penalty.
                        grindDropLabel.enabled = false;

                        float expValue = _levelStatistic.LevelSL.reward.rewardXP.baseXP;
                        expValue = BaseTalent.Instance.ModFloatType(expValue, TalentsNameTypes.IncreaseExpBonus);
                        grindExpLabel.text = Mathf.FloorToInt(expValue).ToString();

                        float silverValue = _levelStatistic.LevelSL.reward.rewardMoney.baseMoney;
                        silverValue = BaseTalent.Instance.ModFloatType(silverValue, TalentsNameTypes.IncreaseSilverBonus);
                        grindMoneyLabel.text = Mathf.FloorToInt(silverValue).ToString();
                        // The drop icon shows only before the first win. Its sprite is replaced
                        // only when a random group above zero is set, and it then shows the loot
                        // kind of that group.
                        if (_levelStatistic.Wins == 0)
                        {
                            grindDrop.enabled = true;
                            if (_levelStatistic.LevelSL.reward.rewardDrop != null && _levelStatistic.LevelSL.reward.rewardDrop.rg > 0)
                            {
                                var kind = ResourceManager.Instance.RandomGroups.GetKind(_levelStatistic.LevelSL.reward.rewardDrop.rg);
                                grindDrop.spriteName = CardParams.GetLootKindSmallSprite(kind);
                                grindDrop.MakePixelPerfect();
                            }
                        }
                        else
                        {
                            grindDrop.enabled = false;
                        }
                    }
                    // Same placement rule as the regular branch, applied to the grind reward rows.
                    if (grindDrop.enabled)
                    {
                        grindExpLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                        grindMoneyLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                    }
                    else
                    {
                        grindExpLabel.transform.parent.GetComponent<PositionMover>().Move();
                        grindMoneyLabel.transform.parent.GetComponent<PositionMover>().Move();
                    }
                }

                Currency currency;
                // A positive price shows the amount with a gold or silver icon instead of the play
                // caption. Zero or less shows the plain play caption.
                int price = ProfileManager.Instance.Profile.GetLevelPrice(_levelStatistic, out currency);

                if (price > 0)
                {
                    priceLabel.enabled = true;
                    currencySprite.enabled = true;
                    playLabel.enabled = false;
                    priceLabel.text = price.ToString();
                    // Gold maps to the "gold" sprite, and any other currency maps to "silver".
                    currencySprite.spriteName = currency == Currency.Gold ? "gold" : "silver";
                    currencySprite.MakePixelPerfect();
                    // Centred after the sprite is resized, so the measured bounds include its
                    // final size.
                    CenterPrice();
                }
                else
                {
                    priceLabel.enabled = false;
                    currencySprite.enabled = false;
                    playLabel.enabled = true;
                }
                // Runs after the price setup, because for permitted event levels it hides the
                // price again.
                CheckEventTypeLevel();
                // A panel marked static does not refresh its widgets on its own. The flag is
                // cleared for one LateUpdate so the new texts and sprites reach the screen, then
                // restored.
                if (windows.widgetsAreStatic) {
                    windows.widgetsAreStatic = false;
                    windows.LateUpdate();
                    windows.widgetsAreStatic = true;
                }
            }
        }

        /// <summary>
        /// CheckEventTypeLevel calls Reposition with true when the level may be played normally and
        /// with false when it must be bought with real money.
        /// </summary>
        public UIRepositioner playButtonRepositioner;

        /// <summary>
        /// Picks the play-button layout and gamepad helper for the level. Event and arena levels
        /// depend on the profile's permission and arena deck state; every other mode gets the
        /// normal start screen.
        /// </summary>
        private void CheckEventTypeLevel()
        {
            if (_levelStatistic.Mode == GameModes.Event || _levelStatistic.Mode == GameModes.Arena)
            {
                var profile = ProfileManager.Instance.Profile;
                if (_levelStatistic.Mode == GameModes.Arena)
                {
                    // Validates the arena deck first, so the permission and deck-prepared checks
                    // below see its updated state.
                    profile.ValidateArenaDeckForLevel(_levelStatistic.LevelKey);
                }
                if (profile.EventLevelPermitted(_levelStatistic))
                {
                    playButtonRepositioner.Reposition(true);
					// A permitted arena level without a prepared deck hides the description, event
					// panel and play button and starts the mini-game for that level key.
					if (_levelStatistic.Mode == GameModes.Arena && !profile.ArenaDeckPrepared(_levelStatistic.LevelKey))
                    {
                        if (descriptionPanel.activeSelf)
                        {
                            descriptionPanel.SetActive(false);
                        }
                        if (eventPanel.activeSelf)
                        {
                            eventPanel.SetActive(false);
                        }
                        if (play.gameObject.activeSelf)
                        {
                            play.gameObject.SetActive(false);
                        }
                        arenaMiniGame.Activate(_levelStatistic.LevelKey);
                        MessageBoxManager.Instance.ShowPadHelper("LevelInfoPanelController", GamePadHelpController.GetConfigArenaMiniGame(), MessageBoxManager.PadHelpPriorities.Top, true);
                    }
                    else
                    {
                        // Permitted event levels are played without showing a price, so this
                        // undoes whatever UpdateView set from GetLevelPrice.
                        priceLabel.enabled = false;
                        currencySprite.enabled = false;
                        playLabel.enabled = true;
                        MessageBoxManager.Instance.ShowPadHelper("LevelInfoPanelController", GamePadHelpController.GetConfigLevelStartScreen(), MessageBoxManager.PadHelpPriorities.Top, true);
                    }
                }
                else
                {
                    // Levels that are not permitted use the buy layout, and the real-money price
                    // text comes from the profile.
                    MessageBoxManager.Instance.ShowPadHelper("LevelInfoPanelController", GamePadHelpController.GetConfigArenaByReal(), MessageBoxManager.PadHelpPriorities.Top, true);
                    playButtonRepositioner.Reposition(false);
                    priceLabelReal.text = profile.GetEventLevelPriceReal(_levelStatistic);
                }
            }
            else
            {
                MessageBoxManager.Instance.ShowPadHelper("LevelInfoPanelController", GamePadHelpController.GetConfigLevelStartScreen(), MessageBoxManager.PadHelpPriorities.Top, true);
                playButtonRepositioner.Reposition(true);
            }
        }

        /// <summary>
        /// Measures the price container's widgets in play-button space and moves the container left
        /// by the centre of those bounds. If the centre is at x = 12, the local x drops by 12 and
        /// the content ends up centred on the play button's origin.
        /// </summary>
        private void CenterPrice()
        {
            Bounds painfulRectance = NGUIMath.CalculateRelativeWidgetBounds(play.transform, priceContainer);
            Vector3 newPosition = priceContainer.localPosition;
            newPosition.x -= painfulRectance.center.x;
            priceContainer.localPosition = newPosition;
        }

        /// <summary>
        /// Opaque dark grey used to dim achievements that are not yet completed.
        /// </summary>
        public Color disableAcheiveColor = new Color(0.2F, 0.2F, 0.2F, 1F);
        #region Methods

        /// <summary>
        /// Must run before the first UpdateView with a gamepad, since that path clears the list
        /// created here and uses the pad panel configured here.
        /// </summary>
        private void Awake()
        {
            _achives = new List<GameObject>();
            if (_AchivePanelController == null)
            {
                _AchivePanelController = gameObject.AddComponent<PadPanelController>();
            }
            // The pad panel is moved with the X button instead of axis input and has no input key.
            // A selection fires on press and is reported to achiveSelected.
            _AchivePanelController.DisableAxisNavigation();
            _AchivePanelController.KeyForMoveRight = ControllerButtons.BUTX;
            _AchivePanelController.KeyForInput = ControllerButtons.NONE;
            _AchivePanelController.ItemSelectedEvent += achiveSelected;
            _AchivePanelController.actionForSelect = Trigger.OnPress;
            next.Click += HandleArrowClick;
            prev.Click += HandleArrowClick;
            leaderboardButton.Click += HandleLeaderboardButtonClick;
            // Starts with the hint hidden so no bubble shows before an achievement is pressed.
            HideHint();
        }

        /// <summary>
        /// Stops every coroutine on this component, then starts a fresh four-second timer, so only
        /// the latest gamepad selection closes the hint.
        /// </summary>
        void achiveSelected(object sender, Trigger e)
        {
            StopAllCoroutines();
            StartCoroutine(HideHints());
        }

        /// <summary>
        /// Does nothing when no MenuInitPanel instance exists.
        /// </summary>
        void HandleLeaderboardButtonClick (object sender, System.EventArgs e)
        {
            if (MenuInitPanel.Instance != null) {
                MenuInitPanel.Instance.ScoreClick();
            }
        }

        /// <summary>
        /// Plays the same arrow tween a click would play, without raising ArrowClick. True selects
        /// the next arrow and false the previous one.
        /// </summary>
        public void ShowSwypeAnim(bool nextAnim)
        {
            UITweenContainer container;

            if (nextAnim)
            {
                container = next.GetComponent<UITweenContainer>();
            }
            else
            {
                container = prev.GetComponent<UITweenContainer>();
            }

            if (container != null)
            {
                container.Play(false);
            }
        }

        /// <summary>
        /// Shared by both arrows. The sender tells which arrow was clicked, and the event argument
        /// is true only for next.
        /// </summary>
        void HandleArrowClick(object sender, EventArgs e)
        {
            UIButtonController button = sender as UIButtonController;
            UITweenContainer container = button.GetComponent<UITweenContainer>();
            if (container != null)
            {
                container.Play(false);
            }
            if (ArrowClick != null)
            {
                ArrowClick(button == next);
            }
        }


        /// <summary>
        /// Opens the hint above achieve1 with the first featured achievement's description and
        /// reward. The text is cleared and the background resized only when that achievement
        /// exists.
        /// </summary>
        private void Achieve1Press()
        {
            _achieve1Showing = true;
            ShowHint(achieve1);

            if (_levelStatistic != null && _levelStatistic.LevelSL.featuredAchieves != null
                && _levelStatistic.LevelSL.featuredAchieves.Length > 0)
            {
                var achieve = ProfileManager.Instance.Profile.Achieves[_levelStatistic.LevelSL.featuredAchieves[0]];
                hintTitle.text = string.Empty;
                hintDescription.text = achieve.Params.Description + achieve.Params.RewardString;
                // Estimates wrapped lines from the printed width of the description alone, plus 3
                // for the reward text and spacing. With scale 20, printed width 30 and lineWidth
                // 200, that gives 600 / 200 + 3 = 6 lines.
                int lines = (int) (hintDescription.transform.localScale.x * hintDescription.font.CalculatePrintedSize(achieve.Params.Description).x) / hintDescription.lineWidth + 3;
                // The background height is font size times (lines + 2). At font size 20 with 6
                // lines, it is 20 * 8 = 160, and retina devices other than Android use half of
                // that, 80.
                if (!Platforms.IsRetina || Application.platform == RuntimePlatform.Android) {
                    hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, 
                    	hintDescription.font.size * (lines + 2), hintBG.transform.localScale.z);
                } else {
					//halve scale on retina display
					hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, 
    	                	hintDescription.font.size * 0.5f * (lines + 2), hintBG.transform.localScale.z);
                } 
            }
        }

        /// <summary>
        /// Same as Achieve1Press for the second button and the second featured achievement, which
        /// requires at least two featured entries.
        /// </summary>
        private void Achieve2Press()
        {
            _achieve2Showing = true;
            ShowHint(achieve2);
            if (_levelStatistic != null && _levelStatistic.LevelSL.featuredAchieves != null
                && _levelStatistic.LevelSL.featuredAchieves.Length > 1)
            {
                var achieve = ProfileManager.Instance.Profile.Achieves[_levelStatistic.LevelSL.featuredAchieves[1]];
                hintTitle.text = string.Empty;
                hintDescription.text = achieve.Params.Description + achieve.Params.RewardString;
                int lines = (int)(hintDescription.transform.localScale.x * hintDescription.font.CalculatePrintedSize(achieve.Params.Description).x) / hintDescription.lineWidth + 3; 
                if (!Platforms.IsRetina || Application.platform == RuntimePlatform.Android) {
                    hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, 
                        hintDescription.font.size * (lines + 2), hintBG.transform.localScale.z);
                } else {
                    //halve scale on retina display
                    hintBG.transform.localScale = new Vector3(hintBG.transform.localScale.x, 
                        hintDescription.font.size * 0.5f * (lines + 2), hintBG.transform.localScale.z);
                }
            }
        }

        private void AchieveRelease()
        {
            HideHint();
        }

        /// <summary>
        /// Puts the hint at the button's position, raised by half the background height, and keeps
        /// the hint's own depth. The x and y are rounded to whole units before all of its widgets
        /// are enabled.
        /// </summary>
        private void ShowHint(UIButtonController button)
        {
            Vector3 position = button.transform.localPosition;
            position.y += button.background.transform.localScale.y / 2;
            position.z = hint.transform.localPosition.z;
            hint.transform.localPosition = new Vector3(Mathf.Round(position.x),
                                                       Mathf.Round(position.y),
                                                       position.z);

            var widgetCollection = hint.GetComponentsInChildren<UIWidget>();
            foreach (var widget in widgetCollection)
            {
                widget.enabled = true;
            }
        }

        /// <summary>
        /// Stops coroutines only while a pad is connected, which cancels a pending HideHints timer.
        /// Both showing flags are then cleared and all hint widgets disabled.
        /// </summary>
        private void HideHint()
        {
            if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
            {
                StopAllCoroutines();
            }
            _achieve1Showing = false;
            _achieve2Showing = false;
            var widgetCollection = hint.GetComponentsInChildren<UIWidget>();
            foreach (var widget in widgetCollection)
            {
                widget.enabled = false;
            }
        }

        /// <summary>
        /// Hover opens the same hint as a press, and AchieveOut closes it like a release.
        /// </summary>
        private void Achieve1Over()
        {
            Achieve1Press();
        }

        private void Achieve2Over()
        {
            Achieve2Press();
        }

        private void AchieveOut()
        {
            AchieveRelease();
        }

        /// <summary>
        /// Returns without action when no SocialPlatformsController exists; otherwise opens the
        /// Google Play Game Services achievements screen.
        /// </summary>
        protected void ShowAchievementsUi()
        {
            if (!SocialPlatformsController.Exists)
            {
                return;
            }
            SocialPlatformsController.Instance.ShowAchievementsUi(SocialPlatformsController.Platforms.GooglePlayGameServices);
        }

        #endregion
    }
