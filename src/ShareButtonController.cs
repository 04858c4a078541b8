/*
 * Share button that tracks whether its ShareKey's share is paid in the profile and draws itself
 * for the chosen SharingStyle. While the button is visible it listens to the profile's
 * PropertiesChanged event; it stops listening when disabled, hidden or destroyed. Each
 * subscription first removes the handler, so a repeated OnEnable or show leaves one handler, not
 * two. A change that includes "DailySharing" recomputes the paid flag and redraws.
 * ExplicitOpenGraph swaps the big icon for the close background and small icon and changes the
 * label text.
 */
using System;

using UnityEngine;

using com.fenbenix.objectmodel;
using com.fenbenix.td.model;
using com.fenbenix.td.social;

public class ShareButtonController : UIButtonWithImageController
{
	public enum SharingStyle
	{
		Sharing = 0,
		ExplicitOpenGraph = 1,
	}
	
	public UISprite currencyImage;
    public UILabel priceLabel;
    public UISprite currencyBackgroundImage;
    public UISprite iconImage;
    public UISprite iconBigImage; 
    public UISprite iconCloseBg;
    public UISprite iconSmallImage;
	
	public UILabel buttonLabel;
    ShareKeys _shareKey;
	public SharingStyle _style = SharingStyle.Sharing; 

    bool _paid;

    public SharingStyle Style
    {
        get { return _style; }
        set
        {
            _style = value;
            UpdateView();
        }
    }

    public ShareKeys ShareKey
    {
		get { return _shareKey; }
        set
        {
            if (_shareKey != value)
            {
                _shareKey = value;
                // ShareKeys.None counts as unpaid without asking the profile; when paid the price
                // comes from the Facebook settings, so a price of 5 gives "+5".
                _paid = _shareKey != ShareKeys.None ? ProfileManager.Instance.Profile.IsSharePaid(_shareKey) : false;
                if (_paid)
                {
                    priceLabel.text = "+" + ResourceManager.Instance.FacebookSettings.GetByKey(_shareKey).price.ToString();
                }
                // A hidden button is not redrawn here; OnIsVisibleChanged redraws it when it is
                // shown.
                if (isVisible)
                {
                    UpdateView();
                }
            }
        }
    }

    void OnEnable()
    {
		if (IsVisible)
		{
	        if (ProfileManager.Instance != null && ProfileManager.Instance.Profile != null)
	        {
	            // Remove-then-add keeps exactly one handler even if OnEnable runs more than once.
	            ProfileManager.Instance.Profile.PropertiesChanged -= DailySharing_Changed;
	            ProfileManager.Instance.Profile.PropertiesChanged += DailySharing_Changed;
	        }
	        _paid = _shareKey != ShareKeys.None ? ProfileManager.Instance.Profile.IsSharePaid(_shareKey) : false;
			UpdateView();
		}
    }

    void OnDisable()
    {
        if (ProfileManager.Instance != null && ProfileManager.Instance.Profile != null)
        {
            ProfileManager.Instance.Profile.PropertiesChanged -= DailySharing_Changed;
        }
    }

    void UpdateView()
    {
        // The currency image and price label are hidden on every redraw, whatever the paid state
        // is.
        currencyImage.enabled = false;
        priceLabel.enabled = false;

       
        if (currencyBackgroundImage != null)
        {
            currencyBackgroundImage.enabled = false;
        }
        if (iconImage != null)
        {
            iconImage.enabled = false;
        }
        
		// ExplicitOpenGraph is the modal style: big icon off, close background and small icon on,
		// and the "#SHARE_AND_CLOSE" label.
		bool isModal = Style == SharingStyle.ExplicitOpenGraph;

        if (iconBigImage != null)
        {
            iconBigImage.enabled = !isModal;
        }
        

        if (iconCloseBg != null)
        {
            iconCloseBg.enabled = isModal;
        }
        if (iconSmallImage != null)
        {
            iconSmallImage.enabled = isModal;
        }
        if (buttonLabel != null)
        {
            buttonLabel.text = Localization.instance.Get(isModal ? "#SHARE_AND_CLOSE" :  "#SHARE");
        }
    }
    void DailySharing_Changed(object sender, PropertiesChangedEventArgs e)
    {
        // Other profile property changes are ignored.
        if (e.Contains("DailySharing"))
        {
            _paid = _shareKey != ShareKeys.None ? ProfileManager.Instance.Profile.IsSharePaid(_shareKey) : false;
            UpdateView();
        }
    }
    
    protected override void OnIsVisibleChanged(bool raiseEvent)
    {
        // The base call runs first so the base widgets update before the paid state and view are
        // refreshed.
        base.OnIsVisibleChanged(raiseEvent);
        if (IsVisible)
        {
            if (ProfileManager.Instance != null)
            {
                ProfileManager.Instance.Profile.PropertiesChanged -= DailySharing_Changed;
                ProfileManager.Instance.Profile.PropertiesChanged += DailySharing_Changed;
            }
            _paid = _shareKey != ShareKeys.None ? ProfileManager.Instance.Profile.IsSharePaid(_shareKey) : false;
           
            UpdateView();
        }
        else if (ProfileManager.Instance != null)
        {
            ProfileManager.Instance.Profile.PropertiesChanged -= DailySharing_Changed;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (ProfileManager.Instance != null)
        {
            ProfileManager.Instance.Profile.PropertiesChanged -= DailySharing_Changed;
        }
    }
    
    protected override void OnIsEnabledChanged(bool raiseEvent)
    {
        base.OnIsEnabledChanged(raiseEvent);
        // Lets other components on this object that define UpdateImage react; DontRequireReceiver
        // keeps it silent when none does.
        SendMessage("UpdateImage", SendMessageOptions.DontRequireReceiver);
    }
}
