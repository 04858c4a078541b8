/*
 * Sizes a background to the screen height every frame and keeps exactly one of three tab
 * checkboxes checked, chosen by the clicked object's name.
 */
using UnityEngine;

public class ScoreMenuController : MonoBehaviour
{
	public UICheckbox friendsTab;

	public UICheckbox worldTab;

	public UICheckbox mapTab;

	public GameObject bg;

	public float dy = 144.0f;
	public float scaleX = 854.0f;

	private void Start()
	{
		// Height is Screen.height minus dy; for example, 720 - 144 gives 576. Width stays scaleX.
		bg.transform.localScale = new Vector3(scaleX, Screen.height - dy, 1.0f);
	}

	private void Update()
	{
		bg.transform.localScale = new Vector3(scaleX, Screen.height - dy, 1.0f);
    }
	
	public void OnClickTabHandler(GameObject go)
	{
		// All tabs are cleared first, so a name that matches none leaves every tab unchecked.
		friendsTab.isChecked = false;
		worldTab.isChecked = false;
		mapTab.isChecked = false;
		if (go.name == "FriendsTab")
		{
			friendsTab.isChecked = true;
		}
		else if (go.name == "WorldTab")
		{
			worldTab.isChecked = true;
		}
		else if (go.name == "MapsTab")
		{
			mapTab.isChecked = true;
		}
	}
}
