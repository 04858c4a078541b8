/// <summary>
/// Keys of the game preferences.
/// </summary>
public static class PreferenceNames
{
	/// <summary>
	/// Each key is a const string, so its value is copied into calling code when that code is
	/// compiled. Changing a value here takes effect only after callers are rebuilt, and lookups
	/// with the new string will not match data saved under the old one.
	/// </summary>
	public const string DEBUG = "debug";
	/// <summary>
	/// The version is split into major, minor and build parts, each kept under its own key.
	/// </summary>
	public const string MAJOR_VERSION = "majorVersion";
	public const string MINOR_VERSION = "minorVersion";
	public const string BUILD_VERSION = "buildVersion";
	public const string LOCALE = "locale";
	public const string ASSET_BUNDLE_URL = "assetBundleURL";
	public const string ASSET_BUNDLE_DEBUG_URL = "assetBundleDebugURL";
	public const string SERVER_URL = "serverUrl";
	public const string GAME_OVER_DELAY = "gameOverDelay";
	public const string WAVES_LIMIT = "wavesLimit";
	public const string PATH_HINTS_SPEED = "pathHintsSpeed";
	public const string HINTS_DELAY = "hintsDelay";
	public const string NEXT_WAVE_BONUS = "nextWaveBonus";
	public const string HOLD_DELAY = "holdDelay";
	public const string SALE_PERCENT = "salePercent";
	public const string DECK_PANEL_ACTIVATE_TIMEOUT = "deckPanelActivateTimeout";
	public const string GLOBAL_MAGIC_COOLDOWN = "globalMagicCooldown";
	/// <summary>
	/// Upkeep settings come in two tiers, each pairing a count key with a percent key, and the tier
	/// numeral in each name matches the one in its string.
	/// </summary>
	public const string UPKEEP_1_COUNT = "upkeep1Count";
	public const string UPKEEP_2_COUNT = "upkeep2Count";
	public const string UPKEEP_1_PERCENT = "upkeep1Percent";
	public const string UPKEEP_2_PERCENT = "upkeep2Percent";
	public const string ONE_MORE_CHANCE = "oneMoreChance";
	public const string CARDS_LIMIT = "cardsLimit";
	public const string DAILY_BONUS_RG = "dailyBonusRG";
	/// <summary>
	/// The string ends in CompletedMap, unlike the constant name, so search by the string when
	/// tracing saved data.
	/// </summary>
	public const string DAILY_BONUS_MAP_KEY = "dailyBonusCompletedMap";
	public const string DECREASE_CHANCE = "decreaseChance";
	public const string VISUAL_DAMAGE_COEF = "visualDamageCoef";
	public const string SOCIAL_SHARING = "socialSharing";
	public const string RATE_LEVEL_RESTRICTION = "rateLevelRestriction";
	public const string RATE_WINS_RESTRICTION = "rateWinsRestriction";
	public const string SOUND_MUTE = "soundMute";
	public const string MUSIC_MUTE = "musicMute";
	public const string VOICE_MUTE = "voiceMute";
	public const string SOUND_VOLUME = "soundVolume";
	public const string MUSIC_VOLUME = "musicVolume";
	public const string VOICE_VOLUME = "voiceVolume";
	/// <summary>
	/// Bonus keys come in two sets, plain and survival, and the survival strings start with surv.
	/// Within each set the XP and score keys cover a saved life, all lives saved and saved money,
	/// while silver has keys only for a saved life and for all lives saved.
	/// </summary>
	public const string XP_BONUS4SAVED_LIFE = "xpBonus4SavedLife";
	public const string XP_BONUS4SAVES_ALL_LIFES = "xpBonus4SavesAllLifes";
	public const string XP_BONUS4SAVED_MONEY = "xpBonus4SavedMoney";
	public const string SILVER_BONUS4SAVED_LIFE = "silverBonus4SavedLife";
	public const string SIVLER_BONUS4SAVES_ALL_LIFES = "silverBonus4SavesAllLifes";
	/// <summary>
	/// The score strings begin with a capital S, unlike the other bonus strings, so any code that
	/// builds or matches these keys must keep that case.
	/// </summary>
	public const string SCORE_BONUS4SAVED_LIFE = "ScoreBonus4SavedLife";
	public const string SCORE_BONUS4SAVES_ALL_LIFES = "ScoreBonus4SavesAllLifes";
	public const string SCORE_BONUS4SAVED_MONEY = "ScoreBonus4SavedMoney";
	public const string SURV_XP_BONUS4SAVED_LIFE = "survXpBonus4SavedLife";
	public const string SURV_XP_BONUS4SAVES_ALL_LIFES = "survXpBonus4SavesAllLifes";
	public const string SURV_XP_BONUS4SAVED_MONEY = "survXpBonus4SavedMoney";
	public const string SURV_SILVER_BONUS4SAVED_LIFE = "survSilverBonus4SavedLife";
	/// <summary>
	/// The constant says SAVED, but its string uses Saves like the other all-lives keys, so search
	/// by the string, not by the name.
	/// </summary>
	public const string SURV_SILVER_BONUS4SAVED_ALL_LIFES = "survSilverBonus4SavesAllLifes";
	public const string SURV_SCORE_BONUS4SAVED_LIFE = "survScoreBonus4SavedLife";
	public const string SURV_SCORE_BONUS4SAVES_ALL_LIFES = "survScoreBonus4SavesAllLifes";
	public const string SURV_SCORE_BONUS4SAVED_MONEY = "survScoreBonus4SavedMoney";
	public const string A1 = "A1";
	public const string D = "D";
	/// <summary>
	/// Starts with a capital M, unlike most strings here.
	/// </summary>
	public const string MULTIPLIER = "Multiplier";
	/// <summary>
	/// Camera control keys hold zoom and pan speeds, a default angle, and separate sensitivities
	/// for drag, zoom and rotate gestures.
	/// </summary>
	public const string ZOOM_SPEED = "zoomSpeed";
	public const string PAN_SPEED = "panSpeed";
	public const string DEFAULT_ANGLE = "defaultAngle";
	public const string DRAG_SENSITIVE = "dragSensitive";
	public const string ZOOM_SENSITIVE = "zoomSensitive";
	public const string ROTATE_SENSITIVE = "rotateSensitive";
	public const string DAILY_SHOP_CARD_RG = "dailyShopCardRG";
	public const string ONE_MORE_BTN_PRICE = "oneMoreBtnPrice";
	/// <summary>
	/// The default camera position and its look-at point take three keys each, one per axis, six
	/// keys in all.
	/// </summary>
	public const string DEFAULT_CAMERA_X = "defaultCameraX";
	public const string DEFAULT_CAMERA_Y = "defaultCameraY";
	public const string DEFAULT_CAMERA_Z = "defaultCameraZ";
	public const string DEFAULT_CAMERA_LOOK_X = "defaultCameraLookX";
	public const string DEFAULT_CAMERA_LOOK_Y = "defaultCameraLookY";
	public const string DEFAULT_CAMERA_LOOK_Z = "defaultCameraLookZ";
	/// <summary>
	/// Login names are bounded by a minimum and a maximum length key, and four keys hold the
	/// allowed character sets: special, Latin, Cyrillic and other.
	/// </summary>
	public const string LOGIN_MIN_LENGTH = "loginMinLength";
	public const string LOGIN_MAX_LENGTH = "loginMaxLength";
	public const string LOGIN_SPECIAL_VALID_CHARS = "loginSpecialValidChars";
	public const string LOGIN_LATIN_VALID_CHARS = "loginLatinValidChars";
	public const string LOGIN_CYRILLIC_VALID_CHARS = "loginCyrillicValidChars";
	public const string LOGIN_OTHER_VALID_CHARS = "loginOtherValidChars";
	/// <summary>
	/// The flying, swarm and immune bonus keys share the HPSBonus suffix in their strings.
	/// </summary>
	public const string FLY_HPS_BONUS = "flyHPSBonus";
	public const string SWARM_HPS_BONUS = "swarmHPSBonus";
	public const string IMMUNE_HPS_BONUS = "immuneHPSBonus";
	public const string HEALER_COUNT_COEF = "healerCountCoef";
	/// <summary>
	/// The reference tower's DPS and cost each have their own key.
	/// </summary>
	public const string REFERENCE_TOWER_DPS = "referenceTowerDPS";
	public const string REFERENCE_TOWER_COST = "referenceTowerCost";
	public const string RATE_DISABLED = "rateDisabled";
	/// <summary>
	/// The penalty step and the win step are stored as two separate keys.
	/// </summary>
	public const string STEP_PENALTY = "stepPenalty";
	public const string STEP_WIN = "stepWin";
	public const string SAVE_DIR = "saveDir";
	public const string FACEBOOK_OFFER_RG = "facebookOfferRg";
	public const string OFFER_BUY_BUTTON_TEXT = "offerBuyButtonText";
	public const string RARITY_UPGRADE_OPEN = "rarityUpgradeOpen";
	public const string SURVIVAL_SCORE_COEF = "survivalScoreCoef";
	public const string EVENT_SCORE_COEF = "survivalScoreCoef";
	public const string TALENTS_UNLOCKABLE = "talentsUnlockable";
}
