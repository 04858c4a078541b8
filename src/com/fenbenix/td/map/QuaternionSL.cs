/*
 * XML-bound rotation read from four attributes and turned into a Unity Quaternion.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace com.fenbenix.td.map
{
    /// <summary>
    /// Serializable rotation; a missing w keeps the identity's 1.
    /// </summary>
    [System.Serializable]
    public class QuaternionSL
    {
        [XmlAttribute("x")]
        public float X;

        [XmlAttribute("y")]
        public float Y;

        [XmlAttribute("z")]
        public float Z;

        [XmlAttribute("w")]
        public float W = 1;

        public Quaternion GetRotation()
        {
            // The components are used as read, without normalising, so x, y and z at 0 with w at 1
            // give the identity.
            return new Quaternion(X, Y, Z, W);
        }
    }
}
