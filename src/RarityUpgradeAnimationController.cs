using UnityEngine;

/// <summary>
/// Контроллер анимации рарного обновления
/// </summary>
public class RarityUpgradeAnimationController : MonoBehaviour
{
    /// <summary>
    /// Стартовая точка главной карты
    /// </summary>
    public Transform mainCardContainer;

    /// <summary>
    /// Префаб главной карты
    /// </summary>
    public GameObject infoCardPrefab;

    /// <summary>
    /// Стартовые точки дополнительных карт
    /// </summary>
    public Transform[] mediumCardPositions = new Transform[0];

    /// <summary>
    /// Префаб дополнительных карт
    /// </summary>
    public GameObject mediumCardPrefab;

    /// <summary>
    /// Цвет эффекта частиц унитов
    /// </summary>
    public Color uniqueColor = new Color(131f / 255f, 0f, 251f / 255f, 1f);

    /// <summary>
    /// Цвет эффекта частиц унитов
    /// </summary>
    public Color legendaryColor = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// Исходная карта (главный карта)
    /// </summary>
    private com.fenbenix.td.model.Card _mainCardItem;

    /// <summary>
    /// Дополнительные карты
    /// </summary>
    private com.fenbenix.td.model.Card[] _mediumCardItems = new com.fenbenix.td.model.Card[0];

    /// <summary>
    /// Количество карт к показу
    /// </summary>
    private int _cardNum;

    /// <summary>
    /// Контроллер исходной карты
    /// </summary>
    private InfoCardController _mainCard;

    /// <summary>
    /// Контроллер дополнительных карт
    /// </summary>
    private MediumCardController[] _mediumCards;

    /// <summary>
    /// FX'ы дополнительных карт
    /// </summary>
    private ParticleSystem[] _mediumCardsFX;

    /// <summary>
    /// Задержка старта анимации
    /// </summary>
    private int startDelay = 20;

    /// <summary>
    /// Инкремент карт ингридиентов. Указывает какую карту показать следующей
    /// </summary>
    private int cardIncr;

    /// <summary>
    /// Пауза между действиями
    /// </summary>
    private float pause;

    /// <summary>
    /// Флаг конца анимации
    /// </summary>
    private bool isEndAnimation;

    /// <summary>
    /// Множитель увеличения размера карты
    /// </summary>
    private float rootScale = 0.002604167f;

    /// <summary>
    /// Окончание анимации. Сообщение о необходимости закрыть анимацию
    /// </summary>
    public event System.EventHandler EventEndAnimation;

    #region UnityEngine.MonoBehaviour

    /// <summary>
    /// Инициализация данных
    /// </summary>
    void Awake()
    {
        // Both this and the medium cards are built in Awake, so mediumCardPositions and the
        // prefabs must be assigned before the object is added. SetStartData relies on
        // _mediumCardsFX already being filled here.
        _mainCard = Instantiate(infoCardPrefab).GetComponent<InfoCardController>();
        _mainCard.transform.parent = mainCardContainer;
        _mainCard.transform.localPosition = Vector3.zero;
        _mainCard.transform.localScale = Vector3.one;
        _mainCard.hideOnStart = false;

        _mediumCards = new MediumCardController[mediumCardPositions.Length];
        _mediumCardsFX = new ParticleSystem[mediumCardPositions.Length];

        for (int i = 0; i < mediumCardPositions.Length; i++)
        {
            // There is one particle system per position. A position without a ParticleSystem child
            // leaves a null entry, and SetStartData would then fail on it.
            _mediumCardsFX[i] = mediumCardPositions[i].GetComponentInChildren<ParticleSystem>();

            _mediumCards[i] = Instantiate(mediumCardPrefab).GetComponent<MediumCardController>();
            _mediumCards[i].transform.parent = mediumCardPositions[i];
            _mediumCards[i].transform.localPosition = Vector3.zero;
            _mediumCards[i].transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Установка данных для анимации
    /// </summary>
    /// <param name="mainCardItem">Исходная карта (главная карта)</param>
    /// <param name="mediumCardItems">Дополнительные карты</param>
    public void SetStartData(com.fenbenix.td.model.Card mainCardItem, com.fenbenix.td.model.Card[] mediumCardItems)
    {
        _mainCardItem = mainCardItem;
        _mediumCardItems = mediumCardItems;

        // Cards of rarity CardRarity.Rarity get uniqueColor and every other rarity gets
        // legendaryColor. This must run after Awake, because that is where the FX array is filled.
        Color col = _mainCardItem.Params.Rarity == com.fenbenix.td.core.CardRarity.Rarity ? uniqueColor : legendaryColor;
        foreach (ParticleSystem system in _mediumCardsFX)
        {
            system.startColor = col;
        }
    }

    /// <summary>
    /// Старт
    /// </summary>
    void Start()
    {
        cardIncr = 0;
        // Only min(ingredient count, position count) cards are shown. _cardNum counts them and
        // ends the sequence in NextCard. Extra ingredients are ignored.
        for (int i = 0; i < _mediumCardItems.Length && i < _mediumCards.Length; i++)
        {
            _mediumCards[i].Card = _mediumCardItems[i];
            _mediumCards[i].checkOnClick = false;
            _mediumCards[i].infoButton.IsVisible = false;
            _cardNum++;
        }

        // Positions with no ingredient are hidden. If more ingredients than positions are passed,
        // the loop does not run, because its start value is already past the end.
        for (int i = _mediumCardItems.Length; i < _mediumCards.Length; i++)
        {
            mediumCardPositions[i].gameObject.SetActive(false);
        }

        _mainCard.Show(_mainCardItem, InfoCardController.InfoCardModes.ControlMode);
    }

    /// <summary>
    /// Цикл обработки анимации
    /// </summary>
    void Update()
    {
        // Update counts frames, not seconds. With startDelay 20 the first card moves on the 20th
        // frame, so timing depends on frame rate.
        if (startDelay > 0)
        {
            startDelay--;
            if (startDelay == 0)
                NextCard();
            return;
        }
        // The end phase takes 30 frames. At frame 15 the ingredients hide and the main card starts
        // a 1.5 s move. At frame 0 the object is destroyed, which may cut that move short.
        if (isEndAnimation)
        {
            pause--;
            if (pause <= 0)
            {
                OnEndAnimation();
            }
            else if (pause == 15)
            {
                HideAllCards();
                iTween.Defaults.isLocal = false;
                iTween.MoveTo(mainCardContainer.gameObject, new Vector3(0, 0, -1f), 1.5f);
            }
        }
        else
        {
            // NextCard sets pause to 30 and pause then drops by 1 each frame. So the next card
            // starts about every 31 frames, including the frame where pause reaches 0.
            if (pause <= 0)
            {
                NextCard();
            }
            pause--;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Показ/скрытие следующей карты ингредиента
    /// </summary>
    private void NextCard()
    {
        // Once every shown card has moved, the end phase starts. With zero ingredients this
        // happens on the first call.
        if (cardIncr == _cardNum)
        {
            isEndAnimation = true;
            pause = 30;

            AudioManager.Instance.PlayGUISound("fuseEnd");
            return;
        }
        else
        {
            // Offsets are in UI units scaled by the UIRoot scale, because the move target is in
            // world space (isLocal false). Example: a scale of 0.0026 puts -250 at about -0.65
            // world units.
            rootScale = NGUITools.FindInParents<UIRoot>(gameObject).gameObject.transform.localScale.x;
            iTween.Defaults.isLocal = false;
            iTween.MoveTo(mediumCardPositions[cardIncr].gameObject,
                   new Vector3(-250f * rootScale, 100f * rootScale, (-80f + cardIncr) * rootScale), 2f);

            AudioManager.Instance.PlayGUISound("OpenCard");
            cardIncr++;
            pause = 30;
        }
    }

    /// <summary>
    /// Скрывает все дополнительные карты
    /// </summary>
    private void HideAllCards()
    {
        for (int i = 0; i < mediumCardPositions.Length; i++)
        {
            NGUITools.SetActive(mediumCardPositions[i].gameObject, false);
        }
    }

    #endregion

    #region Public Methods

    public void OnEndAnimation()
    {
        // Destroy is deferred until the end of the frame, so subscribers still get the event. The
        // event must be handled only once, because the object is gone on the next frame.
        Destroy(gameObject);
        if (EventEndAnimation != null)
            EventEndAnimation(this, System.EventArgs.Empty);

    }

    #endregion
}
