/*
 * Holds the string keys for profile and record fields in one place, so that each name is written
 * only once. Most values are the constant's name in PascalCase, but several differ, as noted
 * below. Because these are const, the compiler copies the values into every assembly that uses
 * them. Changing a value therefore needs those assemblies to be rebuilt as well.
 */
namespace com.fenbenix.td.model
{
	public static class Properties
	{
		/// <summary>
		/// Written "Id", not "ID". String equality in C# is case-sensitive, so the casing must stay
		/// exactly as it is.
		/// </summary>
		public const string ID						= "Id";
		public const string LOGIN					= "Login";
		public const string NAME					= "Name";
		public const string FACEBOOKNAME			= "FacebookName";
		public const string AVATARURL				= "AvatarURL";
		public const string FACEBOOKAVATARURL		= "FacebookAvatarURL";
		public const string LEVEL					= "Level";
		public const string EXP						= "Exp";
		public const string SCORE					= "Score";
		public const string EVENTSCORE				= "EventScore";
		public const string POSITION				= "Position";
		public const string SILVER					= "Silver";
		public const string GOLD					= "Gold";
		public const string REAL					= "Real";
		public const string CARDLIMIT				= "CardLimit";
		public const string CARDCOUNT				= "CardCount";
		public const string PROGRESSLEVEL			= "ProgressLevel";
		/// <summary>
		/// From here to TUTORIALSTEPS, each value except PREMIUMSHOP and GRINDS has the same text
		/// as the matching ProfileParts member name, such as "CurrentCollection" and
		/// ProfileParts.CurrentCollection.
		/// </summary>
		public const string CURRENTCOLLECTION		= "CurrentCollection";
		public const string BUFFERCOLLECTION		= "BufferCollection";
		public const string TALENTS					= "Talents";
		public const string PERSONALSHOP			= "PersonalShop";
		public const string PREMIUMSHOP				= "PremiumShop";
		public const string TOWERDECK				= "TowerDeck";
		public const string MAGICDECK				= "MagicDeck";
		public const string STORYLEVELS				= "StoryLevels";
		/// <summary>
		/// Has the same text as the combined ProfileParts.Grinds flag, not as any single grind bit
		/// such as GrindStatistics.
		/// </summary>
		public const string GRINDS					= "Grinds";
		public const string ACHIEVES				= "Achieves";
		public const string FRIENDS					= "Friends";
		public const string TUTORIALSTEPS			= "TutorialSteps";
		public const string BUFFS					= "Buffs";
		public const string LASTLEVEL				= "LastLevel";
		public const string LASTMODE				= "LastMode";
		public const string LOOT					= "Loot";
		public const string DAILY					= "Daily";
		public const string DAILYSHARING			= "DailySharing";
		public const string PREORDER				= "Preorder";
		public const string DAILYPROGRESS			= "DailyProgress";
		public const string SYNCHASH				= "SyncHash";
		public const string KEY						= "Key";
		public const string CATEGORY				= "Category";
		public const string POWER					= "Power";
		public const string EVOLBONUS				= "EvolBonus";
		public const string EVOLLEVEL				= "EvolLevel";
		public const string STATUS					= "Status";
		public const string SOURCE					= "Source";
		public const string PARAMS					= "Params";
		public const string DATE					= "Date";
		public const string LEVELKEY				= "LevelKey";
		public const string MODE					= "Mode";
		public const string WINS					= "Wins";
		public const string LOSES					= "Loses";
		public const string GAMESCOUNT				= "GamesCount";
		public const string STARS					= "Stars";
		public const string LEVELSL					= "LevelSL";
		public const string INDEX					= "Index";
		/// <summary>
		/// The "Id" suffix follows the casing of ID, as FACEBOOKID does too.
		/// </summary>
		public const string CARDID					= "CardId";
		public const string COMPLETED				= "Completed";
		public const string PROGRESS				= "Progress";
		public const string LASTMODIFY				= "LastModify";
		public const string TYPE					= "Type";
		public const string KIND					= "Kind";
		public const string DESCRIPTION				= "Description";
		public const string STATE					= "State";
		public const string CARDS					= "Cards";
		public const string FACEBOOKID				= "FacebookId";
		public const string CURRENTOFFER			= "CurrentOffer";
		public const string FLAGS					= "Flags";
		public const string LASTSESSIONRESULT		= "LastSessionResult";
		public const string RATEWINSCOUNTER			= "RateWinsCounter";
		public const string FACEBOOKLIKEWINSCOUNTER	= "FacebookLikeWinsCounter";
		/// <summary>
		/// The value "TestKA" does not follow the constant's name, so search by the value, not by
		/// the name.
		/// </summary>
		public const string TESTKONTAGENT			= "TestKA";
		public const string OFFERS					= "Offers";
		public const string LASTLOGINDAY			= "LastLoginDay";
		public const string LOGINCOUNT				= "LoginCount";
		public const string OFFERSTATES				= "OfferStates";
		public const string BUYCOUNT				= "BuyCount";
		public const string OFF						= "Off";
		public const string AGECOUNTER				= "AgeCounter";
		public const string ENDTIME					= "EndTime";
		public const string PRICE					= "Price";
		public const string CURRENCY				= "Currency";
		public const string MINPROGRESS				= "MinProgress";
		public const string MAXPROGRESS				= "MaxProgress";
		public const string PLATFORM				= "Platform";
		public const string LASTCONTEXTOFFER		= "LastContextOffer";
		public const string CONTEXTSHOP				= "ContextShop";
		public const string EXPIRETIME				= "ExpireTime";
		public const string TRIGGERCOUNTERS			= "TriggerCounters";
		public const string COUNTER					= "Counter";
		public const string CARDCOLLECTION			= "CardCollection";
		public const string CARDDROPCOUNTERS		= "CardDropCounters";
		/// <summary>
		/// ARENA and VIDEO_REWARDS_CDS have the same text as ProfileParts.Arena and
		/// ProfileParts.VideoRewardsCDs.
		/// </summary>
		public const string ARENA					= "Arena";
		public const string VIDEO_REWARDS_CDS		= "VideoRewardsCDs";
		/// <summary>
		/// Its value "VideoRewardCDValue" differs from the constant name, and the word Reward is
		/// singular.
		/// </summary>
		public const string VIDEO_REWARDS_CD_KEY	= "VideoRewardCDValue";
		/// <summary>
		/// The value is just "Cooldown", not prefixed like the two keys above.
		/// </summary>
		public const string VIDEO_REWARDS_COOLDOWN	= "Cooldown";
	}
}
