namespace com.fenbenix.td.prerequisits
{
	/// <summary>
	/// Comparison used when a prerequisite is checked; Contains and In cover the tests for
	/// membership in a set.
	/// </summary>
	public enum CompareTypes
	{
		Equals,
		LessThen,
		NotEquals,
		MoreThen,
		LessThenOrEquals,
		MoreThenOrEquals,
		Contains,
		In
	}

	public enum LogicTypes
	{
		AND,
		OR,
		XOR
	}

	public enum SelectTypes
	{
		/// <summary>
		/// Для каждого из свойств пререквизита в наборе подходят все игроки
		/// </summary>
		All,

		/// <summary>
		/// Для каждого из свойств пререквизита в наборе подходит хотя бы один игрок
		/// </summary>
		Any
	}
}
