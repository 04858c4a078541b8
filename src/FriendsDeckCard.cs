/*
 * Drives one card of the friends leaderboard strip. Awake looks up optional child widgets by fixed
 * child names. InitCard fills in the avatar, a shortened name and the position from a
 * PlayerScorePosition. SetState switches the collider, checkbox and prize label to match a
 * StateEnumFriends value. While it holds a player, the card stays subscribed to the shared
 * ResourceManager AvatarUpdated event, so an avatar that arrives later can replace the default
 * material; it unsubscribes on re-init and on destroy. Click handling reads the attached
 * UICheckbox to choose between the Selected and Deselected states.
 */
using System;
using com.fenbenix.td.core;
using UnityEngine;
using com.fenbenix.td.transaction;

public class FriendsDeckCard : MonoBehaviour
{
    [SerializeField]
    private StateEnumFriends _currentState;
    private BoxCollider _eventCollider;
    public UISlicedSprite mineSprite;
    public UISprite firstSprite;
    public UISprite secondSprite;
    public UISprite thirdSprite;
    public UITexture iconTexture;
    
    // labels
    private UICheckbox _cardButton;
    private IconTextFieldController _prizeTextField;
    private UILabel _friendName;
    private GameObject _prizeObject;
    private UILabel _nameLabel;
    private UISprite _nameBg;
    private UILabel _secondLabel;
    
    /// <summary>
    /// False when Awake found no UICheckbox; otherwise mirrors its checked flag.
    /// </summary>
    [HideInInspector]
    public bool IsSelected {
        get {
            return ( null != _cardButton && _cardButton.isChecked ? true : false );
        }
    }
    
    public StateEnumFriends currentState {
        get {
            return _currentState;
        }
    }
    
    public UICheckbox CardButton {
        get {
            return _cardButton;
        }
    }
    
    /// <summary>
    /// Player shown on the card; set by InitCard and read by the avatar handler,
    /// ShowInviteFriendName and the panel's PastePlayer ordering.
    /// </summary>
    public PlayerScorePosition cardPlayer;
    
    public void Awake()
    {
        if (iconTexture == null)
        {
            iconTexture = GetComponentInChildren<UITexture>();
        }
        
        // Each child lookup is optional: a missing child leaves its field null, and ShowPrize and
        // ShowName check for that.
        Transform prize = transform.Find("Prize");
        if (null != prize) {
            _prizeObject = prize.gameObject;
        }
        
        if (null != prize) {
            _prizeTextField = prize.GetComponentInChildren<IconTextFieldController>();
        }

        // The child named Label is fetched again below, so _friendName and _nameLabel end up as
        // the same UILabel; ShowName hides it and InitCard writes it.
        Transform labelTransform = transform.Find("Label");
        if (null != labelTransform) {
            _friendName = labelTransform.GetComponent<UILabel>();
        }

        _cardButton = GetComponent<UICheckbox>();
        
        _eventCollider = GetComponent<BoxCollider>();

        labelTransform = transform.Find("Label");
        if (null != labelTransform) {
            _nameLabel = labelTransform.GetComponent<UILabel>();
        }

        labelTransform = transform.Find("LabelBg");
        if (null != labelTransform) {
            _nameBg = labelTransform.GetComponent<UISprite>();
        }
        
        labelTransform = transform.Find("SecondLabel");
        if (null != labelTransform) {
            _secondLabel = labelTransform.GetComponent<UILabel>();
        }
    }
    
    public void ShowPrize(bool show)
    {
        if(null != _prizeObject) {
            _prizeObject.SetActive(show);
        }
    }

    public void ShowName(bool show)
    {
        if (null != _nameLabel) {
            _nameLabel.enabled = show;
        }

        if (null != _nameBg) {
            _nameBg.enabled = show;
        }
    }

    public void ShowInviteFriendName()
    {
        if (_secondLabel != null) {
            // Splits at the last space, e.g. "Ab Cd Ef" becomes "Ab Cd" over "Ef". A name with no
            // space, or whose last space is its first character, leaves both labels untouched.
            int i = cardPlayer.name.LastIndexOf(" ");
            if (i > 0)
            {
                _secondLabel.text = cardPlayer.name.Substring(0, i) + "\n" + cardPlayer.name.Substring(i + 1);
                _friendName.text = string.Empty;
            }
        }
    }
    
    public void InitCard(PlayerScorePosition cardItem)
    {
        cardPlayer = cardItem;

        // Removing the handler first keeps repeated InitCard calls from stacking subscriptions; it
        // is added back only when a player is given.
        ResourceManager.Instance.AvatarUpdated -= ResourceManager_AvatarUpdated;

        if (null != cardItem)
        {
            ResourceManager.Instance.AvatarUpdated += ResourceManager_AvatarUpdated;
            iconTexture.material = ResourceManager.Instance.GetAvatarMaterial(cardItem.GetAvatarId(),
                                                                              cardItem.GetAvatarURL());
        }
        else
        {
            iconTexture.material = ResourceManager.Instance.GetDefaultAvatarMaterial();
        }


        if (null != _friendName && _friendName.gameObject.activeSelf) {
            string nameStr = string.Empty;
            string fullName = cardItem.GetName();

            // Names over 11 characters are cut. When the last space lies at index 1 to 10, the cut
            // falls before it, e.g. "Ab Cdefghijklmn" becomes "Ab". Otherwise the first 11
            // characters are kept, e.g. "Abcdefghijkl Mn" becomes "Abcdefghijk".
            if (fullName != null && fullName.Length > 11) {
                int spaceIndex = fullName.LastIndexOf(" ");
                if (spaceIndex > 0 &&  spaceIndex < 11) {
                    nameStr = fullName.Substring(0, fullName.LastIndexOf(" "));
                } else {
                    nameStr = fullName.Substring(0, 11);
                }

                _friendName.text = nameStr;
            } else {
                _friendName.text = fullName;
            }
        }
        
        // Shows the rank; for ranks 1 to 3 the overload below writes the same digit again and also
        // enables the matching rank sprite.
        if (null != _prizeTextField && _prizeTextField.gameObject.activeSelf) {
            _prizeTextField.label.text = cardItem.position.ToString();
        }
        
        if(cardItem.position == 1) {
            InitCard (cardItem, StateEnumFriends.First);
        } else if(cardItem.position == 2) {
            InitCard (cardItem, StateEnumFriends.Second);
        } else if(cardItem.position == 3) {
            InitCard (cardItem, StateEnumFriends.Third);
        }

        // Renames the GameObject so that string order follows rank. One 9 is prefixed per digit
        // beyond the first: rank 5 gives "5", rank 12 gives "912" and rank 123 gives "99123", and
        // "5" < "912" < "99123".
        name = string.Empty;
        for (int j = cardItem.position; j > 9; j /= 10)
        {
            name += "9";
        }
        name += cardItem.position.ToString();
    }
    
    void ResourceManager_AvatarUpdated(string id)
    {
        // Ignores updates for other players and for cards that are inactive themselves or under an
        // inactive parent; MarkAsChanged makes the widget pick up the new material.
        if (cardPlayer != null && cardPlayer.id == id 
            && gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            iconTexture.material = ResourceManager.Instance.GetAvatarMaterial(cardPlayer.id);
            iconTexture.MarkAsChanged();
        }
    }
    
    public void InitCard(PlayerScorePosition cardItem, StateEnumFriends cardState)
    {
        // Mine enables its sprite, records the state, then runs the single-argument InitCard,
        // which may re-enter here with First, Second or Third. The other cases only adjust sprites
        // and labels and never recurse.
        switch (cardState) {
        case StateEnumFriends.Mine:
            mineSprite.enabled = true;
            
            SetState(StateEnumFriends.Mine);
            InitCard(cardItem);
            break;
        case StateEnumFriends.Invite:
            _friendName.text = "Invite friend";
            _prizeTextField.label.text = string.Empty;
            break;
        case StateEnumFriends.First:
            firstSprite.enabled = true;
            _prizeTextField.label.text = "1";
            break;
        case StateEnumFriends.Second:
            secondSprite.enabled = true;
            _prizeTextField.label.text = "2";
            break;
        case StateEnumFriends.Third:
            thirdSprite.enabled = true;
            _prizeTextField.label.text = "3";
            break;
        }
    }
    
    public void OnCardClick(GameObject go)
    {
        // A checked box always selects. Unchecking deselects only from states other than Blocked,
        // Locked, Blank and Cooldown; those keep their state.
        if (null != _cardButton && _cardButton.isChecked) {
            SetState(StateEnumFriends.Selected);
        } else if (null != _cardButton && !_cardButton.isChecked &&
                   _currentState != StateEnumFriends.Blocked &&
                   _currentState != StateEnumFriends.Locked &&
                   _currentState != StateEnumFriends.Blank &&
                   _currentState != StateEnumFriends.Cooldown) {
            SetState(StateEnumFriends.Deselected);
        }
    }
    
    public void OnCardPress(GameObject go, bool isPressed)
    {
    }
    
    public void SetState(StateEnumFriends newState)
    {
        // Repeating the current state does nothing. States without a case below, such as Selected,
        // Deselected and Mine, are only recorded.
        if (_currentState == newState) {
            return;
        }
        
        // Blank, Blocked, Locked, Disabled and Cooldown turn the collider off so the card stops
        // receiving clicks. Normal and FreeBlank turn it back on, and only Normal shows the prize
        // field again.
        switch (newState) {
        case StateEnumFriends.Blank:
            _cardButton.isChecked = false;
            _eventCollider.enabled = false;
            _prizeTextField.Show(false);
            break;
        case StateEnumFriends.FreeBlank:
            _eventCollider.enabled = true;
            _prizeTextField.Show(false);
            break;
        case StateEnumFriends.Normal:
            _cardButton.isChecked = false;
            _prizeTextField.Show(true);
            _eventCollider.enabled = true;
            break;
        case StateEnumFriends.Blocked:
            _cardButton.isChecked = false;
            _eventCollider.enabled = false;
            break;
        case StateEnumFriends.Locked:
            _cardButton.isChecked = false;
            _eventCollider.enabled = false;
            _prizeTextField.Show(false);
            break;
        case StateEnumFriends.Disabled:
            _cardButton.isChecked = false;
            _eventCollider.enabled = false;
            _prizeTextField.label.color = Color.red;
            break;
        case StateEnumFriends.Cooldown:
            _eventCollider.enabled = false;
            _prizeTextField.Show(false);
            break;
        default:
            break;
        }
        _currentState = newState;
    }

    void OnDestroy()
    {
        // Unsubscribes only while a ResourceManager instance exists, so the destroyed card's
        // handler is dropped from the shared event.
        if (ResourceManager.Instance != null)
        {
            ResourceManager.Instance.AvatarUpdated -= ResourceManager_AvatarUpdated;
        }
    }
}
