/// <summary>
/// Bit numbers of Card.Status, for FlagsHelper.CheckBit and SetBit.
/// </summary>
public static class CardStatusFlags
{
	public const int InShop = 0;
	/// <summary>
	/// The card may be taken over the collection limit (bought cards and their boosters).
	/// </summary>
	public const int UpgradeBooster = 1;
	/// <summary>
	/// Set once the player has seen the card in the collection; clear shows it as new.
	/// </summary>
	public const int UnseenCard = 2;
	public const int New = 3;
	public const int ForgeReady = 4;
	public const int NotVisited = 5;
	public const int InDeck = 6;
	public const int FirstSeen = 7;
}
