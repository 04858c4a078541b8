/*
 * Builds the HUD prefabs (deck card, wave icon, notifications, session hints and level info) as
 * GameObject trees and registers most of them under "Prefabs/GUI/...". Fill uses reflection to
 * give each unset GameObject, Transform or widget reference a child named after the field. It
 * recurses into UIControl widgets so their references get children too. Button, Message, Panel,
 * TextField and Checkbox are small builders that the larger prefabs compose. LevelInfo takes the
 * wave icon prefab as an argument, so WaveIcon has to be built before it.
 */
using System;
using System.Reflection;
using UnityEngine;
using static SceneTable;

// The HUD's widgets: children named as the controllers look them up, and the inspector references a controller holds.
public static class PrefabsHUD
{
	/// <summary>
	/// A field whose type can be assigned to one of these gets a new component of its own exact
	/// type. Abstract types are skipped because AddComponent cannot create them.
	/// </summary>
	static readonly Type[] Widgets = { typeof(UIWidget), typeof(UISlider), typeof(UIPanel), typeof(UIButtonController), typeof(UIControl), typeof(AtlasArraySprite) };

	// Every unset inspector reference (public or [SerializeField]) to a GameObject or a widget gets a blank child of
	// that name.
	public static T Fill<T>(T c) where T : Component
	{
		// Walks from the concrete type up to, but not including, MonoBehaviour. Using DeclaredOnly
		// at each level reads every field once, including private fields of base classes that a
		// single GetFields on the derived type would not return.
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skips non-public fields that lack [SerializeField], and any field that already
				// holds a live object. The comparison uses Unity's overloaded operator, so a
				// destroyed object also counts as unset.
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(c) as UnityEngine.Object != null)
					continue;
				if (f.FieldType == typeof(GameObject))
					f.SetValue(c, Obj(f.Name, c.gameObject));
				else if (f.FieldType == typeof(Transform))
					f.SetValue(c, Obj(f.Name, c.gameObject).transform);
				else if (!f.FieldType.IsAbstract && Array.Exists(Widgets, w => w.IsAssignableFrom(f.FieldType)))
				{
					GameObject go = Obj(f.Name, c.gameObject);
					// An AtlasArraySprite's child gets a UISprite before the AtlasArraySprite
					// itself is added.
					if (f.FieldType == typeof(AtlasArraySprite))
						go.AddComponent<UISprite>();
					Component w = go.AddComponent(f.FieldType);
					if (w is AtlasArraySprite a)
						a._atlasArray = new UIAtlas[0];
					// Only UIControl widgets are filled recursively. Other widgets are stored as
					// they were created.
					f.SetValue(c, w is UIControl ? Fill(w) : w);
				}
			}
		return c;
	}

	/// <summary>
	/// The BoxCollider is what NGUI's camera raycasts hit, so without it the button gets no clicks.
	/// </summary>
	internal static T Button<T>(string name, GameObject parent) where T : Component
	{
		T b = Add<T>(name, parent);
		b.gameObject.AddComponent<BoxCollider>();
		return b;
	}

	internal static UIButtonMessage Message(string name, GameObject parent, GameObject target, string function)
	{
		// On click, the message component calls the named function on target.
		UIButtonMessage m = Button<UIButtonMessage>(name, parent);
		m.target = target;
		m.functionName = function;
		return m;
	}

	internal static UIPanelController Panel(string name, GameObject parent)
	{
		UIPanelController panel = Add<UIPanelController>(name, parent);
		panel.gameObject.AddComponent<UIPanel>();
		// The panel deactivates its object when dismissed.
		panel.deactivateOnDismiss = true;
		return panel;
	}

	internal static IconTextFieldController TextField(string name, GameObject parent)
	{
		IconTextFieldController f = Add<IconTextFieldController>(name, parent);
		f.label = Label("Label", f.gameObject);
		f.icon = Sprite<UISprite>("Icon", f.gameObject);
		return f;
	}

	internal static UIImageCheckbox Checkbox(string name, GameObject parent, bool isChecked)
	{
		UIImageCheckbox box = Button<UIImageCheckbox>(name, parent);
		box.isChecked = isChecked;
		// The checkbox toggles a sprite child, and that sprite takes its atlas from an UIAtlas on
		// a child of its own.
		box.target = Sprite<UISprite>("Sprite (playIco)", box.gameObject);
		box.target.atlas = Add<UIAtlas>("Atlas", box.gameObject);
		Add<TweenScale>("Tween", box.gameObject);
		return box;
	}

	// The deck card a SessionDeckUIPanelController instantiates for each slot.
	internal static GameObject DeckCard()
	{
		GameObject card = Obj("DeckCard");
		card.AddComponent<BoxCollider>();
		UICheckbox box = card.AddComponent<UICheckbox>();
		// The card starts unchecked, and its check sprite scales with its own tween.
		box.startsChecked = false;
		box.checkSprite = Sprite<UISprite>("Check", card);
		box.checkSprite.gameObject.AddComponent<TweenScale>();
		card.AddComponent<InputController>();
		Sprite<UISprite>("CardSprite", card);
		Add<UITweenContainer>("Splash", card);
		Sprite<UISprite>("LockSprite", card);
		TextField("Price", card);
		Sprite<UIFilledSprite>("CooldownBar", card);
		Sprite<UISprite>("LockUnlocked", card);
		Sprite<UISprite>("Blink", card);
		Sprite<UISprite>("Border", card);
		Sprite<UISprite>("EvolBlob", card);
		// The info button has its own collider, so taps on it land on the button rather than on
		// the card's collider.
		Sprite<UISprite>("InfoButton", card).gameObject.AddComponent<BoxCollider>();
		card.AddComponent<SessionDeckCardUIButton>();
		EngineHost.RegisterResource("Prefabs/GUI/DeckCard", card);
		return card;
	}

	internal static GameObject WaveIcon()
	{
		GameObject icon = Obj("WaveIcon");
		WaveIconController w = icon.AddComponent<WaveIconController>();
		w.sprite = Sprite<UISprite>("Sprite", icon);
		w.background = Sprite<UISprite>("Background", icon);
		w.tweener = icon.AddComponent<UITweenContainer>();
		w.tween = icon.AddComponent<TweenAlpha>();
		// The only alpha tween fades the icon object itself over half a second.
		w.tweener.alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa { target = icon, duration = 0.5f } };
		EngineHost.RegisterResource("Prefabs/GUI/WaveIcon", icon);
		return icon;
	}

	// The talk and GUI hint notifications a map's dialogs show, under the anchors TalkNotificationEntity finds.
	internal static void Notifications(GameObject cam)
	{
		// The panel and the warnings anchor sit under the camera, while the two notification
		// prefabs are left unparented and only registered.
		Obj("UINotifications", cam).AddComponent<UIPanel>();
		Obj("WarningsAnchor", cam);
		GameObject talk = Obj("dialogNotification");
		Label("Text", talk);
		Label("CharacterName", talk);
		talk.AddComponent<TalkNotificationEntity>();
		EngineHost.RegisterResource("Prefabs/GUI/Notifications/dialogNotification", talk);
		GameObject hint = Obj("GUIHintNotification");
		hint.AddComponent<GUIHintNotificationEntity>();
		EngineHost.RegisterResource("Prefabs/GUI/Notifications/GUIHintNotification", hint);
	}

	internal static GameObject SessionHints()
	{
		GameObject go = Obj("SessionHintsPanel");
		go.AddComponent<UIPanel>();
		// Fill runs first so that the left and right containers exist before the hint labels are
		// parented to them.
		SessionHintPanelController hints = Fill(go.AddComponent<SessionHintPanelController>());
		// The hints the controller spreads apart with the deck: the tower cards' on the left, the magic cards' on the right.
		Label("Hint", hints.leftContainer).gameObject.AddComponent<UILocalize>().key = "#SESSION_HINT_TOWERS";
		Label("Hint", hints.rightContainer).gameObject.AddComponent<UILocalize>().key = "#SESSION_HINT_MAGIC";
		EngineHost.RegisterResource("Prefabs/GUI/SessionHintsPanel", go);
		return go;
	}

	internal static GameObject LevelInfo(GameObject waveIcon)
	{
		GameObject go = Obj("SessionLevelInfo");
		go.AddComponent<UIPanel>();
		SessionLevelInfoController info = go.AddComponent<SessionLevelInfoController>();
		info.WaveIconPrefab = waveIcon;
		info.AchieveItemPrefab = Obj("AchieveItem", go);
		// Fill runs before shareButton is assigned, so the message button built next replaces
		// anything Fill put in that field.
		AchieveItemController achieve = Fill(info.AchieveItemPrefab.AddComponent<AchieveItemController>());
		achieve.shareButton = Message("shareButton", info.AchieveItemPrefab, info.AchieveItemPrefab, "OnShareButton");
		Message("ContinueButton", go, go, "ContinueClickHandler");
		// helpButton is set before Fill(info), so Fill leaves it alone and fills only the
		// remaining unset references.
		info.helpButton = Message("HelpButton", go, go, "HelpScreenClickHandler").transform;
		Fill(info);
		EngineHost.RegisterResource("Prefabs/GUI/SessionLevelInfo", go);
		return go;
	}
}
