/*
 * Builds server requests as transactions and applies each successful reply to the player profile
 * held in memory. Most public methods wrap one server action type, sometimes choosing the type
 * from profile state, and pass it to CreateTransaction. CreateTransaction stamps the current
 * session key, raises TransactionCreated, subscribes OnTransactionDone and sends the transaction
 * through TransactionManager. OnTransactionDone takes the session key from login replies. For
 * other replies it merges the model difference into Profile, syncs social names and avatars, saves
 * the profile and raises the load and friends events. Login type, social id, token and session key
 * are static, so Relogin and OfflineLogin reuse whatever DoLogin stored last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.level;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.talents;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.achieve;
using com.fenbenix.td.social;

/// <summary>
/// Singleton mediator: Instance is set in Awake and cleared in OnDestroy, and EncyclopediaOpenCard
/// goes through Instance rather than this.
/// </summary>
public class ProfileManager : BaseMediator
{
	
	/// <summary>
	/// Protocol string sent with every login action built here: DoLogin, Relogin and OfflineLogin.
	/// </summary>
	public const string PROTOCOL = "014";

	/// <summary>
	/// Starts SessionKey as an empty string, so transactions created before any login carry an
	/// empty key rather than null.
	/// </summary>
	static ProfileManager()
	{
		SessionKey = String.Empty;
	}

	#region Events

	/// <summary>
	/// Raised from OnTransactionDone when the transaction has an Error, after the warning is logged
	/// and before TransactionDone.
	/// </summary>
	public event TransactionDelegate TransactionError
	{
		add { onTransactionError += value; }
		remove { onTransactionError -= value; }
	}

	/// <summary>
	/// Raised synchronously inside CreateTransaction before the transaction is sent, so handlers
	/// see it while it is still pending.
	/// </summary>
	public event TransactionDelegate TransactionCreated
	{
		add { onTransactionCreated += value; }
		remove { onTransactionCreated -= value; }
	}

	/// <summary>
	/// Raised at the end of OnTransactionDone for failed and successful transactions. It is not
	/// raised for successful Login or OfflineLogin replies, because that path returns early after
	/// storing the session key.
	/// </summary>
	public event TransactionDelegate TransactionDone
	{
		add { onTransactionDone += value; }
		remove { onTransactionDone -= value; }
	}

	/// <summary>
	/// Raised after a successful reply whose model difference contains a "Friends" node.
	/// </summary>
	public event EventHandler FriendsUpdated
	{
		add { onFriendsUpdated += value; }
		remove { onFriendsUpdated -= value; }
	}

	/// <summary>
	/// Raised once a GetProfile or OfflineGetProfile reply has been merged and saved and talents
	/// and social data are bound.
	/// </summary>
	public event EventHandler ProfileLoaded
	{
		add { onProfileLoaded += value; }
		remove { onProfileLoaded -= value; }
	}
	#endregion

	#region Input

	/// <summary>
	/// Replaced by SetupEmptyProfile, otherwise changed in place by Updater in OnTransactionDone.
	/// SellCard, BuyCard, OfflineLogin and SyncProfile read it without a null check.
	/// </summary>
	public Profile Profile { get; private set; }
	/// <summary>
	/// Cleared at the start of every login request and filled from the Login or OfflineLogin reply.
	/// CreateTransaction copies it into each new action.
	/// </summary>
	public static string SessionKey { get; private set; }
	public static LoginTypes LoginType { get; private set; }
	public static string SNID { get; private set; }
	/// <summary>
	/// Unlike the other login values, this one has a public setter, so a token changed here is used
	/// by the next Relogin or OfflineLogin.
	/// </summary>
	public static string Token { get; set; }

	public static ProfileManager Instance { get; private set; }

	/// <summary>
	/// Instance is assigned before base.Awake so that base initialisation can already reach the
	/// singleton.
	/// </summary>
	public override void Awake()
	{
		Instance = this;

		base.Awake();
	}

	#endregion

	#region Output

	#region Transactions

	/// <summary>
	/// Installs a fresh default profile in place of the current one. No server request is made.
	/// </summary>
	public void SetupEmptyProfile()
	{
		Profile = CreateEmptyProfile();
	}

	/// <summary>
	/// Builds the default profile from the static data in ResourceManager, so that data must
	/// already be loaded. Story levels are keyed by key plus mode, the same string PayLevel sends.
	/// Talents and achievements get one default entry per resource key. Shop cards are added only
	/// when profile.IsCardVisible accepts them.
	/// </summary>
	public Profile CreateEmptyProfile()
	{
		Profile profile = new Profile();

		foreach (LevelSL level in ResourceManager.Instance.Levels.levels)
		{
			profile.StoryLevels.Add(level.key + level.mode, new LevelStatistic { LevelKey = level.key, Mode = level.mode });
		}

		foreach (TalentSL talent in ResourceManager.Instance.Talents.talents)
		{
			profile.Talents.Add(talent.uniqueName, new Talent { Key = talent.uniqueName });
		}

		foreach (AchieveSL achieve in ResourceManager.Instance.Achieves.achieves)
		{
			profile.Achieves.Add(achieve.key, new Achieve { Key = achieve.key });
		}

		// Only general-shop cards copy their evolution level and power (stored as FuseLevel). The
		// other three shops keep whatever Card.Create sets.
		foreach (ShopCardSL shopCard in ResourceManager.Instance.ShopCards.generalShop)
		{
			if (profile.IsCardVisible(shopCard))
			{
				Card card = Card.Create(shopCard.key);
				// The card id is the card key as text, so every shop holds one entry per card key.
				card.Id = shopCard.key.ToString();
				card.EvolLevel = shopCard.evolLevel;
				card.FuseLevel = shopCard.power;
				card.Status = FlagsHelper.SetBit(card.Status, CardStatusFlags.InShop);
				profile.GeneralShop.Add(card.Id, card);
			}
		}

		foreach (ShopCardSL shopCard in ResourceManager.Instance.ShopCards.premiumShop)
		{
			if (profile.IsCardVisible(shopCard))
			{
				Card card = Card.Create(shopCard.key);
				card.Id = shopCard.key.ToString();
				card.Status = FlagsHelper.SetBit(card.Status, CardStatusFlags.InShop);
				profile.PremiumShop.Add(card.Id, card);
			}
		}

		foreach (ShopCardSL shopCard in ResourceManager.Instance.ShopCards.redDiamondShop)
		{
			if (profile.IsCardVisible(shopCard))
			{
				Card card = Card.Create(shopCard.key);
				card.Id = shopCard.key.ToString();
				card.Status = FlagsHelper.SetBit(card.Status, CardStatusFlags.InShop);
				profile.RedDiamondShop.Add(card.Id, card);
			}
		}

		foreach (ShopCardSL shopCard in ResourceManager.Instance.ShopCards.specialShop)
		{
			if (profile.IsCardVisible(shopCard))
			{
				Card card = Card.Create(shopCard.key);
				card.Id = shopCard.key.ToString();
				card.Status = FlagsHelper.SetBit(card.Status, CardStatusFlags.InShop);
				profile.SpecialShop.Add(card.Id, card);
			}
		}

		// Offers and Arena start as new empty objects instead of being copied from resources.
		profile.Offers = new Offers();
		profile.Arena = new Arena();

		return profile;
	}

	/// <summary>
	/// With infinitely set, MaxFailedAttempts becomes Int32.MaxValue, so a server that stays down
	/// keeps the check retrying instead of failing it.
	/// </summary>
	public ITransaction CheckServer(bool infinitely)
	{
		Transaction transaction = CreateTransaction(new ServerAction(ServerActionTypes.ServerCheck));
		if (infinitely) transaction.MaxFailedAttempts = Int32.MaxValue;
		return transaction;
	}

	/// <summary>
	/// Stores the credentials for later Relogin and OfflineLogin calls. The session key is cleared
	/// first, so the login request itself goes out with an empty key. An empty string fills the
	/// sync-hash argument that OfflineLogin fills with Profile.SyncHash.
	/// </summary>
	public ITransaction DoLogin(LoginTypes loginType, string snid, string token, string language)
	{
		LoginType = loginType;
		SNID = snid;
		Token = token;
		SessionKey = String.Empty;
		return CreateTransaction(new LoginAction(loginType, snid, token, PROTOCOL, String.Empty, language));
	}

	/// <summary>
	/// Repeats the last login with the stored type, id and token, in a different language if
	/// needed.
	/// </summary>
	public ITransaction Relogin(string language)
	{
		SessionKey = String.Empty;
		return CreateTransaction(new LoginAction(LoginType, SNID, Token, PROTOCOL, String.Empty, language));
	}

	/// <summary>
	///   Загрузка локализации всех ресурсов
	/// </summary>
	public ITransaction LoadLocalization(string language)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.GetLocalization, language));
	}

	/// <summary>
	///   Загрузка ресурса
	/// </summary>
	/// <param name="resource">Загружаемый ресурс</param>
	public ITransaction LoadResource(ResourceSetting resource)
	{
		// The resource's object type tells the transaction how to read the reply. An empty
		// connection id becomes null, so CreateTransaction uses the default send path.
		return CreateTransaction(new ParamAction(ServerActionTypes.GetStaticResource, resource.resourceName),
														 resource.GetResourceObjectType(),
														 String.IsNullOrEmpty(resource.connectionID) ? null : resource.connectionID);
	}

	/// <summary>
	///   Загрузка ресурса
	/// </summary>
	public ITransaction LoadResource(string resourceName, Type resourceType, string connectionID)
	{
		// Same as the overload above, with name, type and connection given directly.
		return CreateTransaction(new ParamAction(ServerActionTypes.GetStaticResource, resourceName),
														 resourceType,
														 String.IsNullOrEmpty(connectionID) ? null : connectionID);
	}

	/// <summary>
	///   Загрузка профиля
	/// </summary>
	public ITransaction LoadProfile()
	{
		return CreateTransaction(new ServerAction(ServerActionTypes.GetProfile));
	}

	/// <summary>
	///   Сброс профиля
	/// </summary>
	public ITransaction ResetProfile()
	{
		return CreateTransaction(new ServerAction(ServerActionTypes.ResetProfile));
	}

	/// <summary>
	///   Ping
	/// </summary>
	public ITransaction DoPing()
	{
		return CreateTransaction(new ServerAction(ServerActionTypes.Ping));
	}

	/// <summary>
	///   Ban
	/// </summary>
	public ITransaction DoBan(string reason)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.AutoBan, reason));
	}

	/// <summary>
	/// Запрос списка друзей.
	/// </summary>
	public ITransaction GetFriends()
	{
		return CreateTransaction(new ServerAction(ServerActionTypes.GetFriends));
	}

	/// <summary>
	/// Sends the platform friend list with requestType 0 and empty Facebook fields. If no social
	/// controller exists, an empty array is sent, which still produces a request.
	/// </summary>
	public ITransaction PutFriendsGC()
	{
		GCServerPlayer[] friends = null;

		if (SocialPlatformsController.Exists)
		{
			friends = SocialPlatformsController.Instance.GetFriends();
		}
		else
		{
			friends = new GCServerPlayer[0];
		}

		SetExternalFriends action = new SetExternalFriends(friends);
		action.Type = ServerActionTypes.SetExternalFriends;
		action.requestType = 0;
		action.fbId = String.Empty;
		action.fbToken = String.Empty;

		return CreateTransaction(action);
	}

	/// <summary>
	/// Uses requestType 1 with no platform players and sends the Facebook token and user id
	/// instead. It also sets the SyncManager flag that Facebook friends were sent.
	/// </summary>
	public ITransaction PutFriendsFB()
	{
		var action = new SetExternalFriends(new GCServerPlayer[0]);
		action.Type = ServerActionTypes.SetExternalFriends;

		action.requestType = 1;
		action.fbToken = FacebookManager.Instance.AccessToken;
		action.fbId = FacebookManager.Instance.UserId;


		SyncManager.SendFacebookFriends = true;

		return CreateTransaction(action);
	}

	/// <summary>
	/// Receipt validation goes out with version "2" on the action.
	/// </summary>
	public ITransaction ValidatePurchase(string productID, string reciept)
	{
		var action = new ValidatePurchase(productID, reciept);
		action.version = "2";
		action.Type = ServerActionTypes.ValidatePurchase;

		return CreateTransaction(action);
	}

	public ITransaction CheckPlayerName(string name)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.CheckName, name));
	}

	public ITransaction SetPlayerName(string name)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.SetName, name));
	}

	public ITransaction PanelEnter(string panelName)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.PanelEnter, panelName));
	}

	/// <summary>
	/// A null card sends an empty id instead of throwing.
	/// </summary>
	public ITransaction CardShown(Card target)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.CardShown, target == null ? string.Empty : target.Id));
	}

	public ITransaction SurvivalStageOver(LevelStatistic ls, int stageIndex)
	{
		// The stage is identified by level key, mode and stage index; EventStageComplete builds
		// the same shape with a different type.
		var action = new StageAction();
		action.Type = ServerActionTypes.SurvivalStageCompleted;
		action.LevelKey = ls.LevelKey;
		action.Mode = ls.Mode;
		action.StageIndex = stageIndex;

		return CreateTransaction(action);
	}

	/// <summary>
	/// Sets the type on the caller's action object. Event and Arena are tested first, so they go to
	/// EventSessionOver even if the mode would also match the survival or random checks. Anything
	/// else falls through to plain SessionOver.
	/// </summary>
	public ITransaction SessionOver(SessionAction action)
	{
		if (action.Mode == GameModes.Event || action.Mode == GameModes.Arena)
			action.Type = ServerActionTypes.EventSessionOver;
		else if (action.Mode.IsSurvival())
			action.Type = ServerActionTypes.SurvivalSessionOver;
		else if (action.Mode.IsRandom())
			action.Type = ServerActionTypes.SessionGrindOver;
		else
			action.Type = ServerActionTypes.SessionOver;

		return CreateTransaction(action);
	}

	public ITransaction SellCard(Card target)
	{
		// Cards still in the buffer collection use a separate sell type. The same id anywhere else
		// uses SellCard.
		ServerActionTypes type = Profile.BufferCollection.ContainsKey(target.Id)
																 ? ServerActionTypes.SellBufferCard
																 : ServerActionTypes.SellCard;

		return CreateTransaction(new ParamAction(type, target.Id));
	}

	public ITransaction BuyCard(Card target)
	{
		// Cards listed in the personal shop use BuyPersonalCard; all others use BuyCard.
		ServerActionTypes type = Profile.PersonalShop.ContainsKey(target.Id)
																 ? ServerActionTypes.BuyPersonalCard
																 : ServerActionTypes.BuyCard;

		return CreateTransaction(new ParamAction(type, target.Id));
	}

	public ITransaction PayLevel(LevelStatistic target)
	{
		// The parameter is level key plus mode, matching the StoryLevels key built in
		// CreateEmptyProfile.
		return CreateTransaction(new ParamAction(ServerActionTypes.PayLevel, target.LevelKey + target.Mode));
	}

	public ITransaction TakeCard(Card target)
	{
		// Marks the card open in the encyclopedia first. This can send its own FixTutorialStep
		// transaction before the TakeCard transaction.
		EncyclopediaOpenCard(target);
		return CreateTransaction(new ParamAction(ServerActionTypes.TakeCard, target.Id));
	}

	public ITransaction TakeArenaCard(Card target, string levelKey)
	{
		// Arena actions send the card key with its evolution and fuse levels, not the card id.
		return CreateTransaction(new ArenaAction(ServerActionTypes.TakeArenaCard, target.Key, target.EvolLevel, target.FuseLevel, levelKey));
	}

	public ITransaction DropArenaCard(int index, Card target, string levelKey)
	{
		// The deck index is sent as text ahead of the card data.
		return CreateTransaction(new ArenaAction(ServerActionTypes.DropArenaCard, index.ToString(), target.Key, target.EvolLevel, target.FuseLevel, levelKey));
	}

	public ITransaction ResetArenaDeck(string levelKey)
	{
		return CreateTransaction(new ArenaAction(ServerActionTypes.ResetArenaDeck, levelKey));
	}

	public ITransaction OpenArenaStack(int index, string levelKey)
	{
		return CreateTransaction(new ArenaAction(ServerActionTypes.OpenArenaStack, index.ToString(), levelKey));
	}

	public ITransaction FuseCard(Card target, IList<Card> source)
	{
		// Sends the target id and the ids of all source cards in list order; an empty list sends
		// an empty array.
		var action = new CardUpgradeAction(target.Id, source.Select(c => c.Id).ToArray());
		action.Type = ServerActionTypes.FuseCard;

		return CreateTransaction(action);
	}

	public ITransaction RarityUpgradeCard(Card target, IList<Card> source)
	{
		// Same payload as FuseCard; only the action type differs.
		var action = new CardUpgradeAction(target.Id, source.Select(c => c.Id).ToArray());
		action.Type = ServerActionTypes.RarityUpgradeCard;

		return CreateTransaction(action);
	}

	public ITransaction EvolutionCard(Card first, Card second)
	{
		return CreateTransaction(new EvolutionAction(first.Id, second.Id));
	}

	public ITransaction ChangedDeck(CardCategories category, params DeckSlot[] slots)
	{
		// Builds one SlotChange per slot passed, all under the single category given.
		var action = new DeckAction(slots.Select(
			s => new SlotChange
			{
				Category = category,
				SlotIndex = s.Index,
				CardId = s.CardId
			}).ToArray());

		return CreateTransaction(action);
	}

	public ITransaction LootTakeAll(bool daily)
	{
		return CreateTransaction(new ServerAction(daily ? ServerActionTypes.DailyTakeAll : ServerActionTypes.LootTakeAll));
	}

	public ITransaction LootTakeCard(string cardId, LootTypes lootType, bool daily)
	{
		// Booster loot opens the card, other loot takes it, and daily chooses the daily variant.
		// For example, Booster with daily true gives DailyOpenCard.
		ServerActionTypes action = lootType == LootTypes.Booster
															 ? daily ? ServerActionTypes.DailyOpenCard : ServerActionTypes.LootOpenCard
															 : daily ? ServerActionTypes.DailyTakeCard : ServerActionTypes.LootTakeCard;
		return CreateTransaction(new ParamAction(action, cardId));
	}

	public ITransaction LootComplete(bool daily)
	{
		return CreateTransaction(new ServerAction(daily ? ServerActionTypes.DailyComplete : ServerActionTypes.LootComplete));
	}

	public ITransaction FixTutorialStep(string stepId)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.FixTutorialStep, stepId));
	}

	public ITransaction FixCardIsOpen(Cards key)
	{
		// Reuses the FixTutorialStep action with the card key's enum name as the step id.
		return CreateTransaction(new ParamAction(ServerActionTypes.FixTutorialStep, key.ToString()));
	}

	public void EncyclopediaOpenCard(Card card)
	{
		// Only towers, magic, enchant, mirror and rarity-upgrade cards are tracked. Other
		// categories return without any change.
		switch (card.Params.Category)
		{
			default:
				return;
			case CardCategories.Tower:
			case CardCategories.Magic:
			case CardCategories.Enchant:
			case CardCategories.Mirror:
			case CardCategories.RarityUpgrade:
				// The server is told only when SetCardIsOpen returns true, so a card it rejects
				// sends nothing.
				if (ProfileManager.Instance.Profile.SetCardIsOpen(card.Key))
					ProfileManager.Instance.FixCardIsOpen(card.Key);
				break;
		}
	}

	public ITransaction BuyTalent(Talent talent)
	{
		// BuyTalent and UnlockTalent send the same action type and differ only in the boolean
		// flag.
		return CreateTransaction(new TalentAction(ServerActionTypes.BuyTalent, talent.Key, true));
	}

	public ITransaction UnlockTalent(Talent talent)
	{
		return CreateTransaction(new TalentAction(ServerActionTypes.BuyTalent, talent.Key, false));
	}

	public ITransaction GetLeaderboard()
	{
		return CreateTransaction(new ServerAction(ServerActionTypes.GetLeaderboard));
	}

	public ITransaction ForecastAchieves(SessionAction action)
	{
		// Changes the type on the caller's action. Reusing it afterwards for SessionOver will
		// overwrite that type again.
		action.Type = ServerActionTypes.ForecastAchieve;

		return CreateTransaction(action);
	}

	public ITransaction OfflineLogin(string language)
	{
		SessionKey = String.Empty;
		// Needs a loaded Profile, because its SyncHash goes into the login request in place of the
		// empty string DoLogin sends.
		var action = new LoginAction(LoginType, SNID, Token, PROTOCOL, Profile.SyncHash, language);
		action.Type = ServerActionTypes.OfflineLogin;
		return CreateTransaction(action);
	}

	public ITransaction OfflineGetProfile()
	{
		// The offline profile request carries the fixed parameter "offers".
		return CreateTransaction(new ParamAction(ServerActionTypes.OfflineGetProfile, "offers"));
	}

	public ITransaction OfflinePing()
	{
		return CreateTransaction(new ServerAction(ServerActionTypes.OfflinePing));
	}

	public ITransaction SyncProfile()
	{
		// Serialises the current profile through ProfileStorage and sends that JSON as the sync
		// parameter.
		string jsonProfile = ProfileStorage.Instance.GetProfileString(Profile);
		return SyncProfile(jsonProfile);
	}

	/// <summary>
	///   Синхронизация профиля с сервером
	/// </summary>
	public ITransaction SyncProfile(string jsonProfile)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.Sync, jsonProfile));
	}

	public ITransaction SendStatistics(StatEventTypes eventType, object param)
	{
		// Works before a profile exists by sending an empty progress level. The current session
		// key is also passed in explicitly.
		return CreateTransaction(new StatAction(SessionKey, Profile == null ? String.Empty : Profile.ProgressLevel, eventType,
																						param));
	}

	public ITransaction Report(string logString, string stackTrace, LogType logType)
	{
		// With no profile yet, the report goes out with an empty profile id.
		LogAction report = new LogAction(Profile == null ? String.Empty : Profile.Id, logType, logString, stackTrace);
		return CreateTransaction(report);
	}

	public ITransaction FacebookConnect(string fbUresId)
	{
		Debug.Log("ProfileManager.FacebookConnect");
		return CreateTransaction(new ParamAction(ServerActionTypes.FacebookConnect, fbUresId));
	}

	public ITransaction FacebookShare(ShareKeys key)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.FacebookShare, key.ToString()));
	}

	public ITransaction FacebookLike()
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.FacebookLike, String.Empty));
	}

	public ITransaction Offer(string name)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.Offer, name));
	}

	public ITransaction ContextOffer(string status)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.ContextOffer, status));
	}

	public ITransaction PushDeviceToken(string token)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.PushDeviceToken, token));
	}

	public ITransaction PushDeviceTokenAndroid(string token, string instalationId, string objectId)
	{
		return CreateTransaction(new AndroidDeviceTokenAction(
			ServerActionTypes.PushDeviceTokenAndroid, token, instalationId, objectId));
	}

	public ITransaction InviteFriends(string[] requestIds)
	{
		return CreateTransaction(new InviteFacebookFriendsAction(
			ServerActionTypes.InviteFriends, requestIds));
	}

	public ITransaction FacebookLoginByInvite(string socialId, string requestIds)
	{
		return CreateTransaction(new LoginByInviteAction(socialId, requestIds));
	}

	public ITransaction FacebookSharingReward()
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.FacebookSharingClick, String.Empty));
	}

	public ITransaction UpdateBuffs(ServerEventStatus[] events)
	{
		ServerEventAction action = new ServerEventAction(events);
		return CreateTransaction(action);
	}

	public ITransaction EventStageComplete(LevelStatistic ls, int stage)
	{
		var action = new StageAction();
		action.LevelKey = ls.LevelKey;
		action.Mode = ls.Mode;
		action.StageIndex = stage;
		action.Type = ServerActionTypes.EventStageCompleted;

		return CreateTransaction(action);
	}

	public ITransaction SetProfile(string profileId)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.SetProfile, profileId));
	}

	public ITransaction PurchaseProcessed(string param)
	{
		return CreateTransaction(new ParamAction(ServerActionTypes.PurchaseProcessed, param));
	}

	#endregion

	#endregion

	#region Members

	/// <summary>
	///   Делегат для ошибок при транзакциях
	/// </summary>
	private TransactionDelegate onTransactionError;

	/// <summary>
	///   Делегат для уведомления о создании транзакции
	/// </summary>
	private TransactionDelegate onTransactionCreated;

	/// <summary>
	///   Делегат для уведомления о конце транзакции (как ошибочной так и успешной)
	/// </summary>
	private TransactionDelegate onTransactionDone;

	/// <summary>
	///   Делегат обновлений друзей
	/// </summary>
	private EventHandler onFriendsUpdated;


	private EventHandler onProfileLoaded;

	/// <summary>
	///   Создание и отправка транзакции с действием
	/// </summary>
	private Transaction CreateTransaction(ServerAction action, Type resultType = null, string connectionId = null)
	{
		Transaction transaction = resultType == null ? new Transaction(action) : new Transaction(action, resultType);
		// The session key is copied when the transaction is created. A transaction built before a
		// login finishes keeps the old or empty key.
		if (transaction.Action != null) transaction.Action.SessionKey = SessionKey;

		if (onTransactionCreated != null)
		{
			onTransactionCreated(transaction);
		}

		// Done is subscribed before sending so that OnTransactionDone sees the reply. A
		// transaction that is already done is returned without being sent.
		transaction.Done += OnTransactionDone;

		if (!transaction.IsDone)
		{
			if (connectionId == null)
			{
				TransactionManager.Instance.Send(transaction);
			}
			else
			{
				TransactionManager.Instance.Send(connectionId, transaction);
			}
		}

		return transaction;
	}

	#endregion

	#region PrivateMethods

	/// <summary>
	///   Обработка завершения транзакции
	/// </summary>
	/// <param name="transaction"></param>
	private void OnTransactionDone(ITransaction transaction)
	{
		// Unsubscribing first means the handler runs once per transaction even if Done is raised
		// again.
		transaction.Done -= OnTransactionDone;
		if (transaction.Error == null)
		{
			ServerActionResult result = transaction.GetResult() as ServerActionResult;
			if (result != null)
			{
				// Login replies only set the session key: no diff is merged and no completion
				// event is raised.
				if (result.Type == ServerActionTypes.Login)
				{
					SessionKey = ((result as ReturnActionResult).Return);
					return;
				}

				if (result.Type == ServerActionTypes.OfflineLogin)
				{
					SessionKey = ((result as OfflineLoginActionResult).Return.Session);
					return;
				}

				// A profile reset clears stored camera prefs. Its model difference is then skipped
				// by the check below.
				if (result.Type == ServerActionTypes.ResetProfile) ResetPrefs();

				if ((result.ModelDiff != null) && (result.Type != ServerActionTypes.ResetProfile))
				{
					// обновление параметров карт. чтобы это сработало в клиентской логике - второй аргумент ContainesNode(_, stack: 1) - сравнение по уровню вхождения

					if ((result.Type == ServerActionTypes.GetProfile) || (result.Type == ServerActionTypes.OfflineGetProfile) || result.ModelDiff.ContainesNode("Talents", stack: 1)) Card.ParamsVersion++;

					// Runs before Updater, so the profile already stores the corrected progress
					// level.
					CorrectProgress(result.ModelDiff);
					try
					{
						// Notifications stay locked while the difference is applied and are
						// unlocked in finally even after an exception. The unlock argument is
						// false for full profile loads and true otherwise.
						Profile.LockNotification();
						Updater.Update(result.ModelDiff, Profile);

						// Grinds are updated with save false because the whole profile is saved
						// further down.
						if (result.ModelDiff.ContainesNode("Grinds", stack: 1)) GrindsHelper.UpdateGrinds(Profile, save: false);
						if (result.ModelDiff.ContainesNode("CurrentCollection", stack: 1)) AchieveHelper.CheckGetCardAchieves();

						// When the name changes, it is replaced by the social name. Facebook takes
						// priority when the login type is Facebook and the session is active;
						// otherwise the primary social platform is tried. Empty Facebook values
						// leave the name and avatar as they are.
						if (result.ModelDiff.ContainesNode("Name", stack: 1))
						{

							if ((ProfileManager.LoginType == LoginTypes.Facebook) && FacebookManager.ForceInstance.IsFBLoggedIn)
							{
								if (!string.IsNullOrEmpty(FacebookManager.Instance.UserName))
								{
									Profile.Name = FacebookManager.Instance.UserName;
								}

								if (!string.IsNullOrEmpty(FacebookManager.Instance.UserAvatarUrl))
								{
									Profile.FacebookAvatarURL = FacebookManager.Instance.UserAvatarUrl;
								}
							}
							else if (SocialPlatformsController.Exists && SocialPlatformsController.Instance.IsPrimaryLoggedIn())
							{
								Profile.TrySetCurrentProfileGCName(SocialPlatformsController.Instance.GetSocialName());
								Profile.TrySetCurrentProfileAvatar(SocialPlatformsController.Instance.GetPrimiryAvatarUrl());
							}

						}

						// Whenever Facebook is logged in, Facebook fields named in the difference
						// are overwritten with the live values. FacebookId is set even if it is
						// empty.
						if (FacebookManager.Exists && FacebookManager.ForceInstance.IsFBLoggedIn)
						{
							if (result.ModelDiff.ContainesNode("FacebookName", stack: 1))
							{
								if (!string.IsNullOrEmpty(FacebookManager.Instance.UserName))
								{
									Profile.FacebookName = FacebookManager.Instance.UserName;
								}
							}

							if (result.ModelDiff.ContainesNode("FacebookAvatarURL", stack: 1))
							{
								if (!string.IsNullOrEmpty(FacebookManager.Instance.UserAvatarUrl))
								{
									Profile.FacebookAvatarURL = FacebookManager.Instance.UserAvatarUrl;
								}
							}

							if (result.ModelDiff.ContainesNode("FacebookId", stack: 1))
							{
								Profile.FacebookId = FacebookManager.Instance.UserId;
							}
						}

					}
					catch (Exception ex)
					{
						// The exception is logged and swallowed, so the profile is still saved and
						// the events below still fire.
						Logger.LogError(ex.ToString());
					}
					finally
					{
						Profile.UnlockNotification(result.Type != ServerActionTypes.GetProfile && result.Type != ServerActionTypes.OfflineGetProfile);
					}

					if (StatisticManager.Exists)
					{
						// A changed test group restarts statistics with the new value, and a
						// changed id is pushed to StatisticManager without forcing an update.
						if (result.ModelDiff.ContainesNode("TestKA", stack: 1))
						{
							StatisticManager.Instance.Restart(Profile.TestKA);
						}

						if (result.ModelDiff.ContainesNode("Id", stack: 1))
						{
							StatisticManager.Instance.UpdateProfileId(Profile.Id, forceUpdate: false);
						}
					}

					// Saves after every merged difference and passes the whole result to
					// ProfileStorage.
					ProfileStorage.Instance.SaveCurrentProfile(result);

					if (result.Type == ServerActionTypes.GetProfile || result.Type == ServerActionTypes.OfflineGetProfile)
					{
						// After a full load, talents and the social controller are bound to the
						// updated profile before ProfileLoaded fires.
						BaseTalent.Instance.BindToProfileTalents(Profile);

						if (SocialPlatformsController.Exists)
						{
							SocialPlatformsController.Instance.BindToProfile();
						}

						if (onProfileLoaded != null)
							onProfileLoaded(this, EventArgs.Empty);
					}

					if (result.ModelDiff.ContainesNode("Friends", stack: 1) && onFriendsUpdated != null)
						onFriendsUpdated(this, EventArgs.Empty);

				}
			}
		}
		else
		{
			// Failures are logged as warnings, and TransactionError fires before TransactionDone.
			Logger.LogWarning(transaction.Error.ToString());
			if (onTransactionError != null)
				onTransactionError(transaction);
		}

		if (onTransactionDone != null)
			onTransactionDone(transaction);
	}

	private void CorrectProgress(DifferenceTreeNode modelDiff)
	{
		// Adds "Normal" to a progress level that names neither difficulty. For example "Level5"
		// becomes "Level5Normal", while a missing node, an empty value, "Start", "Level5Hard" or
		// "Level5Normal" stay unchanged.
		DifferenceTreeNode result = modelDiff["ProgressLevel"];
		if (result == null
				|| string.IsNullOrEmpty(result.Data)
				|| result.Data == "Start"
				|| result.Data.Contains("Normal")
				|| result.Data.Contains("Hard")) return;

		//Если на сервере еще не исправили проблему, то результат нужно дополнить
		result.Data += "Normal";
	}

	private void ResetPrefs()
	{
		// Deletes the six stored camera keys of every level, for example "L1_defaultCameraX"
		// through "L1_defaultCameraLookZ" for a level keyed "L1".
		foreach (LevelSL level in ResourceManager.Instance.Levels.levels)
		{
			PlayerPrefs.DeleteKey(level.key + "_defaultCameraX");
			PlayerPrefs.DeleteKey(level.key + "_defaultCameraY");
			PlayerPrefs.DeleteKey(level.key + "_defaultCameraZ");
			PlayerPrefs.DeleteKey(level.key + "_defaultCameraLookX");
			PlayerPrefs.DeleteKey(level.key + "_defaultCameraLookY");
			PlayerPrefs.DeleteKey(level.key + "_defaultCameraLookZ");
		}
	}

	#endregion

	#region Unity

	private void OnDestroy()
	{
		// Clearing Instance means code that runs after destruction sees null instead of a
		// destroyed object.
		Instance = null;
	}

	#endregion
}
