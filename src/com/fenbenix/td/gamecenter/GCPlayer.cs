using com.fenbenix.td.core;


namespace com.fenbenix.td.gamecenter
{
	/// <summary>
	/// This is a struct, so copies taken from a list or dictionary are separate, and setting active
	/// or toggled on a copy leaves the stored value unchanged.
	/// </summary>
	public struct GCPlayer
	{
		public bool isMe;

		public string playerID;

		public string alias;

		public bool isFriend;

		public bool isAuthenticated;

		public FriendBonus bonus;

		// Если флаг установлен - идёт запрос на добавление друга
		public bool active;

		// Иконка запроса активная/неактивная
		public bool toggled;

	} // end struct;
}
