/*
 * Describes an arena request: a type, a session key, a free-form param, card details and a level
 * key, each written under the same name as an XML attribute or JSON field. Every shorter
 * constructor passes its values to the full one, supplying string.Empty for the session key. Where
 * no card is given, they supply Cards.None, int.MinValue and float.MinValue for the card fields.
 */
using System.Xml.Serialization;
using com.fenbenix.td.core;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class ArenaAction : ServerAction
    {
        public ArenaAction()
        {}

        public ArenaAction(ServerActionTypes type, string sessionKey, string param, Cards cardKey, int evolLevel, float fuseLevel, string levelKey)
            : base(type, sessionKey)
        {
            Param = param;
            CardKey = cardKey;
            EvolLevel = evolLevel;
            FuseLevel = fuseLevel;
            LevelKey = levelKey;
        }

        /// <summary>
        /// For calls that send card data but no session key or param.
        /// </summary>
        public ArenaAction(ServerActionTypes type, Cards cardKey, int evolLevel, float fuseLevel, string levelKey) :
            this(type, string.Empty, string.Empty, cardKey, evolLevel, fuseLevel, levelKey)
        {
        }

        public ArenaAction(ServerActionTypes type, string param, Cards cardKey, int evolLevel, float fuseLevel, string levelKey) :
            this(type, string.Empty, param, cardKey, evolLevel, fuseLevel, levelKey)
        {
        }

        /// <summary>
        /// Example: ArenaAction(type, "L1") gives Param "", CardKey None, EvolLevel int.MinValue,
        /// FuseLevel float.MinValue and LevelKey "L1".
        /// </summary>
        public ArenaAction(ServerActionTypes type, string levelKey) :
            this(type, string.Empty, string.Empty, Cards.None, int.MinValue, float.MinValue, levelKey)
        {}

        public ArenaAction(ServerActionTypes type, string param, string levelKey) :
            this(type, string.Empty, param, Cards.None, int.MinValue, float.MinValue, levelKey)
        {}

        [XmlAttribute("param")]
        [JsonName("param")]
        public string Param { get; set; }

        [XmlAttribute("cardKey")]
        [JsonName("cardKey")]
        public Cards CardKey { get; set; }

        [XmlAttribute("evolLevel")]
        [JsonName("evolLevel")]
        public int EvolLevel { get; set; }

        [XmlAttribute("fuseLevel")]
        [JsonName("fuseLevel")]
        public float FuseLevel { get; set; }

        [XmlAttribute("levelKey")]
        [JsonName("levelKey")]
        public string LevelKey { get; set; }

        /// <summary>
        /// Lists every field, so a log line shows which card values were filled in.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[ArenaAction: Type={0}, Param={1} CardKey={2}, EvolLevel={3}, FuseLevel={4} LevelKey={5}]",
                    Type, Param, CardKey, EvolLevel, FuseLevel, LevelKey);
        }
    }
}
