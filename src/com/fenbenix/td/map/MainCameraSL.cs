/*
 * Plain XML-bound data for a map's camera: one element holds three nested elements, the
 * controller's numbers are read as attributes, and RectSL turns its four attributes into a Unity
 * Rect.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace com.fenbenix.td.map
{
    /// <summary>
    /// Camera settings of a map: zoom range and angle, start offset and the rectangle the view
    /// stays in.
    /// </summary>
    [System.Serializable]
    public class MainCameraSL
    {
        /// <summary>
        /// Attributes absent from the XML leave the matching fields at 0, and an absent element
        /// leaves its field null.
        /// </summary>
        [XmlElement(typeof(CameraControllerSL), ElementName = "controller")]
        public CameraControllerSL controller;

        [XmlElement(typeof(Vector2SL), ElementName = "offset")]
        public Vector2SL offset;

        [XmlElement(typeof(RectSL), ElementName = "limitRectangle")]
        public RectSL limitRectangle;
    }

    [System.Serializable]
    public class CameraControllerSL
    {
        [XmlAttribute("clipNear")]
        public float clipNear;

        [XmlAttribute("clipFar")]
        public float clipFar;

        [XmlAttribute("defaultAngle")]
        public float defaultAngle;

        [XmlAttribute("zoomStepCount")]
        public int zoomStepCount;

        [XmlAttribute("rotateSensitive")]
        public float rotateSensitive;
    }

    [System.Serializable]
    public class RectSL
    {
        [XmlAttribute("x")]
        public float X;

        [XmlAttribute("y")]
        public float Y;

        [XmlAttribute("width")]
        public float Width;

        [XmlAttribute("height")]
        public float Height;

        public Rect GetRect()
        {
            // X and Y are the minimum corner: x -10, y -5, width 20, height 10 covers -10..10 by
            // -5..5.
            return new Rect(X, Y, Width, Height);
        }
    }
}
