/*
 * Sets up the talent menu and links the talent deck, the talent grid and the owning panel. Awake
 * finds the TalentsDeck object, refreshes the grid icons when its free points change and hooks the
 * parent UIPanelController's events. Start fills the grid, builds one decorative strip per talent
 * level and sets the grid's pad controller to left-stick navigation. On activation the menu
 * updates pad selection, hints, unlock effects, profile and tutorial state, then shows a pad
 * helper that is hidden again when deactivation starts.
 */
using UnityEngine;

public class TalentMenuController : MonoBehaviour
{
	public GameObject talentGridStripPrefab;

	public Transform talentGridStripPapa;

	public int rowCount;

	public TalentItemController selectedTalentIcon;

	private TalentDeckController talentDeck;

	public TalentsGridController grid;

	public UIPanelController pan;

	private PadPanelController padPanelController;

	public void Awake()
	{
		// Requires an object named TalentsDeck with a TalentDeckController in the scene, otherwise
		// Awake throws.
		talentDeck = GameObject.Find("TalentsDeck").GetComponent<TalentDeckController>();
		talentDeck.FreePointsChanged += buttonClicked;
		pan = NGUITools.FindInParents<UIPanelController>(base.gameObject);
		if (pan != null)
		{
			// The deck's own OnActivated runs when the panel starts activating; OnDestroy removes
			// only this subscription.
			pan.EventStartActivating += talentDeck.OnActivated;
			pan.EventActivated += EventActivated;
			pan.EventDeactivated += HandlePanEventDeactivated;
			pan.EventStartDeactivating += HandlePanEventStartDeactivating;
		}
	}

	private void HandlePanEventStartDeactivating(object sender, System.EventArgs e)
	{
		// Uses the same key as the ShowPadHelper call in EventActivated, so the matching helper is
		// hidden.
		MessageBoxManager.Instance.HidePadHelper("TalentMenuController");
	}

	private void HandlePanEventDeactivated(object sender, System.EventArgs e)
	{
	}

	private void EventActivated(object sender, System.EventArgs ar)
	{
		// padPanelController is set only in Start, so an activation before Start skips this step.
		if (padPanelController != null)
		{
			// Selection is forced to be skipped until tutorial step4 is completed.
			padPanelController.ForceSkipSelection = !ProfileManager.Instance.Profile.IsComletedTutorial("step4");
			padPanelController.panel_EventActivated(null, null);
		}
		if (HintManager.Instance != null)
		{
			HintManager.Instance.ShowUnlockScreen(UnlockScreen.Talent);
		}
		foreach (TalentItemController talentIcons in grid._talentIconsList)
		{
			talentIcons.ShowUnblockFx();
		}
		// pan is non-null here, because this handler is subscribed only when pan was found.
		ProfileManager.Instance.PanelEnter(pan.gameObject.name);
		TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "TalentsPanel");
		MessageBoxManager.Instance.ShowPadHelper("TalentMenuController", GamePadHelpController.GetConfigTalens(), MessageBoxManager.PadHelpPriorities.Top, true);
	}

	private void OnDestroy()
	{
		if (pan != null)
		{
			pan.EventStartActivating -= talentDeck.OnActivated;
		}
	}

	public void Start()
	{
		GridPlacing();
		GridDecorPlacing();
		padPanelController = grid.GetComponent<PadPanelController>();
		if (padPanelController != null)
		{
			padPanelController.AnalogClickToDown = ControllerAnalogClick.LEFT_STICK_DOWN;
			padPanelController.AnalogClickToUP = ControllerAnalogClick.LEFT_STICK_UP;
			padPanelController.AnalogClickToRight = ControllerAnalogClick.LEFT_STICK_RIGHT;
			padPanelController.AnalogClickToLeft = ControllerAnalogClick.LEFT_STICK_LEFT;
		}
	}

	private void GridPlacing()
	{
		grid.UpdateView();
		grid.TalentActivated += TalentGrid_talentActivated;
	}

	private void GridDecorPlacing()
	{
		for (int i = 0; i < ResourceManager.Instance.Talents.levels.Length; i++)
		{
			// Each strip goes under the parent with unit scale and a z of -10, and its first child
			// label shows the level value; the parent UIGrid then lays out all strips.
			GameObject strip = Object.Instantiate(talentGridStripPrefab);
			strip.transform.parent = talentGridStripPapa;
			strip.transform.localScale = new Vector3(1f, 1f, 1f);
			strip.transform.localPosition = new Vector3(0f, 0f, -10f);
			strip.GetComponentInChildren<UILabel>().text = ResourceManager.Instance.Talents.levels[i].ToString();
		}
		talentGridStripPapa.GetComponent<UIGrid>().Reposition();
	}

	private void TalentGrid_talentActivated(object sender, System.EventArgs e)
	{
		if (null != talentDeck)
		{
			// A sender that is not a Talent sets ActiveTalent to null.
			talentDeck.ActiveTalent = sender as com.fenbenix.td.model.Talent;
		}
	}

	private void buttonClicked(object sender, System.EventArgs e)
	{
		grid.UpdateIcons();
	}
}
