/*
 * Map layout kinds, grid or spatial, named in XML as written.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
    public enum MapType
    {
        [XmlEnum("Grid")]       Grid,
        [XmlEnum("Spatial")]    Spatial
    }
}
