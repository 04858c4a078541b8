/*
 * Shows a Facebook share icon when the "socialSharing" global preference is on and opens a publish
 * dialog when clicked. Awake picks the icon and sets isShow; Update deactivates the object
 * whenever isShow is false.
 */
using System.Collections.Generic;

using UnityEngine;

public class ShareSocialController : MonoBehaviour
{
	public enum SnIcon
	{
		fb,
		ok,
		vk,
		steam
	}

	public UISprite iconSprite = null;
	public bool isSmallIcon = false;
	public bool isShow = false;
	public string shareTextMessage = "PWD Test Message";
	public string iconId = "pwd";
	public SnIcon currentIcon = SnIcon.steam;

	private Dictionary<string, string> iconDictionary = new Dictionary<string, string>() 
	{
		{string.Empty , "icon_facebook"},
		{"Small" , "icon_facebook_s"},
		{"fb" , "icon_facebook"},
		{"fbSmall" , "icon_facebook_s"},
		{"ok" , "icon_odnoklasniki"},
		{"okSmall" , "icon_odnoklasniki_s"},
		{"vk" , "icon_vkontakte"},
		{"vkSmall" , "icon_vkontakte_s"}
	};

	private void Awake() 
	{
		if (GlobalPreferences.Instance != null)
		{
			isShow = GlobalPreferences.Instance.GetValue("socialSharing").ToBool();
			currentIcon = SnIcon.fb;
			// A small icon builds the key "fbSmall", which maps to "icon_facebook_s"; otherwise
			// the key is "fb", which maps to "icon_facebook".
			string key = "fb" + (isSmallIcon == false ? string.Empty : "Small");
			if (iconDictionary.ContainsKey(key))
			{
				if (isShow)
				{
					iconSprite.spriteName = iconDictionary[key];
					iconSprite.MakePixelPerfect();
				}
				else
				{
					iconSprite.enabled = false;
				}
			}
		}
	}

	private void Update() 
	{
		// Without GlobalPreferences, isShow keeps its inspector value; once the object is
		// inactive, Update stops running.
		if (!isShow && gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}

	private void ClickHandler(object sender)
	{
		ShowSharePopup();
	}

	public void ShowSharePopup()
	{
		MessageBoxManager.Instance.Show(Localization.instance.Get("#PUBLISH_ON_FACEBOOK"), shareTextMessage,
		  Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#PUBLISH"), DialogShareReturnResult, true);
	}

	private void DialogShareReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{

		}
	}
}
