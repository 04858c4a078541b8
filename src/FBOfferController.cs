/*
 * Handles an offer button tied to a context panel. In invite mode a click sends a friends request.
 * Otherwise a click sets the offer flag and opens the panel. The view refreshes at Start and
 * whenever the profile's Flags change, and UpdateView hides the button in every case.
 */
using System;
using UnityEngine;

using com.fenbenix.td.resource;
using com.fenbenix.td.social;
using com.fenbenix.td.model;





public class FBOfferController : MonoBehaviour 
{
   
	public string fbOfferSprite;  
	public string fbInviteSprite;  

	public UISprite	iconSprite;   
	public UIButtonController button;
   
	public UIPanelController contextPanel;
	
	/// <summary>
	/// Picks what a click does: invite or offer.
	/// </summary>
	private bool _isInviteOffer = false;
	
	private void Awake()
	{
		ProfileManager.Instance.Profile.PropertiesChanged += HandleProfileManagerInstanceProfilePropertiesChanged;
		button.Click += HandleButtonClick;
	}

	void HandleButtonClick(object sender, EventArgs e)
	{
		if(_isInviteOffer)
		{
			FacebookManager.Instance.FriendsRequest.Request();
		}
		else
		{
			ProfileManager.Instance.Profile.SetFlag(FlagProperties.FacebookOffer, true);
			contextPanel.StartSetCurrent();
		}
	}

	private void Start()
	{
		UpdateView();		
	}

	void HandleProfileManagerInstanceProfilePropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
	{
		if (e.Contains("Flags"))
		{
			UpdateView();
		}
	}
    
    private void UpdateView()
    {
		button.IsVisible = false;
	}	
	
    /// <summary>
    /// The profile handler is removed only if the manager still exists.
    /// </summary>
    private void OnDestroy() 
    {
		if (ProfileManager.Instance != null)
		{
			ProfileManager.Instance.Profile.PropertiesChanged -= HandleProfileManagerInstanceProfilePropertiesChanged;
		}
    }
}
