/*
 * Runs an arena card pick mini-game with five stacks. Awake builds five card views in a grid, puts
 * a clickable patch on each and aims the mix tweens at them. Activate(levelKey) marks stacks open
 * or closed from the profile's mask, sets the opening price, and restores the saved drop cards or
 * generates new ones. Clicking a closed patch offers to pay silver to open it, clicking an open
 * one shows its card in the info panel, and that panel's collect button takes the card. Profile
 * transactions set _isBusy until their Done handler runs, and buying or selecting does nothing
 * while it is set.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ArenaMiniGameManager : MonoBehaviour
{
    /// <summary>
    /// Number of stacks, so _gridList and _patchList hold indexes 0 to 4 and cardsFolderAnim needs
    /// at least this many vector3Tweens.
    /// </summary>
    private const int STACK_COUNT = 5;

    public GameObject MediumCardPrefab;
    public GameObject SecretCardPatchPrefab;

    public UIGrid cardsFolderGrid;

    public UITweenContainer cardsFolderAnim;

    public ParticleSystem fxCardMix;

    public InfoCardController infoCardController;

    public PadPanelController PadPanelController;

    /// <summary>
    /// Patch objects sorted left to right on screen. It is rebuilt on each Activate while a pad is
    /// connected and fed to the navigation grid.
    /// </summary>
    public List<GameObject> list;

    private List<MediumCardController> _gridList;
    private List<SecretCardPatchPrefabController> _patchList;

    /// <summary>
    /// Read and written only through OpeningPrice, which wraps the value in a SecureInt32.
    /// </summary>
    private SecureInt32 _openingPrice = SecureInt32.Zero;

    /// <summary>
    /// Cleared when Activate gets a different level key, so that the next activation sets up the
    /// stacks and cards again.
    /// </summary>
    private bool _activated;

    private string _levelKey = string.Empty;

    /// <summary>
    /// Each transaction start sets this to true and each Done handler clears it.
    /// </summary>
    private bool _isBusy;

    /// <summary>
    /// Slot of the patch that was clicked last, or -1 when none. It is reset to -1 once an opening
    /// purchase has started.
    /// </summary>
    private int _slotIndex = -1;

    public event EventHandler needUpdateDeck;

    public event EventHandler needUpdateLevelInfo;

    private int OpeningPrice
    {
        get { return _openingPrice.Value; }
        set { _openingPrice = new SecureInt32(value); }
    }

    /// <summary>
    /// InitGridList must run first, because InitMixAnim and InitPatchList loop over _gridList.
    /// </summary>
    private void Awake()
    {
        _gridList = new List<MediumCardController>();
        _patchList = new List<SecretCardPatchPrefabController>();
        InitGridList();
        InitMixAnim();
        InitPatchList();
    }

    /// <summary>
    /// _prevCard holds the card view around the patch selected by gamepad. prevCard holds the patch
    /// highlighted last, so its hover state and check mark can be cleared when the selection moves.
    /// </summary>
    public MediumCardController _prevCard;
    public SecretCardPatchPrefabController prevCard;

    /// <summary>
    /// Acts only when a pad is connected. It reuses an existing PadPanelController component, or
    /// adds one that selects on hover with button A, and routes its selections to SelecteByGamePad.
    /// </summary>
    public void InitGamePadNavigation()
    {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            PadPanelController = gameObject.GetComponent<PadPanelController>();
            if (PadPanelController == null)
            {
                PadPanelController = gameObject.AddComponent<PadPanelController>();
                PadPanelController.SetDefaultNavigationInputs();
                PadPanelController.actionForSelect = AnimationOrTween.Trigger.OnHover;
                PadPanelController.KeyForInput = ControllerButtons.BUTA;
            }
            if (PadPanelController != null)
            {
                PadPanelController.ItemSelectedEvent += new PadPanelController.ItemSelected(SelecteByGamePad);   
            }
        }
    }

    /// <summary>
    /// Moves the gamepad highlight: the previous patch gets its mouse exit and loses its check
    /// mark, and the new patch gets mouse over and shows its check mark.
    /// </summary>
    private void SelecteByGamePad(System.Object sender, AnimationOrTween.Trigger e)
    {
        GameObject go = sender as GameObject;
        SecretCardPatchPrefabController sprite;
        if (go != null)
        {
            sprite = go.GetComponent<SecretCardPatchPrefabController>();
            var _mediumCardInParents = NGUITools.FindInParents<MediumCardController>(sprite.gameObject);
            if (_mediumCardInParents != null)
            {
               _prevCard = _mediumCardInParents;
            }
            
            if (sprite != null)
            {
                if (prevCard != null)
                {
                    prevCard.onMouseExit();
                    prevCard.checkSprite.enabled = false;
                }
                sprite.onMouseOver();
                prevCard = sprite;
                sprite.checkSprite.enabled = true;
            }
        }
    }

    /// <summary>
    /// While this object is enabled, the collect button calls CollectButtonClicked instead of the
    /// info panel's own handler. Removing before adding keeps a handler from being subscribed
    /// twice, and OnDisable restores the panel's handler the same way.
    /// </summary>
    private void OnEnable()
    {
        infoCardController.collectButton.Click -= CollectButtonClicked;
        infoCardController.collectButton.Click += CollectButtonClicked;
        infoCardController.collectButton.Click -= infoCardController.HandleCollectButtonClick;
    }

    private void OnDisable()
    {
        infoCardController.collectButton.Click -= CollectButtonClicked;

        infoCardController.collectButton.Click -= infoCardController.HandleCollectButtonClick;
        infoCardController.collectButton.Click += infoCardController.HandleCollectButtonClick;
    }

    /// <summary>
    /// Creates the five card views under the grid with their buy and info buttons hidden and
    /// checkOnClick off.
    /// </summary>
    private void InitGridList()
    {
        for (var i = 0; i < STACK_COUNT; i++)
        {
            var obj = Instantiate(MediumCardPrefab).GetComponentInChildren<MediumCardController>();
            obj.transform.parent = cardsFolderGrid.transform;
            obj.name = "MediumCardPrefab" + i;
            obj.transform.localScale = new Vector3(1, 1, 1);
            obj.transform.localPosition = new Vector3(0, 0, 0);
            obj.checkOnClick = false;

            obj.buyButton.gameObject.SetActive(false);
            obj.infoButton.gameObject.SetActive(false);

            _gridList.Add(obj);
        }

        cardsFolderGrid.Reposition();
        cardsFolderGrid.repositionNow = true;
        // Centres the grid on x: floor(-cellWidth*count/2 + cellWidth/2). With cellWidth 200 and 5
        // cards this gives -500+100 = -400, so the cells at local 0..800 end up centred on 0.
        cardsFolderGrid.gameObject.transform.localPosition = new Vector3((int) Math.Floor(-1*cardsFolderGrid.cellWidth*_gridList.Count/2 + cardsFolderGrid.cellWidth/2), cardsFolderGrid.transform.localPosition.y, cardsFolderGrid.transform.localPosition.z);
    }

    /// <summary>
    /// One patch per card, parented to it at z -20. Its count field stores the slot index that
    /// SecretPatchClicked reads back.
    /// </summary>
    private void InitPatchList()
    {
        for (var i = 0; i < _gridList.Count; i++)
        {
            var obj = Instantiate(SecretCardPatchPrefab).GetComponent<SecretCardPatchPrefabController>();
            obj.transform.parent = _gridList[i].gameObject.transform;
            obj.name = "SecretCardPatchPrefab" + i;
            obj.transform.localScale = new Vector3(1, 1, 1);
            obj.transform.localPosition = new Vector3(0, 0, -20);
            obj.count = i;
            obj.AllowRollOverSprite = true;
            obj.Click += SecretPatchClicked;
            _patchList.Add(obj);
        }
    }

    /// <summary>
    /// Tween i moves card i from its laid-out position to (count-1)*cellWidth/2, the middle cell.
    /// With 5 cards and width 200 that is 400. The from values depend on InitGridList having
    /// already positioned the cards.
    /// </summary>
    private void InitMixAnim()
    {
        for (var i = 0; i < _gridList.Count; i++)
        {
            cardsFolderAnim.vector3Tweens[i].target = _gridList[i].gameObject;
            cardsFolderAnim.vector3Tweens[i].to = new Vector3((_gridList.Count - 1)*cardsFolderGrid.cellWidth/2, 0, 0);
            cardsFolderAnim.vector3Tweens[i].from = _gridList[i].gameObject.transform.localPosition;
        }
    }

    /// <summary>
    /// Resets the price to the first opening price. If bit i of the profile's mask for this level
    /// is set, stack i is open, otherwise it is blocked.
    /// </summary>
    private void SetupClosedStack()
    {
        OpeningPrice = ResourceManager.Instance.ArenaCards.firstOpenPrice.price;

        var mask = ProfileManager.Instance.Profile.ArenaMGOpenStackMask(_levelKey);
        for (var i = 0; i < _gridList.Count; i++)
        {
            if (FlagsHelper.CheckBit(mask, i))
                SetClosedStackItem(i, false);
            else SetClosedStackItem(i, true);
        }
    }

    /// <summary>
    /// state true blocks the patch and enables its card sprite; false opens the patch and hides the
    /// sprite.
    /// </summary>
    private void SetClosedStackItem(int itemIndex, bool state)
    {
        _patchList[itemIndex].IsBlocked = state;
        _patchList[itemIndex].card.enabled = state;
    }

    /// <summary>
    /// Counts the blocked patches. When fewer than two remain, for example one after four of five
    /// are open, the price switches to the second opening price. The price is then written to every
    /// patch label.
    /// </summary>
    private void SetClosedStackPrice()
    {
        var count = 0;
        foreach (var patch in _patchList)
            if (patch != null && patch.IsBlocked)
                count++;

        if (count < 2)
        {
            OpeningPrice = ResourceManager.Instance.ArenaCards.secondOpenPrice.price;
        }

        foreach (var patch in _patchList)
            if (patch != null)
                patch.price.text = OpeningPrice.ToString();
    }

    /// <summary>
    /// Setup and card loading happen once per level key; showing the object and gamepad navigation
    /// run on every call.
    /// </summary>
    public void Activate(string levelKey)
    {
        if (_levelKey != levelKey)
        {
            _levelKey = levelKey;
            _activated = false;
        }

        if (!_activated)
        {
            _activated = true;
            SetupClosedStack();
            SetClosedStackPrice();
            StartMiniGame();
        }
        gameObject.SetActive(true);
        InitGamePadNavigation();
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0 && PadPanelController != null)
        {
            list = new List<GameObject>();
            list.Clear();

            foreach (var patch in _patchList)
            {
                patch.checkSprite.enabled = false;
                list.Add(patch.gameObject);
            }
            // Sorting by world x makes pad navigation follow the on-screen order.
            list = list.OrderBy(GameObject => GameObject.transform.position.x).ToList();
            PadPanelController.firstElement = global::PadPanelController.CreateNodeGrid(list, false, true);
            PadPanelController.panel_EventActivated(null, null);
        }
    }

    /// <summary>
    /// Saved drops are stored under the level key plus ARENA_MG_DROP_POSTFIX. Exactly five restore
    /// the slots, and any other count draws new cards.
    /// </summary>
    private void StartMiniGame()
    {
        var profile = ProfileManager.Instance.Profile;
        var cards = profile.GetArenaCollectionCards(_levelKey + Constants.ARENA_MG_DROP_POSTFIX);
        if (cards.Length == STACK_COUNT)
        {
            for (var i = 0; i < cards.Length; i++)
                _gridList[i].Card = cards[i];
        }
        else
        {
            GenerateCards();
        }
    }

    /// <summary>
    /// Bit i of ARENA_MG_OPEN_STACK_MASK gives slot i's open state. The filter skips keys already
    /// drawn in this loop, cards already in the arena deck and cards with no drop for this level. A
    /// null result leaves that slot's previous Card in place and saves no drop.
    /// </summary>
    private void GenerateCards()
    {
        var profile = ProfileManager.Instance.Profile;
        var category = profile.ArenaMGDropCategory();

        var dropList = new List<Cards>();

        for (var i = 0; i < STACK_COUNT; i++)
        {
            var openState = FlagsHelper.CheckBit(Constants.ARENA_MG_OPEN_STACK_MASK, i);

            var card = ProfileHelper.GenerateArenaMGCard(category, openState, acsl =>
                                                                        !dropList.Contains(acsl.key) &&
                                                                        !profile.CardInArenaDeck(acsl.key) &&
                                                                        profile.CardDropExists(acsl, _levelKey));
            if (card != null)
            {
                dropList.Add(card.Key);
                _gridList[i].Card = card;
                _isBusy = true;
                ProfileManager.Instance.DropArenaCard(i, card, _levelKey).Done += DropArenaCard_Done;
            }
        }
    }

    /// <summary>
    /// Clears busy, unsubscribes and logs any error; the card already shown in the slot stays.
    /// </summary>
    private void DropArenaCard_Done(ITransaction sender)
    {
        _isBusy = false;
        sender.Done -= DropArenaCard_Done;

        if (sender.Error != null)
        {
            Debug.Log("DropArenaCardError: " + sender.Error);
            return;
        }
    }

    /// <summary>
    /// patch.count is stored as the slot for the purchase or selection that follows.
    /// </summary>
    private void SecretPatchClicked(System.Object sender, EventArgs e)
    {
        var patch = sender as SecretCardPatchPrefabController;
        _slotIndex = patch.count;
        if (patch.IsBlocked)
            BuyClosedStackOpening();
        else SelectCard(patch.transform);
    }

    /// <summary>
    /// Asks for confirmation when the silver covers the price; otherwise offers a link to buy
    /// silver.
    /// </summary>
    private void BuyClosedStackOpening()
    {
        if (_isBusy)
            return;

        if (OpeningPrice <= ProfileManager.Instance.Profile.Silver)
        {
            MessageBoxManager.Instance.Show(
                Localization.instance.Get("#ARENAGAME_TITLE"),
                string.Format(Localization.instance.Get("#ARENA_OPENING_CONFIRM"), OpeningPrice),
                Localization.instance.Get("#CANCEL"), null,
                Localization.instance.Get("#YES"), OpeningBuy_ReturnResult, true);
        }
        else
        {
            MessageBoxManager.Instance.Show(
                Localization.instance.Get("#ARENAGAME_TITLE"),
                Localization.instance.Get("#ARENA_OPENING_NOT_ENOUGHT_SILVER"),
                Localization.instance.Get("#OK"), null,
                Localization.instance.Get("#BUY_SILVER"), OpeningNotEnoughMoney_ReturnResult, true);
        }
    }

    /// <summary>
    /// Only a "ButtonRight" result continues. Silver is taken and the purchase statistic is sent
    /// first. The stack is then opened and the price recomputed right away, before OpenArenaStack
    /// completes.
    /// </summary>
    private void OpeningBuy_ReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            ProfileManager.Instance.Profile.Silver -= OpeningPrice;
            if (StatisticManager.Exists)
            {
                var dict = StatisticManager.GetProgressLevelDictionary();
                dict.Add("arena_level", _levelKey);
                StatisticManager.Instance.SendCustomEvent("purchase", "Silver", "Arena", "Card_" + OpeningPrice, OpeningPrice.ToString(), ProfileManager.Instance.Profile.Level.ToString(), dict);
            }

            if (_slotIndex < 0 || _slotIndex >= STACK_COUNT)
                return;

            _isBusy = true;
            ProfileManager.Instance.OpenArenaStack(_slotIndex, _levelKey).Done += OpenArenaStack_Done;
            SetClosedStackItem(_slotIndex, false);
            SetClosedStackPrice();
            _slotIndex = -1;
        }
    }

    private void OpenArenaStack_Done(ITransaction sender)
    {
        _isBusy = false;
        sender.Done -= OpenArenaStack_Done;

        if (sender.Error != null)
        {
            Debug.Log("OpenArenaStackError: " + sender.Error);
            return;
        }
    }

    /// <summary>
    /// A "ButtonRight" result opens the shop's money view.
    /// </summary>
    private void OpeningNotEnoughMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
            ShopPanelController.Instance.StartShowMoney();
    }

    /// <summary>
    /// Shows the card of the clicked slot in the info panel in arena collect mode, passing the
    /// patch transform along.
    /// </summary>
    private void SelectCard(Transform sender)
    {
        if (_isBusy)
            return;

        if (_slotIndex < 0 || _slotIndex >= STACK_COUNT)
            return;
        var card = _gridList[_slotIndex].Card;
        if (card != null)
        {
            infoCardController.Show(card,
                InfoCardController.InfoCardModes.Close | InfoCardController.InfoCardModes.Bloker | InfoCardController.InfoCardModes.ShowAnim | InfoCardController.InfoCardModes.CloseOnBloker | InfoCardController.InfoCardModes.Upgrades | InfoCardController.InfoCardModes.PadHelper | InfoCardController.InfoCardModes.ArenaCollect,
                sender);
        }
    }

    /// <summary>
    /// Takes the card the info panel currently shows for this level.
    /// </summary>
    private void CollectButtonClicked(System.Object sender, EventArgs e)
    {
        _isBusy = true;
        ProfileManager.Instance.TakeArenaCard(infoCardController.CurrentCard, _levelKey).Done += SelectArenaCard_Done;
    }

    /// <summary>
    /// After a successful take that returns a ReturnActionResult: if the deck is still not
    /// prepared, it raises needUpdateDeck, resets the stacks and draws new cards for the next pick;
    /// otherwise it raises needUpdateLevelInfo. The info panel is told the outcome unless the
    /// transaction failed.
    /// </summary>
    private void SelectArenaCard_Done(ITransaction sender)
    {
        _isBusy = false;
        sender.Done -= SelectArenaCard_Done;
        if (sender.Error != null)
        {
            Debug.Log("SelectArenaCardError: " + sender.Error);
            return;
        }

        var acr = sender.GetResult() as ReturnActionResult;
        if (acr != null)
        {
            if (!ProfileManager.Instance.Profile.ArenaDeckPrepared(_levelKey))
            {
                if (needUpdateDeck != null)
                    needUpdateDeck(this, EventArgs.Empty);

                SetupClosedStack();
                SetClosedStackPrice();
                GenerateCards();
            }
            else
            {
                if (needUpdateLevelInfo != null)
                    needUpdateLevelInfo(this, EventArgs.Empty);
            }
        }

        infoCardController.TakeCard_Done(sender);
    }
}
