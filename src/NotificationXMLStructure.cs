using System.Xml.Serialization;
using com.fenbenix.td.core;
using com.fenbenix.td.map;

/// <summary>
/// A character's line in a level dialog; hints are shown when it is dismissed.
/// </summary>
public class TalkSL : NotificationSL {
    [XmlElement("characterName")] public string characterName;
    [XmlElement("characterIcon")] public string characterIcon;
    [XmlElement("story")] public bool story;
    [XmlElement("skipWithController")] public bool skipWithController;
    [XmlArray("unblock_cards"), XmlArrayItem("card")] public string[] unblock_cards;
    [XmlArray("hints"), XmlArrayItem("hint")] public HintSL[] hints;
}

/// <summary>
/// A hint pointing at a map object (by tag and entity name), a GUI element or the camera.
/// </summary>
public class HintSL : NotificationSL {
    [XmlElement("type")] public HintTypes type;
    [XmlElement("snapObject")] public string snapObject;
    [XmlElement("snapObjectName")] public string snapObjectName;
    [XmlElement("snapObjects")] public string snapObjects;
    [XmlElement("snapObjectsName")] public string snapObjectsName;
}

/// <summary>
/// Map dialog: its talks and cutscene start when the trigger fires. A dialog without <talks> (a
/// cutscene alone) keeps an empty list.
/// </summary>
public class DialogSL {
    [XmlElement("trigger")] public DialogTriggerSL trigger;
    [XmlArray("talks"), XmlArrayItem("talk")] public TalkSL[] talks = new TalkSL[0];
    [XmlElement("cutscene")] public CutsceneSL cutscene;
}

/// <summary>
/// value is a time in seconds, a wave or stage number, or a fire count, after type; valueString
/// names a tower or card.
/// </summary>
public class DialogTriggerSL {
    [XmlAttribute("type")] public DialogTriggerTypes type;
    [XmlAttribute("value")] public float value;
    [XmlAttribute("valueString")] public string valueString;
}

public class CutsceneSL {
    [XmlAttribute("prefab")] public string prefab;
    [XmlAttribute("cameraAnimation")] public string cameraAnimation;
    [XmlAttribute("destroyObject")] public string destroyObject;
    [XmlAttribute("duration")] public float duration;
    [XmlAttribute("hideHUD")] public bool hideHUD;
    [XmlAttribute("dontDestroy")] public bool dontDestroy;
    [XmlElement("location")] public CutsceneLocationSL location;
    [XmlElement("rotation")] public Vector3SL rotation;
}

/// <summary>
/// A tile name wins over the position.
/// </summary>
public class CutsceneLocationSL {
    [XmlAttribute("tile")] public string tile;
    [XmlElement("position")] public Vector3SL position;
}
