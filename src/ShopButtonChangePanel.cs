/*
 * Overrides a panel-change button so that the shop's money view opens instead of switching panels.
 * This happens when the profile has an active buff keyed by the Red_Diamond_buff card name plus
 * the login type.
 */
using UnityEngine;

public class ShopButtonChangePanel : UIButtonChangePanel
{
	protected override void OnClick()
	{
		if (base.enabled && panelManager != null && !string.IsNullOrEmpty(panelName))
		{
			if (ProfileManager.Instance != null && ProfileManager.Instance.Profile.IsActiveBuff(com.fenbenix.td.core.Cards.Red_Diamond_buff.ToString() + ProfileManager.LoginType))
			{
				ShopPanelController.Instance.StartShowMoney();
			}
			else
			{
				base.OnClick();
			}
		}
	}
}
