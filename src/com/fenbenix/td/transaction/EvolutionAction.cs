/*
 * Requests a card evolution from two card ids under the fixed type EvolCard. The ids go out as
 * "first" and "second" child elements in XML and as JSON fields of the same names.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class EvolutionAction : ServerAction
    {
        public EvolutionAction()
        {}

        public EvolutionAction(string sessionKey, string firstId, string secondId) :
            base(ServerActionTypes.EvolCard, sessionKey)
        {
            FirstId = firstId;
            SecondId = secondId;
        }

        /// <summary>
        /// Same as the constructor above, with an empty session key.
        /// </summary>
        public EvolutionAction(string firstId, string secondId) :
            this(string.Empty, firstId, secondId)
        {}

        [JsonName("first")]
        [XmlElement("first")]
        public string FirstId { get; set; }

        [XmlElement("second")]
        [JsonName("second")]
        public string SecondId { get; set; }

        public override string ToString()
        {
            return string.Format("[EvolutionAction: FirstId={0}, SecondId={1}]", FirstId, SecondId);
        }
    }
}
