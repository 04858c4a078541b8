/// <summary>
/// FirstStep waits for the day's card to be taken, SecondStep shows it taken.
/// </summary>
public enum DailyBonusStates
{
	FirstStep,
	SecondStep
}

/// <summary>
/// Look of one day of the daily bonus strip.
/// </summary>
public enum DBCardsStates
{
	None,
	Unchecked,
	Checked,
	Today
}
