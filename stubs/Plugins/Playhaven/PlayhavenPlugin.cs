// Stand-in for the Playhaven plug-in wrapper (PlayhavenPlugin): a plain stand-in, no content to show and nothing tracked.
public static class PlayhavenPlugin
{
	public enum PlacementId
	{
		MAIN,
		FinishLevelId,
		FullComplete
	}

	public static void SendContentRequest(PlacementId placement)
	{
	}

	public static void TrackInAppPurchase(string productId, float price)
	{
	}
}
