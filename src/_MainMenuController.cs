/*
 * Switches main menu panels behind a tint transition. A button click records the button's name as
 * currentState and plays the tint and AutoTweener backward. TintFinishHandler then plays them
 * forward, activates the panels for the recorded name and clears it. The name constants must match
 * the GameObject names of the clicked buttons.
 */
using UnityEngine;

public class _MainMenuController : MonoBehaviour {
	public static string PLAY_BUTTON_NAME = "PlayButton";
	public static string SCORE_BUTTON_NAME = "ScoreButton";
	public static string TALENTS_BUTTON_NAME = "TalentButton";
	public static string COLLECTION_BUTTON_NAME = "CollectionButton";
	public static string BACK_BUTTON_NAME = "BackButton";

	public TweenColor tweenTint;

	public GameObject mainPanel;
	public GameObject levelSelectPanel;
	public GameObject scorePanel;
	public GameObject talentsPanel;
	public GameObject collectionPanel;
	public GameObject backButton;
	public GameObject tintGO;
	public GameObject topPanel;
	public GameObject splashPanel;

	private AutoTweener at;

	public string currentState = "mainMenu";

	void Start () {
		// Sizes the tint object to the screen's pixel width and height so it spans the view.
		tintGO.transform.localScale = new Vector3(Screen.width, Screen.height, 1.0f);
		mainPanel.SetActive(true);
		splashPanel.SetActive(true);
		talentsPanel.SetActive(false);
		collectionPanel.SetActive(false);
		tintGO.SetActive(true);
		levelSelectPanel.SetActive(false);
		scorePanel.SetActive(false);
		backButton.SetActive(false);
		// Takes the first AutoTweener under GUICamera, which TintPlay drives together with
		// tweenTint.
		at = GameObject.Find("GUICamera").GetComponentInChildren<AutoTweener>();
	}

	public void OnClickButtonHandler(GameObject go) {
		currentState = go.name;
		TintPlay(false);
	}

	public void TintPlay(bool isForward) {
		tweenTint.Play(isForward);
		at.Play(isForward);
	}

	/// <summary>
	/// Applies the panel change recorded by OnClickButtonHandler and then clears it, so a second
	/// call only replays the tint.
	/// </summary>
	void TintFinishHandler () {
		TintPlay(true);

		if (currentState == PLAY_BUTTON_NAME) {
			mainPanel.SetActive(false);
			levelSelectPanel.SetActive(true);
			backButton.SetActive(true);
		}
		else if (currentState == SCORE_BUTTON_NAME) {
			mainPanel.SetActive(false);
			levelSelectPanel.SetActive(false);
			scorePanel.SetActive(true);
			backButton.SetActive(true);
		}
		else if (currentState == TALENTS_BUTTON_NAME) {
			talentsPanel.SetActive(true);
			levelSelectPanel.SetActive(false);
			backButton.SetActive(true);
		}
		else if (currentState == COLLECTION_BUTTON_NAME) {
			collectionPanel.SetActive(true);
			levelSelectPanel.SetActive(false);
			backButton.SetActive(true);
		}
		else if (currentState == BACK_BUTTON_NAME) {
			// Back moves up one level: level select or score return to the main panel, while
			// talents or collection return to level select.
			if (levelSelectPanel.activeSelf || scorePanel.activeSelf) {
				mainPanel.SetActive(true);
				levelSelectPanel.SetActive(false);
				scorePanel.SetActive(false);
				backButton.SetActive(false);
			}
			else {
				levelSelectPanel.SetActive(true);
				talentsPanel.SetActive(false);
				collectionPanel.SetActive(false);
			}
		}

		currentState = string.Empty;
	}
}
