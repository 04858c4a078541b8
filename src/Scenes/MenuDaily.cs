/*
 * Adds the daily bonus panel to the secondary manager: a DailyBonusManager with its day-card
 * prefab, wired, then appended as the manager's last panel.
 */
using UnityEngine;
using static SceneTable;
using static MenuWidgets;

// The daily bonus the map's entry chain opens: five day cards, today's taken from the daily loot once the card has opened.
public static class MenuDaily
{
	public static void Build(UIPanelManager secondary, InfoCardController info)
	{
		UIPanelController panel = MenuScene.Panel("DailyBonusGame", secondary);
		Add<UIGrid>("Grid", panel.gameObject);
		DailyBonusManager daily = panel.gameObject.AddComponent<DailyBonusManager>();
		daily.infoCardController = info;
		// Each day card holds a check checkbox, an inner MediumCard whose one tween scales that
		// card, two particle effects, a description label and a background.
		daily.DailyBonusItemPrefab = Prefab("DailyBonusItem", item =>
		{
			item.AddComponent<UITweenContainer>().vector3Tweens = new UITweenContainer.TargetTweenVector3[0];
			item.AddComponent<UICheckbox>().checkSprite = Add<UISprite>("Check", item);
			GameObject card = Obj("MediumCard", item);
			card.AddComponent<BoxCollider>();
			Wire(card.AddComponent<MediumCardController>());
			card.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = card, type = UITweenContainer.TweenVector3Types.Scale } };
			Add<ParticleSystem>("fxSetGalochka", item);
			Add<ParticleSystem>("fxBlockedTalentOpen", item);
			Label("DescriptionLabel", item);
			Add<UISlicedSprite>("CardBg", item);
		});
		Wire(daily);
		Label("Label", daily._button.gameObject);
		daily.checkSprite4Moving.gameObject.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = daily.checkSprite4Moving.gameObject } };
		// Today's card opens, then the manager takes it.
		daily.openingCardTweeen.eventReceiver = panel.gameObject;
		// The finish call goes to the panel object, which holds the DailyBonusManager.
		daily.openingCardTweeen.callWhenFinished = "UnblockingFxFinished";
		// Append yields a new sequence copied to a new array, so earlier indices are unchanged and
		// this panel comes after the reward and loot panels MenuModes added.
		secondary.panels = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(secondary.panels, panel));
	}
}
