/*
 * Builds the login request under the fixed type Login with an empty session key. It carries an
 * authentication type, an id, a token, a protocol string, a sync hash and a language, each written
 * as an attribute or JSON field.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class LoginAction : ServerAction
    {
        public LoginAction()
        { }

        public LoginAction(LoginTypes loginType, string snid, string token, string protocol, string syncHash, string language)
            : base(ServerActionTypes.Login, string.Empty)
        {
            LoginType = loginType;
            SNId = snid;
            Token = token;
            Protocol = protocol;
            SyncHash = syncHash;
            Language = language;
        }

        /// <summary>
        /// The wire name is "authType", not the property name.
        /// </summary>
        [XmlAttribute("authType")]
        [JsonName("authType")]
        public LoginTypes LoginType { get; set; }

        [JsonName("snid")]
        [XmlAttribute("snid")]
        public string SNId { get; set; }

        [JsonName("token")]
        [XmlAttribute("token")]
        public string Token { get; set; }

        [XmlAttribute("protocol")]
        [JsonName("protocol")]
        public string Protocol { get; set; }

        [JsonName("syncHash")]
        [XmlAttribute("syncHash")]
        public string SyncHash { get; set; }

        [JsonName("language")]
        [XmlAttribute("language")]
        public string Language { get; set; }

        /// <summary>
        /// Puts the token in the text, so anything that logs this string also logs the token.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[LoginAction: Type={0}, LoginType={1}, SNId={2}, Token={3}, Protocol={4}, SyncHash={5}, Language={6}]", Type, LoginType, SNId, Token, Protocol, SyncHash, Language);
        }
    }
}
