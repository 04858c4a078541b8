/// <summary>
/// What a session deck card reports to its deck panel.
/// </summary>
public enum DeckCardEvents
{
	Select,
	Info,
	InfoTablet,
	UnInfo
}
