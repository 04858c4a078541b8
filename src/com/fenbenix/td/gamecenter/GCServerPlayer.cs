/*
 * JSON-mapped player record whose id and isMe keys map to playerID and isMe.
 */
using JsonFx.Json;

namespace com.fenbenix.td.gamecenter
{
	public class GCServerPlayer
	{
		[JsonName("id")]
		public string playerID;
		[JsonName("isMe")]
		public bool isMe;

		public GCServerPlayer()
		{
		}

		public GCServerPlayer(string id, bool me)
		{
			playerID = id;
			isMe = me;
		}
	}
}
