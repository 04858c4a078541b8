/*
 * Plays a frame-counted fuse animation: each medium card in turn flies toward the main card while
 * the main card's level bar fills. SetStartData must be called before Start runs, because Start
 * reads the main card and medium card data and clones the main card into a working copy. Update
 * works as a small state machine. First it waits out a start delay, then fills the bar card by
 * card through NextCard and CardFused. Finally it runs an end pause that hides the cards, moves
 * the main card, destroys this object and raises EventEndAnimation.
 */
using System;
using com.fenbenix.td.model;
using UnityEngine;


public class FuseAnimationController : MonoBehaviour {
    public Transform mainCardContainer;
    public GameObject infoCardPrefab;

    private Card _mainCardItem;
    private Card[] _mediumCardItems = new Card[0];

    /// <summary>
    /// Fill target for the bar on the last level of the current card; NextCard overwrites it with
    /// the clone's fuse progress, or 1 when the level limit is reached.
    /// </summary>
    private float sliderStopValue = 0.8f;
    /// <summary>
    /// Slider units per second, so at 2.4 an empty bar fills in about 0.42 seconds.
    /// </summary>
    private float sliderAnimSpeed = 2.4f;
    
    public Transform[] mediumCardPositions;
    public GameObject mediumCardPrefab;
    /// <summary>
    /// NextCard replaces this with the UIRoot scale before the first card moves.
    /// </summary>
    private float rootScale = 0.002604167f;

    private float _resultFuseLevel;
    private int _cardNum;

    public GameObject fxContainer;
    public UIFXComponent levelFxComponent;


    private InfoCardController _mainCard;
    private MediumCardController[] _mediumCards;


    private int cardIncr = 0;
    private int animLevelCount = 0;

	private int animLevelIncr = 0;
    /// <summary>
    /// Counted in frames, not seconds; Update subtracts one each frame before the first card
    /// starts.
    /// </summary>
    private int startDelay = 20;

    public event EventHandler EventEndAnimation;

    /// <summary>
    /// Also a frame counter; the fill branch of Update lowers it every frame as well as the end
    /// branch.
    /// </summary>
    private float pause;
    
    private bool isEndAnimation;
    private Card _tempCard;
        
    private void Awake() {
        _mainCard = Instantiate(infoCardPrefab).GetComponent<InfoCardController>();
        _mainCard.transform.parent = mainCardContainer;
        _mainCard.transform.localPosition = Vector3.zero;
        _mainCard.transform.localScale = Vector3.one;
        _mainCard.hideOnStart = false;
		
        // One controller per position; Start deactivates positions that get no card data.
        _mediumCards = new MediumCardController[mediumCardPositions.Length];
		
        for(int incr = 0; incr < mediumCardPositions.Length; incr++) {
            _mediumCards[incr] = Instantiate(mediumCardPrefab).GetComponent<MediumCardController>();
            _mediumCards[incr].transform.parent = mediumCardPositions[incr];
            _mediumCards[incr].transform.localPosition = Vector3.zero;
            _mediumCards[incr].transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Must run before Start, since Start dereferences _mainCardItem and reads the medium card
    /// array.
    /// </summary>
    public void SetStartData(float resultFuseLevel, Card mainCardItem, Card[] mediumCardItems) {
        _mainCardItem = mainCardItem;
        _mediumCardItems = mediumCardItems;
        _resultFuseLevel = resultFuseLevel;
    }
    
    private void Start() {
        cardIncr = 0;
        // Only cards that fit both arrays are counted, so _cardNum decides how many cards
        // CardFused waits for.
        for(int incr = 0; incr < _mediumCardItems.Length && incr < _mediumCards.Length; incr++) {
            _mediumCards[incr].Card = _mediumCardItems[incr]; 
            _mediumCards[incr].checkOnClick = false;
            _mediumCards[incr].infoButton.IsVisible = false;
            _cardNum += 1;
        }
		
        // With 2 cards and 4 positions, positions 2 and 3 are hidden.
        for(int incr = _mediumCardItems.Length; incr < _mediumCards.Length; incr++) {
            mediumCardPositions[incr].gameObject.SetActive(false);
        }
		
        _mainCard.Show(_mainCardItem, InfoCardController.InfoCardModes.ControlMode);
				
        // The displayed level starts at the main card's current integer level.
        animLevelIncr = _mainCardItem.Params.FuseLevelInt;

        _tempCard = _mainCardItem.Clone() as Card;
    }

    private void Update() {
        if(startDelay > 0) {
            startDelay -= 1;
            if(startDelay == 0) {
                NextCard();     
            }
        } else if(isEndAnimation) {
            pause -= 1;
            if (pause <= 0) {
                OnEndAnimation();
            }
            
            // CardFused sets pause to 30, so the cards hide roughly halfway through the end phase
            // and the object is destroyed when pause reaches zero.
            if (pause == 15) {
                HideAllCards();
                
                iTween.Defaults.isLocal = false;
                iTween.MoveTo(mainCardContainer.gameObject, new Vector3(0, 0, -1), 1.5f);
            }
            
            NGUITools.SetActive(fxContainer, false);
        } else {
            if (pause <= 0 && _mainCardItem != null){                        
                // Each full bar adds one level until the target level; the label update and bar
                // reset happen only while within the rarity level limit.
                if(animLevelIncr < animLevelCount) {
                    if(_mainCard.levelProgress.sliderValue >= 1) {
                        animLevelIncr += 1;
                        AudioManager.Instance.PlayGUISound("fuse");
                        if(animLevelIncr <= _mainCardItem.Params.RaritySetting.levelLimit) {
                            _mainCard.levelLabel.text = Localization.instance.Get("#LEVEL") +" " + animLevelIncr + "/" + _mainCardItem.Params.RaritySetting.levelLimit;
                            ShowNewLevelFX();
                            _mainCard.levelProgress.sliderValue = 0;
                        }                    
                    } else {
                        _mainCard.levelProgress.sliderValue += sliderAnimSpeed * Time.deltaTime;
                    }
                }
                
                // On the target level the bar fills only to sliderStopValue, then the card counts
                // as fused.
                if(animLevelIncr == animLevelCount) {
                    if(_mainCard.levelProgress.sliderValue < sliderStopValue) {
                        _mainCard.levelProgress.sliderValue += sliderAnimSpeed * Time.deltaTime;
                    }else {                                       
                        CardFused();
                    }
                }
            }

            pause -= 1;

            // The effect follows the slider, so a value of 0.5 places it at x = 158.
            fxContainer.transform.localPosition = new Vector3(_mainCard.levelProgress.sliderValue * 316, 0 ,0);
        }
    }
    
    public void CardFused() {
        cardIncr += 1;
        NGUITools.SetActive(fxContainer, false);
        // After the last counted card the end phase starts; otherwise the next card begins and the
        // effect is shown again.
        if(cardIncr == _cardNum) {
            isEndAnimation = true;
            pause = 30;
            AudioManager.Instance.PlayGUISound("fuseEnd");
        } else {            
            NextCard();
            NGUITools.SetActive(fxContainer, true);
        }
    }
    
    private void NextCard() {                                
        // Fuse power accumulates on the working clone across cards and is clamped to the result
        // level, so the bar never passes the final level.
        _tempCard.FuseLevel = _tempCard.Params.GetLevelByAddFusePower(_mediumCards[cardIncr].Card.Params.FusePower);
        if(_tempCard.FuseLevel > _resultFuseLevel) {
            _tempCard.FuseLevel = _resultFuseLevel;
        }
        
        animLevelCount = _tempCard.Params.FuseLevelInt;
        // At the level limit the last bar is drawn full instead of partly filled.
        sliderStopValue = animLevelCount == _tempCard.Params.RaritySetting.levelLimit ? 1 : _tempCard.Params.FuseProgress;
		rootScale = (NGUITools.FindInParents<UIRoot>(gameObject)).gameObject.transform.localScale.x;
        iTween.Defaults.isLocal = false;                
        // The target is scaled by the UI root so it matches world units, and z differs by card
        // index.
        iTween.MoveTo(mediumCardPositions[cardIncr].gameObject, new Vector3(-250 * rootScale, 100 * rootScale, (-80 + cardIncr) * rootScale), 2);
        AudioManager.Instance.PlayGUISound("OpenCard");
    }

    private void HideAllCards() {
        for(var i = 0; i < mediumCardPositions.Length; i++) {
            NGUITools.SetActive(mediumCardPositions[i].gameObject, false);
        }
    }
    
    public void ShowNewLevelFX() {
        levelFxComponent.OnAction();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the event handlers still run while this
    /// object is alive.
    /// </summary>
    public void OnEndAnimation() {
        Destroy(gameObject);
        
        if (EventEndAnimation != null) {
            EventEndAnimation(this, EventArgs.Empty);
        }
    }
}
