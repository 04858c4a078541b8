using UnityEngine;
using static SceneTable;
using static MenuWidgets;

// The card views the menu screens share: the card detail popup, the deck view with its slots, the card tile and the
// card picker.
public static class MenuCards
{
	internal static GameObject mediumCard, deckSlot;

	public static InfoCardController InfoCard(GameObject parent)
	{
		GameObject go = Obj("InfoCardMain", parent);
		go.AddComponent<UIPanel>();
		Obj("Card", go);
		InfoCardController info = Wire(go.AddComponent<InfoCardController>());
		info.hideOnStart = true;
		info.collectTween = info.disappearTween = null;
		foreach (UIImageCheckbox box in new[] { info.checkboxX1, info.checkboxX2, info.checkboxX4 })
			box.radioButtonRoot = go.transform;
		return info;
	}

	public static GameObject MediumCard()
	{
		return mediumCard != null ? mediumCard : mediumCard = Prefab("MediumCard", go =>
		{
			go.AddComponent<BoxCollider>();
			Wire(go.AddComponent<MediumCardController>());
			go.AddComponent<DragDirect>();
		});
	}

	public static GameObject DeckSlot()
	{
		return deckSlot != null ? deckSlot : deckSlot = Prefab("DeckSlot", go =>
		{
			// The slot's own collider takes its taps, so a locked slot (collider off) refuses them.
			ViewDeckItem slot = go.AddComponent<ViewDeckItem>();
			slot.bCollider = go.AddComponent<BoxCollider>();
			Wire(slot);
		});
	}

	public static DeckPanelViewController DeckView(GameObject parent)
	{
		DeckSlot();
		GameObject view = Obj("DeckView", parent);
		Add<UISlicedSprite>("Light", view);
		view.AddComponent<EqualizationStruct>();
		DeckPanelViewController deck = view.AddComponent<DeckPanelViewController>();
		deck.ViewCardItemPref = deckSlot;
		Wire(deck);
		deck.towerDeckPanel.gameObject.AddComponent<PadPanelController>();
		deck.magicDeckPanel.gameObject.AddComponent<PadPanelController>();
		return deck;
	}
}
