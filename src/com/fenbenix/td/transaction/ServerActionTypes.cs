/*
 * Declares the catalogue of client-server action kinds, the statistic event kinds, and the
 * callback signatures used around transactions. Each ServerActionTypes value carries a
 * TransactionInfo attribute. By position, that attribute names a request class, a result class and
 * usually a class from the logic namespace, plus flags such as AvailableAttempts and IsCritical.
 * Attributes take effect only when read through reflection, so this enum works as a configuration
 * table and holds no logic of its own. StatEventTypes is a plain numbered list with no attributes.
 */
namespace com.fenbenix.td.transaction
{
    using System;
    using JsonFx.Json;
    
    /// <summary>
    /// Callback whose only argument is typed as ITransaction, so a handler gets the transaction
    /// without casting.
    /// </summary>
    public delegate void TransactionDelegate(ITransaction sender);
    /// <summary>
    /// Event-style signature with an untyped sender and a TransactionEventArgs payload; handlers
    /// must cast sender to use it as anything more specific than Object.
    /// </summary>
    public delegate void TransactionEventHandler(Object sender, TransactionEventArgs e);
    
    /// <summary>
    /// Only Session is numbered explicitly and the rest count up from it, so CardSell is 1 and
    /// RarityUpgrade is 9; inserting a value mid-list renumbers every later one.
    /// </summary>
    public enum StatEventTypes{
        Session = 0,
        CardSell,
        CardBuy,
        CardEvol,
        CardFuse,
        TalentBuy,
        AchieveGained,
        GrindSession,
        Purchase,
        RarityUpgrade
    }
    
    /// <summary>
    /// None = 0 is the default of an unset field, then values number by position: Login 1,
    /// ResetProfile 2, CheckName 3, SetName 4, Ping 5. Adding a member before Ping would turn Ping
    /// into 6 for anything storing or sending the number, so new members belong at the end.
    /// </summary>
    public enum ServerActionTypes{
        None = 0,
        /// <summary>
        /// Login and OfflineLogin share the LoginAction request type, but OfflineLogin has its own
        /// result class and passes null as its third type.
        /// </summary>
        [TransactionInfo(typeof(LoginAction), typeof(ReturnActionResult), typeof(logic.LoginActionProcessor), AvailableAttempts = true, IsCritical = true)]
        Login,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.ResetProfileActionProcess), AvailableAttempts = true, IsCritical = true)]
        ResetProfile,
        /// <summary>
        /// CheckName and SetName both take ParamAction, yet only SetName is marked IsCritical =
        /// true.
        /// </summary>
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.CheckNameActionProcessor), AvailableAttempts = true, IsCritical = false)]
        CheckName,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.SetNameActionProcessor), AvailableAttempts = true, IsCritical = true)]
        SetName,
        /// <summary>
        /// Ping is the only entry that sets MaxFailedAttempts, here to Int32.MaxValue.
        /// </summary>
        [TransactionInfo(typeof(ServerAction), typeof(PingActionResult), typeof(logic.PingActionProcessor), AvailableAttempts = true, IsCritical = false, MaxFailedAttempts = Int32.MaxValue)]
        Ping,
        /// <summary>
        /// Unlike most entries, the second type here is not an ...ActionResult class:
        /// GetLocalization names resource.LocalizationSL and GetStaticResource names String.
        /// </summary>
        [TransactionInfo(typeof(ParamAction), typeof(resource.LocalizationSL), typeof(logic.GetLocalizationActionProcessor), AvailableAttempts = true, IsCritical = true)]
        GetLocalization,
        [TransactionInfo(typeof(ParamAction), typeof(String), typeof(logic.GetStaticResourceActionProcessor), AvailableAttempts = true, IsCritical = true)]
        GetStaticResource,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.GetProfileActionProcessor), AvailableAttempts = true, IsCritical = true)]
        GetProfile,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.PanelEnterActionProcessor), AvailableAttempts = true, IsCritical = false)]
        PanelEnter,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.FixTutorialStepActionProcessor), AvailableAttempts = true, IsCritical = false)]
        FixTutorialStep,
        /// <summary>
        /// These three friend entries use a shorter attribute form with a single type, while every
        /// other member passes three positional arguments.
        /// </summary>
        [TransactionInfo(typeof(ReturnActionResult), AvailableAttempts = true, IsCritical = true)]
        GetExternalFriends,
        [TransactionInfo(typeof(ReturnActionResult), AvailableAttempts = true, IsCritical = true)]
        GetFriends,
        [TransactionInfo(typeof(ReturnActionResult), AvailableAttempts = true, IsCritical = true)]
        InviteExternalFriends,
        /// <summary>
        /// From here most card-changing entries set AvailableAttempts = false, whereas lookups such
        /// as GetProfile and Ping set it true.
        /// </summary>
        [TransactionInfo(typeof(CardUpgradeAction), typeof(ReturnActionResult), typeof(logic.FuseCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        FuseCard,
        [TransactionInfo(typeof(EvolutionAction), typeof(ReturnActionResult), typeof(logic.EvolCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        EvolCard,
        /// <summary>
        /// SellCard and SellBufferCard share one processor class, as do BuyCard and BuyPersonalCard
        /// below, so edits to either class affect both actions.
        /// </summary>
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.SellCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        SellCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.SellCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        SellBufferCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.TakeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        TakeCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.BuyCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        BuyCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.BuyCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        BuyPersonalCard,
        [TransactionInfo(typeof(TalentAction), typeof(ReturnActionResult), typeof(logic.BuyTalentActionProcessor), AvailableAttempts = false, IsCritical = true)]
        BuyTalent,
        /// <summary>
        /// Among the deck and card entries, ChangeDeck alone sets AvailableAttempts = true and
        /// IsCritical = false.
        /// </summary>
        [TransactionInfo(typeof(DeckAction), typeof(ReturnActionResult), typeof(logic.ChangeDeckActionProcessor), AvailableAttempts = true, IsCritical = false)]
        ChangeDeck,
        /// <summary>
        /// AsyncProcessor = true appears on every entry whose result is SessionActionResult:
        /// SessionOver, SessionGrindOver, SurvivalSessionOver and EventSessionOver.
        /// </summary>
        [TransactionInfo(typeof(SessionAction), typeof(SessionActionResult), typeof(logic.SessionOverActionProcessor), AsyncProcessor = true, AvailableAttempts = false, IsCritical = true)]
        SessionOver,
        [TransactionInfo(typeof(SessionAction), typeof(SessionActionResult), typeof(logic.SessionGrindOverActionProcessor), AsyncProcessor = true, AvailableAttempts = false, IsCritical = true)]
        SessionGrindOver,
        /// <summary>
        /// The Loot, Daily and Preorder variants share one processor per action kind, so all six
        /// open and take entries map to LootTakeCardActionProcessor.
        /// </summary>
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.LootTakeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        LootOpenCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.LootTakeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        DailyOpenCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.LootTakeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        PreorderOpenCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.LootTakeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        LootTakeCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.LootTakeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        DailyTakeCard,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.LootTakeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        PreorderTakeCard,
        /// <summary>
        /// The three Complete entries share LootCompleteActionProcessor and are the only loot
        /// entries marked IsCritical = false.
        /// </summary>
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.LootCompleteActionProcessor), AvailableAttempts = false, IsCritical = false)]
        LootComplete,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.LootCompleteActionProcessor), AvailableAttempts = false, IsCritical = false)]
        DailyComplete,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.LootCompleteActionProcessor), AvailableAttempts = false, IsCritical = false)]
        PreorderComplete,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.LootTakeAllActionProcessor), AvailableAttempts = false, IsCritical = true)]
        LootTakeAll,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.LootTakeAllActionProcessor), AvailableAttempts = false, IsCritical = true)]
        DailyTakeAll,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.LootTakeAllActionProcessor), AvailableAttempts = false, IsCritical = true)]
        PreorderTakeAll,
        [TransactionInfo(typeof(ServerAction), typeof(LeaderboardActionResult), typeof(logic.GetLeaderboardActionProcessor), AvailableAttempts = true, IsCritical = false)]
        GetLeaderboard,
        /// <summary>
        /// ForecastAchieve reuses SessionAction as its request type but, unlike the session-over
        /// entries, does not set AsyncProcessor and returns ForecastAchieveActionResult.
        /// </summary>
        [TransactionInfo(typeof(SessionAction), typeof(ForecastAchieveActionResult), typeof(logic.ForecastAchieveActionProcessor), AvailableAttempts = true, IsCritical = false)]
        ForecastAchieve,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.AutoBanActionProcessor), AvailableAttempts = true, IsCritical = false)]
        AutoBan,
        [TransactionInfo(typeof(ServerAction), typeof(ReturnActionResult), typeof(logic.ServerCheckActionProcessor), AvailableAttempts = true, IsCritical = false)]
        ServerCheck,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.CardShownActionProcessor), AvailableAttempts = true, IsCritical = false)]
        CardShown,
        /// <summary>
        /// Entries passing null as the third type, such as the Offline ones, Sync, Statistics and
        /// Report, name no logic class.
        /// </summary>
        [TransactionInfo(typeof(LoginAction), typeof(OfflineLoginActionResult), null, AvailableAttempts = false, IsCritical = false)]
        OfflineLogin,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = false)]
        OfflineGetProfile,
        [TransactionInfo(typeof(ServerAction), typeof(PingActionResult), null, AvailableAttempts = false, IsCritical = false)]
        OfflinePing,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = false)]
        Sync,
        /// <summary>
        /// SurvivalStageCompleted and EventStageCompleted both take StageAction, each with its own
        /// processor.
        /// </summary>
        [TransactionInfo(typeof(StageAction), typeof(ReturnActionResult), typeof(logic.SurvivalStageCompletedActionProcessor), AvailableAttempts = false, IsCritical = true)]
        SurvivalStageCompleted,
        [TransactionInfo(typeof(SessionAction), typeof(SessionActionResult), typeof(logic.SurvivalSessionOverActionProcessor), AsyncProcessor = true, AvailableAttempts = false, IsCritical = true)]
        SurvivalSessionOver,
        /// <summary>
        /// SetExternalFriends is the only entry whose result type is ServerActionResult, and its
        /// request class shares the enum member's name.
        /// </summary>
        [TransactionInfo(typeof(SetExternalFriends), typeof(ServerActionResult), typeof(logic.PutFriendsActionProcessor), AvailableAttempts = false, IsCritical = false)]
        SetExternalFriends,
        [TransactionInfo(typeof(ValidatePurchase), typeof(ReturnActionResult), typeof(logic.ValidatePurchaseActionProcessor), AvailableAttempts = false, IsCritical = false)]
        ValidatePurchase,
        [TransactionInfo(typeof(StatAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = false)]
        Statistics,
        [TransactionInfo(typeof(LogAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = false)]
        Report,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.OfferActionProcessor), AvailableAttempts = false, IsCritical = true)]
        Offer,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.ContextOfferActionProcessor), AvailableAttempts = false, IsCritical = true)]
        ContextOffer,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.FacebookConnectActionProcessor), AvailableAttempts = false, IsCritical = true)]
        FacebookConnect,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.FacebookShareActionProcessor), AvailableAttempts = false, IsCritical = true)]
        FacebookShare,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = true)]
        PushDeviceToken,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.FacebookLikeActionProcessor), AvailableAttempts = false, IsCritical = true)]
        FacebookLike,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.FacebookSharingClickActionProcessor), AvailableAttempts = false, IsCritical = true)]
        FacebookSharingClick,
        /// <summary>
        /// RarityUpgradeCard reuses CardUpgradeAction, the request type of FuseCard, with a
        /// processor of its own.
        /// </summary>
        [TransactionInfo(typeof(CardUpgradeAction), typeof(ReturnActionResult), typeof(logic.RarityUpgradeCardActionProcessor), AvailableAttempts = false, IsCritical = true)]
        RarityUpgradeCard,
        /// <summary>
        /// UpdateBuffs is the only entry taking ServerEventAction.
        /// </summary>
        [TransactionInfo(typeof(ServerEventAction), typeof(ReturnActionResult), typeof(logic.UpdateBuffsActionProcessor), AvailableAttempts = false, IsCritical = true)]
        UpdateBuffs,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), typeof(logic.PayLevelActionProcessor), AvailableAttempts = false, IsCritical = true)]
        PayLevel,
        [TransactionInfo(typeof(StageAction), typeof(ReturnActionResult), typeof(logic.EventStageCompletedActionProcessor), AvailableAttempts = false, IsCritical = true)]
        EventStageCompleted,
        [TransactionInfo(typeof(SessionAction), typeof(SessionActionResult), typeof(logic.EventSessionOverActionProcessor), AsyncProcessor = true, AvailableAttempts = false, IsCritical = true)]
        EventSessionOver,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = true)]
        SetProfile,
        [TransactionInfo(typeof(AndroidDeviceTokenAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = true)]
        PushDeviceTokenAndroid,
        [TransactionInfo(typeof(ParamAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = true)]
        PurchaseProcessed,
        [TransactionInfo(typeof(InviteFriendAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = true)]
        InviteFriends,
        [TransactionInfo(typeof(LoginByInviteAction), typeof(ReturnActionResult), null, AvailableAttempts = false, IsCritical = true)]
        FacebookLoginByInvite,
        /// <summary>
        /// All four arena entries have identical attributes, with ArenaAction and
        /// ArenaActionProcessor, so only the enum value tells them apart.
        /// </summary>
        [TransactionInfo(typeof(ArenaAction), typeof(ReturnActionResult), typeof(logic.ArenaActionProcessor), AvailableAttempts = false, IsCritical = true)]
        TakeArenaCard,
        [TransactionInfo(typeof(ArenaAction), typeof(ReturnActionResult), typeof(logic.ArenaActionProcessor), AvailableAttempts = false, IsCritical = true)]
        DropArenaCard,
        [TransactionInfo(typeof(ArenaAction), typeof(ReturnActionResult), typeof(logic.ArenaActionProcessor), AvailableAttempts = false, IsCritical = true)]
        ResetArenaDeck,
        [TransactionInfo(typeof(ArenaAction), typeof(ReturnActionResult), typeof(logic.ArenaActionProcessor), AvailableAttempts = false, IsCritical = true)]
        OpenArenaStack
    }
}
