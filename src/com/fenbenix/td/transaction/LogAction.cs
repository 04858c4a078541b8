/*
 * Carries a Unity log entry (its type, message and stack trace) and a profile id to the server
 * under the fixed type Report.
 */
using System.Xml.Serialization;
using JsonFx.Json;
using UnityEngine;

namespace com.fenbenix.td.transaction
{
    public class LogAction : ServerAction
    {
        /// <summary>
        /// The base receives the type alone, with no session key argument.
        /// </summary>
        public LogAction(string profileId, LogType logType, string msg, string stackTrace) :
            base(ServerActionTypes.Report)
        {
            ProfileId = profileId;
            LogType = logType;
            Msg = msg;
            StackTrace = stackTrace;
        }

        [JsonName("profileId")]
        [XmlAttribute("profileId")]
        public string ProfileId { get; set; }

        [JsonName("logType")]
        [XmlAttribute("logType")]
        public LogType LogType { get; set; }

        [JsonName("msg")]
        [XmlAttribute("msg")]
        public string Msg { get; set; }

        [JsonName("stackTrace")]
        [XmlAttribute("stackTrace")]
        public string StackTrace { get; set; }

        public override string ToString()
        {
            return string.Format("[LogAction: ProfileId={0}, LogType={1}, Msg={2}, StackTrace={3}]", ProfileId, LogType, Msg, StackTrace);
        }
    }
}
