/*
 * Drives a button for the most recent context-shop offer, with a countdown label. UpdateView reads
 * the last offer and its shop entry again whenever the profile, its offers or its context shop
 * change. The button is shown only while that offer exists and hasn't expired. Update refreshes
 * the countdown every frame. When the time runs out it clears the offer and hides the label, and
 * if ContextShopCheck returns true it saves the offers and context-shop parts. A click stores the
 * offer as current and opens the context panel.
 */
using System;
using com.fenbenix.objectmodel;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;

public class FirstBuyController : MonoBehaviour
{
    public UIButtonController button;
    public UIPanelController contextPanel;
    public UILabel expireLabel;

    /// <summary>
    /// Set by UpdateView. Update clears it on expiry, so the save runs once until UpdateView sets
    /// it again.
    /// </summary>
    private ContextOffer contextOffer = null;
    private Cards lastOffer = Cards.None;

    private void Awake()
    {
        ProfileManager.Instance.Profile.PropertiesChanged += HandleProfileManagerInstanceProfilePropertiesChanged;
        ProfileManager.Instance.Profile.Offers.PropertiesChanged += HandleOffersPropertiesChanged;
        ProfileManager.Instance.Profile.ContextShop.PropertiesChanged += HandleContextShopPropertiesChanged;
        button.Click += HandleButtonClick;

        expireLabel.gameObject.SetActive(false);
    }
    
    private void Start()
    {
        UpdateView();
    }
    
    /// <summary>
    /// Removes the three profile handlers added in Awake, but only if the manager still exists.
    /// </summary>
    private void OnDestroy() {
        if (ProfileManager.Instance != null)
        {
            ProfileManager.Instance.Profile.PropertiesChanged -= HandleProfileManagerInstanceProfilePropertiesChanged;
            ProfileManager.Instance.Profile.Offers.PropertiesChanged -= HandleOffersPropertiesChanged;
            ProfileManager.Instance.Profile.ContextShop.PropertiesChanged -= HandleContextShopPropertiesChanged;
        }
    }
    
    private void Update()
    {
        if (expireLabel != null)
        {
            if (contextOffer != null && contextOffer.CanExpire())
            {
                TimeSpan expireTime = contextOffer.TimeToExpire();
                // Any time left, even a few seconds, keeps the countdown shown.
                if (expireTime.TotalMinutes > 0)
                {
                    // Shows whole hours, then minutes. Example: 1 day, 3 h and 5 min reads "27 :
                    // 5"; minutes have no leading zero.
                    expireLabel.text = ((int)expireTime.Days*24 + expireTime.Hours).ToString() + " : " + ((int)expireTime.Minutes).ToString();
                    expireLabel.gameObject.SetActive(true);
                }
                else
                {
                    expireLabel.gameObject.SetActive(false);
                    contextOffer = null;

                    ProfileManager profileManager = ProfileManager.Instance;

                    if (profileManager != null && profileManager.Profile != null && profileManager.Profile.ContextShopCheck())
                    {
                        ProfileStorage pStorage = ProfileStorage.Instance;
                        if (pStorage != null)
                        {
                            // Only the offers and context-shop parts of the profile are saved.
                            ProfileParts parts = ProfileParts.Offers | ProfileParts.ContextShop;

                            pStorage.SaveProfile(profileManager.Profile, parts);
                        }
                    }
                }
            }
            else
            {
                expireLabel.gameObject.SetActive(false);
            }
        }
    }
    
    private void HandleButtonClick(object sender, EventArgs e)
    {
        // When there is no offer, a click only hides the button.
        if (lastOffer != Cards.None)
        {
            ProfileManager.Instance.Profile.CurrentOffer = lastOffer.ToString();
            contextPanel.StartSetCurrent();
        }
        else
        {
            button.IsVisible = false;
        }
    }
    
    private void HandleProfileManagerInstanceProfilePropertiesChanged(object sender, PropertiesChangedEventArgs e)
    {
        UpdateView();
    }
    
    private void HandleContextShopPropertiesChanged(object sender, PropertiesChangedEventArgs e)
    {
        UpdateView();
    }
    
    private void HandleOffersPropertiesChanged(object sender, PropertiesChangedEventArgs e)
    {
        UpdateView();
    }
    
    private void UpdateView()
    {
        // Both values are reset first, so a missing profile leaves no old offer behind.
        lastOffer = Cards.None;
        contextOffer = null;
        
        ProfileManager profile = ProfileManager.Instance;
        if (profile != null && profile.Profile != null)
        {
            lastOffer = profile.Profile.GetLastContextOffer();
            contextOffer = profile.Profile.GetContextShopOfferByKey(lastOffer);
            
            button.IsVisible = contextOffer != null && !profile.Profile.ContextOfferExpired(contextOffer);
        }
        else
        {
            button.IsVisible = false;
        }
    }
}
