/*
 * Requests a card fuse: one target id plus any number of source ids, with the type fixed to
 * FuseCard. In XML the sources become a "source" element holding one "id" child per entry.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class CardUpgradeAction : ServerAction
    {
        public CardUpgradeAction()
        {}

        public CardUpgradeAction(string sessionKey, string targetId, params string[] sourceIds) : 
            base(ServerActionTypes.FuseCard, sessionKey)
        {
            TargetId = targetId;
            SourceIds = sourceIds;
        }

        /// <summary>
        /// The session key defaults to string.Empty, and the params array is passed on unchanged.
        /// </summary>
        public CardUpgradeAction(string targetId, params string[] sourceIds) :
            this(string.Empty, targetId, sourceIds)
        {}

        [JsonName("target")]
        [XmlElement("target")]
        public string TargetId { get; set; }

        [XmlArray("source")]
        [XmlArrayItem("id")]
        [JsonName("source")]
        public string[] SourceIds { get; set; }

        /// <summary>
        /// Reports only how many sources there are, or "null" when the array is unset.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[CardUpgradeAction: TargetId={0}, SourceIdsCount={1}]", TargetId, SourceIds == null ? "null" : SourceIds.Length.ToString());
        }
    }
}
