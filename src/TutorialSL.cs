using System.Xml.Serialization;

/// <summary>
/// The "tutorial" resource: blocks of steps, each started by its trigger.
/// </summary>
public class TutorialSL
{
	[XmlArray("data"), XmlArrayItem(typeof(TutorialBlock), ElementName = "block")]
	public TutorialBlock[] blocks;
}

public class TutorialBlock
{
	[XmlAttribute("id")]
	public string id;
	[XmlAttribute("trigger")]
	public TutorialTrigger trigger;
	[XmlAttribute("triggerValue")]
	public string triggerValue = string.Empty;
	[XmlArray("actions"), XmlArrayItem(typeof(TutorialAction), ElementName = "action")]
	public TutorialAction[] actions;
}
