using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// Контроллер панели рарной прокачки карт
/// </summary>
public class RarityUpgradeController : MonoBehaviour
{
    #region Public Properties

    /// <summary>
    /// Контейнер анимации
    /// </summary>
    public GameObject animPosition;

    /// <summary>
    /// Префаб информационного окна карты
    /// </summary>
    public GameObject infoCardPrefab;

    /// <summary>
    /// Позиция инф окна для основного слота
    /// </summary>
    public Transform infoCardPos;

    /// <summary>
    /// Надпись о блокировке панели
    /// </summary>
    public UILabel lockLabel;

    /// <summary>
    /// Контейнеры для ингридиентов
    /// </summary>
    public Transform[] slotPosList;

    /// <summary>
    /// Фоны для слотов
    /// </summary>
    private UISprite[] backsList;

    /// <summary>
    /// Префаб для слота ингридиентов
    /// </summary>
    public GameObject mediumCardPrefab;

    /// <summary>
    /// Список слотов ингридиентов
    /// </summary>
    private MediumCardController[] _slotList;

    /// <summary>
    /// Контроллер выбора карт
    /// </summary>
    public CardSelector scController;

    /// <summary>
    /// Основная кнопка смены карты
    /// </summary>
    public UIButtonController changeButton1;

    /// <summary>
    /// Главная большая кнопка смены карты
    /// </summary>
    public UIButtonController changeButton1Big;

    /// <summary>
    /// Информационное поле
    /// </summary>
    public InfoCardController infoCardController;

    /// <summary>
    /// Прогноз результата апгрейда карты
    /// </summary>
    public UILabel forecastLabel;

    /// <summary>
    /// Цена апгрейнда карты
    /// </summary>
    public UILabel moneyLabel;

    /// <summary>
    /// Анимация фона панели прогноза
    /// </summary>
    public TweenPosition forecastBgTP;

    /// <summary>
    /// Анимация текстовой части панели прогноза
    /// </summary>
    public TweenPosition forecastLabelTP;

    /// <summary>
    /// Кнопка апгрейна карты на следующий редкий уровень
    /// </summary>
    public UIButtonController splitButton;

    /// <summary>
    /// Префаб анимации получения нового рарного уровня
    /// </summary>
    public GameObject animPrefab;

    /// <summary>
    /// Префаб окна сравнения характеристик карт
    /// </summary>
    public GameObject statsInfoBarPrefab;

    #endregion

    #region Private Properties

    /// <summary>
    /// Текущее имя выбранного слота
    /// </summary>
    private string currentSlotName;

    /// <summary>
    /// Хватает ли серебра
    /// </summary>
    private bool _enoughSilver;

    /// <summary>
    /// Управляющий контроллер панели
    /// </summary>
    private UIPanelController _panel;

    /// <summary>
    /// Временный объект карты
    /// </summary>
    private com.fenbenix.td.model.Card tempCardItem;

    /// <summary>
    /// Выбранная карта доступная для апгрейда
    /// </summary>
    private com.fenbenix.td.model.Card _mainCard;

    /// <summary>
    /// Информационное окно выбранной карты в главном не интерактивном слоте
    /// </summary>
    private InfoCardController _infoMainSlot;

    /// <summary>
    /// Исходная карта (до рарного апгрейда)
    /// </summary>
    private com.fenbenix.td.model.Card _sourceCard;

    /// <summary>
    /// Карта после рарного апгрейда
    /// </summary>
    private com.fenbenix.td.model.Card _resultCard;

    /// <summary>
    /// Информационное окно со сравнением характеристик карт для апгрейда и результата
    /// </summary>
    private StatsInfoBarController _infoController;

    #endregion

    #region UnityEngine.MonoBehaviour
    #region Original Methods

    #region Create and destroy

    /// <summary>
    /// Инициализация данных
    /// </summary>
    private void Awake()
    {
        _panel = this.GetComponent<UIPanelController>();
        _enoughSilver = false;

        forecastBgTP.enabled = false;
        forecastLabelTP.enabled = false;

        _infoMainSlot = Instantiate(infoCardPrefab).GetComponent<InfoCardController>();
        _infoMainSlot.hideOnStart = false;
        _infoMainSlot.transform.parent = infoCardPos;
        _infoMainSlot.transform.localPosition = Vector3.zero;
        _infoMainSlot.transform.localScale = Vector3.one;

        // Получаем слоты для карт и размещаем там информационные окна об объектах
        _slotList = new MediumCardController[slotPosList.Length];
        backsList = new UISprite[slotPosList.Length];
        for(int i = 0; i < slotPosList.Length; i++) 
        {
            // Every slot container must have a child named "Background" with a UISprite.
            // UpdateView shows it for empty slots and hides it for filled ones.
            backsList[i] = slotPosList[i].FindChild("Background").GetComponent<UISprite>();

            _slotList[i] = Instantiate(mediumCardPrefab).GetComponent<MediumCardController>();
            _slotList[i].transform.parent = slotPosList[i];
            _slotList[i].transform.localPosition = Vector3.zero;
            _slotList[i].transform.localScale = Vector3.one;
            _slotList[i].InfoClick += HandleSlotInfoClick;
            _slotList[i].checkOnClick = false;
            _slotList[i].LockVisible = false;
        }

        changeButton1.Click += HandleChangeButton1Click;
        changeButton1Big.Click += HandleChangeButton1Click;
        splitButton.Click += HandleSplitButtonClick;

        _panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
        _panel.EventDeactivated += HandlePanelEventDeactivated;

        // Перед показом панели проверяется - открыта ли панель
        _panel.EventStartActivating += HandlePanelEventActivating;
    }

    #endregion

    #endregion
    #endregion

    #region Private Methods

    /// <summary>
    /// Сработка перехода к покупке серебра
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void HandleSplitButtonClick(object sender, System.EventArgs e)
    {
        // With no main card the button does nothing. HideForecastPanel also disables it, since
        // there is no forecast without six ingredients.
        if (_mainCard != null)
        {
            if (_enoughSilver)
            {
                // Quest TUTORIAL
                if (TutorialManager.Instance.isShown)
                {
                    SplitDialogResult(this, new ResultEventArgs("ButtonRight"));
                    return;
                }

                MessageBoxManager.Instance.Show(
                    Localization.instance.Get("#RARITY_UPGRADE_SPLIT_TITLE"),
                    Localization.instance.Get("#RARITY_UPGRADE_SPLIT_MESSAGE"),
                    Localization.instance.Get("#CANCEL"),
                    null,
                    Localization.instance.Get("#YES"),
                    SplitDialogResult,
                    false);
            }
            else
            {
                // When the shop is locked, the only button is on the left, so BuySilver never sees
                // "ButtonRight" and never opens the shop.
                if (ProfileManager.Instance.Profile.ShopOpened())
                {
                    MessageBoxManager.Instance.Show(
                       Localization.instance.Get("#RARITY_UPGRADE_SPLIT_TITLE"),
                       Localization.instance.Get("#RARITY_UPGRADE_NOT_ENOUGH_SILVER"),
                       Localization.instance.Get("#OK"),
                       null,
                       Localization.instance.Get("#BUY_SILVER"),
                       BuySilver,
                       false);
                }
                else
                {
                    MessageBoxManager.Instance.Show(
                        Localization.instance.Get("#RARITY_UPGRADE_SPLIT_TITLE"),
                        Localization.instance.Get("#RARITY_UPGRADE_NOT_ENOUGH_SILVER"),
                        null,
                        Localization.instance.Get("#OK"),
                        null,
                        BuySilver,
                        false);
                }
            }
        }
    }

    /// <summary>
    /// Сработка кнопку или выбора карты
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void HandleChangeButton1Click(object sender, EventArgs e)
    {
        // The slot name depends on which of the two buttons raised the event. It is passed to the
        // tutorial trigger below.
        currentSlotName = changeButton1 == (sender as UIButtonController) ? "ChangeButton1" : "ChangeButton1Big";
        scController.selectedArray.Clear();

        com.fenbenix.td.model.Card[] cards = null;
        List<com.fenbenix.td.model.Card> sel = new List<com.fenbenix.td.model.Card>();
        string str = "#FORGE_ERROR3_RARITY_UPGRADE";

        AudioManager.Instance.PlayGUISound("Click_Arrow");
        // This lists every card that can be rarity upgraded, ignoring the max flag. The current
        // main card is preselected so the selector shows it as chosen.
        cards = ProfileManager.Instance.Profile.CurrentCollection.Values.Where(c => c.Params.CanBeRarityUpgradeIgnoreMax).ToArray();

        if (_mainCard != null) sel.Add(_mainCard);

        if (cards.Length > 0)
        {
            scController.enabledTouchMax = false;
            scController.enabledTouchMaxEvol = false;
            scController.enabledTouchMaxFuse = false;
            scController.enabledTouchMaxRarity = true;

            // This selects a single card. The enabledTouch flags only allow touching the
            // rarity-max state.
            scController.StartSelector(1, cards, sel.ToArray(), false);
        }

        if (cards != null && cards.Length > 0)
        {
            // Moving to z -300 brings the selector into view. Elsewhere a y of -5000 moves it off
            // screen instead of disabling it.
            scController.transform.localPosition = new Vector3(0, 0, -300);
        }
        else
        {
            if (ProfileManager.Instance.Profile.ShopOpened())
            {
                ShowTradeDialog(str, false);
            }
            else
            {
                MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"), Localization.instance.Get(str), null, Localization.instance.Get("#OK"), null, DialogButtonHandler, true);
            }
        }

        // Quest TUTORIAL
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, currentSlotName);
    }

    /// <summary>
    /// Показывает диалоговое окно покупки
    /// </summary>
    /// <param name="subString">Строка тескта</param>
    /// <param name="checkMoney">Проверка денег</param>
    private void ShowTradeDialog(string subString, bool checkMoney)
    {
        // The offer key is "RarityUpgrade" plus the main card's rarity name, or just
        // "RarityUpgrade" when no card is chosen. The same rule is used in
        // HandleSelector_ClickBuy.
        string shortName = _mainCard == null ? "RarityUpgrade" : "RarityUpgrade" + _mainCard.Params.Rarity.ToString();
        com.fenbenix.td.model.Card card = com.fenbenix.td.logic.ProfileHelper.GetBuyOfferCard(shortName, ProfileManager.Instance.Profile);
        if (card != null)
        {
            MessageBoxManager.Instance.ShowTradeDialog(
               card,
               TradeDialog_BuyResult,
               null,
               TradeDialog_NotEnougth,
               subString, checkMoney);
        }
        else
        {
            // If no offer exists for the key, a plain message box with the same text is shown.
            MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"), Localization.instance.Get(subString), null, Localization.instance.Get("#OK"), null, DialogButtonHandler, true);
        }
    }

    /// <summary>
    /// Сработка запроса о выводе информации по карте
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void HandleSlotInfoClick(object sender, System.EventArgs e)
    {
        MediumCardController slot = sender as MediumCardController;

        if (infoCardController != null)
        {
            infoCardController.Show(slot.Card, InfoCardController.InfoCardModes.InfoMode, slot.borderSprite.transform);
        }
    }

    /// <summary>
    /// Сработка активации панели
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    public void HandlePanelEventActivating(object sender, System.EventArgs e)
    {
        if (ProfileManager.Instance.Profile.RarityUpgradeOpened() == true)
        {
            lockLabel.enabled = false;
            changeButton1.IsVisible = true;
            changeButton1Big.IsEnabled = true;

            // Removing before adding makes sure each handler is subscribed only once, however many
            // times the panel activates.
            scController.pressBuy -= HandleSelector_ClickBuy;
            scController.pressBuy += HandleSelector_ClickBuy;

            scController.pressOK -= OkSelectorClickHandler;
            scController.pressOK += OkSelectorClickHandler;

            // A card passed through FillCardSlot is shown once and then cleared, so it is not
            // shown again on the next activation.
            UpdateView(tempCardItem);
            tempCardItem = null;
            TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "RarityUpgradePanel");
        }
        else
        {
            lockLabel.enabled = true;
            // The prerequisite level key falls back to "Boss04Normal" when the preference is
            // missing.
            lockLabel.text = string.Format(
                Localization.instance.Get("#RARITY_UPGRADE_OPEN_PREREQUISITE"),
                Localization.instance.Get(ResourceManager.Instance.Levels.GetLevelWithLevelKeyMode(
                    GlobalPreferences.Instance.GetValue("rarityUpgradeOpen", "Boss04Normal").ToString()).name));

            tempCardItem = null;

            UpdateView(null);

            // Кнопки
            changeButton1.IsVisible = changeButton1Big.IsEnabled = false;
        }
    }

    /// <summary>
    /// Сработка запроса о покупке улучшенной карты для апгрейда
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void HandleSelector_ClickBuy(object sender, System.EventArgs e)
    {
        string shortName = _mainCard == null ? "RarityUpgrade" : "RarityUpgrade" + _mainCard.Params.Rarity.ToString();
        com.fenbenix.td.model.Card card = com.fenbenix.td.logic.ProfileHelper.GetBuyOfferCard(shortName, ProfileManager.Instance.Profile);
        if (card != null)
        {
            MessageBoxManager.Instance.ShowTradeDialog(
                card,
                TradeDialog_BuyResult,
                null,
                TradeDialog_NotEnougth,
                null, true);
        }
    }

    /// <summary>
    /// Сработка запроса сделать покупку карты
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void TradeDialog_BuyResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            if (ProfileManager.Instance.Profile.EnoughtMoneyToBuy(e.Content as com.fenbenix.td.model.Card))
            {
                // The selector is moved off screen before the purchase, so the result or the mini
                // game shows on top.
                scController.transform.localPosition = new Vector3(0f, -5000f, -600f);
                ProfileManager.Instance.BuyCard(e.Content as com.fenbenix.td.model.Card).Done += BuyCard_Done;
            }
            else
                ShowTradeDialog(null, true);
        }
    }

    /// <summary>
    /// Сработка покупки карты
    /// </summary>
    /// <param name="sender">Транзакция покупки карты</param>
    private void BuyCard_Done(com.fenbenix.td.transaction.ITransaction sender)
    {
        // If the purchase failed, nothing is shown.
        if (sender.Error != null) return;

        // An empty return key means no card arrived. The presence of Loot then decides whether the
        // mini game opens.
        string str = (sender.GetResult() as com.fenbenix.td.transaction.ReturnActionResult).Return;
        com.fenbenix.td.model.Card card = null;
        if (!string.IsNullOrEmpty(str))
        {
            card = ProfileManager.Instance.Profile.BufferCollection[str];
        }

        if (card != null) // Игрок купил карту
        {
            infoCardController.Show(card, InfoCardController.InfoCardModes.InfoRewardFXMode);
        }
        else if (ProfileManager.Instance.Profile.Loot != null) // Игрок не купил карту и попал на мини-игру
        {
            // The main card is saved on the forge panel before the loot panel opens, so it can be
            // restored later. backPanelName sends the player back to the forge.
            if (_mainCard != null)
                ForgePanelController.Instance.SaveFuseCard(_mainCard);
            UIPanelController _controller = ForgePanelController.Instance.GetComponent<UIPanelController>();
            UIPanelController _lootPanel = _controller.Manager.panels[_controller.Manager.GetPanelIndexByName("LootMiniGame")];
            _lootPanel.backPanelName = "ForgePanel";
            _lootPanel.EventDeactivated += HandleMiniGameEventDeactivated;
            _lootPanel.StartSetCurrent();
        }
    }

    /// <summary>
    /// Сработка запроса о замене валюты
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void TradeDialog_NotEnougth(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            scController.transform.localPosition = new Vector3(0f, -5000f, -600f);
            ShopPanelController.Instance.StartShowMoney();
        }
    }

    /// <summary>
    /// Сработка мини игры (возвращает на доступную карту)
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void HandleMiniGameEventDeactivated(object sender, System.EventArgs e)
    {
        UIPanelController _controller = sender as UIPanelController;
        // This is a one-shot subscription. It unsubscribes and clears the back link so later uses
        // of the loot panel are not redirected.
        _controller.EventDeactivated -= HandleMiniGameEventDeactivated;
        _controller.backPanelName = string.Empty;
    }

    /// <summary>
    /// Сработка старта деактивации панели
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    public void HandlePanelEventStartDeactivating(object sender, System.EventArgs e)
    {
        // The selector handlers are removed both when deactivation starts and when it ends.
        // Removing a handler that is not attached does nothing.
        scController.pressOK -= OkSelectorClickHandler;
        scController.pressBuy -= HandleSelector_ClickBuy;

        scController.transform.localPosition = new Vector3(0f, -5000f, -600f);
    }

    /// <summary>
    /// Сработка окончания деактивации панели
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    public void HandlePanelEventDeactivated(object sender, System.EventArgs e)
    {
        scController.pressOK -= OkSelectorClickHandler;
        scController.pressBuy -= HandleSelector_ClickBuy;

        scController.transform.localPosition = new Vector3(0f, -5000f, -600f);

        tempCardItem = null;
        // Leaving the panel clears the main card and the slots, so the selection never carries
        // over.
        UpdateView(null);
    }

    /// <summary>
    /// Сработка кнопки окна сообщений
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void DialogButtonHandler(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonLeft") return;

        if (e.ClikedButton == "ButtonRight")
        {
            ShopPanelController.Instance.StartShowBoosters();
        }
    }

    /// <summary>
    /// Сработка покупки серебра
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void BuySilver(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            ShopPanelController.Instance.StartShowMoney();
        }
    }

    /// <summary>
    /// Сработка запроса о апгрейтне карты в следующий редкий уровень
    /// </summary>
    /// <param name="sender">Отправитель запроса</param>
    /// <param name="e">Параметры события</param>
    private void SplitDialogResult(object sender, ResultEventArgs e)
    {
        // Quest TUTORIAL
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "RarityUpgradeSplitButton");

        if (e.ClikedButton == "ButtonLeft") return;

        List<com.fenbenix.td.model.Card> ingridients = new List<com.fenbenix.td.model.Card>();

        // Every filled slot is sent as an ingredient. UpdateView fills at most six.
        for (int i = 0; i < _slotList.Length; i++)
        {
            if (_slotList[i].Card != null)
                ingridients.Add(_slotList[i].Card);
        }

        // A clone of the card is kept before the upgrade call, because _mainCard may change
        // afterwards. The animation and the stats comparison use this "before" state.
        _sourceCard = _mainCard.Clone() as com.fenbenix.td.model.Card;

        ProfileManager.Instance.RarityUpgradeCard(_mainCard, ingridients).Done += RarityUpgrade_Done;

        // Quest TUTORIAL
        TutorialManager.Instance.PrefabHide();
    }

    /// <summary>
    /// Сработка успешного завершения рарного апгрейда карты
    /// </summary>
    /// <param name="sender">Транзакция</param>
    private void RarityUpgrade_Done(com.fenbenix.td.transaction.ITransaction sender)
    {
        // If the upgrade failed, the view and slots stay as they were. No animation or result is
        // shown.
        if (sender.Error != null) return;

        string str = (sender.GetResult() as com.fenbenix.td.transaction.ReturnActionResult).Return;
        _resultCard = ProfileManager.Instance.Profile.BufferCollection[str];

        // The animation must start before UpdateView(null), because ShowAnimation reads the
        // ingredient slots that UpdateView then clears.
        ShowAnimation();

        UpdateView(null);

        SharingProxy.SendOpenGraphEvent(FacebookManager.OpenGraphEvents.FUSE_CARD, _resultCard, null, null);
    }

    /// <summary>
    /// Анимированный показ панели прогноза
    /// </summary>
    private void ShowForecastPanel()
    {
        forecastBgTP.enabled = true;
        forecastLabelTP.enabled = true;

        forecastBgTP.Reset();
        forecastLabelTP.Reset();

        forecastBgTP.Play(true);
        forecastLabelTP.Play(true);

        AudioManager.Instance.PlayGUISound("PrognosisNotice");
    }

    /// <summary>
    /// Анимированный скрытие панели прогноза
    /// </summary>
    private void HideForecastPanel()
    {
        // Hiding snaps the panels to fixed positions without tweening. Silver is reset to not
        // enough, so the button logic needs a fresh forecast.
        forecastBgTP.transform.localPosition = new Vector3(105f, -200f, 0f);
        forecastLabelTP.transform.localPosition = new Vector3(107f, -200f, -3f);

        splitButton.isEnabled = false;

        _enoughSilver = false;
        moneyLabel.text = "0";
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Запуск модуля анимации
    /// </summary>
    public void ShowAnimation()
    {
        // Without an animation prefab, the result screen is shown straight away.
        if (animPrefab == null) //По каким-то причинам не указан необходимый префаб анимации, тогда скипаем анимацию
        {
            EndAnimationHandler(null, EventArgs.Empty);
            return;
        }

        GameObject tempObj = NGUITools.AddChild(animPosition, animPrefab);
        RarityUpgradeAnimationController animController = tempObj.GetComponent<RarityUpgradeAnimationController>();
        // Ingredients are read from the slots that are still filled, capped at six, with the clone
        // taken before the upgrade as the main card.
        animController.SetStartData(_sourceCard, _slotList.Where(s => s.Card != null).Select(s => s.Card).Take(6).ToArray());
        animController.EventEndAnimation += EndAnimationHandler;
    }

    /// <summary>
    /// Запуск модуля информации об изменении характеристик карт
    /// </summary>
    /// <param name="startCard">Карта для обновления</param>
    /// <param name="resultCard">Карта после обновления</param>
    public void ShowStatsInfoBar(com.fenbenix.td.model.Card startCard, com.fenbenix.td.model.Card resultCard)
    {
        // Only one stats bar exists at a time. The previous one is destroyed before a new one is
        // added.
        if (_infoController != null)
            _infoController.Destroy();
        GameObject tempObj = NGUITools.AddChild(animPosition, statsInfoBarPrefab);
        // Smaller screens get a higher offset. The z of -1181 places the bar in front of the panel
        // contents.
        if (Platforms.LessThen768)
        {
            tempObj.transform.localPosition = new Vector3(0, -150, -1181f);
        }
        else
        {
            tempObj.transform.localPosition = new Vector3(0, -180, -1181f);
        }
        
        _infoController = tempObj.GetComponent<StatsInfoBarController>();

        _infoController.ShowDifferenceStats(startCard, resultCard);
    }

    /// <summary>
    /// Заверщающая функция анимации
    /// </summary>
    /// <param name="sender">панель</param>
    /// <param name="e">Параметры события</param>
    private void EndAnimationHandler(object sender, System.EventArgs e)
    {
        if (infoCardController != null)
        {
            infoCardController.Show(_resultCard, InfoCardController.InfoCardModes.RarityUpgradeModeFX);
            ShowStatsInfoBar(_sourceCard, _resultCard);

            UpdateView(null);

            // Quest TUTORIAL
            TutorialManager.Instance.PrefabShow();

            // Removing before adding keeps the handlers to one subscription each, even after
            // repeated upgrades.
            infoCardController.EventCollect -= HandleCollect;
            infoCardController.EventCollect += HandleCollect;
            infoCardController.CollectButtonClickEvent -= CollectButtonClick;
            infoCardController.CollectButtonClickEvent += CollectButtonClick;
        }
    }

    /// <summary>
    /// Сработка сбора карт на панели информации о карте
    /// </summary>
    /// <param name="sender">Транзакция сбора карт на панели иноформации о карте</param>
    private void CollectButtonClick(object sender, System.EventArgs e)
    {
        if (_infoController != null)
            _infoController.Hide();
        infoCardController.CollectButtonClickEvent -= CollectButtonClick;
    }

    /// <summary>
    /// Сработка сбора карты
    /// </summary>
    /// <param name="sender">Транзакция</param>
    private void HandleCollect(object sender, System.EventArgs e)
    {
        infoCardController.EventCollect -= HandleCollect;
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "RarityUpgradeCollectButton");
    }

    /// <summary>
    /// Отправка карты для нахождения результата апгрейда
    /// </summary>
    /// <param name="cardItem">Карта</param>
    public void FillCardSlot(com.fenbenix.td.model.Card cardItem)
    {
        tempCardItem = cardItem;
    }

    /// <summary>
    /// Обновление области рарного апгрейда
    /// </summary>
    /// <param name="cardItem">Покупаемая карта</param>
    public void UpdateView(com.fenbenix.td.model.Card cardItem)
    {
        if (cardItem != null)
        {
            changeButton1.Text = Localization.instance.Get("#CHANGE");
            _mainCard = cardItem;
            _infoMainSlot.Show(cardItem, InfoCardController.InfoCardModes.ControlMode);
        }
        else
        {
            changeButton1.Text = Localization.instance.Get("#ADD");
            _mainCard = null;
            _infoMainSlot.Hide();
        }

        // Ingredients are the first six collection cards that CanUpgradeTarget accepts for the
        // main card. The slot order follows the collection's enumeration order.
        com.fenbenix.td.model.Card[] cards =
            cardItem != null ?
            ProfileManager.Instance.Profile.CurrentCollection.Values.Where(c => c.Params.CanUpgradeTarget(_mainCard))
            .Take(6).ToArray()
            : new com.fenbenix.td.model.Card[0];

        for (int i = 0; i < _slotList.Length; i++)
        {
            if (i < cards.Length)
            {
                _slotList[i].gameObject.SetActive(true);

                backsList[i].enabled = false;

                _slotList[i].Card = cards[i];
            }
            else
            {
                _slotList[i].Card = null;
                _slotList[i].gameObject.SetActive(false);
                backsList[i].enabled = true;
            }
        }

        // The forecast and the split button are offered only when exactly six ingredients were
        // found. Fewer hide the forecast.
        if (_mainCard != null && cards.Length == 6)
        {
            ShowForecastPanel();
            com.fenbenix.td.model.Card forecastNewCard = com.fenbenix.td.model.Card.Create(com.fenbenix.td.model.CardParams.GetRarityUpgradeKey(_mainCard.Key));
            // The forecast assumes evolution level 3 and keeps the current fuse level. The price
            // comes from the forecast card's params, not from the source card.
            forecastNewCard.EvolLevel = 3;
            forecastNewCard.FuseLevel = _mainCard.FuseLevel;
            int cost = forecastNewCard.Params.GetRarityUpgradePrice();

            // Silver is checked here, when the view updates. A change in silver after that is not
            // seen until the next UpdateView.
            _enoughSilver = ProfileManager.Instance.Profile.Silver >= cost;

            splitButton.isEnabled = true;
            moneyLabel.text = cost.ToString();

            // The bracketed hex codes are NGUI color tags. They color the rarity name and then
            // switch back to black.
            forecastLabel.text = Localization.instance.Get("#FORECAST") + ": \n" +
                Localization.instance.Get("#RARITY") + ": [b33c15]" + Localization.instance.Get(forecastNewCard.Params.RarityLocalKey) + "[000000]\n" +
                Localization.instance.Get("#EFFICIENCY") + ": ";

            forecastLabel.text += "\n" + com.fenbenix.td.logic.ForgeHelper.GetDifferenceStatsString(_mainCard, forecastNewCard);
        }
        else
        {
            HideForecastPanel();
        }
    }

    /// <summary>
    /// Сработка выбора карт
    /// </summary>
    /// <param name="sender">Транзакция</param>
    private void OkSelectorClickHandler(object sender, System.EventArgs e)
    {
        scController.transform.localPosition = new Vector3(0, -5000, -600);

        // The selector allows one choice. Pressing OK with nothing chosen keeps the current main
        // card.
        if (scController.selectedArray.Count > 0)
        {
            UpdateView(scController.selectedArray[0]);
        }

        // Quest TUTORIAL
        TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "RarityUpgradeInfoBtn");
    }

    #endregion
}
