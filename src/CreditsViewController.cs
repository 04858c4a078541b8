/*
 * Builds a scrolling credits list from XML-mapped credit data and scrolls it while its panel is
 * active. Each section has a title and member names. On the first activation, every section is
 * instantiated under the container with CreditSectionController rows, and dy accumulates the
 * height used. Later activations reuse those rows. Update then moves the container up one unit per
 * frame. Once the whole list has passed, it sends OnClick to the back button.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class CreditsSL {
	[XmlArrayItemAttribute(typeof(CreditsSection), ElementName = "section")]
	[XmlArray("data")]
	public CreditsSection[] sections;
}

[Serializable]
public class CreditsSection 
{
	[XmlArrayItemAttribute(typeof(CreditsMember), ElementName = "member")]
	[XmlArray("members")]
	public CreditsMember[] members;
	[XmlAttribute("title")]
	public string title = string.Empty;
}

[Serializable]
public class CreditsMember
{
	[XmlAttribute("name")]
	public string name = string.Empty;
}

public class CreditsViewController : Mediator {
    private const string _panelName = "CreditsViewController";
	
	public GameObject SectionPrefab;
	public int sectionNum;
	public Transform container;
	public float dy;
	public float tweenDy;
	public CreditsSL _credits;

    public GameObject backButton;
    public UIPanelController panelController;

    [SerializeField]
    private PadControllerClick _click;

    public override void Awake() {
        base.Awake();

        _credits = ResourceManager.Instance.Credits;

        panelController.EventStartActivating += OnActivate;
        panelController.EventStartDeactivating += OnDeactivate;

        speed = 1;
        // Height is halved in the editor and on retina platforms, so the scroll start and end
        // positions both use the reduced value.
        height = Screen.height;
        if (Application.isEditor || Platforms.IsRetina)
        {
            height /= 2;
        }
    }

    private void OnActivate(object sender, EventArgs e) {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
            MessageBoxManager.Instance.ShowPadHelper(_panelName, GamePadHelpController.getConfigCredits(), MessageBoxManager.PadHelpPriorities.Top, true);

            // The back button gets a PadControllerClick if it lacks one, so either of two pad
            // buttons can press it.
            _click = backButton.GetComponent<PadControllerClick>();
            if (_click == null) {
                _click = backButton.AddComponent<PadControllerClick>();
            }

            _click.KeysForClick = new ControllerButtons[] { ControllerButtons.BUTA, ControllerButtons.BUTB };
        }

        // Sections are built only once; running this again would append duplicate sections and
        // push dy further down.
        if (!_firstActivate) {
            dy = -30;
            for (int i = 0; i < _credits.sections.Length; i++) {
                addSection(_credits.sections[i]);
            }
            _firstActivate = true;
        }

        _playing = true;

        AudioManager.Instance.StartMusic(MusicList.CREDITS_MUSIC, null, true);
        // Resetting tweenDy restarts the scroll from the bottom on every activation.
        tweenDy = 0;
    }

    private void OnDeactivate(object sender, EventArgs e) {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
            MessageBoxManager.Instance.HidePadHelper(_panelName);

            if (_click != null) {
                _click.KeysForClick = null;
            }           
        }

        _playing = false;

        AudioManager.Instance.StartMusic(MusicList.MENU_MUSIC, null, true);
    }

    private float speed;
    private float height;
    private bool _firstActivate = false;
	private bool _playing = false;

    public override void Update() {
		if (_playing)
		{
			tweenDy+=speed;
			container.localPosition = new Vector3(100f, -height + 168f + tweenDy, 0f);

			// With height 384 and dy -500, scrolling ends when tweenDy reaches 500 + 216 = 716.
			// Setting it to -1000 keeps the check from firing again right after the back click.
			if (tweenDy >= Mathf.Abs(dy) + (height - 168f))
			{
				tweenDy = -1000;
				backButton.SendMessage("OnClick");
			}
		}
	}


	public void addSection(CreditsSection section)
	{
		sectionNum++;
		// Each section takes 80 units for its heading plus 30 per member, matching
		// CreditSectionController's row spacing.
		dy -= 80;
		GameObject sectionObj = (GameObject) Instantiate(SectionPrefab);
		CreditSectionController sectionControler =sectionObj.GetComponent<CreditSectionController>();
		sectionObj.transform.parent = container;
		sectionObj.transform.localScale=Vector3.one;
		sectionObj.transform.localPosition = new Vector3(250f, dy, 0f);
		sectionControler.sectionLabel.text = Localization.instance.Get(section.title);
		for (int i = 0; i < section.members.Length; i++)
		{
			sectionControler.addNameLabel(Localization.instance.Get(section.members[i].name));
			dy -= 30;
		}
	}
}
