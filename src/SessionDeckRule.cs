/// <summary>
/// Deck choice rule for a session; MANUAL is its only value.
/// </summary>
public enum SessionDeckRule
{
	MANUAL
}
