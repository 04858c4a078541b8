/*
 * A result whose "ret" is a SessionReward. Experience and silver are split into base, life, bonus
 * and total parts, and score into base, life and total. Stars, a level-up flag and a
 * new-high-score flag complete it.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("result")]
    public class SessionActionResult : ServerActionResult
    {
        [XmlElement("ret")]
        [JsonName("ret")]
        public SessionReward Return { get; set; }
    }

    /// <summary>
    /// Only JSON names are declared, so XML uses the property names.
    /// </summary>
    public class SessionReward
    {
        [JsonName("baseExp")]
        public int BaseExp { get; set; }

        [JsonName("lifeExp")]
        public int LifeExp { get; set; }

        [JsonName("bonusExp")]
        public int BonusExp { get; set; }

        [JsonName("totalExp")]
        public int TotalExp { get; set; }

        [JsonName("baseSilver")]
        public int BaseSilver { get; set; }

        [JsonName("lifeSilver")]
        public int LifeSilver { get; set; }

        [JsonName("bonusSilver")]
        public int BonusSilver { get; set; }

        [JsonName("totalSilver")]
        public int TotalSilver { get; set; }

        [JsonName("baseScore")]
        public int BaseScore { get; set; }

        [JsonName("lifeScore")]
        public int LifeScore { get; set; }

        /// <summary>
        /// Score has no bonus part, unlike experience and silver.
        /// </summary>
        [JsonName("totalScore")]
        public int TotalScore { get; set; }

        [JsonName("stars")]
        public int Stars { get; set; }

        [JsonName("levelUp")]
        public bool LevelUp { get; set; }

        [JsonName("newHighScore")]
        public bool NewHighScore { get; set; }
    }
}
