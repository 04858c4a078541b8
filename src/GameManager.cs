/*
 * Drives one battle through a game-state machine and a separate play state, and raises events that
 * the map manager and others listen to. Gold and Lives are fields of this entity's own modifier.
 * They are seeded from the level data, a start-money talent bonus and the map's modifier, and
 * every modifier applied or removed re-announces them and can lose the level when Lives reach
 * zero. Initializing and Reset load the level and chain on to Initialized and Ready; Start records
 * a new session and chains to Play before the waves start. FinishLevel passes through GameOver
 * and, after a delay, Win or Lose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.level;
using com.fenbenix.td.statistics;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.utils.pool;

public delegate void GameStateChangedHandler(GameStates state, EventArgs e);
public delegate void GamePlayStateChangedHandler(GamePlayStates state, EventArgs e);

/// <summary>
/// Runs one battle session: the game and play states, the session's Gold and Lives (its own
/// modifier), the affect pool and the session statistics.
/// </summary>
public class GameManager : GameEntity
{
	public float gameOverDelay = 2f;
	public bool isPromoCapture = false;

	public static bool NoFX { get; set; }

	private static GameManager _instance;
	public static bool Exists { get { return _instance != null; } }
	/// <summary>
	/// Found lazily by object name when no Awake has set it; stays null if no "GameManager" object
	/// is present.
	/// </summary>
	public static GameManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = GameObject.Find("GameManager");
				if (go != null)
					_instance = go.GetComponent<GameManager>();
			}
			return _instance;
		}
	}

	public event GameStateChangedHandler onStateChanged;
	public event GamePlayStateChangedHandler onPlayStateChanged;

	public GameStates currentGameState { get; private set; }
	public GamePlayStates currentPlayState { get; private set; }
	public GamePlayStates prevPlayState { get; private set; }
	public SessionState SessionState { get; set; }
	public ReusableObjectPool<Affect> AffectsPool { get; private set; }
	public ObjectPool<IAbility> AbilityPool { get; private set; }

	private Transform _affectsContainer;
	private GameStates _resumeState = GameStates.Play;
	private bool _over;

	public override void Awake()
	{
		_instance = this;
		base.Awake();
		_affectsContainer = new GameObject("_Affects").transform;
		// Affects are built on demand by CreateAffect; the creator's argument is ignored.
		AffectsPool = new ReusableObjectPool<Affect>(new DefaultCreator<Affect>(arg => CreateAffect()));
		AbilityPool = new ObjectPool<IAbility>();
		// Looked up only if not already assigned. The two handlers below make every applied or
		// removed modifier refresh the wallet totals.
		if (null == _modifierComponent)
			_modifierComponent = LookupComponentByType<ModifierComponent>();
		_modifierComponent.onModifierApplied += WalletChanged;
		_modifierComponent.onModifierUnapplied += WalletChanged;
	}

	private void OnDestroy()
	{
		// Cleared only while it still points at this object, so a newer manager's reference is
		// left alone.
		if (_instance == this)
			_instance = null;
	}

	/// <summary>
	/// Builds a pooled affect object under the shared _Affects container: an FX child, a disabled
	/// trigger sphere, a rigidbody and the components an affect uses.
	/// </summary>
	private Affect CreateAffect()
	{
		GameObject go = new GameObject("Affect");
		go.transform.parent = _affectsContainer;
		new GameObject("FX").transform.parent = go.transform;
		SphereCollider sphere = go.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		sphere.enabled = false;
		go.AddComponent<Rigidbody>();
		go.AddComponent<ProxyBehaivour>();
		go.AddComponent<ModifierComponent>();
		go.AddComponent<ParticleSystemComponent>();
		go.AddComponent<AbilityComponent>();
		Affect affect = go.AddComponent<Affect>();
		affect.affectsContainer = _affectsContainer;
		return affect;
	}

	#region Wallet
	/// <summary>
	/// A one-field additive real-value modifier. MapManager pays with a negative value, so
	/// CreateModifier(Gold, -120) applied to this entity takes 120 gold.
	/// </summary>
	public static Modifier CreateModifier(ModifierFieldTypes type, float value)
	{
		Modifier modifier = new Modifier();
		modifier.AddField(CreateField(type, value));
		return modifier;
	}

	private static ModifierField CreateField(ModifierFieldTypes type, float value)
	{
		ModifierField field = new ModifierField();
		field.modType = type;
		field.modValue = value;
		field.defaultValue = value;
		field.isApplyToDefault = false;
		field.valueType.type = ModifierValueTypes.isRealValue;
		field.applyType = ModifierApplyTypes.Additive;
		return field;
	}

	public float Gold { get { return WalletValue(ModifierFieldTypes.Gold); } }
	public float Lives { get { return WalletValue(ModifierFieldTypes.Lives); } }

	private float WalletValue(ModifierFieldTypes type)
	{
		ModifierField field = _modifierComponent.currentModifier.GetFieldByType(type);
		return null == field ? 0f : field.modValue;
	}

	/// <summary>
	/// Wide limits, so that saving the start values as defaults does not cap the totals there.
	/// </summary>
	private static ModifierField CreateWalletField(ModifierFieldTypes type, float value)
	{
		ModifierField field = CreateField(type, value);
		field.minValue = -1e9f;
		field.maxValue = 1e9f;
		return field;
	}

	private void InitWallet(LevelSL levelSL)
	{
		Modifier wallet = new Modifier();
		// Start gold is the level gold plus the talent bonus: 200 gold with a 10 percent talent
		// gives 200 + 20 = 220.
		wallet.AddField(CreateWalletField(ModifierFieldTypes.Gold, levelSL.gold + CountTalentGold(TalentsNameTypes.IncreaseLevelStartMoney, levelSL.gold)));
		wallet.AddField(CreateWalletField(ModifierFieldTypes.Lives, levelSL.health));
		_modifierComponent.ApplyModifier(wallet, true);
		// The map's own modifier, when present and not empty, is applied on top of the start
		// wallet.
		if (MapManager.Instance.map != null && MapManager.Instance.map.modifier != null && !MapManager.Instance.map.modifier.isEmpty)
			_modifierComponent.ApplyModifier(MapManager.Instance.map.modifier.GetModifier(), false, false);
		// Raised once by hand so that listeners see the starting totals.
		WalletChanged(null);
	}

	/// <summary>
	/// Listeners get the new totals; Lives reaching zero in play loses the level.
	/// </summary>
	private void WalletChanged(Modifier modifier)
	{
		Modifier current = _modifierComponent.currentModifier;
		if (current.HasModifierField(ModifierFieldTypes.Gold))
			OnModFieldChanged(new ModifierFieldChangeEventArgs(current.GetFieldByType(ModifierFieldTypes.Gold), this));
		if (current.HasModifierField(ModifierFieldTypes.Lives))
		{
			OnModFieldChanged(new ModifierFieldChangeEventArgs(current.GetFieldByType(ModifierFieldTypes.Lives), this));
			// Only in Play or Pause; zero Lives during setup or after the end does nothing. The
			// _over guard in FinishLevel stops repeated losses.
			if (Lives <= 0f && (currentGameState == GameStates.Play || currentGameState == GameStates.Pause))
				FinishLevel(GameStates.Lose);
		}
	}

	public int CountKillPrimeBonus(float killGold)
	{
		return CountTalentGold(TalentsNameTypes.IncreaseKillBiuldingsBonusMoney, killGold);
	}

	/// <summary>
	/// The gold a learned talent adds to an amount: its percent of it, or its real value.
	/// </summary>
	private static int CountTalentGold(TalentsNameTypes talentType, float gold)
	{
		if (null == ProfileManager.Instance || null == ProfileManager.Instance.Profile)
			return 0;
		ModifierField talent = BaseTalent.Instance.GetStaticModField(talentType);
		if (null == talent)
			return 0;
		if (talent.valueType.type == ModifierValueTypes.isPercent)
			return Mathf.FloorToInt(Mathf.Abs(gold) * talent.modValue * 0.01f);
		return (int)talent.modValue;
	}
	#endregion

	#region States
	/// <summary>
	/// Zero when no map manager can be found.
	/// </summary>
	private float SellPool { get { return MapManager.Instance == null ? 0f : MapManager.Instance.SellPool; } }

	/// <summary>
	/// The deck cards of one category, with empty slots skipped and cards sharing a Key reduced to
	/// the first.
	/// </summary>
	private static Card[] DeckCards(CardCategories category)
	{
		return ProfileManager.Instance.Profile.GetDeckSlots(category).Where(s => s.Card != null).Select(s => s.Card)
			.GroupBy(c => c.Key).Select(g => g.First()).ToArray();
	}

	public void SetState(GameStates state)
	{
		SetState(state, EventArgs.Empty);
	}

	/// <summary>
	/// The state is set before the event is raised; the session statistics are taken before
	/// the end states are raised, and the automatic follow-up states come after.
	/// </summary>
	public void SetState(GameStates state, EventArgs e)
	{
		if (null == e)
			e = EventArgs.Empty;
		switch (state)
		{
			case GameStates.Win:
			case GameStates.Lose:
			case GameStates.Reset:
			case GameStates.Exit:
				// End states close the session with the final Gold, Lives and the sale value of
				// placed towers, taken before currentGameState changes.
				if (null != SessionState)
					SessionState.Over(state, Gold, Lives, SellPool);
				break;
			case GameStates.Start:
				_over = false;
				// Start opens a fresh session record from the current totals and both deck
				// categories.
				SessionState = new SessionState(LevelManager.Instance.CurrentLevel, Gold, Lives, DeckCards(CardCategories.Tower), DeckCards(CardCategories.Magic));
				break;
			case GameStates.Pause:
				// A repeated Pause keeps the first resume target, and pausing out of Resume
				// resumes to Play.
				if (currentGameState != GameStates.Pause)
				{
					_resumeState = currentGameState == GameStates.Resume ? GameStates.Play : currentGameState;
					if (null != SessionState && _resumeState == GameStates.Play)
						SessionState.Pause(Gold, Lives, SellPool);
				}
				break;
			case GameStates.Resume:
				// Session time restarts only if the pause had interrupted Play.
				if (null != SessionState && currentGameState == GameStates.Pause && _resumeState == GameStates.Play)
					SessionState.Resume();
				break;
			case GameStates.GameOver:
				_over = true;
				break;
		}

		// The state is stored before listeners run, and the chained calls below re-enter this
		// method. Listeners therefore see, for example, Initializing, Initialized and then Ready.
		currentGameState = state;
		Debug.Log("GameManager: " + state + " (gold " + Gold + ", lives " + Lives + ")");
		if (null != onStateChanged)
			onStateChanged(state, e);

		switch (state)
		{
			case GameStates.Initializing:
				InitLevel();
				SetState(GameStates.Initialized, EventArgs.Empty);
				SetState(GameStates.Ready, EventArgs.Empty);
				StartCoroutine(HideLoadScreen());
				break;
			case GameStates.Reset:
				ResetLevel();
				SetState(GameStates.Initialized, EventArgs.Empty);
				SetState(GameStates.Ready, EventArgs.Empty);
				break;
			case GameStates.Start:
				WalletChanged(null);
				SetState(GameStates.Play, EventArgs.Empty);
				WavesManager.Instance.StartWaves();
				break;
			case GameStates.Resume:
				// Jumps to the state saved at Pause only if no listener moved the state meanwhile;
				// _resumeState goes back to Play for the next pause.
				if (currentGameState == GameStates.Resume)
				{
					GameStates next = _resumeState;
					_resumeState = GameStates.Play;
					SetState(next, EventArgs.Empty);
				}
				break;
			case GameStates.NewStage:
				SetState(GameStates.Play, EventArgs.Empty);
				WavesManager.Instance.StartNextSurvivalStage();
				break;
			case GameStates.Stop:
			case GameStates.Exit:
				// Stopping coroutines here also cancels a pending FinishAfterDelay.
				StopAllCoroutines();
				if (WavesManager.Exists)
					WavesManager.Instance.StopWaves();
				break;
		}
	}

	public void SetPlayState(GamePlayStates state)
	{
		SetPlayState(state, EventArgs.Empty, false);
	}

	public void SetPlayState(GamePlayStates state, EventArgs e)
	{
		SetPlayState(state, e, false);
	}

	/// <summary>
	/// An unchanged state is raised again only when force is set.
	/// </summary>
	public void SetPlayState(GamePlayStates state, EventArgs e, bool force)
	{
		// The same state without force is dropped; MapManager forces BuiltTower and similar states
		// so that each action raises its event.
		if (state == currentPlayState && !force)
			return;
		prevPlayState = currentPlayState;
		currentPlayState = state;
		if (null != onPlayStateChanged)
			onPlayStateChanged(state, null == e ? EventArgs.Empty : e);
	}

	private void InitLevel()
	{
		LevelSL levelSL = LevelManager.Instance.CurrentLevel.LevelSL;
		_over = false;
		SessionState = null;
		// The play state is reset without raising an event.
		currentPlayState = GamePlayStates.None;
		MapManager.Instance.LoadMap(levelSL);
		WavesManager.Instance.LoadWaves(levelSL);
		InitWallet(levelSL);
	}

	private IEnumerator HideLoadScreen()
	{
		// Waits one frame, then waits while the load screen reports progress, then hides it.
		yield return null;
		while (null != UILoadScreen.Instance && UILoadScreen.Instance.InProgress)
			yield return null;
		if (null != UILoadScreen.Instance)
			UILoadScreen.Instance.Show(false);
	}

	private void ResetLevel()
	{
		// Also cancels a pending FinishAfterDelay, so a reset during GameOver does not later raise
		// Win or Lose.
		StopAllCoroutines();
		_over = false;
		SessionState = null;
		SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
		WavesManager.Instance.StopWaves();
		MapManager.Instance.ResetMap();
		WavesManager.Instance.LoadWaves(LevelManager.Instance.CurrentLevel.LevelSL);
		InitWallet(LevelManager.Instance.CurrentLevel.LevelSL);
	}

	/// <summary>
	/// GameOver at once, then Win or Lose once gameOverDelay has passed.
	/// </summary>
	public void FinishLevel(GameStates result)
	{
		// _over is set by GameOver, so repeat calls do nothing until Start, Reset or a new level
		// clears it.
		if (_over)
			return;
		if (WavesManager.Exists)
			WavesManager.Instance.StopWaves();
		SetState(GameStates.GameOver, new GameStateEventArgs(result, gameOverDelay));
		StartCoroutine(FinishAfterDelay(result));
	}

	private IEnumerator FinishAfterDelay(GameStates result)
	{
		yield return new WaitForSeconds(gameOverDelay);
		// Win or Lose follows only if the state is still GameOver, so a Reset or Exit during the
		// delay cancels it.
		if (currentGameState == GameStates.GameOver)
		{
			SetState(result, new GameStateEventArgs(result, gameOverDelay));
			SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
		}
	}
	#endregion
}
