/*
 * Shows a dialog that lists profile descriptions as check rows and closes with the chosen
 * profile's id. SetParams fills the list, and the list's UpdatingItem event fills each row with a
 * platform icon, a progress label, a level and an experience bar. Checking a row stores its id in
 * _selectedProfile, and the accept button closes the dialog with that id. Start shows the gamepad
 * helper and Close hides it. Both calls must use the same key string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.logic;
using com.fenbenix.td.transaction;

public class ChoiceProfileDialogController : MessageBoxController
{
	public UIListHelper list;
	public UIButtonController acceptButton;

	string _selectedProfile;

	/// <summary>
	/// The handlers are attached here because SetParams needs UpdatingItem wired before it fills
	/// the list.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		isArrange = true;
		
		list.UpdatingItem += HandleListUpdatingItem;
		acceptButton.Click += HandleAcceptButtonClick;		
	}
	
	void HandleAcceptButtonClick (object sender, EventArgs e)
	{
		// The result is null when the list was filled with no profiles, because SetParams resets
		// the id and finds no first item.
		Close(_selectedProfile);
	}
	
	public override void Close (string result)
	{
		// The key must match the one passed to ShowPadHelper in Start, or the helper stays on
		// screen after the dialog closes.
		MessageBoxManager.Instance.HidePadHelper("ChoiceProfileDialogController");
		
		base.Close (result);
	}

	void Start () 
	{
		var prText = new Dictionary<GamePadButtons, string>();
		prText[GamePadButtons.DPAD_UP_DOWN] = "Selection";
		prText[GamePadButtons.A] = Localization.instance.Get("#ACCEPT");

		MessageBoxManager.Instance.ShowPadHelper("ChoiceProfileDialogController", prText, MessageBoxManager.PadHelpPriorities.TopMost, true);
	}

	void HandleListUpdatingItem (object sender, UIListHelper.UpdateItemArgs e)
	{
		var controller = e.Item.GetComponent<ProfileItemController>();
		// A reused item already has its handler, so wiring only new items keeps one subscription
		// per checkbox. Making the grid the radio root groups every row under it.
		if (e.IsNew)
		{
			controller.checkbox.radioButtonRoot = list.grid.transform;
			controller.checkbox.IsCheckedChanged += HandleControllercheckboxIsCheckedChanged;
		}
		var profile = e.Content as ProfileDescription;
		controller.ProfileId = profile.Id;

		#region platform
		// The type is lowered before matching, so "iOS" and "Android" from SetTestParams still hit
		// their cases. Any other type gets the "Transparent" sprite.
		switch (profile.Type.ToLower()) {
		case "facebook": controller.typeSprite.spriteName = "icon_fb_progress"; break;
		case "ios": controller.typeSprite.spriteName = "icon_apple_progress"; break;
		case "android": controller.typeSprite.spriteName = "icon_android_progress"; break;
		default: controller.typeSprite.spriteName = "Transparent"; break;
		}
		controller.typeSprite.MakePixelPerfect();
		#endregion

		// Without a profile manager the raw progress key is shown. With one, the key is looked up
		// as a story level and its localized name is shown, or nothing if the level or its data is
		// missing.
		if (ProfileManager.Instance != null)
		{
			var level = ProfileManager.Instance.Profile.GetStoryLevel(profile.ProgressLevel);
			if (level != null && level.LevelSL != null) {
				controller.progressLabel.text = Localization.instance.Get(level.LevelSL.name);
			} else {
				controller.progressLabel.text = string.Empty;
			}
		}
		else
		{
			controller.progressLabel.text = profile.ProgressLevel;
		}

		var levelN = ProfileHelper.GetLevelForExp(profile.Exp);
		controller.levelLabel.text = Localization.instance.Get("#LEVEL") + ": " + levelN;
		float value;
		// Only the out value is used here, and it feeds the experience slider. The method's return
		// value is dropped.
		ProfileHelper.ExpForNextLevel(profile.Exp, out value);
		controller.expSlider.sliderValue = value;
	}

	void HandleControllercheckboxIsCheckedChanged(object sender, EventArgs e)
	{
		var checkbox = sender as UIImageCheckbox;
		// Unchecking events are ignored, so the stored id changes only when another row becomes
		// checked.
		if (checkbox != null && checkbox.isChecked)
		{
			_selectedProfile = checkbox.GetComponent<ProfileItemController>().ProfileId;
		}
	}

	public void SetParams(ProfileDescription[] profiles)
	{
		// Clearing first means a previous selection cannot survive a refill with a different or
		// empty list.
		_selectedProfile = null;
		list.UpdateItems(profiles);
		var checkbox = list.Items.FirstOrDefault();
		if (checkbox != null)
		{
			checkbox.GetComponent<ProfileItemController>().checkbox.isChecked = true;
			// The id is also stored directly, so the selection does not depend on the change event
			// firing for this programmatic check.
			_selectedProfile = checkbox.GetComponent<ProfileItemController>().ProfileId;
		}
	}

	public void SetTestParams()
	{
		// These are three sample profiles, one per platform case, pushed through the same
		// SetParams path.
		var profiles = new ProfileDescription[3];
		profiles[0] = new ProfileDescription { Type = "iOS", Exp = 3000, ProgressLevel = "Level01Normal" };
		profiles[1] = new ProfileDescription { Type = "Android", Exp = 15000, ProgressLevel = "LevelO6Hard" };
		profiles[2] = new ProfileDescription { Type = "Facebook", Exp = 5000, ProgressLevel = "LevelO1Hard" };

		SetParams(profiles);
	}
}
