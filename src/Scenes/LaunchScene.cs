/*
 * Builds the launch scene's managers as components on named objects through SceneTable's Add and
 * Keep helpers, then fills in the settings they read. The transaction manager gets two settings
 * children with the same route table, differing only in the key their HTTP worker carries. The
 * resource manager gets one setting per position of two parallel arrays. The message box manager
 * gets the inactive message box, trade dialog and options templates as children, and the font made
 * inside the message box template is read back for the options dialog, ServerParts and
 * PlatformParts, so that template is built first.
 */
using System.Linq;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using static SceneTable;

// LaunchScene: LaunchManager and the managers the login, the static resources and the profile need; they all outlive InitScene's load.
public static class LaunchScene
{
	// The actions MockServer has no processor for go to the HTTP worker "server".
	static readonly ServerActionTypes[] serverActions =
	{
		ServerActionTypes.GetExternalFriends, ServerActionTypes.GetFriends, ServerActionTypes.InviteExternalFriends,
		ServerActionTypes.OfflineLogin, ServerActionTypes.OfflineGetProfile, ServerActionTypes.OfflinePing, ServerActionTypes.Sync,
		ServerActionTypes.Statistics, ServerActionTypes.Report, ServerActionTypes.PushDeviceToken, ServerActionTypes.SetProfile,
		ServerActionTypes.PushDeviceTokenAndroid, ServerActionTypes.PurchaseProcessed, ServerActionTypes.InviteFriends,
		ServerActionTypes.FacebookLoginByInvite,
	};

	/// <summary>
	/// Paired by index with resourceTypes: setting i takes the name here and the type at the same
	/// position, so a name added or removed here needs the same change there.
	/// </summary>
	static readonly string[] resources =
	{
		"levels", "randomlevels", "talents", "achieves", "cards", "towers", "shooters", "magic", "magic_shooters", "enchants", "creeps",
		"primes", "mapObjects", "hints", "random", "random_groups", "shop", "tutorial", "story", "credits", "damagetypes",
		"context_offers", "arena_cards", "fb",
	};

	/// <summary>
	/// Positions 5 to 12, towers through mapObjects, all map to GameEntity; the rest have a type of
	/// their own. If this array were shorter than resources, the index lookup in Build would throw;
	/// extra entries would be ignored.
	/// </summary>
	static readonly ResourceTypes[] resourceTypes =
	{
		ResourceTypes.Levels, ResourceTypes.RandomLevels, ResourceTypes.Talents, ResourceTypes.Achieves, ResourceTypes.Cards,
		ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity,
		ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.Hints, ResourceTypes.Random,
		ResourceTypes.RandomGroups, ResourceTypes.Shop, ResourceTypes.Tutorial, ResourceTypes.EncyclopediaStorySL, ResourceTypes.Credits,
		ResourceTypes.DamageTypes, ResourceTypes.ContextOffers, ResourceTypes.ArenaCards, ResourceTypes.FacebookSettings,
	};

	public static void Build()
	{
		Add<LaunchManager>("LaunchManager");
		Keep<ProfileManager>("ProfileManager");

		TransactionManager transactions = Keep<TransactionManager>("TransactionManager");
		// The name matches the first of the two settings children made next, the one whose server
		// worker carries "serverUrl"; AltOffline holds the same routes with "altServerUrl".
		transactions.settingsName = "Offline";
		Settings("Offline", transactions.gameObject, "serverUrl");
		Settings("AltOffline", transactions.gameObject, "altServerUrl");

		Add<MockServer>("MockServer");
		Add<WaiterWWW>("WaiterWWW");
		Keep<GlobalEventManager>("GlobalEventManager").debug = true;
		Keep<StatisticManager>("StatisticManager");
		ResourceManager resourceManager = Keep<ResourceManager>("ResourceManager");
		// Select's index overload pairs each name with the type at the same position, e.g. index 5
		// gives towers with GameEntity and index 13 gives hints with Hints.
		resourceManager.resourceSettings = resources.Select((name, i) => new ResourceSetting { resourceName = name, resourceType = resourceTypes[i] }).ToArray();
		resourceManager.defaultAvatarMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
		Keep<TaskManager>("TaskManager");
		MessageBoxManager boxes = Keep<MessageBoxManager>("MessageBoxManager");
		boxes.gameObject.AddComponent<UIRoot>();
		boxes.messageBoxTemplate = MessageBox(boxes.gameObject);
		boxes.tradeDialogTemplate = TradeDialog(boxes.gameObject);
		// This is the UIFont child MessageBox made for the plain message box template; the trade
		// dialog built just before has a separate font of its own.
		UIFont font = boxes.messageBoxTemplate.GetComponent<MessageBoxController>().messageLabel.font;
		boxes.settingsTemplate = SettingsDialog(boxes.gameObject, font);
		ServerParts.Dialogs(boxes, font);
		Keep<BillingController>("BillingController");
		PlatformParts.Launch(boxes, font);
		Keep<ErrorManager>("ErrorManager");
	}

	// The template MessageBoxManager clones for every box: caption, message and the three buttons the handlers tell apart by name.
	// The options dialog: volume sliders and the buttons its click handler tells apart by name.
	static GameObject SettingsDialog(GameObject parent, UIFont font)
	{
		GameObject go = Obj("Settings", parent);
		go.AddComponent<UIPanel>();
		SettingsMessageBoxController settings = go.AddComponent<SettingsMessageBoxController>();
		GameObject tint = MenuWidgets.MessageButton("Tint", go, go, "ButtonClickHandler");
		tint.AddComponent<UISprite>();
		tint.AddComponent<InputController>();
		foreach (string name in new[] { "MusicIco", "VolumeIco", "VoiceIco", "RestoreButton" })
			MenuWidgets.MessageButton(name, go, go, "ButtonClickHandler");
		settings.creditsButton = MenuWidgets.MessageButton("CreditsButton", go, go, "ButtonClickHandler").transform;
		settings.resetButton = MenuWidgets.MessageButton("ResetButton", go, go, "ButtonClickHandler").transform;
		settings.exitButton = MenuWidgets.MessageButton("ExitButton", go, go, "ButtonClickHandler").transform;
		settings.restartButton = MenuWidgets.MessageButton("RestartButton", go, go, "ButtonClickHandler").transform;
		settings.profileButton = MenuWidgets.MessageButton("ProfileButton", go, go, "ButtonClickHandler").transform;
		settings.continueButton = MenuWidgets.MessageButton("ContinueButton", go, go, "ButtonClickHandler").transform;
		settings.linkButton = MenuWidgets.MessageButton("LinkButton", go, go, "ButtonClickHandler").transform;
		settings.mailButton = MenuWidgets.MessageButton("MailButton", go, go, "ButtonClickHandler").transform;
		// The field is static, so it stays set after this method returns and later MenuWidgets
		// calls see this font unless it is assigned again.
		MenuWidgets.font = font;
		MenuWidgets.Wire(settings);
		// The language flags sit on the panel the dialog hides in both layouts.
		foreach (string name in new[] { "flag1", "flag2", "flag3", "flag4", "flag5" })
			MenuWidgets.MessageButton(name, settings.LanguagePanel, go, "ButtonClickHandler");
		// The controls stand in front of the cameras, each at a point of its own, so a press or the pad's ray at one reaches it:
		// the sliders in rows, each bar 200 wide with its collider, the thumb before it; the buttons below them (the menu
		// layout moves Continue to x -35).
		float row = 100f;
		foreach (UISlider slider in new[] { settings.sliderMusic, settings.sliderVolume, settings.sliderVoice })
		{
			// Rows step down by 50 from y 100: music at 100, volume at 50 and voice at 0, all at x
			// -100 and z 500.
			slider.transform.localPosition = new Vector3(-100f, row, 500f);
			row -= 50f;
			slider.foreground.localScale = new Vector3(200f, 20f, 1f);
			BoxCollider bar = slider.gameObject.AddComponent<BoxCollider>();
			// Shifted 100 right with size 200, the collider spans local x 0 to 200 from the
			// slider's origin, which at slider x -100 is -100 to 100 in the dialog.
			bar.center = new Vector3(100f, 0f, 0f);
			bar.size = new Vector3(200f, 20f, 1f);
			slider.thumb = MenuWidgets.Widget<UISprite>("Thumb", slider.gameObject).transform;
			slider.thumb.localPosition = new Vector3(0f, 0f, -1f);
			slider.thumb.gameObject.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 1f);
			// Together with the functionName set after the loop, this sends each slider's change
			// to its own handler on the dialog object.
			slider.eventReceiver = go;
		}
		// transform.Find returns null for a missing child, so each name has to be under the dialog
		// already; Reset, Credits, Exit, Continue and Restart are made above.
		foreach ((string name, float x, float y) in new[] { ("ResetButton", -120f, -60f), ("CreditsButton", 120f, -60f), ("ExitButton", -120f, -110f),
			("ContinueButton", 0f, -110f), ("RestartButton", 120f, -110f), ("_googleSignOutButton", 0f, -160f) })
			go.transform.Find(name).localPosition = new Vector3(x, y, 500f);
		settings.sliderMusic.functionName = "OnMusicSliderChange";
		settings.sliderVolume.functionName = "OnVolumeSliderChange";
		settings.sliderVoice.functionName = "OnVoiceSliderChange";
		go.SetActive(false);
		return go;
	}

	// The trade dialog: a message box with the traded thing and its price.
	static GameObject TradeDialog(GameObject parent)
	{
		GameObject go = MessageBox(parent, "TradeDialog");
		TradeDialogController trade = go.GetComponent<TradeDialogController>();
		// messageLabel is filled by MessageBox through the base controller's fields, so the font
		// used here is the one MessageBox made for this template.
		trade.target = IconText("Target", go, trade.messageLabel.font);
		trade.price = IconText("Price", go, trade.messageLabel.font);
		return go;
	}

	static IconTextFieldController IconText(string name, GameObject parent, UIFont font)
	{
		IconTextFieldController field = Add<IconTextFieldController>(name, parent);
		field.bg = Sprite<UISlicedSprite>("Bg", field.gameObject);
		field.icon = Sprite<UISprite>("Icon", field.gameObject);
		field.label = Label("Label", field.gameObject);
		field.label.font = font;
		return field;
	}

	static GameObject MessageBox(GameObject parent, string name = "MessageBox")
	{
		GameObject go = Obj(name, parent);
		go.AddComponent<UIPanel>();
		// Only the exact name "MessageBox" gets a plain MessageBoxController; any other name gets
		// a TradeDialogController, which the assignment shows derives from it, so the fields below
		// fill either.
		MessageBoxController box = name == "MessageBox" ? go.AddComponent<MessageBoxController>() : go.AddComponent<TradeDialogController>();
		// Each template owns a fresh UIFont, shared by its caption, its message and the three
		// button labels.
		UIFont font = Add<UIFont>("Font", go);
		box.panelBg = Sprite<UISlicedSprite>("PanelBg", go);
		box.captionBg = Sprite<UISlicedSprite>("CaptionBg", go);
		box.captionLabel = Label("Caption", go);
		box.messageLabel = Label("Message", go);
		box.captionLabel.font = box.messageLabel.font = font;
		box.buttonPanel = Obj("Buttons", go);
		box.buttonLeft = Button("ButtonLeft", box.buttonPanel, font);
		box.buttonCenter = Button("ButtonCenter", box.buttonPanel, font);
		box.buttonRight = Button("ButtonRight", box.buttonPanel, font);
		go.SetActive(false);
		return go;
	}

	static UIButtonController Button(string name, GameObject parent, UIFont font)
	{
		UIButtonController button = Add<UIButtonController>(name, parent);
		button.gameObject.AddComponent<BoxCollider>();
		button.background = Sprite<UISlicedSprite>("Background", button.gameObject);
		button.label = Label("Label", button.gameObject);
		button.label.font = font;
		return button;
	}

	static void Settings(string name, GameObject parent, string serverAddressKey)
	{
		TransactionManagerSettings settings = Add<TransactionManagerSettings>(name, parent);
		// The mock worker has an empty address and object requests; the server worker sends JSON
		// and carries the string passed in, "serverUrl" or "altServerUrl".
		settings.workers = new[]
		{
			new WorkerSettings { name = "mock", type = WorkerTypes.Mock, address = "", requestFormat = FormatTypes.Object },
			new WorkerSettings { name = "server", type = WorkerTypes.HTTP, address = serverAddressKey, requestFormat = FormatTypes.Json },
		};
		// Both settings children get their own array of the same 15 routes, each naming the server
		// worker.
		settings.route = serverActions.Select(a => new RouteSettings { actionType = a, workerName = "server" }).ToArray();
		settings.defaultWorker = "mock";
	}
}
