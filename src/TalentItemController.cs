/*
 * Controls one talent cell in the grid, or the deck's copy of it. It shows the icon, price label
 * and currency sprite, greys out locked talents behind a blocked sprite, and plays particle
 * effects on buy and on unlock. Assigning Talent, IsDisabled or isBought re-runs UpdateView, while
 * isInDeck turns off the price styling and greying for the deck copy. Activating the item through
 * its parent UICheckbox pushes its talent to TalentDeckController, whose FreePointsChanged event
 * marks the item bought once its talent reaches level 1.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;

public class TalentItemController : MonoBehaviour {

    private TalentDeckController talentDeck;

    [HideInInspector]
    public bool isInDeck = false;

    public ParticleSystem fxOnBuy;
    public ParticleSystem fxTalentOpened;
    public UISprite blocked;

    public UISlicedSprite bg;
    public UISprite icon;
    public UILabel label;
    public UISprite curr;
    public UISlicedSprite boughtBg;
    private UISlicedSprite boughtLabelBg;
    public UISlicedSprite labelBg;

    public string objectName;
    private string _disabledIcon;
    public string enabledIcon;
    /// <summary>
    /// The setter changes the sprite right away, but the next UpdateView may replace it with
    /// enabledIcon.
    /// </summary>
    public string disabledIcon
    {
        get
        {
            return _disabledIcon;
        }
        set
        {
            _disabledIcon = value;
            icon.spriteName = _disabledIcon;
            icon.MakePixelPerfect();
            if (null != curr)
            {
                curr.MakePixelPerfect();
            }
        }
    }


    private bool _isDisabled;
    public bool IsDisabled
    {
        get
        {
            return _isDisabled;
        }

        set
        {
            _isDisabled = value;
            UpdateView();
        }
    }


    private bool _isBought;
    public bool isBought
    {
        get
        {
            return _isBought;
        }

        // The check runs before the new value is stored, so the buy effect plays only on a
        // false-to-true change while the item's checkbox is checked.
        set
        {
            if (_isBought == false 
                && value == true 
                && IsActivated == true)
            {
                ShowBuyTalentFX();
            }

            _isBought = value;
            UpdateView();
        }
    }

    private Talent _talent;
    public Talent Talent
    {
        get { return _talent; }
        set 
        {
            _talent = value;
            UpdateView();
        }
    }

    private GameObject _talentsMenu;

    /// <summary>
    /// The getter reads the parent checkbox, and the setter pushes this talent to the deck even
    /// when the value is false.
    /// </summary>
    public bool IsActivated
    {
        get
        {
            return transform.parent.GetComponent<UICheckbox>().isChecked;
        }

        set
        {
            talentDeck.ActiveTalent = _talent;
            transform.parent.GetComponent<UICheckbox>().isChecked = value;
        }
    }

    public bool isShowIcon = true;

     /// <summary>
     /// A grid item that is disabled and not bought shows the disabled sprite at half grey and half
     /// alpha, with blocked shown. Otherwise it shows full colour, and blocked returns only for
     /// status Unlock, before ShowUnblockFx moves the talent to Opened.
     /// </summary>
     public void UpdateView()
     {
         if (!isInDeck)
         {
             if (null != boughtBg)
             {
                 boughtBg.enabled = _isBought;
             }

             if (null != boughtLabelBg)
             {
                 boughtLabelBg.enabled = _isBought;
             }

             if (_isBought)
             {
                 // A bought price is faded to an alpha of 120/255, about 0.47.
                 label.color = new Color(1f, 1f, 1f, 120 / 255f);
                 label.effectColor = new Color(0, 0, 0);
                 curr.color = new Color(1f, 1f, 1f, 160 / 255f);
             }
             else
             {
                 label.color = new Color(1f, 1f, 1f);
                 label.effectColor = new Color(0, 85 / 255f, 159 / 255f);
                 curr.color = new Color(1f, 1f, 1f, 255 / 255f);
             }
         }

         icon.enabled = isShowIcon;

         if (_isDisabled && !isInDeck && !_isBought)
         {
             icon.spriteName = _disabledIcon;
             icon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
             blocked.enabled = true;
         }
         else
         {
             icon.spriteName = enabledIcon;
             icon.color = new Color(1f, 1f, 1f, 1f);
             if (blocked != null)
                 blocked.enabled = false;
             // Отображение блокиратора в шоп-странице талантов
             if (_talent != null && !isInDeck && !_isBought && _talent.Status == TalentState.Unlock && blocked != null)
             {
                 blocked.enabled = true;
             }
         }

         icon.MakePixelPerfect();
         if (null != curr)
         {
             curr.MakePixelPerfect();
         }
     }


    // Use this for initialization
    void Awake()
    {
        talentDeck = GameObject.Find("TalentsDeck").GetComponent<TalentDeckController>();
        _talentsMenu = GameObject.Find("TalentsMenu");
        Transform t;

        if((t = transform.Find("BoughtLabelBg")) != null)
        {
            boughtLabelBg = t.GetComponent<UISlicedSprite>();
        }

        // Every item starts unchecked, so isBought set in Start sees IsActivated as false and
        // plays no buy effect.
        transform.parent.GetComponent<UICheckbox>().isChecked = false;
        if(fxOnBuy != null && fxOnBuy.isPlaying)
        {
            if(fxOnBuy.GetComponent<ParticleSystem>() != null)
                fxOnBuy.GetComponent<ParticleSystem>().Clear(true);
            fxOnBuy.Stop();
        }
        if (fxTalentOpened != null && fxTalentOpened.isPlaying)
        {
            if (fxTalentOpened.GetComponent<ParticleSystem>() != null)
                fxTalentOpened.GetComponent<ParticleSystem>().Clear(true);
            fxTalentOpened.Stop();
        }
    }

    // Use this for initialization
    void Start () {
        
        // _talent must be set before Start; the deck does this right after Instantiate. Only level
        // 1 counts as bought, and any other level clears it.
        if (_talent != null)
        {   
            enabledIcon = _talent.TalentSL.icon;
            _disabledIcon = _talent.TalentSL.icon;

            if( label != null )
                label.text = _talent.TalentSL.price.ToString();

            if( _talent.TalentSL.currency == Currency.Gold)
            {
               curr.spriteName = "gold_ico_small";
            }
            if (_talent.TalentSL.currency == Currency.Silver)
            {
                curr.spriteName = "silver_ico_small";
            }

            if (_talent.Level == 1)
            {
               isBought = true;
            }
            else
            {
               isBought = false;
            }
        }

        // Setting radioButtonRoot makes all checkboxes under TalentsMenu act as one radio group,
        // so one talent is selected at a time.
        transform.parent.GetComponent<UICheckbox>().radioButtonRoot = _talentsMenu.transform;
        
        talentDeck.FreePointsChanged += buttonClicked;
        UpdateView();
     }

    /// <summary>
    /// Handles the deck's FreePointsChanged event. Every subscribed item rechecks only its own
    /// talent, so only a newly bought one changes state.
    /// </summary>
    private void buttonClicked(object sender, EventArgs e)
    {
        if (_talent.Level == 1)
        {
           isBought = true;
        }
    }

    public void ShowUnblockFx()
    {
        // Only status Unlock advances to Opened, so a repeated call does not replay the effect.
        if (_talent != null && !isInDeck && !_isBought && _talent.Status == TalentState.Unlock)
        {
            _talent.Status = TalentState.Opened;

            if (fxTalentOpened != null && !fxTalentOpened.isPlaying)
            {
                    fxTalentOpened.Play();
            }
            // The blocked sprite must carry TweenScale and TweenColorAlfa components, since
            // enabling them is what runs the unblock animation.
            blocked.gameObject.GetComponent<TweenScale>().enabled = true;
            blocked.gameObject.GetComponent<TweenColorAlfa>().enabled = true;
        }
    }

    public void ShowBuyTalentFX()
    {
        if (fxOnBuy != null && !fxOnBuy.isPlaying)
        {
            fxOnBuy.Play();
        }
    }

    /// <summary>
    /// Only a true value is acted on: it sets this talent as active on the TalentsGridController
    /// two levels up.
    /// </summary>
    private void OnActivate(bool isActive)
    {
        if (_talent != null)
        {
            if (isActive)
            {
                transform.parent.transform.parent.GetComponent<TalentsGridController>().ActiveTalent = _talent;   
            }
        }
    }
}
