/*
 * Builds a request that sends a device token with an installation id and an object id. Each value
 * is written as an attribute of an "action" element or as a JSON field of the same name.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class AndroidDeviceTokenAction : ServerAction
    {
        public AndroidDeviceTokenAction()
        {}

        /// <summary>
        /// The caller chooses the action type. The session key passed to the base is always empty.
        /// </summary>
        public AndroidDeviceTokenAction(ServerActionTypes type, string deviceToken, string installationId, string objectId)
            : base(type, string.Empty)
        {
            DeviceToken = deviceToken;
            InstallationId = installationId;
            ObjectId = objectId;
        }

        [XmlAttribute("deviceToken")]
        [JsonName("deviceToken")]
        public string DeviceToken { get; set; }

        [JsonName("installationId")]
        [XmlAttribute("installationId")]
        public string InstallationId { get; set; }

        [JsonName("objectId")]
        [XmlAttribute("objectId")]
        public string ObjectId { get; set; }

        public override string ToString()
        {
            return string.Format("[AndroidDeviceTokenAction: DeviceToken={0}, InstallationId={1}, ObjectId={2}]", DeviceToken, InstallationId, ObjectId);
        }
    }
}
