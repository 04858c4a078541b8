/*
 * Hides a panel's button while the player's progress is below mapRestrict, unless all panels are
 * forced open. The button is hidden with a zero scale rather than deactivated, and Restricted
 * mirrors its visibility.
 */
using UnityEngine;


public class RestrictController : MonoBehaviour 
{
	public int mapRestrict = 0;
	public GameObject button;

	public UIPanelController uiPanelController;

	private UITweenContainer _blinkTween;

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="RestrictController"/> is restricted.
	/// </summary>
	/// <value><c>true</c> if restricted; otherwise, <c>false</c>.</value>
	public bool Restricted {get;set;}

	void Awake()
	{
		uiPanelController.EventStartActivating += OnStartActivating;
		uiPanelController.EventActivated += OnActivated;
		uiPanelController.EventStartDeactivating += OnDiactivated;
	}

	private void OnStartActivating (object sender, System.EventArgs e)
	{
		// Before activation the button can only be hidden; it is shown again in OnActivated. With
		// mapRestrict 3 and progress index 2, it stays hidden.
		if ((mapRestrict > ProfileManager.Instance.Profile.GetProgressLevelIndex()) && !ProfileManager.Instance.Profile.openAllPanels)
		{
			button.transform.localScale = Vector3.zero;
			Restricted = true;
		}
	}

	private void OnActivated (object sender, System.EventArgs e)
	{
		// The check runs again after activation and settles visibility both ways, because progress
		// may have changed.
		if ((mapRestrict <= ProfileManager.Instance.Profile.GetProgressLevelIndex()) || ProfileManager.Instance.Profile.openAllPanels)
		{
			button.transform.localScale = Vector3.one;
			Restricted = false;
		}
		else
		{
			button.transform.localScale = Vector3.zero;
			Restricted = true;
		}
	}

	private void OnDiactivated (object sender, System.EventArgs e)
	{
		
	}
}
