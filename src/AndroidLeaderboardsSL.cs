/*
 * Maps XML-loaded leaderboard ids to their Android ids. The first lookup builds a dictionary from
 * the deserialized array, and later lookups are answered from that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable]
public class AndroidLeaderboardsSL
{
	[XmlArray("leaderboards")]
	[XmlArrayItem(typeof(AndroidLeaderboard), ElementName = "leaderboard")]
	public AndroidLeaderboard[] Collection;

	private Dictionary<string, AndroidLeaderboard> _cache;

	public string GetAndroidId(string originalId)
	{
		if (_cache == null)
		{
			CreateCache();
		}

		AndroidLeaderboard lb;
		// An id absent from Collection yields an empty string rather than null.
		return _cache.TryGetValue(originalId, out lb) ? lb.AndroidId : string.Empty;
	}

	private void CreateCache()
	{
		_cache = new Dictionary<string, AndroidLeaderboard>();
		foreach (var l in Collection)
		{
			_cache.Add(l.Id, l);
		}
	}
}

[Serializable]
public class AndroidLeaderboard
{
	[XmlAttribute("id")]
	public string Id = string.Empty;
	[XmlAttribute("android_id")]
	public string AndroidId = string.Empty;
}
