/*
 * Runs the card-loot screen shown after a level or from the menu: it takes the profile's current
 * Loot and lays its cards out as covered slots. A booster loot is opened at once and taken as a
 * whole, while a loot game is shuffled first and then picked slot by slot, with extra picks paid
 * in silver or by rewarded video. With no loot, the same grid shows one chest per survival stage
 * instead. The `pan` panel events drive the lifecycle: start-activating calls Prepare to set the
 * layout, labels and rewards, activated calls SetReady and ShowAndStartGame to build the grid, and
 * deactivated calls Deactivate to tear it down. Prepare must run before ShowAndStartGame because
 * it fills _currentLoot and _lootCards. The slot lists _gridList, _patchList, _placeholderList and
 * allowToOpen are parallel and indexed by each patch's count.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.objectmodel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LootMiniGameManager : MonoBehaviour
{
	public GameObject SmallInfoCardItemPrefab;

	public GameObject SecretCardPatchPrefab;

	public GameObject FxUsingCard;

	public TitleController _titlePanel;

	public Transform goldCardTarget;

	public Transform expaCardTarget;

	public Transform silverCardTarget;

	public Transform limitCardTarget;

	public UIButtonWithImageController _button;

	public UIButtonWithImageController finishButton;

	public UIButtonWithImageController _x2Button;

	public GameObject Glow;

	public GameObject animationGlow;

	public UILabel _descrLabel;

	public UILabel _titleLabel;

	public UISprite _buttonIcon;

	public UISprite chest;

	public UISprite chestBack;

	public UISprite skeleton;

	public InfoCardController infoCardController;

	public SessionRewardPanelController rewardPanel;

	public UILabel silverLabel;

	public UILabel expaLabel;

	public UILabel winlabel;

	public UISprite tintSprite;

	public Transform levelRewardPanel;

	public Transform bonusRewardPanel;

	public Transform playerSilverRewardPanel;

	public Transform levelResultPanel;

	public ParticleSystem fxCardMix;

	public TweenAlpha tweenAlphaButton;

	public GameObject CardsFolderPrefab;

	public GameObject PlaceHolderPrefab;

	/// <summary>
	/// Panel from CardsFolderPrefab that holds the card grid; it is created in Awake and destroyed
	/// and recreated in Deactivate, so references to it are not kept across activations.
	/// </summary>
	private UIPanel cardsFolderPanel;

	/// <summary>
	/// Grid inside cardsFolderPanel that positions the card controllers; its UITweenContainer
	/// drives the shuffle animation.
	/// </summary>
	private UIGrid cardsFolder;

	private UITweenContainer _cardsAnimation;

	private UILabel _buttonLabel;

	/// <summary>
	/// Direction passed to _cardsAnimation.Play; it flips after each shuffle starts, so the next
	/// shuffle plays the tweens the other way.
	/// </summary>
	private bool dir;

	/// <summary>
	/// Per-slot code parallel to _patchList: 0 is closed, 1 may be opened for free, 2 waits for a
	/// purchase or a video, and -1 is already opened.
	/// </summary>
	private List<int> allowToOpen;

	public UIPanelController pan;

	private List<MediumCardController> _gridList;

	private List<SecretCardPatchPrefabController> _patchList;

	private List<Transform> _placeholderList;

	/// <summary>
	/// Patch last hovered by gamepad navigation; it gets onMouseExit when the selection moves.
	/// </summary>
	public SecretCardPatchPrefabController prevCard;

	public PadPanelController panelController;

	public MediumCardController _prevCard;

	/// <summary>
	/// Gamepad navigation items, rebuilt from scratch on each UpdatePanelsItems call.
	/// </summary>
	public List<GameObject> list;

	public PadControllerClick _buttonPadClick;

	public PadControllerClick _buyMorePadClick;

	/// <summary>
	/// Gamepad helper labels keyed by button; cleared and refilled in Prepare and in
	/// UpdatePanelsItems for loot games.
	/// </summary>
	private Dictionary<GamePadButtons, string> config;

	/// <summary>
	/// Silver cost of the next extra pick, held in a SecureInt32. Prepare loads it from
	/// preferences, booster loot sets it to 0, and each bought pick doubles it.
	/// </summary>
	public int ChancePrice
	{
		get
		{
			return _chancePrice.Value;
		}
		set
		{
			_chancePrice = new SecureInt32(value);
		}
	}

	/// <summary>
	/// When set, the screen also shows level reward panels and the x2 video button; when null it
	/// shows the loot description instead.
	/// </summary>
	public SessionReward SessionReward { get; set; }

	/// <summary>
	/// Cards of the current loot in dictionary value order; null when there is no loot, which
	/// switches ShowAndStartGame to the survival-stage layout.
	/// </summary>
	private List<Card> _lootCards;

	/// <summary>
	/// Card ids in the order picks reveal them, read by GetCardFromSequence at index
	/// _openedCardsCount.
	/// </summary>
	private string[] _lootSequence;

	/// <summary>
	/// The screen's own copy of the loot state. It is compared with LootStates by order (&lt;,
	/// &gt;=), so the enum order is part of the logic, and it is copied back from
	/// _currentLoot.State after each step.
	/// </summary>
	private LootStates _currentState;

	/// <summary>
	/// Number of slots opened this activation; it indexes _lootSequence and caps ShowPrice.
	/// </summary>
	private int _openedCardsCount;

	/// <summary>
	/// Loot read from the profile in Prepare; all loot-state changes are written to it.
	/// </summary>
	private Loot _currentLoot;

	/// <summary>
	/// Selects which profile slot LootIsNull and ClearLoot use: Daily when true, Loot otherwise.
	/// Prepare resets it to false.
	/// </summary>
	private bool _daily;

	/// <summary>
	/// World position and scale of the last opened patch, kept until the take-card transaction
	/// finishes so the info card can start from the slot.
	/// </summary>
	private Vector3 _openedTargetPos;

	private Vector3 _openedTargetLocalScale;

	private SecureInt32 _chancePrice = SecureInt32.Zero;

	/// <summary>
	/// True in survival while stages remain after the current one; gates the visibility of
	/// finishButton.
	/// </summary>
	private bool _showFinish;

	public Transform borderSprite;

	public Transform chestSpriteFolder;

	public Transform titleFolderSprite;

	public Transform placeHolderFolder;

	public GameObject bgFonSprite;

	public Transform Grad1;

	public Transform Grad2;

	[SerializeField]
	private BuyMoreBoostersController _byMoreController;

	[SerializeField]
	private UIButtonWithImageController _byMoreButton;

	/// <summary>
	/// Set while another booster is being bought. It stops ClearLoot from dropping Profile.Loot and
	/// stops LootTakeAll_Done from leaving the panel once.
	/// </summary>
	private bool _showOneMoreTime;

	/// <summary>
	/// Picks opened by rewarded video this activation; ChangePrice offers a video only while this
	/// is 0.
	/// </summary>
	private int _openedForVideoCount;

	/// <summary>
	/// Set once the x2 reward video has paid out; it also blocks the VideoButton branch of
	/// ChanceBuy_ReturnResult.
	/// </summary>
	private bool _videoRewardTaken;

	private PadControllerClick _padFinish;

	/// <summary>
	/// Builds the card folder and wires the buttons and panel events once per component; the
	/// per-activation state is reset later in Prepare and SetReady.
	/// </summary>
	private void Awake()
	{
		cardsFolderPanel = UnityEngine.Object.Instantiate(CardsFolderPrefab).GetComponentInChildren<UIPanel>();
		cardsFolder = cardsFolderPanel.gameObject.GetComponentInChildren<UIGrid>();
		cardsFolderPanel.transform.parent = base.gameObject.transform;
		cardsFolderPanel.transform.localScale = new Vector3(1f, 1f, 1f);
		cardsFolderPanel.transform.localPosition = new Vector3(0f, -260f, -2f);
		// The panel lifecycle drives the whole screen: start-activating runs Prepare, activated
		// runs SetReady, deactivating hides the pad helper, and deactivated runs Deactivate.
		pan.EventActivated += HandlePanEventActivated;
		pan.EventStartActivating += HandlePanEventStartActivating;
		pan.EventStartDeactivating += HandlePanEventDeactivating;
		pan.EventDeactivated += HandlePanEventDeactivated;
		winlabel.enabled = false;
		_buttonLabel = _button.gameObject.GetComponentInChildren<UILabel>();
		config = new Dictionary<GamePadButtons, string>();
		// Gamepad bindings: A presses the main button, and X is bound to both buy-more and finish.
		// UpdatePanelsItems later rebinds these keys by state.
		_buttonPadClick = _button.gameObject.AddComponent<PadControllerClick>();
		_buttonPadClick.Key = ControllerButtons.BUTA;
		_buyMorePadClick = _byMoreButton.gameObject.AddComponent<PadControllerClick>();
		_buyMorePadClick.Key = ControllerButtons.BUTX;
		_padFinish = finishButton.gameObject.AddComponent<PadControllerClick>();
		_padFinish.Key = ControllerButtons.BUTX;
		_gridList = new List<MediumCardController>();
		_patchList = new List<SecretCardPatchPrefabController>();
		_placeholderList = new List<Transform>();
		allowToOpen = new List<int>();
		// The grid's tween container must hold at least one vector3 tween per card, because
		// ShowAndStartGame indexes it by slot.
		_cardsAnimation = cardsFolder.gameObject.GetComponent<UITweenContainer>();
		_button.Click += ButtonClicked;
		finishButton.Click += HandleFinishButtonClick;
		_byMoreButton.gameObject.SetActive(false);
		_x2Button.Click += OnX2Button;
		if (fxCardMix != null && fxCardMix.isPlaying)
		{
			fxCardMix.Stop();
		}
		// On small screens the first tween of this object moves to a different end point.
		if (Platforms.LessThen768)
		{
			Position4iPhone();
		}
	}

	/// <summary>
	/// Moves the hover highlight for gamepad selection. When the selected object has no patch, the
	/// old highlight is cleared and nothing new is hovered; otherwise the previous patch exits and
	/// the new one is hovered and remembered.
	/// </summary>
	private void panelController_ItemSelectedEvent(object sender, AnimationOrTween.Trigger e)
	{
		GameObject senderObject = sender as GameObject;
		if (senderObject == null)
		{
			return;
		}
		SecretCardPatchPrefabController patch = senderObject.GetComponent<SecretCardPatchPrefabController>();
		if (patch == null)
		{
			if (prevCard != null)
			{
				prevCard.onMouseExit();
			}
			return;
		}
		// Remembers the card that encloses the selected patch, when there is one.
		MediumCardController mediumCardController = NGUITools.FindInParents<MediumCardController>(senderObject);
		if (mediumCardController != null)
		{
			_prevCard = mediumCardController;
		}
		if (patch != null)
		{
			if (prevCard != null)
			{
				prevCard.onMouseExit();
			}
			patch.onMouseOver();
			prevCard = patch;
		}
	}

	private void Position4iPhone()
	{
		base.GetComponent<UITweenContainer>().vector3Tweens[0].to = new Vector3(0f, 160f, -80f);
	}

	/// <summary>
	/// Ends the run as a loss. The loot is completed first if it still exists, then the game goes
	/// to GameOver, the UI camera is locked, Lose is set with the game-over delay, and the play
	/// state is cleared, in that order.
	/// </summary>
	private void HandleFinishButtonClick(object sender, EventArgs e)
	{
		if (!LootIsNull())
		{
			ProfileManager.Instance.LootComplete(_daily);
			ClearLoot();
		}
		GameManager.Instance.SetState(GameStates.GameOver, EventArgs.Empty);
		GUIUtils.LockUICamera(true);
		GameManager.Instance.SetState(GameStates.Lose, new GameStateEventArgs(GameStates.Lose, GameManager.Instance.gameOverDelay));
		GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
	}

	/// <summary>
	/// Keeps the player's silver label in step with the profile while this object is active;
	/// subscribed in SetReady and removed in Deactivate and OnDestroy.
	/// </summary>
	private void Profile_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
	{
		if (base.gameObject.activeSelf && e.Contains("Silver") && playerSilverRewardPanel != null)
		{
			playerSilverRewardPanel.FindChild("silver_Label").GetComponent<UILabel>().text = ProfileManager.Instance.Profile.Silver.ToString();
		}
	}

	public void HandlePanEventStartActivating(object sender, EventArgs e)
	{
		Prepare();
	}

	/// <summary>
	/// Doubles the level reward through a rewarded video. On success the base silver and exp are
	/// added a second time and shown doubled in green; for example, a BaseSilver of 50 adds another
	/// 50 and the label reads 100.
	/// </summary>
	public void OnX2Button(object sender, System.EventArgs e)
	{
		if (!_videoRewardTaken)
		{
			// No video is ready: show the connection error, ask the video service to reinitialise,
			// and leave the reward untouched.
			if (!MonetizationManager.Instance.SupersonicManager.RewardedVideoAvailability)
			{
				MessageBoxManager.Instance.ShowConnectionError();
				MonetizationManager.Instance.SupersonicManager.TryReinit();
				return;
			}
			MonetizationManager.Instance.SupersonicManager.ShowRewardedVideo("VictoryPlacement", false, null, delegate(bool result)
			{
				if (result)
				{
					// profileParts is passed by ref to AddExp, so the save below covers whatever
					// parts that call adds.
					ProfileParts profileParts = ProfileParts.Main;
					int baseSilver = SessionReward.BaseSilver;
					int baseExp = SessionReward.BaseExp;
					if (baseSilver > 0)
					{
						ProfileHelper.AddMoney(baseSilver, Currency.Silver, ProfileManager.Instance.Profile);
					}
					if (baseExp > 0)
					{
						ProfileHelper.AddExp(baseExp, ProfileManager.Instance.Profile, "videoReward", ref profileParts);
					}
					ProfileStorage.Instance.SaveCurrentProfile(profileParts);
					silverLabel.text = string.Format("[00FF00]{0}[-]", baseSilver * 2);
					expaLabel.text = string.Format("[00FF00]{0}[-]", baseExp * 2);
					_videoRewardTaken = true;
					_x2Button.gameObject.SetActive(false);
				}
			});
		}
	}

	/// <summary>
	/// Resets per-activation state and picks one of three layouts: no SessionReward (loot opened
	/// outside a level), survival with loot (compact), or a full reward view. It also loads the
	/// loot, sets the button text and icon, and shows the gamepad helper.
	/// </summary>
	private void Prepare()
	{
		config.Clear();
		_showOneMoreTime = false;
		_videoRewardTaken = false;
		_openedForVideoCount = 0;
		// Finish is offered only inside a level, in survival, while the current stage is not the
		// last; for example, stage index 1 of 3 stages gives true.
		if (GameManager.Exists && GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) && WavesManager.Instance.CurrentSurvivalStage < WavesManager.Instance.SurvivalStagesCount - 1)
		{
			_showFinish = true;
		}
		else
		{
			_showFinish = false;
		}
		finishButton.isVisible = false;
		_byMoreButton.gameObject.SetActive(false);
		dir = false;
		_descrLabel.text = string.Empty;
		if (GameManager.Exists)
		{
			if (Glow != null)
			{
				Glow.transform.localPosition = new Vector3(6f, 123f, -1f);
			}
		}
		else if (Glow != null)
		{
			Glow.transform.localPosition = new Vector3(6f, 44f, -1f);
		}
		// Removing each handler before adding it keeps exactly one subscription, since Prepare
		// runs on every activation and again after buying another booster.
		infoCardController.EventCollect -= CollectCard;
		infoCardController.EventCollect += CollectCard;
		infoCardController.EventTraidResult -= TraidResult;
		infoCardController.EventTraidResult += TraidResult;
		_currentLoot = ProfileManager.Instance.Profile.Loot;
		_daily = false;
		if (_titlePanel != null && _currentLoot != null)
		{
			// Runs before the null check below, so the title is set only when there is a loot.
			_titlePanel.SetTitleString(Localization.instance.Get(_currentLoot.Description));
		}
		_currentState = LootStates.BeforeMix;
		_lootSequence = null;
		// No loot means no cards: the state jumps to Bought3 and ShowAndStartGame builds the
		// survival stage chests instead.
		if (_currentLoot == null)
		{
			_lootCards = null;
			_currentState = LootStates.Bought3;
		}
		else
		{
			_lootCards = _currentLoot.Cards.Values.ToList();
			_lootSequence = _currentLoot.Sequence;
		}
		playerSilverRewardPanel.gameObject.SetActive(SessionReward != null);
		// Level reward, bonus, result and gradient parts appear only with a reward and outside
		// "survival with loot"; that case keeps just the player silver panel, moved left below.
		levelRewardPanel.gameObject.SetActive(SessionReward != null && (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) || _currentLoot == null));
		bonusRewardPanel.gameObject.SetActive(SessionReward != null && (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) || _currentLoot == null));
		levelResultPanel.gameObject.SetActive(SessionReward != null && (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) || _currentLoot == null));
		Grad1.gameObject.SetActive(SessionReward != null && (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) || _currentLoot == null));
		Grad2.gameObject.SetActive(SessionReward != null && (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) || _currentLoot == null));
		if (SessionReward != null && (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) || _currentLoot == null))
		{
			_x2Button.gameObject.SetActive(MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability);
			AudioManager.Instance.PlayEvent(new GameEntitySFXSL("sfx_win", false, 0, 0.6f, false), null);
		}
		else
		{
			_x2Button.gameObject.SetActive(false);
		}
		if (SessionReward != null && GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) && _currentLoot != null)
		{
			playerSilverRewardPanel.gameObject.transform.localPosition = new Vector3(-130f, -366f, 0f);
		}
		else
		{
			playerSilverRewardPanel.gameObject.transform.localPosition = new Vector3(139f, -366f, 0f);
		}
		// The skeleton replaces the chest only inside a level, in survival, when there is no loot.
		skeleton.gameObject.SetActive(GameManager.Exists && GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) && _currentLoot == null);
		chest.gameObject.SetActive(!skeleton.gameObject.activeSelf);
		chestBack.gameObject.SetActive(!skeleton.gameObject.activeSelf);
		// Compact frame for loot-only and survival-with-loot screens; the taller frame makes room
		// for the reward panels.
		if (SessionReward == null || (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) && _currentLoot != null))
		{
			borderSprite.localScale = new Vector3(borderSprite.localScale.x, 352f, borderSprite.localScale.z);
			borderSprite.localPosition = new Vector3(borderSprite.localPosition.x, -279f, borderSprite.localPosition.z);
			bgFonSprite.GetComponent<UIPanel>().clipping = UIDrawCall.Clipping.HardClip;
			bgFonSprite.GetComponent<UIPanel>().clipRange = new Vector4(-5.8f, -276f, 820.7f, 374.1f);
			chestSpriteFolder.localPosition = new Vector3(chestSpriteFolder.localPosition.x, -6f, chestSpriteFolder.localPosition.z);
			titleFolderSprite.localPosition = new Vector3(titleFolderSprite.localPosition.x, -107f, titleFolderSprite.localPosition.z);
			placeHolderFolder.localPosition = new Vector3(placeHolderFolder.localPosition.x, -96f, placeHolderFolder.localPosition.z);
		}
		else
		{
			borderSprite.localScale = new Vector3(borderSprite.localScale.x, 409f, borderSprite.localScale.z);
			borderSprite.localPosition = new Vector3(borderSprite.localPosition.x, -253f, borderSprite.localPosition.z);
			bgFonSprite.GetComponent<UIPanel>().clipping = UIDrawCall.Clipping.HardClip;
			bgFonSprite.GetComponent<UIPanel>().clipRange = new Vector4(-5.8f, -219f, 820.7f, 374.1f);
			chestSpriteFolder.localPosition = new Vector3(chestSpriteFolder.localPosition.x, 49f, chestSpriteFolder.localPosition.z);
			titleFolderSprite.localPosition = new Vector3(titleFolderSprite.localPosition.x, -59f, titleFolderSprite.localPosition.z);
			placeHolderFolder.localPosition = new Vector3(placeHolderFolder.localPosition.x, -48f, placeHolderFolder.localPosition.z);
		}
		if (_lootCards != null)
		{
			// Price key is "oneMoreBtnPrice" plus the loot kind; a missing key falls back to "0".
			ChancePrice = GlobalPreferences.Instance.GetValue("oneMoreBtnPrice" + _currentLoot.Kind, "0").ToInt();
			if (_currentLoot.Type == LootTypes.Booster)
			{
				_buttonIcon.spriteName = "ico_continue";
				_buttonLabel.text = Localization.instance.Get("#TAKE_ALL");
				config.Add(GamePadButtons.DPAD_LEFT, string.Empty);
				config.Add(GamePadButtons.DPAD_RIGHT, "MOVE LEFT RIGHT");
				config.Add(GamePadButtons.B, Localization.instance.Get("#TAKE_ALL"));
				config.Add(GamePadButtons.A, "OK");
				_titleLabel.text = Localization.instance.Get("#TREASURE");
				finishButton.isVisible = _showFinish;
				EnableFinishButton(_button.IsEnabled);
				// Buy-more is offered only when a last booster exists, neither it nor any loot
				// card is a video reward, and it is not one of the two silver/gold booster keys.
				if (_currentLoot.LastBoster != null && _currentLoot.Cards.All((KeyValuePair<string, Card> pair) => !pair.Value.Params.ShopSL.isVideoReward) && !_currentLoot.LastBoster.Params.ShopSL.isVideoReward && _currentLoot.LastBoster.Key != Cards.Booster_Silver_Gold && _currentLoot.LastBoster.Key != Cards.BoosterBuff_Silver_Gold)
				{
					_byMoreController.Enable(_currentLoot);
					config.Add(GamePadButtons.X, "Buy More");
					_byMoreButton.Click -= BuyOneMoreBooster;
					_byMoreButton.Click += BuyOneMoreBooster;
				}
			}
			else
			{
				// A loot game starts with the shuffle button and no finish button.
				finishButton.isVisible = false;
				_buttonIcon.spriteName = "ico_mix";
				_buttonLabel.text = Localization.instance.Get("#SHUFFLE");
				config.Add(GamePadButtons.A, Localization.instance.Get("WIN"));
				_titleLabel.text = Localization.instance.Get("#TRY_YOUR_LUCK");
			}
			_buttonIcon.MakePixelPerfect();
			chest.spriteName = CardParams.GetLootKindSprite(_currentLoot.Kind);
			chest.MakePixelPerfect();
		}
		else
		{
			_buttonIcon.spriteName = "ico_continue";
			_buttonIcon.MakePixelPerfect();
			_buttonLabel.text = Localization.instance.Get("#BTN_CONTINUE");
			_buttonPadClick.Key = ControllerButtons.BUTA;
			config.Add(GamePadButtons.A, Localization.instance.Get("#BTN_CONTINUE"));
			_titleLabel.text = Localization.instance.Get("#VICTORY");
			finishButton.isVisible = false;
		}
		if (SessionReward != null)
		{
			tintSprite.transform.localPosition = new Vector3(tintSprite.transform.localPosition.x, tintSprite.transform.localPosition.y, -2f);
			winlabel.enabled = true;
			if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
			{
				// Stages are counted from zero, so the label shows the current stage plus one.
				winlabel.text = string.Format(Localization.instance.Get("#STAGE_NUMBER"), WavesManager.Instance.CurrentSurvivalStage + 1);
			}
			else
			{
				winlabel.text = Localization.instance.Get("#VICTORY");
			}
			levelResultPanel.FindChild("exp_Label").GetComponent<LabelGainingValue>().enabled = true;
			levelResultPanel.FindChild("silver_Label").GetComponent<LabelGainingValue>().enabled = true;
			if (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
			{
				levelResultPanel.FindChild("exp").GetComponent<UISprite>().spriteName = "lifeIco";
				levelResultPanel.FindChild("exp").GetComponent<UISprite>().MakePixelPerfect();
				silverLabel.text = SessionReward.BaseSilver.ToString();
				expaLabel.text = SessionReward.BaseExp.ToString();
				bonusRewardPanel.FindChild("silver_Label").GetComponent<UILabel>().text = SessionReward.BonusSilver.ToString();
				bonusRewardPanel.FindChild("exp_Label").GetComponent<UILabel>().text = SessionReward.BonusExp.ToString();
				// Outside survival, the result row shows the level modifier's gold and lives
				// values.
				levelResultPanel.FindChild("silver_Label").GetComponent<UILabel>().text = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue.ToString();
				levelResultPanel.FindChild("exp_Label").GetComponent<UILabel>().text = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue.ToString();
			}
			else
			{
				levelResultPanel.FindChild("exp").GetComponent<UISprite>().spriteName = "waveIco";
				levelResultPanel.FindChild("exp").GetComponent<UISprite>().MakePixelPerfect();
				// Survival with loot shows only bonus values; the last-stage view also shows base
				// values, a fixed gold value and stars over waves.
				if (_currentLoot != null)
				{
					bonusRewardPanel.FindChild("silver_Label").GetComponent<UILabel>().text = SessionReward.BonusSilver.ToString();
					bonusRewardPanel.FindChild("exp_Label").GetComponent<UILabel>().text = SessionReward.BonusExp.ToString();
				}
				else
				{
					silverLabel.text = SessionReward.BaseSilver.ToString();
					expaLabel.text = SessionReward.BaseExp.ToString();
					bonusRewardPanel.FindChild("silver_Label").GetComponent<UILabel>().text = SessionReward.BonusSilver.ToString();
					bonusRewardPanel.FindChild("exp_Label").GetComponent<UILabel>().text = SessionReward.BonusExp.ToString();
					levelResultPanel.FindChild("silver_Label").GetComponent<LabelGainingValue>().enabled = false;
					levelResultPanel.FindChild("exp_Label").GetComponent<LabelGainingValue>().enabled = false;
					levelResultPanel.FindChild("silver_Label").GetComponent<UILabel>().text = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue.ToString();
					// Shows stars over the wave count of the last survival stage, for example
					// "7/20".
					levelResultPanel.FindChild("exp_Label").GetComponent<UILabel>().text = SessionReward.Stars + "/" + LevelManager.Instance.CurrentLevel.LevelSL.stages[WavesManager.Instance.SurvivalStagesCount - 1].wavesCount;
				}
			}
			UILabel playerSilverLabel = playerSilverRewardPanel.FindChild("silver_Label").GetComponent<UILabel>();
			UISlicedSprite playerSilverBg = playerSilverRewardPanel.FindChild("bg").GetComponent<UISlicedSprite>();
			playerSilverRewardPanel.FindChild("silver_Label").GetComponent<LabelGainingValue>().firstInit = true;
			playerSilverLabel.text = ProfileManager.Instance.Profile.Silver.ToString();
			// The silver background grows with the label: 240 plus the label's scaled width.
			playerSilverBg.transform.localScale = new Vector3(240f + playerSilverLabel.transform.localScale.x * playerSilverLabel.relativeSize.x, playerSilverBg.transform.localScale.y, playerSilverBg.transform.localScale.z);
		}
		else
		{
			_descrLabel.text = Localization.instance.Get(_currentLoot.Description);
		}
		// Publishes the button labels collected in config during this method.
		MessageBoxManager.Instance.ShowPadHelper("LootMiniGameManager", config, MessageBoxManager.PadHelpPriorities.Update, true);
	}

	private void HandlePanEventActivated(object sender, EventArgs e)
	{
		SetReady();
	}

	/// <summary>
	/// Starts an activation: subscribes to profile changes, empties the slot lists and the pick
	/// count, unlocks the UI camera and builds the grid.
	/// </summary>
	private void SetReady()
	{
		ProfileManager.Instance.Profile.PropertiesChanged += Profile_PropertiesChanged;
		ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged += CurrentCollection_PropertiesChanged;
		_openedCardsCount = 0;
		_gridList.Clear();
		_patchList.Clear();
		_placeholderList.Clear();
		allowToOpen.Clear();
		GUIUtils.LockUICamera(false);
		ShowAndStartGame();
		if (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
		{
			AudioManager.Instance.PlayGUISound("Booster");
		}
	}

	private void HandlePanEventDeactivating(object sender, EventArgs e)
	{
		if (!GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
		{
			AudioManager.Instance.PlayGUISound("Booster");
		}
		MessageBoxManager.Instance.HidePadHelper("LootMiniGameManager");
	}

	private void HandlePanEventDeactivated(object sender, EventArgs e)
	{
		Deactivate();
	}

	/// <summary>
	/// Ends an activation. It unsubscribes the profile and info-card events, hides the patches,
	/// drops the loot cards, and replaces the whole card folder with a fresh instance placed as in
	/// Awake.
	/// </summary>
	private void Deactivate()
	{
		ProfileManager.Instance.Profile.PropertiesChanged -= Profile_PropertiesChanged;
		ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged -= CurrentCollection_PropertiesChanged;
		ShowPatch(false);
		_lootCards = null;
		_lootSequence = null;
		MediumCardController[] componentsInChildren = cardsFolder.GetComponentsInChildren<MediumCardController>();
		foreach (MediumCardController mediumCardController in componentsInChildren)
		{
			UnityEngine.Object.Destroy(mediumCardController.gameObject);
		}
		// Destroys the grid's parent object, which also removes patches parented to the grid in
		// the survival layout.
		UnityEngine.Object.Destroy(cardsFolder.transform.parent.gameObject);
		cardsFolderPanel = UnityEngine.Object.Instantiate(CardsFolderPrefab).GetComponentInChildren<UIPanel>();
		cardsFolder = cardsFolderPanel.gameObject.GetComponentInChildren<UIGrid>();
		cardsFolderPanel.transform.parent = base.gameObject.transform;
		cardsFolderPanel.transform.localScale = new Vector3(1f, 1f, 1f);
		cardsFolderPanel.transform.localPosition = new Vector3(0f, -260f, -2f);
		_cardsAnimation = cardsFolder.gameObject.GetComponent<UITweenContainer>();
		infoCardController.EventCollect -= CollectCard;
		infoCardController.EventTraidResult -= TraidResult;
		// Resubscribing after removal keeps exactly one start-activating handler.
		pan.EventStartActivating -= HandlePanEventStartActivating;
		pan.EventStartActivating += HandlePanEventStartActivating;
	}

	/// <summary>
	/// Builds one card, patch and placeholder per loot card, or per survival stage when there is no
	/// loot. Booster loot is opened at once here, and the shared slot lists are filled in matching
	/// order.
	/// </summary>
	public void ShowAndStartGame()
	{
		// The pad navigation component is added to the grid only once; later calls reuse it.
		if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
			panelController = cardsFolder.gameObject.GetComponent<PadPanelController>();
			if (panelController == null)
			{
				panelController = cardsFolder.gameObject.AddComponent<PadPanelController>();
				panelController.SetDefaultNavigationInputs();
				panelController.actionForSelect = AnimationOrTween.Trigger.OnHover;
				panelController.KeyForInput = ControllerButtons.BUTA;
			}
			if (panelController != null)
			{
				panelController.ItemSelectedEvent += panelController_ItemSelectedEvent;
			}
		}
		_openedForVideoCount = 0;
		// Clears any cards still under the grid before building new ones.
		MediumCardController[] componentsInChildren = cardsFolder.GetComponentsInChildren<MediumCardController>();
		foreach (MediumCardController mediumCardController in componentsInChildren)
		{
			UnityEngine.Object.Destroy(mediumCardController.gameObject);
		}
		if (_lootCards != null)
		{
			for (int i = 0; i < _lootCards.Count; i++)
			{
				MediumCardController cardController = UnityEngine.Object.Instantiate(SmallInfoCardItemPrefab).GetComponentInChildren<MediumCardController>();
				cardController.transform.parent = cardsFolder.transform;
				cardController.transform.localScale = new Vector3(1f, 1f, 1f);
				cardController.transform.localPosition = new Vector3(0f, 0f, 0f);
				cardController.checkOnClick = false;
				cardController.buyButton.gameObject.SetActive(false);
				cardController.Card = _lootCards[i];
				if (_currentLoot.Type == LootTypes.Booster)
				{
					cardController.infoButton.isVisible = true;
				}
				cardController.InfoClick += HandleControllerInfoClick;
				_gridList.Add(cardController);
			}
			cardsFolder.Reposition();
			cardsFolder.repositionNow = true;
			// Centres the grid: x = floor(-cellWidth * count / 2 + cellWidth / 2). With 3 cards of
			// width 200 that is -200, so cells at 0, 200 and 400 land at -200, 0 and 200.
			cardsFolder.gameObject.transform.localPosition = new Vector3((int)Math.Floor((0f - cardsFolder.cellWidth) * _gridList.Count / 2f + cardsFolder.cellWidth / 2f), cardsFolder.transform.localPosition.y, cardsFolder.transform.localPosition.z);
			for (int j = 0; j < _gridList.Count; j++)
			{
				_cardsAnimation.vector3Tweens[j].target = _gridList[j].gameObject;
				// Each shuffle tween runs from the card's cell to (count - 1) * cellWidth / 2, the
				// middle cell; with 3 cards of width 200 that is 200.
				_cardsAnimation.vector3Tweens[j].to = new Vector3((_gridList.Count - 1) * cardsFolder.cellWidth / 2f, 0f, 0f);
				_cardsAnimation.vector3Tweens[j].from = _gridList[j].gameObject.transform.localPosition;
				SecretCardPatchPrefabController patch = UnityEngine.Object.Instantiate(SecretCardPatchPrefab).GetComponent<SecretCardPatchPrefabController>();
				// Loot-game patches stay disabled until the shuffle finishes; other loot types
				// enable them now.
				patch.Enabled = _currentLoot.Type != LootTypes.LootGame;
				patch.IsBlocked = false;
				patch.transform.parent = _gridList[j].gameObject.transform;
				patch.transform.localScale = new Vector3(1f, 1f, 1f);
				// Negative z puts the patch in front of its card.
				patch.transform.localPosition = new Vector3(0f, 0f, -20f);
				// count is the slot index used to index allowToOpen, _lootCards, _gridList and
				// _placeholderList.
				patch.count = j;
				patch.AllowRollOverSprite = true;
				patch.Click += SecretPatchClicked;
				_patchList.Add(patch);
				Transform placeholder = UnityEngine.Object.Instantiate(PlaceHolderPrefab).GetComponent<Transform>();
				placeholder.transform.parent = cardsFolder.gameObject.transform.parent.transform;
				placeholder.transform.localScale = new Vector3(1f, 1f, 1f);
				// The placeholder sits at the card's slot in the folder's parent, one unit behind,
				// and stays hidden until a slot opens.
				placeholder.transform.localPosition = cardsFolder.transform.localPosition + _gridList[j].gameObject.transform.localPosition + new Vector3(0f, 0f, 1f);
				placeholder.GetComponentInChildren<UISlicedSprite>().enabled = false;
				_placeholderList.Add(placeholder);
				// Every slot starts closed.
				allowToOpen.Add(0);
			}
			UpdatePanelsItems();
			if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0 && _currentLoot.Type != LootTypes.LootGame && panelController != null)
			{
				panelController.panel_EventActivated(null, null);
			}
			// Booster loot skips the shuffle: the price becomes 0, the card covers are hidden, and
			// the state becomes Opened.
			if (_currentLoot.Type == LootTypes.Booster)
			{
				ChancePrice = 0;
				for (int k = 0; k < _gridList.Count; k++)
				{
					_patchList[k].card.enabled = false;
					_gridList[k].infoButton.isVisible = true;
				}
				_currentState = LootStates.Opened;
				_buttonIcon.spriteName = "ico_continue";
				_buttonIcon.MakePixelPerfect();
				_buttonLabel.text = Localization.instance.Get("#TAKE_ALL");
				finishButton.isVisible = _showFinish;
				EnableFinishButton(true);
				// allMayOverflow stays true only if every card has the UpgradeBooster status bit set. Such
				// a loot can be taken even when the collection is over the card limit.
				bool allMayOverflow = true;
				// Stops at the first card without the UpgradeBooster status bit.
				for (int l = 0; l < _lootCards.Count; l++)
				{
					if (!FlagsHelper.CheckBit(_lootCards[l].Status, CardStatusFlags.UpgradeBooster))
					{
						allMayOverflow = false;
						break;
					}
				}
				// Over the card limit, taking all is disabled unless every card is an upgrade
				// booster.
				if (ProfileManager.Instance.Profile.CurrentCollection.Count > ProfileManager.Instance.Profile.CardLimit && !allMayOverflow)
				{
					_button.IsEnabled = false;
					animationGlow.SetActive(false);
					_descrLabel.text = Localization.instance.Get("#CARD_LIMIT_EXCEED");
				}
				else
				{
					_button.IsEnabled = true;
				}
			}
			// Only moves the saved loot state forward: loot already past the mix keeps its stored
			// state, and AnimationStops restores it.
			if (_currentLoot.State < LootStates.AfterMix)
			{
				_currentLoot.State = _currentState;
			}
			ChangePrice();
		}
		else
		{
			// Survival-stage view: one hidden card per stage, used only for cell positions.
			for (int n = 0; n < WavesManager.Instance.SurvivalStagesCount; n++)
			{
				MediumCardController stageCard = UnityEngine.Object.Instantiate(SmallInfoCardItemPrefab).GetComponentInChildren<MediumCardController>();
				stageCard.transform.parent = cardsFolder.transform;
				stageCard.transform.localScale = new Vector3(1f, 1f, 1f);
				stageCard.transform.localPosition = new Vector3(0f, 0f, 0f);
				stageCard.checkOnClick = false;
				stageCard.buyButton.gameObject.SetActive(false);
				stageCard.infoButton.isVisible = false;
				_gridList.Add(stageCard);
			}
			cardsFolder.Reposition();
			cardsFolder.repositionNow = true;
			cardsFolder.gameObject.transform.localPosition = new Vector3((int)Math.Floor((0f - cardsFolder.cellWidth) * _gridList.Count / 2f + cardsFolder.cellWidth / 2f), cardsFolder.transform.localPosition.y, cardsFolder.transform.localPosition.z);
			foreach (MediumCardController stageCard in _gridList)
			{
				stageCard.gameObject.SetActive(false);
			}
			for (int s = 0; s < _gridList.Count; s++)
			{
				_cardsAnimation.vector3Tweens[s].target = _gridList[s].gameObject;
				_cardsAnimation.vector3Tweens[s].to = new Vector3((_gridList.Count - 1) * cardsFolder.cellWidth / 2f, 0f, 0f);
				_cardsAnimation.vector3Tweens[s].from = _gridList[s].gameObject.transform.localPosition;
				SecretCardPatchPrefabController stagePatch = UnityEngine.Object.Instantiate(SecretCardPatchPrefab).GetComponent<SecretCardPatchPrefabController>();
				stagePatch.Enabled = true;
				stagePatch.IsBlocked = false;
				stagePatch.transform.parent = _gridList[s].gameObject.transform.parent;
				stagePatch.transform.localScale = new Vector3(1f, 1f, 1f);
				stagePatch.transform.localPosition = new Vector3(0f, 0f, -10f);
				stagePatch.count = s;
				stagePatch.AllowRollOverSprite = false;
				// The chest sprite comes from the kind of the stage's reward random group.
				string chestSprite = CardParams.GetLootKindSmallSprite(ResourceManager.Instance.RandomGroups.GetKind(LevelManager.Instance.CurrentLevel.LevelSL.stages[s].reward.rewardDrop.rg));
				// ShowChest gets false once the killed waves reach the stage's wave count, and
				// true otherwise.
				if (WavesManager.Instance.CurrentKilledWaves >= LevelManager.Instance.CurrentLevel.LevelSL.stages[s].wavesCount)
				{
					stagePatch.ShowChest(false, chestSprite);
				}
				else
				{
					stagePatch.ShowChest(true, chestSprite);
				}
				_patchList.Add(stagePatch);
				Transform stagePlaceholder = UnityEngine.Object.Instantiate(PlaceHolderPrefab).GetComponent<Transform>();
				stagePlaceholder.transform.parent = cardsFolder.gameObject.transform.parent.transform;
				stagePlaceholder.transform.localScale = new Vector3(1f, 1f, 1f);
				stagePlaceholder.transform.localPosition = cardsFolder.transform.localPosition + _gridList[s].gameObject.transform.localPosition + new Vector3(0f, 0f, 1f);
				// Stage placeholders are visible from the start.
				stagePlaceholder.GetComponentInChildren<UISlicedSprite>().enabled = true;
				_placeholderList.Add(stagePlaceholder);
				allowToOpen.Add(0);
			}
		}
	}

	/// <summary>
	/// Continue action handed to the reward panel: inside a level it stops, exits and returns to
	/// the menu; outside it steps the panel back.
	/// </summary>
	private void ButtonClickedAction()
	{
		if (GameManager.Exists)
		{
			GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
			GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);
			LevelManager.Instance.BackToMenu();
		}
		else
		{
			pan.Back();
		}
	}

	/// <summary>
	/// Inside a level it makes the back step return to the "LootMiniGame" panel before going back.
	/// </summary>
	private void ButtonClickedActionShowRewardAtATime()
	{
		if (GameManager.Exists)
		{
			pan.backPanelName = "LootMiniGame";
		}
		pan.Back();
	}

	/// <summary>
	/// Finish callback of a flying card effect: the tween's eventReceiver is the effect itself, so
	/// this destroys it and unlocks the UI camera.
	/// </summary>
	private void OnUpdateTween(UITweener tweener)
	{
		UnityEngine.Object.Destroy(tweener.eventReceiver);
		GUIUtils.LockUICamera(false);
	}

	/// <summary>
	/// Same closing flow as ButtonClicked, used when the info card is collected or traded outside a
	/// level. It never starts a take-all, and it completes the loot for both loot types.
	/// </summary>
	private void ButtonClickedWithTaleAllCheck()
	{
		if (_currentLoot.Type == LootTypes.LootGame && _currentState == LootStates.BeforeMix && !_cardsAnimation.Playing)
		{
			GUIUtils.LockUICamera(true);
			_button.IsEnabled = false;
			EnableFinishButton(false);
			animationGlow.SetActive(false);
			_cardsAnimation.AllTweensFinished -= AnimationStops;
			_cardsAnimation.AllTweensFinished += AnimationStops;
			_cardsAnimation.Refresh();
			_cardsAnimation.Play(dir, null);
			PlayMixFX();
			dir = !dir;
		}
		// && binds before ||, so this reads (past the mix in a loot game) or (Bought3 or later in
		// a booster).
		if (_currentState >= LootStates.AfterMix && _currentLoot.Type == LootTypes.LootGame || (_currentState >= LootStates.Bought3 && _currentLoot.Type == LootTypes.Booster))
		{
			if (!LootIsNull())
			{
				ProfileManager.Instance.LootComplete(_daily);
				ClearLoot();
			}
			if (SessionReward != null)
			{
				if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
				{
					if (WavesManager.Instance.CurrentSurvivalStage < WavesManager.Instance.SurvivalStagesCount - 1)
					{
						GameManager.Instance.SetState(GameStates.NewStage);
					}
					else
					{
						GameManager.Instance.SetState(GameStates.GameOver, EventArgs.Empty);
						GUIUtils.LockUICamera(true);
						GameManager.Instance.SetState(GameStates.Win, new GameStateEventArgs(GameStates.Win, GameManager.Instance.gameOverDelay));
						GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
					}
				}
				else if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(true))
				{
					rewardPanel.SetContinueAction(ButtonClickedAction);
					pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
				}
				else
				{
					GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
					GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);
					LevelManager.Instance.BackToMenu();
				}
			}
			else if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(GameManager.Exists))
			{
				rewardPanel.SetContinueAction(ButtonClickedAction);
				pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
			}
			else
			{
				pan.Back();
			}
		}
	}

	/// <summary>
	/// Main button handler. Booster loot tries to take all cards, a loot game before the mix starts
	/// the shuffle, and a finished loot closes the screen. With no loot in survival, it exits the
	/// level.
	/// </summary>
	private void ButtonClicked(object sender, EventArgs e)
	{
		if (_currentLoot != null)
		{
			// A successful take-all start returns here; LootTakeAll_Done continues the flow.
			if (_currentLoot.Type == LootTypes.Booster && TryTakeAllCards())
			{
				return;
			}
			// Starting the shuffle leaves _currentState at BeforeMix, so the closing branches
			// below are skipped on this click.
			if (_currentLoot.Type == LootTypes.LootGame && _currentState == LootStates.BeforeMix && !_cardsAnimation.Playing)
			{
				GUIUtils.LockUICamera(true);
				_button.IsEnabled = false;
				EnableFinishButton(false);
				animationGlow.SetActive(false);
				_cardsAnimation.AllTweensFinished -= AnimationStops;
				_cardsAnimation.AllTweensFinished += AnimationStops;
				_cardsAnimation.Refresh();
				_cardsAnimation.Play(dir, null);
				PlayMixFX();
				dir = !dir;
			}
			if (_currentState >= LootStates.AfterMix && _currentLoot.Type == LootTypes.LootGame && !LootIsNull())
			{
				ProfileManager.Instance.LootComplete(_daily);
				ClearLoot();
			}
			// Booster loot is cleared here without LootComplete.
			if (_currentState >= LootStates.Bought3 && _currentLoot.Type == LootTypes.Booster && !LootIsNull())
			{
				ClearLoot();
			}
			if (_currentState >= LootStates.AfterMix && _currentLoot.Type == LootTypes.LootGame || (_currentState >= LootStates.Bought3 && _currentLoot.Type == LootTypes.Booster))
			{
				if (SessionReward != null)
				{
					if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
					{
						if (WavesManager.Instance.CurrentSurvivalStage < WavesManager.Instance.SurvivalStagesCount - 1)
						{
							GameManager.Instance.SetState(GameStates.NewStage);
						}
						else
						{
							GameManager.Instance.SetState(GameStates.GameOver, EventArgs.Empty);
							GUIUtils.LockUICamera(true);
							GameManager.Instance.SetState(GameStates.Win, new GameStateEventArgs(GameStates.Win, GameManager.Instance.gameOverDelay));
							GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
						}
					}
					else if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(true))
					{
						rewardPanel.SetContinueAction(ButtonClickedAction);
						pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
					}
					else
					{
						GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
						GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);
						LevelManager.Instance.BackToMenu();
					}
				}
				else if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(GameManager.Exists))
				{
					rewardPanel.SetContinueAction(ButtonClickedAction);
					pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
				}
				else
				{
					pan.Back();
				}
			}
		}
		else if (GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode))
		{
			GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
			GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);
			// The first survival win starts the comics; later wins go back to the menu.
			if (LevelManager.Instance.CurrentLevel.Wins == 1)
			{
				LevelManager.Instance.StartComics(string.Empty);
			}
			else
			{
				LevelManager.Instance.BackToMenu(1f);
			}
		}
	}

	/// <summary>
	/// Flies an effect from each taken card to the HUD target of its category, destroys the cards,
	/// then opens the reward panel or leaves. A failed transaction leaves everything as it was.
	/// </summary>
	private void LootTakeAll_Done(ITransaction sender)
	{
		if (sender.Error != null)
		{
			return;
		}
		// Fallback target built from limitCardTarget's position and half the screen size, at z
		// -300.
		Vector3 fallbackTarget = new Vector3(UnityEngine.Screen.height * limitCardTarget.position.x / 2f, UnityEngine.Screen.width * limitCardTarget.position.y / 2f, -300f);
		foreach (MediumCardController item in _gridList)
		{
			if (item == null)
			{
				continue;
			}
			Transform flyFx = UnityEngine.Object.Instantiate(FxUsingCard).GetComponent<Transform>();
			flyFx.transform.parent = base.transform.parent;
			// Effect start: the card's world position scaled by 500, 20 units lower, at z -200.
			flyFx.transform.position = new Vector3(item.transform.position.x * 500f, item.transform.position.y * 500f - 20f, -200f);
			Vector3 flyTarget;
			// Gold and silver cards go to their targets when set, exp cards to the exp target's
			// world position, and everything else to the fallback.
			switch (item.Card.Params.Category)
			{
			case CardCategories.Gold:
				flyTarget = ((goldCardTarget == null) ? fallbackTarget : new Vector3(UnityEngine.Screen.height * goldCardTarget.position.x / 2f, UnityEngine.Screen.width * goldCardTarget.position.y / 2f, -300f));
				break;
			case CardCategories.Silver:
				flyTarget = ((silverCardTarget == null) ? fallbackTarget : new Vector3(UnityEngine.Screen.height * silverCardTarget.position.x / 2f, UnityEngine.Screen.width * silverCardTarget.position.y / 2f, -300f));
				break;
			case CardCategories.Exp:
				flyTarget = ((expaCardTarget == null) ? fallbackTarget : expaCardTarget.transform.position);
				break;
			default:
				flyTarget = fallbackTarget;
				break;
			}
			UnityEngine.Object.Destroy(item.gameObject);
			// The camera stays locked until an effect's OnUpdateTween unlocks it.
			GUIUtils.LockUICamera(true);
			flyFx.GetComponent<TweenPosition>().eventReceiver = flyFx.gameObject;
			flyFx.GetComponent<TweenPosition>().from = flyFx.transform.position;
			flyFx.GetComponent<TweenPosition>().to = flyTarget;
			flyFx.GetComponent<TweenPosition>().onFinished = OnUpdateTween;
		}
		if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(GameManager.Exists))
		{
			rewardPanel.SetContinueAction(ButtonClickedAction);
			pan.Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
		}
		else if (_showOneMoreTime)
		{
			_showOneMoreTime = false;
		}
		else
		{
			pan.Back();
		}
	}

	private void EnableFinishButton(bool enable)
	{
		finishButton.isEnabled = enable;
	}

	/// <summary>
	/// Called each time all shuffle tweens finish. The first pass (BeforeMix) shuffles the start
	/// positions, replays the tweens and sets AfterMix. The second pass (AfterMix) restores the
	/// saved loot state, arms the buttons and unlocks the camera.
	/// </summary>
	private void AnimationStops(object sender, EventArgs e)
	{
		// Unsubscribes first; the BeforeMix pass subscribes again for the second pass.
		_cardsAnimation.AllTweensFinished -= AnimationStops;
		if (_currentState == LootStates.AfterMix)
		{
			_buttonIcon.spriteName = "ico_continue";
			_buttonIcon.MakePixelPerfect();
			_buttonLabel.text = Localization.instance.Get("#BTN_CONTINUE");
			finishButton.isVisible = _showFinish;
			EnableFinishButton(_button.IsEnabled);
			tweenAlphaButton.enabled = false;
			// Loot resumed past the mix shows every patch, but blocked.
			if (_currentLoot.State >= LootStates.AfterMix)
			{
				for (int i = 0; i < _gridList.Count; i++)
				{
					_patchList[i].Enabled = true;
					_patchList[i].IsBlocked = true;
				}
			}
			// Loot resumed at Bought2 doubles the loaded price once, for example 100 becomes 200.
			if (_currentLoot.State == LootStates.Bought2)
			{
				ChancePrice *= 2;
				ChangePrice();
				tweenAlphaButton.enabled = true;
			}
			// Resumed loot at OpenedCheckAlert or later allows no more picks, so patch clicks are
			// detached.
			if (_currentLoot.State >= LootStates.OpenedCheckAlert)
			{
				ShowPrice(false);
				foreach (SecretCardPatchPrefabController item in _patchList)
				{
					if (item != null)
					{
						item.Click -= SecretPatchClicked;
						item.AllowRollOverSprite = false;
					}
				}
			}
			_currentState = _currentLoot.State;
			GUIUtils.LockUICamera(false);
		}
		else if (_currentState == LootStates.BeforeMix)
		{
			for (int j = 0; j < _gridList.Count; j++)
			{
				if (_currentLoot.Type == LootTypes.LootGame)
				{
					_gridList[j].infoButton.isVisible = false;
				}
				_patchList[j].Enabled = true;
			}
			// from[l] = start[order[l]] sends card l back to slot order[l]; with order [2, 0, 1],
			// card 0 lands in slot 2. Patches keep their index, so each patch stays with its card.
			int[] order = ShuffleCards();
			ArrayList startPositions = new ArrayList();
			for (int k = 0; k < order.Length; k++)
			{
				startPositions.Add(_cardsAnimation.vector3Tweens[k].from);
			}
			for (int l = 0; l < order.Length; l++)
			{
				_cardsAnimation.vector3Tweens[l].from = (Vector3)startPositions[order[l]];
			}
			_cardsAnimation.Refresh();
			_cardsAnimation.AllTweensFinished += AnimationStops;
			_cardsAnimation.Play(dir, null);
			// Loot that has not passed the mix opens every slot for a free pick and records the
			// mix. Later states keep all slots closed.
			if (_currentLoot.State <= LootStates.AfterMix)
			{
				for (int m = 0; m < allowToOpen.Count; m++)
				{
					allowToOpen[m] = 1;
				}
				_currentLoot.State = LootStates.AfterMix;
			}
			else
			{
				for (int n = 0; n < allowToOpen.Count; n++)
				{
					allowToOpen[n] = 0;
				}
			}
			_currentState = LootStates.AfterMix;
		}
		if (_currentLoot.State >= LootStates.AfterMix)
		{
			_button.IsEnabled = true;
			EnableFinishButton(_button.IsEnabled);
			animationGlow.SetActive(true);
		}
		UpdatePanelsItems();
	}

	/// <summary>
	/// Opens a free slot or turns a click on a closed slot into a purchase. The patch's count
	/// indexes all the slot lists.
	/// </summary>
	private void SecretPatchClicked(object sender, EventArgs e)
	{
		if (allowToOpen[((SecretCardPatchPrefabController)sender).count] == 1)
		{
			// The next card of the sequence wins; the slot's own card is used only when no
			// sequence card matches. The count rises after the lookup, so the first pick reads
			// sequence index 0.
			Card cardFromSequence = GetCardFromSequence();
			_openedCardsCount++;
			if (cardFromSequence == null)
			{
				cardFromSequence = _lootCards[((SecretCardPatchPrefabController)sender).count];
			}
			if (cardFromSequence != null)
			{
				// Each opened card moves the loot state one step forward in enum order.
				_currentLoot.State++;
				Transform patchTransform = (sender as SecretCardPatchPrefabController).transform;
				_openedTargetLocalScale = patchTransform.localScale;
				_openedTargetPos = patchTransform.position;
				// The card is taken through a profile transaction; LootTakeCard_Done shows it from
				// the saved slot position.
				ProfileManager.Instance.LootTakeCard(cardFromSequence.Id, _currentLoot.Type, _daily).Done += LootTakeCard_Done;
			}
			((SecretCardPatchPrefabController)sender).Enabled = false;
			((SecretCardPatchPrefabController)sender).card.transform.localScale = new Vector3(0f, 0f, 0f);
			((SecretCardPatchPrefabController)sender).PlayFX();
			// After any pick, the remaining enabled patches are blocked.
			for (int i = 0; i < _patchList.Count; i++)
			{
				if (_patchList[i] != null && _patchList[i].Enabled)
				{
					_patchList[i].IsBlocked = true;
				}
			}
			// Every slot closes and shows its placeholder; the opened slot is then marked -1 so it
			// can't be paid for again.
			for (int j = 0; j < allowToOpen.Count; j++)
			{
				allowToOpen[j] = 0;
				_placeholderList[j].GetComponentInChildren<UISlicedSprite>().enabled = true;
			}
			allowToOpen[((SecretCardPatchPrefabController)sender).count] = -1;
			UnityEngine.Object.Destroy(_gridList[((SecretCardPatchPrefabController)sender).count].gameObject);
			tweenAlphaButton.enabled = true;
			// In a loot game, a pick made at Opened advances the state one extra step and re-arms
			// the main button.
			if (_currentLoot.Type == LootTypes.LootGame && _currentLoot.State == LootStates.Opened)
			{
				_currentLoot.State++;
				if (_currentLoot.State >= LootStates.AfterMix)
				{
					_button.IsEnabled = true;
					EnableFinishButton(_button.IsEnabled);
					animationGlow.SetActive(true);
				}
			}
			_currentState = _currentLoot.State;
		}
		else
		{
			// A closed slot becomes pending (2). Loot games ask for silver or a video; other loot
			// goes straight to the purchase result, which for boosters costs the 0 price.
			allowToOpen[((SecretCardPatchPrefabController)sender).count] = 2;
			if (_currentLoot.Type == LootTypes.LootGame)
			{
				BuyMorePlease(sender, e);
			}
			else
			{
				ChanceBuy_ReturnResult(sender, new ResultEventArgs("ButtonRight"));
			}
		}
		// While picks remain before OpenedCheckAlert, all patches stay blocked.
		if (_currentState < LootStates.OpenedCheckAlert && _openedCardsCount < _lootCards.Count)
		{
			ShowPrice(true);
		}
		// At OpenedCheckAlert or later no more picks are allowed: patches are unblocked and their
		// clicks detached.
		if (_currentLoot.State >= LootStates.OpenedCheckAlert && _currentLoot.Type == LootTypes.LootGame)
		{
			ShowPrice(false);
			foreach (SecretCardPatchPrefabController item in _patchList)
			{
				if (item != null)
				{
					item.Click -= SecretPatchClicked;
					item.AllowRollOverSprite = false;
				}
			}
		}
	}

	/// <summary>
	/// The transaction returns the key of the taken card in the buffer collection; that card is
	/// shown in reward mode from the opened slot. A failed transaction shows nothing.
	/// </summary>
	private void LootTakeCard_Done(ITransaction sender)
	{
		if (sender.Error != null)
		{
			return;
		}
		Card card = ProfileManager.Instance.Profile.BufferCollection[(sender.GetResult() as ReturnActionResult).Return];
		infoCardController.Show(card, InfoCardController.InfoCardModes.InfoRewardMode, _openedTargetPos, _openedTargetLocalScale);
	}

	/// <summary>
	/// Only loot games use blocking; show sets IsBlocked on every patch still alive.
	/// </summary>
	private void ShowPrice(bool show)
	{
		if (_currentLoot.Type == LootTypes.LootGame)
		{
			foreach (SecretCardPatchPrefabController patch in _patchList)
			{
				if (patch != null)
				{
					patch.IsBlocked = show;
				}
			}
		}
	}

	private void ShowPatch(bool show)
	{
		foreach (SecretCardPatchPrefabController patch in _patchList)
		{
			if (patch != null)
			{
				patch.Enabled = show;
			}
		}
	}

	/// <summary>
	/// A video is offered instead of a price when the price exceeds the player's silver, no slot
	/// has been opened by video yet, and the video button may be shown. For example, price 200 and
	/// 150 silver with no video opening yet shows no price text and allows a video.
	/// </summary>
	private void ChangePrice()
	{
		bool offerVideo = ChancePrice > ProfileManager.Instance.Profile.Silver && _openedForVideoCount == 0 && MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability;
		foreach (SecretCardPatchPrefabController patch in _patchList)
		{
			if (patch == null)
			{
				continue;
			}
			if (!offerVideo)
			{
				patch.AllowedOpenForVideo = false;
				patch.price.text = ChancePrice.ToString();
			}
			else
			{
				patch.price.text = string.Empty;
				patch.AllowedOpenForVideo = true;
			}
		}
	}

	/// <summary>
	/// A patch that allows a video skips the dialogs. Otherwise a confirm dialog appears when the
	/// silver covers the price, and a not-enough-silver dialog when it does not.
	/// </summary>
	private void BuyMorePlease(object sender, EventArgs e)
	{
		SecretCardPatchPrefabController secretCardPatchPrefabController = (SecretCardPatchPrefabController)sender;
		if (secretCardPatchPrefabController.AllowedOpenForVideo)
		{
			ChanceBuy_ReturnResult(sender, new ResultEventArgs("VideoButton"));
		}
		else if (ChancePrice <= ProfileManager.Instance.Profile.Silver)
		{
			MessageBoxManager.Instance.Show(Localization.instance.Get("#LOOTGAME_TITLE"), string.Format(Localization.instance.Get("#CHANCE_CONFIRM"), ChancePrice), Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#YES"), ChanceBuy_ReturnResult, true);
		}
		else
		{
			MessageBoxManager.Instance.Show(Localization.instance.Get("#LOOTGAME_TITLE"), Localization.instance.Get("#NOT_ENOUGHT_SILVER_CHANCE"), null, Localization.instance.Get("#CANCEL"), null, ChanceNotEnoughMoney_ReturnResult, true);
		}
	}

	/// <summary>
	/// Result of a pick purchase. ButtonRight pays the silver, opens any free slot and the pending
	/// one, reports the bought slot and doubles the price (100, then 200, then 400). ButtonLeft
	/// closes free slots. VideoButton opens the same slots after a completed video without paying.
	/// </summary>
	private void ChanceBuy_ReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
			ProfileManager.Instance.Profile.Silver -= ChancePrice;
			// Stays 0 when no slot was pending.
			int boughtSlot = 0;
			for (int i = 0; i < _patchList.Count; i++)
			{
				// A pending slot is reset to 1 before the click so SecretPatchClicked takes the
				// open path.
				if (allowToOpen[i] == 1)
				{
					_patchList[i].IsBlocked = false;
					SecretPatchClicked(_patchList[i], null);
				}
				if (allowToOpen[i] == 2)
				{
					allowToOpen[i] = 1;
					_patchList[i].IsBlocked = false;
					SecretPatchClicked(_patchList[i], null);
					// boughtSlot keeps the index of the slot that was waiting on this purchase and is
					// reported in the statistics event.
					boughtSlot = i;
				}
			}
			if (_currentLoot.Type == LootTypes.LootGame && StatisticManager.Exists)
			{
				StatisticManager.Instance.SendCustomEvent("purchase", "Silver", "Farm", "Card_" + boughtSlot, ChancePrice.ToString(), ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
			}
			ChancePrice *= 2;
			ChangePrice();
		}
		else if (e.ClikedButton == "ButtonLeft")
		{
			for (int j = 0; j < _patchList.Count; j++)
			{
				if (allowToOpen[j] == 1)
				{
					allowToOpen[j] = 0;
				}
			}
		}
		else if (e.ClikedButton == "VideoButton" && !_videoRewardTaken)
		{
			if (!MonetizationManager.Instance.SupersonicManager.RewardedVideoAvailability)
			{
				MessageBoxManager.Instance.ShowConnectionError();
				MonetizationManager.Instance.SupersonicManager.TryReinit();
				return;
			}
			MonetizationManager.Instance.SupersonicManager.ShowRewardedVideo("ChestPlacement", false, null, delegate(bool result)
			{
				if (result)
				{
					for (int k = 0; k < _patchList.Count; k++)
					{
						if (allowToOpen[k] == 1)
						{
							_patchList[k].IsBlocked = false;
							SecretPatchClicked(_patchList[k], null);
						}
						if (allowToOpen[k] == 2)
						{
							allowToOpen[k] = 1;
							_patchList[k].IsBlocked = false;
							SecretPatchClicked(_patchList[k], null);
						}
					}
					// A video opening does not change the price, but the count turns the video
					// offer off in ChangePrice.
					_openedForVideoCount++;
					ChangePrice();
				}
			});
		}
	}

	/// <summary>
	/// Cancelling the not-enough-silver dialog closes any free slot.
	/// </summary>
	private void ChanceNotEnoughMoney_ReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonCenter")
		{
			for (int i = 0; i < _patchList.Count; i++)
			{
				if (allowToOpen[i] == 1)
				{
					allowToOpen[i] = 0;
				}
			}
		}
	}

	/// <summary>
	/// Starts the mix particles and sound only when they are not already playing.
	/// </summary>
	public void PlayMixFX()
	{
		if (fxCardMix != null && !fxCardMix.isPlaying)
		{
			fxCardMix.Play();
			AudioManager.Instance.PlayGUISound("MixCards");
		}
	}

	/// <summary>
	/// Returns a random permutation of the slot indices 0..n-1 by swapping each position j with a
	/// random one in [j, n); for example n = 3 may give [2, 0, 1]. Next's upper bound is exclusive,
	/// and an empty loot gives an empty array.
	/// </summary>
	private int[] ShuffleCards()
	{
		int[] order = new int[_lootCards.Count];
		for (int i = 0; i < _lootCards.Count; i++)
		{
			order[i] = i;
		}
		System.Random random = new System.Random();
		for (int j = 0; j < order.Length - 1; j++)
		{
			int swapWith = random.Next(j, order.Length);
			int held = order[j];
			order[j] = order[swapWith];
			order[swapWith] = held;
		}
		return order;
	}

	/// <summary>
	/// Shows the clicked card's info anchored at its controller.
	/// </summary>
	private void HandleControllerInfoClick(object sender, EventArgs e)
	{
		Card card = (sender as MediumCardController).Card;
		if (card != null)
		{
			infoCardController.Show(card, InfoCardController.InfoCardModes.InfoMode, (sender as MediumCardController).GetComponent<Transform>());
		}
	}

	/// <summary>
	/// Rebuilds gamepad navigation and helper labels; without a connected pad it does nothing. The
	/// order is patches left to right, then finish, buy-more and the main button as they are shown,
	/// with labels and keys chosen by the loot state.
	/// </summary>
	private void UpdatePanelsItems()
	{
		if (!PadControllerManager.Exists || PadControllerManager.Instance.PadCount() <= 0)
		{
			return;
		}
		list.Clear();
		SecretCardPatchPrefabController[] componentsInChildren = cardsFolder.GetComponentsInChildren<SecretCardPatchPrefabController>();
		foreach (SecretCardPatchPrefabController secretCardPatchPrefabController in componentsInChildren)
		{
			list.Add(secretCardPatchPrefabController.gameObject);
		}
		// Patches are sorted by their parent card's x, so navigation follows the on-screen order
		// after a shuffle.
		list = list.OrderBy((GameObject item) => item.transform.parent.localPosition.x).ToList();
		if (_currentLoot.Type == LootTypes.LootGame)
		{
			if (finishButton.IsVisible)
			{
				list.Add(finishButton.gameObject);
			}
			if (_button.isVisible)
			{
				list.Add(_button.gameObject);
			}
		}
		if (_currentLoot.Type == LootTypes.Booster)
		{
			if (_byMoreButton.gameObject.activeSelf)
			{
				list.Add(_buyMorePadClick.gameObject);
			}
			if (_button.isVisible)
			{
				list.Add(_button.gameObject);
			}
		}
		panelController.firstElement = PadPanelController.CreateNodeGrid(list, false, false);
		if (panelController.firstElement != null)
		{
			// Links the main button to the first grid element so the pad can move between them.
			_buttonPadClick.right = panelController.firstElement;
			panelController.firstElement.left = _buttonPadClick;
		}
		panelController.panel_EventActivated(null, null);
		if (_currentLoot.Type == LootTypes.LootGame)
		{
			config.Clear();
			if (_currentState == LootStates.BeforeMix)
			{
				config.Add(GamePadButtons.A, Localization.instance.Get("#SHUFFLE"));
				_buttonPadClick.Key = ControllerButtons.BUTA;
			}
			else if (_currentState == LootStates.AfterMix)
			{
				config.Add(GamePadButtons.DPAD_LEFT, string.Empty);
				config.Add(GamePadButtons.DPAD_RIGHT, "MOVE LEFT RIGHT");
				config.Add(GamePadButtons.A, "OK");
			}
			else if (_currentState == LootStates.Bought1 || _currentState == LootStates.Bought2)
			{
				config.Add(GamePadButtons.DPAD_LEFT, string.Empty);
				config.Add(GamePadButtons.DPAD_RIGHT, "MOVE LEFT RIGHT");
				config.Add(GamePadButtons.A, "Ok");
				if (finishButton.IsVisible)
				{
					config.Add(GamePadButtons.X, "FINISH");
				}
				if (_button.IsVisible)
				{
					config.Add(GamePadButtons.B, "CONTINUE");
				}
				_padFinish.Key = ControllerButtons.BUTX;
				_buttonPadClick.Key = ControllerButtons.BUTB;
			}
			else if (_currentState == LootStates.Bought3)
			{
				config.Add(GamePadButtons.DPAD_LEFT, string.Empty);
				config.Add(GamePadButtons.DPAD_RIGHT, "MOVE LEFT RIGHT");
				config.Add(GamePadButtons.A, "Ok");
				if (finishButton.IsVisible)
				{
					config.Add(GamePadButtons.X, "FINISH");
				}
				if (_button.IsVisible)
				{
					config.Add(GamePadButtons.B, "CONTINUE");
				}
				_padFinish.Key = ControllerButtons.BUTX;
				_buttonPadClick.Key = ControllerButtons.BUTB;
				_padFinish.left = _buttonPadClick;
				_padFinish.right = _buttonPadClick;
				_buttonPadClick.left = _padFinish;
				_buttonPadClick.right = _padFinish;
				panelController.firstElement = _buttonPadClick;
				panelController.KeyForInput = ControllerButtons.BUTA;
			}
		}
		else if (_currentLoot.Type == LootTypes.Booster)
		{
			_buttonPadClick.Key = ControllerButtons.BUTB;
			_buyMorePadClick.Key = ControllerButtons.BUTX;
		}
		MessageBoxManager.Instance.HidePadHelper("LootMiniGameManager");
		MessageBoxManager.Instance.ShowPadHelper("LootMiniGameManager", config, MessageBoxManager.PadHelpPriorities.Update, true);
	}

	/// <summary>
	/// After the info card collects a card: outside a level, loot whose card dictionary is empty,
	/// or holds exactly two cards in a loot game, closes the screen through
	/// ButtonClickedWithTaleAllCheck. The card-count state is refreshed in every case.
	/// </summary>
	private void CollectCard(object sender, EventArgs e)
	{
		if (_currentLoot.Cards.Count == 0 || (_currentLoot.Cards.Count == 2 && _currentLoot.Type == LootTypes.LootGame))
		{
			if (!GameManager.Exists)
			{
				ButtonClickedWithTaleAllCheck();
				UpdatePanelsItems();
			}
		}
		UpdateCardCount();
	}

	/// <summary>
	/// Same closing rule as CollectCard, for a trade result.
	/// </summary>
	private void TraidResult(object sender, ResultEventArgs e)
	{
		if (_currentLoot.Cards.Count == 0 || (_currentLoot.Cards.Count == 2 && _currentLoot.Type == LootTypes.LootGame))
		{
			if (!GameManager.Exists)
			{
				ButtonClickedWithTaleAllCheck();
			}
		}
		UpdateCardCount();
	}

	private void UpdateCardCount()
	{
		int count = ProfileManager.Instance.Profile.CurrentCollection.Count;
		int cardLimit = ProfileManager.Instance.Profile.CardLimit;
		string text = string.Format(Localization.instance.Get("#CARD_COUNT_LABEL"), count, cardLimit);
		if (count >= cardLimit)
		{
			text = text + " " + Localization.instance.Get("#U_CANT_ADD_CARD");
		}
		// Booster loot is re-enabled when the remaining cards fit: with a limit of 50, a
		// collection of 47 and 3 cards, 50 <= 50 enables the button.
		if (_currentLoot.Type == LootTypes.Booster && _currentLoot.Cards.Count + count <= cardLimit)
		{
			_descrLabel.text = string.Empty;
			_button.IsEnabled = true;
			EnableFinishButton(_button.IsEnabled);
			animationGlow.SetActive(true);
		}
		UpdatePanelsItems();
	}

	private void CurrentCollection_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
	{
	}

	/// <summary>
	/// Checks the profile slot chosen by _daily, not _currentLoot.
	/// </summary>
	private bool LootIsNull()
	{
		if (_daily)
		{
			return ProfileManager.Instance.Profile.Daily == null;
		}
		return ProfileManager.Instance.Profile.Loot == null;
	}

	/// <summary>
	/// Daily loot is always dropped; the main loot is kept while another booster is being bought.
	/// </summary>
	private void ClearLoot()
	{
		if (_daily)
		{
			ProfileManager.Instance.Profile.Daily = null;
		}
		else if (!_showOneMoreTime)
		{
			ProfileManager.Instance.Profile.Loot = null;
		}
	}

	/// <summary>
	/// Drops the profile subscriptions when the component goes away, as long as the profile manager
	/// still exists.
	/// </summary>
	private void OnDestroy()
	{
		if (ProfileManager.Instance != null)
		{
			ProfileManager.Instance.Profile.PropertiesChanged -= Profile_PropertiesChanged;
			ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged -= CurrentCollection_PropertiesChanged;
		}
	}

	/// <summary>
	/// Returns the loot card whose id is at _openedCardsCount in the sequence. It returns null when
	/// there is no sequence or no cards, when the index is past the end, or when no card has that
	/// id; for example, sequence ["a", "b"] after two picks gives null.
	/// </summary>
	private Card GetCardFromSequence()
	{
		if (_lootSequence == null)
		{
			return null;
		}
		if (_lootCards == null)
		{
			return null;
		}
		if (_openedCardsCount >= _lootSequence.Length)
		{
			return null;
		}
		string currentId = _lootSequence[_openedCardsCount];
		return _lootCards.FirstOrDefault((Card c) => c.Id == currentId);
	}

	/// <summary>
	/// Opens the trade dialog for the loot's last booster.
	/// </summary>
	private void BuyOneMoreBooster(object sender, EventArgs e)
	{
		MessageBoxManager.Instance.ShowTradeDialog(_currentLoot.LastBoster, DialogBuy_ReturnResult, null, DialogNotEnoughtMoney_ReturnResult, null, true);
	}

	/// <summary>
	/// On confirmation, the current cards are taken first and the flag keeps the loot and the panel
	/// in place; the buy's Done then rebuilds the screen.
	/// </summary>
	private void DialogBuy_ReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
			_showOneMoreTime = true;
			TryTakeAllCards();
			ProfileManager.Instance.BuyCard(_currentLoot.LastBoster).Done += BuyOneMoreBooster_Done;
		}
	}

	/// <summary>
	/// Not enough money: the current cards are still taken, then the shop's money view opens.
	/// </summary>
	private void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
			TryTakeAllCards();
			ShopPanelController.Instance.StartShowMoney();
		}
	}

	/// <summary>
	/// After a successful buy, reruns the panel lifecycle in order (Deactivate, Prepare, SetReady)
	/// so the new loot is shown.
	/// </summary>
	private void BuyOneMoreBooster_Done(ITransaction sender)
	{
		if (sender.Error == null)
		{
			Deactivate();
			Prepare();
			SetReady();
		}
	}

	/// <summary>
	/// Marks each loot card in the encyclopedia and starts the take-all transaction. It returns
	/// false for null or empty cards, so ButtonClicked falls through to its other branches.
	/// </summary>
	private bool TryTakeAllCards()
	{
		if (_lootCards != null && _lootCards.Count > 0)
		{
			foreach (Card lootCard in _lootCards)
			{
				ProfileManager.Instance.EncyclopediaOpenCard(lootCard);
			}
			ProfileManager.Instance.LootTakeAll(_daily).Done += LootTakeAll_Done;
			return true;
		}
		return false;
	}
}
