/*
 * Swaps the shop button look for a diamond-buff look with a countdown while one profile buff is
 * active. The buff is fetched by a name built from a card name plus the login type, in Awake and
 * on each PropertiesChanged from the profile's buff collection. UpdateView switches every widget
 * and the particle effect between the two looks, using _isActive so each switch happens once per
 * transition. Start and every thirtieth frame also call UpdateView so the timer keeps counting,
 * and OnDestroy unsubscribes from the profile event.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.objectmodel;

public class BuffTimerConroller : MonoBehaviour
{
    public UILabel timer;
	public UILabel shopLabel;
	public UISprite shopButtonIcon;
    public UISprite diamondButtonIcon;
    public UISprite diamondRight;
    public UISprite diamondLeft;
    public ParticleSystem fxDiamond;

    /// <summary>
    /// When assigned and Restricted, UpdateView changes nothing at all.
    /// </summary>
    public RestrictController restrictController;

	public UIPanel buffPanel;
	private UIWidget[] _widgets;

    /// <summary>
    /// Which look is on screen; it keeps repeated UpdateView calls from toggling widgets again.
    /// </summary>
    private bool _isActive;
    private com.fenbenix.td.model.Buff _currentBuff;
    

    private void Awake()
    {
        // The buff look starts hidden; shop icon and label are left as they are until a
        // transition. Start's UpdateView then shows the buff look if a buff was found here.
        timer.enabled = false;
        ProfileManager.Instance.Profile.Buffs.PropertiesChanged += ProfileBuffs_PropertiesChanged;

        _currentBuff = ProfileManager.Instance.Profile.GetActiveBuff(Cards.Red_Diamond_buff.ToString() + ProfileManager.LoginType);

        if (buffPanel != null)
        {
            buffPanel.enabled = false;
            _widgets = buffPanel.GetComponentsInChildren<UIWidget>();
            foreach (var uiWidget in _widgets)
            {
                uiWidget.enabled = false;
            }
        }

        if (diamondButtonIcon != null)
        {
            diamondButtonIcon.enabled = false;
        }

        if (fxDiamond != null)
        {
            fxDiamond.Stop();
            fxDiamond.Clear();
        }

        if (diamondRight != null)
        {
            diamondRight.enabled = false;
        }

        if (diamondLeft != null)
        {
            diamondLeft.enabled = false;
        }
    }

    private void ProfileBuffs_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
    {
        var newRaidBuff = ProfileManager.Instance.Profile.GetActiveBuff(Cards.Red_Diamond_buff.ToString() + ProfileManager.LoginType);
        // A reference comparison: the view refreshes only when GetActiveBuff returns a different
        // object, including a change between null and a buff.
        if (newRaidBuff != _currentBuff)
        {
            _currentBuff = newRaidBuff;
        }
        else
        {
            return;
        }

        // Skips the refresh while the component or its object is inactive; the stored buff is
        // still updated, so the next Start or periodic UpdateView uses it.
        if (enabled && gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            UpdateView();
        }
    }

    private void Start()
    {
        UpdateView();
    }

    private void Update()
    {
        // Runs on one frame in thirty; at 60 frames per second, that is twice a second.
        if (Time.frameCount % 30 == 0)
        {
            UpdateView();
        }
    }

    private void UpdateView()
    {
        if (restrictController == null || !restrictController.Restricted)
        {
            // A missing buff hides things only if they were shown; with no buff and _isActive
            // false nothing is touched.
            if (_currentBuff == null && _isActive)
            {
                timer.enabled = false;
                if (_widgets != null)
                {
					buffPanel.enabled = false;
					foreach (var uiWidget in _widgets)
					{
						uiWidget.enabled = false;
					}
                }

                if (diamondButtonIcon != null)
                {
                    diamondButtonIcon.enabled = false;
                }

                if (shopButtonIcon != null)
                {
                    shopButtonIcon.enabled = true;
                }

                if (shopLabel != null)
                {
                    shopLabel.enabled = true;
                }

                if (fxDiamond != null)
                {
                    fxDiamond.Stop();
                    fxDiamond.Clear();
                }

                if (diamondRight != null)
                {
                    diamondRight.enabled = false;
                }

                if (diamondLeft != null)
                {
                    diamondLeft.enabled = false;
                }

                _isActive = false;
                
            }
            else if (_currentBuff != null)
            {
                if (!_isActive)
                {
                    timer.enabled = true;
                    if (_widgets != null)
                    {
						buffPanel.enabled = true;
						foreach (var uiWidget in _widgets)
						{
							uiWidget.enabled = true;
						}
                    }

                    if (diamondButtonIcon != null)
                    {
                        diamondButtonIcon.enabled = true;
                    }

                    if (shopButtonIcon != null)
                    {
                        shopButtonIcon.enabled = false;
                    }

                    if (shopLabel != null)
                    {
                        shopLabel.enabled = false;
                    }

                    if (fxDiamond != null)
                    {
                        if (!fxDiamond.isPlaying)
                        {
                            fxDiamond.Play();
                        }
                    }

                    if (diamondRight != null)
                    {
                        diamondRight.enabled = true;
                    }

                    if (diamondLeft != null)
                    {
                        diamondLeft.enabled = true;
                    }
                    
                    _isActive = true;
                }

                // Once the profile no longer treats the buff as active, the change handler fetches
                // the current buff. If that is null, it calls UpdateView again, which takes the
                // hide branch.
                if (!ProfileManager.Instance.Profile.IsActiveBuff(_currentBuff.Name))
                {
                    ProfileBuffs_PropertiesChanged(null, null);
                }
                else
                {
                    // Time left is the end time minus UTC now. For example, an end 270 seconds
                    // ahead gives a span of 4 minutes 30 seconds, formatted by ToTimerString.
                    var t = _currentBuff.DtEndTime - DateTime.UtcNow;
                    timer.text = t.ToTimerString();
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes only while the manager instance still exists.
        if (ProfileManager.Instance != null)
        {
            ProfileManager.Instance.Profile.Buffs.PropertiesChanged -= ProfileBuffs_PropertiesChanged;
        }
    }
}
