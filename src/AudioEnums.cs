/// <summary>
/// The music sets AudioManager starts.
/// </summary>
public enum MusicList
{
	GAME_MUSIC,
	MENU_MUSIC,
	CREDITS_MUSIC,
	LEVEL_SELECT_MUSIC
}

/// <summary>
/// The volume channel a sound object belongs to.
/// </summary>
public enum AudioType
{
	SOUND,
	MUSIC,
	AMBIENT,
	VOICE
}
