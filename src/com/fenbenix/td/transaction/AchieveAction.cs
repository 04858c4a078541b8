/*
 * Data shapes for an achievement forecast reply: a result whose "ret" holds an array of
 * AchieveStatus key/progress pairs.
 */
using System;
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class AchieveStatus
    {
        public AchieveStatus()
        {

        }

        /// <summary>
        /// JSON reads these as "key" and "progress". With no Xml attributes, XML uses the property
        /// names.
        /// </summary>
        public AchieveStatus(string achieveKey, int progress)
        {
            Key = achieveKey;
            Progress = progress;
        }

        [JsonName("key")]
        public string Key { get; set; }
        [JsonName("progress")]
        public int Progress { get; set; }
    }

    [XmlRoot("result")]
    public class ForecastAchieveActionResult : ServerActionResult
    {
        public ForecastAchieveActionResult()
        {

        }

        [XmlElement("ret")]
        [JsonName("ret")]
        public AchieveStatus[] Return { get; set; }
    }
}
