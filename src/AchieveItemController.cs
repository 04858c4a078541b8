/*
 * Fills one achievement list entry from an Achieve's parameters and switches its look between
 * gained and locked. InitWithAchievment sets the icon, background, description and title, puts up
 * to two nonzero rewards into two label/sprite slots, hides the level title, then calls Reload.
 * Reload can be called again on its own to repaint only the gained state and the share button.
 * Pressing share disables the button for three seconds through a coroutine and sends an open-graph
 * event. Its callback links the profile to Facebook when the send succeeded and the profile has no
 * Facebook id yet.
 */
using System.Collections;

using UnityEngine;

using com.fenbenix.td.achieve;
using com.fenbenix.td.model;

public class AchieveItemController: MonoBehaviour
{

	public UISlicedSprite bg_inactive = null;
	public UISlicedSprite bg_active = null;
	public UISprite sprite = null;
	public UISprite bg = null;
	public UILabel descr = null;
	public UILabel title = null;
	public UILabel level = null;
	public UILabel levelTitle = null;
	public UISlicedSprite levelLine = null;
	public UISlicedSprite unTint = null;
	public UISlicedSprite label_border = null;
	public UISprite glow = null;
	public UISprite valueSprite1, valueSprite2;
	public UILabel valueLabel1, valueLabel2;
	public UIButtonMessage shareButton;
	public UISprite shareButtonImage;

	public Achieve _achieve = null;
	string titleStr = string.Empty;

	/// <summary>
	/// This equals Color.white, so a locked icon keeps its colors; the unTint overlay and the
	/// inactive background are what mark it as locked.
	/// </summary>
	Color disabledAchieveColorTint = new Color(1f,1f,1f,1f);
	
	public void SetLevelTitle(string text)
	{
		// Shows the level line and label that InitWithAchievment hides.
		levelLine.enabled = levelTitle.enabled = true;
		levelTitle.text = text;
	}
	
	public string StringLevel
	{
		set
		{
			// Builds from the cached titleStr, not title.text, so setting it again replaces the
			// suffix instead of stacking it; for title "Hunter" and value "3" the label becomes
			// "Hunter [999999](3)", where the bracketed hex is NGUI color markup.
			title.text = titleStr + " [999999](" + value + ")";
		}
		
	}
	
	public void InitWithAchievment(Achieve achieve, bool gained)
	{
		_achieve = achieve;

		sprite.spriteName = achieve.Params.AchieveSL.icon;
		bg.spriteName = achieve.Params.BackgroundSpriteKey;
		descr.text = achieve.Params.Description;
		AchieveItemController aic = this;
		// The plain title is cached so StringLevel can rebuild the label later.
		aic.titleStr = title.text = achieve.Params.Title;

		// Both slots start hidden and each nonzero reward takes the first free slot in the order
		// XP, gold, silver; XP 50, gold 0, silver 20 gives slot 1 "50" with expIcon and slot 2
		// "20" with silver_ico_small.
		valueLabel1.enabled = valueLabel2.enabled = false;
		valueSprite1.enabled = valueSprite2.enabled = false;
		
		AchieveSL sl = achieve.Params.AchieveSL;
		if (sl.rewardXP != 0)
		{
			valueLabel1.enabled = valueSprite1.enabled = true;
			valueLabel1.text = sl.rewardXP.ToString();
			valueSprite1.spriteName = "expIcon";
		}
		if (sl.rewardGold != 0)
		{
			if (!valueLabel1.enabled)
			{
				valueLabel1.enabled = valueSprite1.enabled = true;
				valueLabel1.text = sl.rewardGold.ToString();
				valueSprite1.spriteName = "star_small";
			}
			else
			{
				valueLabel2.enabled = valueSprite2.enabled = true;
				valueLabel2.text = sl.rewardGold.ToString();
				valueSprite2.spriteName = "star_small";
			}
		}
		if (sl.rewardSilver != 0)
		{
			if (!valueLabel1.enabled)
			{
				valueLabel1.enabled = valueSprite1.enabled = true;
				valueLabel1.text = sl.rewardSilver.ToString();
				valueSprite1.spriteName = "silver_ico_small";
			}
			else
			{
				valueLabel2.enabled = valueSprite2.enabled = true;
				valueLabel2.text = sl.rewardSilver.ToString();
				valueSprite2.spriteName = "silver_ico_small";
			}
		}
		// Both sprites are resized to their current sprite, hidden ones included.
		valueSprite1.MakePixelPerfect();
		valueSprite2.MakePixelPerfect();

		label_border.enabled = false;
		levelTitle.enabled = levelLine.enabled = false;

		Reload(gained);
	}

    public void Reload(bool gained)
	{
		// Логика открытых и закрытых ачивок
		if (gained)
		{
			// открытые ачивки
			unTint.enabled = false;
			bg_inactive.enabled = false;
			bg_active.enabled = true;	
			sprite.color = Color.white;
		}
		else
		{
			// закрытые ачивки
			unTint.enabled = true;
			bg_inactive.enabled = true;
			bg_active.enabled = false;
			sprite.color = disabledAchieveColorTint;
		}
		
		// отключение расшаривания на открытых/закрытых ачивках
		shareButton.enabled = gained;
		shareButton.gameObject.SetActive(!AndroidUtils.IsTvMode());
	}

	IEnumerator ReEnableImageButton()
	{
		yield return new WaitForSeconds(3);
		shareButton.GetComponent<UIImageButton>().isEnabled = true;
		shareButton.GetComponent<UIButtonController>().IsEnabled = true;
	}
	
	void OnShareButton()
	{
		// Both button components are disabled so repeated taps do nothing until
		// ReEnableImageButton turns them back on three seconds later.
		shareButton.GetComponent<UIImageButton>().isEnabled = false;
		shareButton.GetComponent<UIButtonController>().IsEnabled = false;
		
		StartCoroutine(ReEnableImageButton());
		
		SharingProxy.SendOpenGraphEvent(FacebookManager.OpenGraphEvents.EARN_ACHIEVEMENT, _achieve, null, LoginEventCallback);
	}

	private void LoginEventCallback(bool result)
	{
		AndroidUtils.HideNavigationPanel();
		if (result && string.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId))
			ProfileManager.Instance.FacebookConnect(FacebookManager.Instance.UserId);
	}

	private void ClickHandler(object sender)
	{
		
	}
}
