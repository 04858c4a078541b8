/*
 * Possible states of a buy dialog: buyable, unaffordable, or card locked.
 */
namespace com.fenbenix.td.gui
{
	public enum DialogStates
	{
		CanBuy,
		NotEnoughMoney,
		CardLocked
	}
}
