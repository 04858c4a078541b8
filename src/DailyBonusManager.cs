/*
 * Runs a five-day daily bonus panel. When the panel starts activating, it reads the profile's
 * daily loot and progress and builds five slots in the grid. Earlier days are shown as checked,
 * the current day as today and later days as locked. In the first step, the button asks
 * ProfileManager to take the day's card. Once that transaction completes, the card opens in the
 * info card controller, and collecting or trading it moves the panel to the second step, where the
 * check mark slides to the next day and the button goes back. Deactivation destroys the slots and
 * empties every per-session list, which are filled in step so one index means the same day in
 * each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

public class DailyBonusManager : MonoBehaviour
{
    /// <summary>
    /// Key used to show and hide this panel's gamepad helper.
    /// </summary>
    const string _panelName = "DailyBonusManager";
    #region inner field

    /// <summary>
    /// Taken from the profile's Daily loot in SetDailyParam; _lootCards is a list copy of its card
    /// values.
    /// </summary>
    Loot _currentLoot;
    List<Card> _lootCards;

    UIPanelController pan;
    DailyBonusStates dailyState;
    UIGrid grid;

    /// <summary>
    /// Parallel lists with one entry per day slot, index 0 to 4, appended together during
    /// activation and cleared together on deactivation.
    /// </summary>
    List<MediumCardController> cardList;
    List<ParticleSystem> particlesList;
    List<ParticleSystem> particlesUnblockList;
    List<DBCardsStates> statesList;
    List<Card> wonCards;

    /// <summary>
    /// Today's slot and the slot at (today + 1) % 5, which becomes today in the second step.
    /// </summary>
    MediumCardController wonCardController;
    MediumCardController nextWonCardController;
    Card wonCard;

    /// <summary>
    /// Zero-based index of the current day, read from DailyProgress and clamped to zero or more.
    /// </summary>
    int todayWonCard;

    #endregion

    #region public fields

    public InfoCardController infoCardController;
    public UILabel _descrLabel;
    public UILabel _buttonLabel;
    public UILabel _titleLabel;
    public UISprite _buttonIcon;
    public GameObject DailyBonusItemPrefab;
    public UIButtonWithImageController _button;
    public UISprite checkSprite4Moving;
    public TweenPosition openingCardTweeen;

    /// <summary>
    /// Today's slot position and scale, captured on click so the reward view can open from that
    /// slot.
    /// </summary>
    Vector3 _openedTargetPos;
    Vector3 _openedTargetLocalScale;

    #endregion

    #region Unity functions

    /// <summary>
    /// Subscribes to the panel events once for the object's lifetime, then sets the first-step
    /// labels.
    /// </summary>
    void Awake()
    {
        pan = gameObject.GetComponent<UIPanelController>();
        grid = gameObject.GetComponentInChildren<UIGrid>();
        wonCards = new List<Card>();
        cardList = new List<MediumCardController>();
        particlesList = new List<ParticleSystem>();
        particlesUnblockList = new List<ParticleSystem>();
        statesList = new List<DBCardsStates>();

        dailyState = DailyBonusStates.FirstStep;
        
        if (pan != null)
        {
            pan.EventStartActivating += HandlePanEventStartActivating;
            pan.EventDeactivated += HandlePanEventDeactivated;
            pan.EventActivated += HandlePanEventActivated;
        }
        if (_button != null)
        {
            _button.Click += ButtonClicked;
        }

        ChangeState(DailyBonusStates.FirstStep);
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Indexes the lists by todayWonCard, so the slots built in HandlePanEventStartActivating must
    /// exist and the index must be below five.
    /// </summary>
    void HandlePanEventActivated ( object sender, EventArgs e )
    {
        // если пора анлочить, начинаем эффект

        if ( ( particlesUnblockList.Count >= todayWonCard ) && 
             ( particlesUnblockList[ todayWonCard ] != null ) && 
             ( particlesUnblockList[ todayWonCard ].isPlaying == false ) )
            particlesUnblockList[ todayWonCard ].Play();

        // Removes the lock that was set on today's slot during the build.
        cardList[ todayWonCard ].lockSprite.enabled = false;
    }

    /// <summary>
    /// Releases the UI camera lock and replays a button click, which in the first step requests
    /// today's card.
    /// </summary>
    void UnblockingFxFinished ( )
    {
        GUIUtils.LockUICamera ( false );
        ButtonClicked ( null, null );
    }

    /// <summary>
    /// If the profile has no daily loot, _lootCards keeps its previous contents.
    /// </summary>
    void SetDailyParam ( )
    {
        _currentLoot = ProfileManager.Instance.Profile.Daily;
        if ( _currentLoot != null )
            _lootCards = (_currentLoot.Cards.Values).ToList ( );

        todayWonCard = ProfileManager.Instance.Profile.DailyProgress;

        // A negative progress is written back as zero, so a stored -1 starts the panel on day one.
        if ( todayWonCard < 0 )
        {
            ProfileManager.Instance.Profile.DailyProgress = 0;
            todayWonCard = 0;
        }
    }

    /// <summary>
    /// Undoes HandlePanEventStartActivating: removes the info card handlers, destroys each slot's
    /// root object and empties all parallel lists, so the next activation rebuilds from index zero.
    /// </summary>
    void HandlePanEventDeactivated(object sender, System.EventArgs e)
    {
        MessageBoxManager.Instance.HidePadHelper(_panelName);

        GUIUtils.LockUICamera(false);

        infoCardController.EventCollect -= CollectCard;
        infoCardController.EventTraidResult -= TraidResult;

        ChangeState(DailyBonusStates.FirstStep);
        MediumCardController[] res = grid.GetComponentsInChildren<MediumCardController>();
        foreach (MediumCardController item in res)
        {
            Destroy(item.transform.parent.gameObject);
        }

        cardList.Clear();
        statesList.Clear();
        wonCards.Clear();
        particlesList.Clear();
        particlesUnblockList.Clear();
        dailyState = DailyBonusStates.FirstStep;

        _currentLoot.ClearProperties ( );
        _lootCards.Clear ( );
        todayWonCard = 0;

    }
    /// <summary>
    /// Builds the slots for this activation while the UI camera is locked.
    /// </summary>
    void HandlePanEventStartActivating(object sender, System.EventArgs e)
    {
        // Если есть подключенные геймпады - показываем подсказки о действиях
        if ( PadControllerManager.Exists && PadControllerManager.Instance.PadCount ( ) > 0 )
            MessageBoxManager.Instance.ShowPadHelper(_panelName, GamePadHelpController.getConfigDailyBonusManager ( ), MessageBoxManager.PadHelpPriorities.Top, true);

        GUIUtils.LockUICamera(true);
        openingCardTweeen.Reset ( );
        openingCardTweeen.enabled = true;

        // Removing before adding keeps one subscription each even when the panel is activated
        // repeatedly.
        infoCardController.EventCollect -= CollectCard;
        infoCardController.EventCollect += CollectCard;

        infoCardController.EventTraidResult -= TraidResult;
        infoCardController.EventTraidResult += TraidResult;

        SetDailyParam();

        int nextWonCardId = 0;
        if (grid != null && DailyBonusItemPrefab != null)
        {
            Transform t;

            // Each pass creates one slot and appends to every parallel list, keeping their indexes
            // equal to the day.
            for (int i = 0; i < 5; i++)
            {
                MediumCardController cardController;
                GameObject item;

                item = (GameObject)Instantiate(DailyBonusItemPrefab);
                cardController = item.GetComponentInChildren<MediumCardController>();
                cardList.Add(cardController);
                statesList.Add(DBCardsStates.None);
                Card card = _lootCards[0];
                wonCards.Add(card);

                // Only today's slot is bound to a card. The other days get a border by position:
                // gray, gray, blue, gray, purple.
                if ( i == todayWonCard )
                {
                    // установка карточек
                    cardController.Card = card;
                }
                else
                {
                    switch ( i )
                    {
                        case 0:
                            cardController.borderSprite.spriteName = "base_gray_m";
                            break;
                        case 1:
                            cardController.borderSprite.spriteName = "base_gray_m";
                            break;
                        case 2:
                            cardController.borderSprite.spriteName = "base_blue_m";
                            break;
                        case 3:
                            cardController.borderSprite.spriteName = "base_gray_m";
                            break;
                        case 4:
                            cardController.borderSprite.spriteName = "base_purple_m";
                            break;
                    }
                }

                // The card controller's parent is the slot root. It is moved under the grid and
                // its scale and position are reset before grid.Reposition lays the slots out.
                cardController.transform.parent.transform.parent = grid.gameObject.transform;
                cardController.transform.parent.transform.localScale = new Vector3(1f, 1f, 1f);
                cardController.transform.parent.transform.localPosition = new Vector3(0f, 0f, 0f);

                // находим и сайд-эффекты клика галочки и разлока палантина
                {
                    // Finds the check and unlock effects by name, stops them so they do not play
                    // on spawn, and appends them even when null so their index still matches the
                    // day.
                    ParticleSystem ps;

                    ps = cardController.transform.parent.transform.Search( "fxSetGalochka" ).GetComponent < ParticleSystem > ( );
                    if ( ( ps != null ) && ( ps.isPlaying == true ) )
                        ps.Stop ( );
                    particlesList.Add ( ps );

                    ps = cardController.transform.parent.transform.Search( "fxBlockedTalentOpen" ).GetComponent < ParticleSystem > ( );
                    if ( ( ps != null ) && ( ps.isPlaying == true ) )
                        ps.Stop ( );
                    particlesUnblockList.Add ( ps );
                }

                cardController.infoButton.IsVisible = false;
                cardController.titleLabel.text = string.Empty;
                cardController.priceLabel.text = string.Empty;
                cardController.fuselevelLabel.text = string.Empty;
                cardController.evolSprite.enabled = false;
                cardController.currencySprite.enabled = false;
                cardController.checkOnClick = false;
                
                // Today and later days start locked. Today's lock is removed when the panel
                // finishes activating.
                if (i >= todayWonCard)
                {
                    cardController.lockSprite.enabled = true;
                }

                // Day-specific artwork key; for day index 2 it is "dailyDay2RG".
                cardController.cardSprite.spriteName = GlobalPreferences.Instance.GetRGSprite("dailyDay" + i.ToString() + "RG").ToString();

                t = cardController.transform.parent.transform.Search("DescriptionLabel");
                UILabel label = t.GetComponent<UILabel>();
                // Shows the one-based day number.
                label.text = (i + 1).ToString();

                // With today at 2: days 0 and 1 are Checked, day 2 is Today, and days 3 and 4 are
                // Unchecked. statesList[i] is still None here, so today's slot also starts the
                // check effect.
                DBCardsStates cardState = DBCardsStates.Unchecked;
                if ( i < todayWonCard )
                    cardState = DBCardsStates.Checked;
                else
                if ( i == todayWonCard )
                    cardState = DBCardsStates.Today;

                ChangeCardState( cardController, cardState, statesList [i] );
                if ( cardState == DBCardsStates.Today )
                {
                    wonCard = wonCards[i];
                    wonCardController = cardController;
                    // Wraps around, so day 4 is followed by day 0.
                    nextWonCardId = (i + 1) % 5;
                }
            }

            grid.Reposition();

            // X is -365 + 180 per day. With today at 2, the sprite sits at x = -5, and the tween
            // runs to the next day's x, which is -365 after day 4.
            checkSprite4Moving.transform.position = new Vector3(-365 + 180 * todayWonCard, -200f, 0f);

            checkSprite4Moving.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].from = checkSprite4Moving.transform.position;
            checkSprite4Moving.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to = new Vector3(-365 + 180 * nextWonCardId, -200f, 0f);
        }
        // Reads cardList even when the grid or prefab is missing and no slots were built.
        nextWonCardController = cardList[nextWonCardId];
    }

    /// <summary>
    /// In the first step, captures today's slot transform and starts the take-card transaction,
    /// which finishes in LootTakeCard_Done. Nothing happens if there is no card for today. In the
    /// second step the button leaves the panel.
    /// </summary>
    void ButtonClicked(object sender, System.EventArgs e)
    {
        if (dailyState == DailyBonusStates.FirstStep)
        {
            if (wonCard != null)
            {
                Transform t;

                t = wonCardController.transform;
                _openedTargetLocalScale = t.localScale;
                _openedTargetPos = t.position;

                ProfileManager.Instance.LootTakeCard (wonCard.Id, _currentLoot.Type, true).Done += new TransactionDelegate(LootTakeCard_Done);
            }
        }
        else if (dailyState == DailyBonusStates.SecondStep)
        {
            pan.Back();
        }
    }
    #endregion

    #region public functions

    /// <summary>
    /// Entering the second step checks today's slot and promotes the next slot, looking up each
    /// slot's state list entry by its controller.
    /// </summary>
    void ChangeState(DailyBonusStates newState)
    {
        dailyState = newState;

        if (newState == DailyBonusStates.SecondStep)
        {
            // делаем текущую получнной
            ChangeCardState(wonCardController, DBCardsStates.Checked, statesList[cardList.FindIndex(x => x == wonCardController)]);
            // делаем следующую активной
            ChangeCardState(nextWonCardController, DBCardsStates.Today, statesList[cardList.FindIndex(x => x == nextWonCardController)]);

            _buttonLabel.text = Localization.instance.Get("#BTN_CONTINUE");
        }

        if (newState == DailyBonusStates.FirstStep)
        {
            if (_buttonLabel != null)
            {
                _buttonLabel.text = Localization.instance.Get("#BTN_CONTINUE");
            }

            if (_descrLabel != null && _titleLabel != null)
            {
                _descrLabel.text = Localization.instance.Get("#DAILY_BONUS_HINT");
                _titleLabel.text = Localization.instance.Get("#DAILY_BONUS");
            }
        }
    }

    /// <summary>
    /// prevState is evaluated by the caller from statesList before this method overwrites that
    /// entry, so it holds the old state.
    /// </summary>
    void ChangeCardState(MediumCardController card, DBCardsStates newState, DBCardsStates prevState)
    {
        // save new state

        statesList[cardList.FindIndex ( x => x == card )] = newState;

        // update visual

        if ( newState == DBCardsStates.Checked )
        {
            // Only the Today to Checked move plays the slot tween and the moving check sprite.
            // Days already past at build time just hide the card's own check.
            if ( prevState == DBCardsStates.Today )
            {
                // played

                card.transform.parent.GetComponent<UITweenContainer> ( ).Play ( false, null );
                checkSprite4Moving.gameObject.GetComponent<UITweenContainer> ( ).Play ( false, null );
            }
            else
            {
                card.checkSprite.enabled = false;
            }

            // anim

            card.transform.parent.GetComponent<UICheckbox> ( ).checkSprite.enabled = true;

            // Aims the slot's vector tween at (1, 1, 1) before playing it, then fades the slot
            // background to half alpha.
            card.gameObject.GetComponent<UITweenContainer> ( ).vector3Tweens[0].to = new Vector3 
                ( 1f, 1f, 1f );
            card.gameObject.GetComponent<UITweenContainer> ( ).Play ( false, null );

            card.transform.parent.Search ( "CardBg" ).GetComponent<UISlicedSprite> ( ).alpha = 0.5f;
        }
        else
        if ( newState == DBCardsStates.Today )
        {
            // today
            card.transform.parent.GetComponent<UICheckbox> ( ).checkSprite.enabled = false;
            card.checkSprite.enabled = true;

            UISprite cardBorder = card.borderSprite;
            // Today's art and border are drawn fully opaque.
            Color alfa = new Color ( 1f, 1f, 1f, 1f );
            card.cardSprite.GetComponent<UISprite> ( ).color = alfa;
            cardBorder.color = alfa;

            // The check effect plays only on first setup from None, not when the second step
            // promotes the next day from Unchecked or Checked.
            if ( prevState == DBCardsStates.None )
                ShowBuyTalentFX ( );
        }
        else
        {
            // other

            card.transform.parent.GetComponent<UICheckbox> ( ).checkSprite.enabled = false;
            card.checkSprite.enabled = false;
        }
    }

    void ButtonClickedAction ( )
    {
        pan.Back ( );
    }
    /// <summary>
    /// Plays today's check effect when that entry exists and is not already playing.
    /// </summary>
    public void ShowBuyTalentFX()
    {
        if ( ( particlesList.Count >= todayWonCard + 1 ) && ( particlesList[ todayWonCard ] != null ) && ( particlesList[ todayWonCard ].isPlaying == false ) )
            particlesList[ todayWonCard ].Play();
    }
    #endregion
    #region WebService
    bool LootIsNull()
    {
        return ProfileManager.Instance.Profile.Daily == null;
    }
    void ClearLoot()
    {
        ProfileManager.Instance.Profile.Daily = null;
    }

    /// <summary>
    /// Does nothing if the transaction failed. Otherwise the result's Return is a key into the
    /// profile's BufferCollection, and that card opens in reward mode from the captured slot
    /// position and scale.
    /// </summary>
    void LootTakeCard_Done(ITransaction sender)
    {
        if (sender.Error != null) {
            return;
        }

        string uid = (sender.GetResult() as ReturnActionResult).Return;
        Card card = ProfileManager.Instance.Profile.BufferCollection[uid];
        infoCardController.Show(card, 
            InfoCardController.InfoCardModes.InfoRewardMode, _openedTargetPos, _openedTargetLocalScale);
        // Completes the daily loot once and then clears it from the profile, so a second
        // completion finds it null. _currentLoot still references the loot object.
        if (!LootIsNull())
        {
            ProfileManager.Instance.LootComplete(true);
            ClearLoot();
        }
    }

    /// <summary>
    /// Both collecting and trading the reward refresh the count and move the panel to the second
    /// step.
    /// </summary>
    void CollectCard(object sender, EventArgs e)
    {
        UpdateCardCount();
    }

    void TraidResult(object sender, ResultEventArgs e)
    {
        UpdateCardCount();
    }

    /// <summary>
    /// Example: 48 cards, a limit of 50 and a two-card booster give 50 ≤ 50, so the description
    /// clears and the button is enabled. The panel moves to the second step whatever the counts
    /// are.
    /// </summary>
    void UpdateCardCount()
    {
        int count = ProfileManager.Instance.Profile.CurrentCollection.Count;
        int max = ProfileManager.Instance.Profile.CardLimit;
        string countStr = string.Format(Localization.instance.Get("#CARD_COUNT_LABEL"), count, max);
        if (count >= max)
        {
            countStr += " " + Localization.instance.Get("#U_CANT_ADD_CARD");
        }

        if (_currentLoot.Type == LootTypes.Booster)
        {
            if (_currentLoot.Cards.Count + count <= max)
            {
                _descrLabel.text = string.Empty;
                _button.IsEnabled = true;
            }
        }

        ChangeState(DailyBonusStates.SecondStep);
    }
    #endregion
}
