/*
 * A result carrying two score tables, the regular leaderboard and an event leaderboard. In XML
 * each entry is its own element named after its array, with no wrapping element.
 */
using System.Xml.Serialization;
using com.fenbenix.td.model;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("result")]
    public class LeaderboardActionResult : ServerActionResult
    {
        public LeaderboardActionResult()
        {
        }
        [XmlElement("leaderboard")]
        [JsonName("leaderboard")]
        public PlayerScorePosition[] Leaderboard { get; set; }
        [XmlElement("eventLeaderboard")]
        [JsonName("eventLeaderboard")]
        public PlayerScorePosition[] EventLeaderboard { get; set; }
    }
}
