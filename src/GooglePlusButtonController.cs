/*
 * Keeps a button label in step with the Google Play Game Services login state, refreshing it on
 * enable and on each LoginStateChanged event while enabled.
 */
using com.fenbenix.td.social;
using System;
using UnityEngine;

public class GooglePlusButtonController : MonoBehaviour
{
    private const string Loginkey = "#BUTTON_LOGIN";
    private const string LogoutKey = "#GOOGLE_PLAY";

    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private UISprite _spritePlus;

    protected void OnEnable()
    {
        if (SocialPlatformsController.Exists)
        {
            UpdateState(SocialPlatformsController.Platforms.GooglePlayGameServices);
            SocialPlatformsController.Instance.LoginStateChanged += UpdateState;
        }
    }

    protected void OnDisable()
    {
        if (SocialPlatformsController.Exists)
        {
            SocialPlatformsController.Instance.LoginStateChanged -= UpdateState;
        }
    }

    /// <summary>
    /// The platform argument is ignored: it always queries Google Play Game Services, showing
    /// LogoutKey text when logged in and Loginkey text otherwise, and it always shows the plus
    /// sprite.
    /// </summary>
    private void UpdateState(SocialPlatformsController.Platforms platform)
    {
        if (SocialPlatformsController.Exists)
        {
            bool isLogin = SocialPlatformsController.Instance.IsLoggedIn(SocialPlatformsController.Platforms.GooglePlayGameServices);
            _label.text = (isLogin == false)
                ? Localization.instance.Get(Loginkey).ToUpper()
                : Localization.instance.Get(LogoutKey).ToUpper();

            _spritePlus.gameObject.SetActive(true);
        }
    }
}
