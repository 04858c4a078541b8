/*
 * A single manager, kept across scene loads, that builds dialogs by cloning scene templates under
 * boxRoot. Each new dialog is placed further along z than the boxes already open. Box controllers
 * stay in _boxes until they return a result, while the settings box and the wait overlay are held
 * in their own fields, so at most one of each exists. Every filled box also pushes a gamepad help
 * entry keyed by its instance id onto a stack, and the top entry of that stack drives the helper
 * bar. A counter ties each connection-check coroutine to the wait it started with, so that closing
 * the wait retires the check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.talents;
using com.fenbenix.td.transaction;

public class MessageBoxManager : BaseMediator
{
	/// <summary>
	/// Top entries stack under any TopMost ones, and TopMost goes to the very top. Update replaces
	/// the config of an existing key in place; for a new key it acts as Top.
	/// </summary>
	public enum PadHelpPriorities
	{
		Top,
		TopMost,
		Update
	}

	/// <summary>
	/// One stacked pad help config; topMost keeps it above entries added later with Top priority.
	/// </summary>
	private class PadHelperEntry
	{
		public string key;
		public Dictionary<GamePadButtons, string> config;
		public bool topMost;
	}

	/// <summary>
	/// Seconds of real time, unaffected by the time scale, that a wait with a connection check may
	/// last before its error callback runs.
	/// </summary>
	private const float ConnectionTimeout = 30f;
	/// <summary>
	/// Z step between stacked boxes: with two boxes open, the next one goes to z = -20 * 3 = -60.
	/// </summary>
	private const float BoxDepthStep = 20f;

	private static MessageBoxManager _instance;

	// Box templates from the scene; each is cloned under boxRoot for every box shown.
	public GameObject messageBoxTemplate;
	public GameObject tradeDialogTemplate;
	public GameObject choiceProgressDialogTemplate;
	public GameObject choiceProfileDialogTemplate;
	public GameObject settingsTemplate;
	public GameObject waitTemplate;
	public GameObject boxRoot;
	public GamePadHelpController padHelper;
	// The pad helper bar covers the bottom of the screen; this camera moves by cameraOffset while it shows.
	public Camera offsetCamera;
	public Vector3 cameraOffset;

	/// <summary>
	/// Only components that are MessageBoxControllers are kept here, in creation order. Entries
	/// whose objects were destroyed compare equal to null and are pruned on the next CreateBox.
	/// </summary>
	private readonly List<MessageBoxController> _boxes = new List<MessageBoxController>();
	/// <summary>
	/// Stack of pad help entries; the last element is the one the helper bar shows.
	/// </summary>
	private readonly List<PadHelperEntry> _padHelpers = new List<PadHelperEntry>();
	private SettingsMessageBoxController _settings;
	private GameObject _wait;
	/// <summary>
	/// Generation number: each started check captures a freshly incremented value and stops once
	/// this field moves on.
	/// </summary>
	private int _connectionCheck;
	/// <summary>
	/// Camera position from before the offset was applied; it only means something while
	/// _cameraMoved is true.
	/// </summary>
	private Vector3 _cameraHome;
	private bool _cameraMoved;

	public event EventHandler onClose;

	public static MessageBoxManager Instance
	{
		get { return _instance; }
	}

	public bool WaitShowing
	{
		get { return _wait != null; }
	}

	/// <summary>
	/// A second manager destroys its own object, so the first stays the one that Instance returns.
	/// base.Awake still runs on the duplicate before it goes.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
		if (boxRoot == null)
			boxRoot = gameObject;
	}

	/// <summary>
	/// Only the registered instance clears the static, so destroying a duplicate leaves the live
	/// manager reachable.
	/// </summary>
	private void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	#region Boxes

	// The last flag is passed false by every caller; no box takes text input.
	public int Show(string caption, string message, string left, string center, string right = null, EventHandler<ResultEventArgs> handler = null, bool isModal = false, object content = null, bool editText = false)
	{
		// The instance id returned below is the handle that SetRedButtonMSBox uses to find this
		// box again.
		MessageBoxController box = CreateBox<MessageBoxController>(messageBoxTemplate);
		FillBox(box, caption, message, left, center, right, handler, isModal, content);
		return box.GetInstanceID();
	}

	public void SetRedButtonMSBox(int id, bool left, bool center, bool right)
	{
		// Find skips destroyed boxes, and an id that matches no open box is silently ignored.
		MessageBoxController box = _boxes.Find(b => b != null && b.GetInstanceID() == id);
		if (box == null)
			return;
		if (left)
			SetRed(box.buttonLeft);
		if (center)
			SetRed(box.buttonCenter);
		if (right)
			SetRed(box.buttonRight);
	}

	/// <summary>
	/// A null buy handler turns this into a sell dialog at the card's shop sell price in silver.
	/// Otherwise it buys at the shop price and falls back to the not-enough box when checkMoney is
	/// set and the profile cannot afford the card.
	/// </summary>
	public void ShowTradeDialog(Card card, EventHandler<ResultEventArgs> buy, EventHandler<ResultEventArgs> sell, EventHandler<ResultEventArgs> notEnough, string message, bool checkMoney)
	{
		Profile profile = ProfileManager.Instance.Profile;
		TradeDialogController box = CreateBox<TradeDialogController>(tradeDialogTemplate);
		SetTarget(box, card.Params.Title, card.Params.CategorySpriteKey);
		// message is treated as a localization key; when it is null or empty, the card title is
		// shown instead.
		string text = string.IsNullOrEmpty(message) ? card.Params.Title : Localization.instance.Get(message);
		if (buy == null)
		{
			SetPrice(box, card.Params.SellPriceInShop, Currency.Silver);
			// Cancel goes on the left button and the action on the right, so the center button
			// stays hidden.
			FillBox(box, Localization.instance.Get("#SELL"), text, Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#SELL"), sell, true, card);
			return;
		}
		Currency currency = card.Params.CurrencyInShop;
		SetPrice(box, card.Params.PriceInShop, currency);
		if (checkMoney && !profile.EnoughtMoneyToBuy(card))
		{
			FillNotEnough(box, Localization.instance.Get("#BUY"), currency, notEnough, card);
			return;
		}
		FillBox(box, Localization.instance.Get("#BUY"), text, Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#BUY"), buy, true, card);
	}

	/// <summary>
	/// Unlike the trade dialog, this always checks the money. The level's localized name serves as
	/// the target text, the caption and the message.
	/// </summary>
	public void ShowPayLevelDialog(LevelStatistic level, EventHandler<ResultEventArgs> pay, EventHandler<ResultEventArgs> notEnough)
	{
		Profile profile = ProfileManager.Instance.Profile;
		Currency currency;
		int price = profile.GetLevelPrice(level, out currency);
		TradeDialogController box = CreateBox<TradeDialogController>(tradeDialogTemplate);
		string name = Localization.instance.Get(level.LevelSL.name);
		SetTarget(box, name, null);
		SetPrice(box, price, currency);
		if (!profile.EnoughtMoneyToEnter(level))
		{
			FillNotEnough(box, name, currency, notEnough, level);
			return;
		}
		FillBox(box, name, name, Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#BUY"), pay, true, level);
	}

	public void ShowTalentBox(string message, EventHandler<ResultEventArgs> handler, TalentSL talent, string left, string center, string right)
	{
		ShowTalent(message, handler, talent, talent.price, talent.currency, left, center, right);
	}

	public void ShowUnlockTalentBox(string message, EventHandler<ResultEventArgs> handler, TalentSL talent, string left, string center, string right)
	{
		ShowTalent(message, handler, talent, talent.unlockPrice, talent.unlockCurrency, left, center, right);
	}

	private void ShowTalent(string message, EventHandler<ResultEventArgs> handler, TalentSL talent, int price, Currency currency, string left, string center, string right)
	{
		TradeDialogController box = CreateBox<TradeDialogController>(tradeDialogTemplate);
		// The first description's localized text is preferred; a talent with no descriptions shows
		// its unique name.
		string name = talent.description != null && talent.description.Length > 0 ? Localization.instance.Get(talent.description[0].locKey) : talent.uniqueName;
		SetTarget(box, name, talent.icon);
		SetPrice(box, price, currency);
		FillBox(box, name, message, left, center, right, handler, true, talent);
	}

	public void ShowChoiceProgressDialog(int localExp, string localProgress, int serverExp, string serverProgress, EventHandler<ResultEventArgs> handler)
	{
		// Choice dialogs skip FillBox, so they get no caption, buttons or pad help entry from
		// here, only modality and the result handler.
		ChoiceProgressDialogController box = CreateBox<ChoiceProgressDialogController>(choiceProgressDialogTemplate);
		box.IsModal = true;
		if (handler != null)
			box.ReturnResult += handler;
		box.SetParams(localExp, localProgress, serverExp, serverProgress);
		box.SelectDefault();
	}

	public void ShowChoiceProfileDialog(ProfileDescription[] profiles, EventHandler<ResultEventArgs> handler)
	{
		ChoiceProfileDialogController box = CreateBox<ChoiceProfileDialogController>(choiceProfileDialogTemplate);
		box.IsModal = true;
		if (handler != null)
			box.ReturnResult += handler;
		box.SetParams(profiles);
	}

	public void ShowConnectionError()
	{
		// The wait must close first. It sits at -20 * (n + 2), in front of the new box at -20 * (n
		// + 1), and would otherwise cover the error.
		CloseWait();
		Show(Localization.instance.Get("#CONNECTION_ERROR"), Localization.instance.Get("#CHECK_CONNECTION1_SA"), null, Localization.instance.Get("#OK"), null, null, true);
	}

	public void ShowFBNetError()
	{
		CloseWait();
		Show(Localization.instance.Get("#MSGBOX_FACEBOOK_TITLE"), Localization.instance.Get("#NET_ERROR"), null, Localization.instance.Get("#OK"), null, null, true);
	}

	public static KeyValuePair<string, string> GetMsgAndCaptionBySource(string source)
	{
		// Key is the caption, Value the message; each kind of source of a reward card has its own message, named by the
		// source's leading letters (GeneralShop_Booster_1: GENERALSHOP, Level01Normal: LEVEL, Arena01_ArenaMGDrop0: ARENA).
		if (string.IsNullOrEmpty(source))
			return new KeyValuePair<string, string>("#LOOT_MINIGAME_MSG_CAPTION", "#LOOT_MINIGAME_FOGOTTEN_MSG");
		// The regex takes the leading run of letters, which may be empty; a source that starts
		// with a digit yields the key ending in the bare underscore.
		return new KeyValuePair<string, string>("#LOOT_MINIGAME_MSG_CAPTION", "#LOOT_MINIGAME_MSG_" + System.Text.RegularExpressions.Regex.Match(source, "^[A-Za-z]*").Value.ToUpperInvariant());
	}

	/// <summary>
	/// Tears down every box, the settings box and the wait, then empties the pad help stack.
	/// Bumping the connection counter stops any running check.
	/// </summary>
	public void Clear()
	{
		foreach (MessageBoxController box in _boxes.ToArray())
		{
			if (box != null)
				Destroy(box.gameObject);
		}
		_boxes.Clear();
		if (_settings != null)
		{
			// IsSettingsShow reads this static flag, so it is cleared together with the destroyed
			// box.
			SettingsMessageBoxController.IsShowed = false;
			Destroy(_settings.gameObject);
			_settings = null;
		}
		CloseWaitWithConnectionCheck();
		ClearPadHelpers();
	}

	private T CreateBox<T>(GameObject template) where T : Component
	{
		GameObject go = NGUITools.AddChild(boxRoot, template);
		// The clone is activated explicitly, so a template kept inactive in the scene still yields
		// a live box.
		go.SetActive(true);
		// Each new box sits in front of the ones already open.
		_boxes.RemoveAll(b => b == null);
		go.transform.localPosition = new Vector3(0f, 0f, -BoxDepthStep * (_boxes.Count + 1));
		T box = go.GetComponent<T>();
		// Only MessageBoxController components are tracked and hooked to OnBoxClosed, which drops
		// them from _boxes once they return a result.
		MessageBoxController controller = box as MessageBoxController;
		if (controller != null)
		{
			_boxes.Add(controller);
			controller.ReturnResult += OnBoxClosed;
		}
		return box;
	}

	private void FillBox(MessageBoxController box, string caption, string message, string left, string center, string right, EventHandler<ResultEventArgs> handler, bool isModal, object content)
	{
		if (box.captionLabel != null)
			box.captionLabel.text = caption;
		if (box.messageLabel != null)
			box.messageLabel.text = message;
		// A null label hides its button. Left maps to pad B, right to A and center to X. A lone
		// center button takes B instead, matching the key a lone left button would have.
		SetButton(box.buttonLeft, left, ControllerButtons.BUTB);
		SetButton(box.buttonRight, right, ControllerButtons.BUTA);
		bool centerOnly = left == null && right == null;
		SetButton(box.buttonCenter, center, centerOnly ? ControllerButtons.BUTB : ControllerButtons.BUTX);
		box.IsModal = isModal;
		box.ContentObject = content;
		if (handler != null)
			box.ReturnResult += handler;
		TradeDialogController trade = box as TradeDialogController;
		if (trade != null)
			trade.HandleArrange(Mathf.Max(120f, TextUtils.GetMultilineTextFieldHeight(box.messageLabel, box.PanelWidth - 80)));
		// The key embeds the instance id, so each box has its own top-most entry.
		ShowPadHelper("MessageBox" + box.GetInstanceID(), centerOnly ? GamePadHelpController.GetConfigMessageBoxCenterButton() : GamePadHelpController.GetConfigMessageBox(), PadHelpPriorities.TopMost, true);
	}

	private void FillNotEnough(TradeDialogController box, string caption, Currency currency, EventHandler<ResultEventArgs> handler, object content)
	{
		// Only Gold gets the gold wording; any other currency uses the silver texts.
		bool gold = currency == Currency.Gold;
		string message = Localization.instance.Get(gold ? "#NOT_ENOUGHT_GOLD" : "#NOT_ENOUGHT_SILVER");
		// Without an open shop there is nowhere to buy currency, so only an OK is offered.
		if (ProfileManager.Instance.Profile.ShopOpened())
			FillBox(box, caption, message, Localization.instance.Get("#OK"), null, Localization.instance.Get(gold ? "#BUY_GOLD" : "#BUY_SILVER"), handler, true, content);
		else
			FillBox(box, caption, message, null, Localization.instance.Get("#OK"), null, handler, true, content);
	}

	private static void SetButton(UIButtonController button, string text, ControllerButtons padKey)
	{
		if (button == null)
			return;
		// The pad key below is assigned even when the button is hidden.
		button.IsVisible = text != null;
		if (text != null)
			button.Text = text;
		if (button.padController != null)
			button.padController.Key = padKey;
	}

	private static void SetRed(UIButtonController button)
	{
		if (button != null && button.background != null)
			button.background.color = Color.red;
	}

	private static void SetTarget(TradeDialogController box, string text, string icon)
	{
		if (box.target == null)
			return;
		box.target.Text = text;
		box.target.Icon = icon;
		box.target.Show(!string.IsNullOrEmpty(icon));
	}

	private static void SetPrice(TradeDialogController box, int price, Currency currency)
	{
		if (box.price == null)
			return;
		box.price.Text = price.ToString();
		// Gold and Silver have their own icons; any other currency shows the PW_gold sprite.
		box.price.Icon = currency == Currency.Gold ? "gold" : currency == Currency.Silver ? "silver" : "PW_gold";
	}

	private void OnBoxClosed(object sender, ResultEventArgs e)
	{
		// Dropping closed boxes keeps the depth of later boxes based only on the boxes still open.
		_boxes.Remove(sender as MessageBoxController);
	}

	#endregion

	#region Settings

	public void ShowSettings(GlobalModes mode)
	{
		// Only one settings box exists at a time. It uses the same depth formula as a new message
		// box, so it lands where the next one would.
		if (_settings != null)
			return;
		GameObject go = NGUITools.AddChild(boxRoot, settingsTemplate);
		go.SetActive(true);
		go.transform.localPosition = new Vector3(0f, 0f, -BoxDepthStep * (_boxes.Count + 1));
		_settings = go.GetComponent<SettingsMessageBoxController>();
		_settings.SwitchMode(mode);
	}

	public bool IsSettingsShow()
	{
		// True only while this manager holds a settings box and the settings controller's static
		// flag says it is shown.
		return _settings != null && SettingsMessageBoxController.IsShowed;
	}

	public void CloseSettings()
	{
		// "ButtonRight" closes without resuming: the callers are ending the session.
		if (_settings != null)
			_settings.Close("ButtonRight");
		_settings = null;
	}

	public void OnCloseEvent(object sender, EventArgs e)
	{
		// Forgets the settings box once it reports itself hidden, so ShowSettings can open a new
		// one. The event is then passed on to onClose listeners.
		if (sender is SettingsMessageBoxController && !SettingsMessageBoxController.IsShowed)
			_settings = null;
		if (onClose != null)
			onClose(sender, e);
	}

	#endregion

	#region Wait

	public void ShowWait()
	{
		// Repeated calls are ignored. The overlay goes two steps past the open boxes, one step in
		// front of where the next box would land.
		if (_wait != null)
			return;
		_wait = NGUITools.AddChild(boxRoot, waitTemplate);
		_wait.SetActive(true);
		_wait.transform.localPosition = new Vector3(0f, 0f, -BoxDepthStep * (_boxes.Count + 2));
	}

	public void CloseWait()
	{
		// The counter is not bumped here, yet a running check still ends on its next pass, because
		// its loop also needs _wait to be set.
		if (_wait != null)
			Destroy(_wait);
		_wait = null;
	}

	public void ShowWaitWithConnectionCheck(Action onConnectionError)
	{
		ShowWait();
		// The pre-increment gives this check its own number: with a counter of 3 it runs with 4,
		// and any later CloseWaitWithConnectionCheck makes it 5, ending the check.
		StartCoroutine(CheckConnection(++_connectionCheck, onConnectionError));
	}

	public void CloseWaitWithConnectionCheck()
	{
		_connectionCheck++;
		CloseWait();
	}

	// While the wait shows, a lost network or no answer within the timeout ends it with the error.
	private IEnumerator CheckConnection(int check, Action onConnectionError)
	{
		float started = Time.realtimeSinceStartup;
		while (_wait != null && check == _connectionCheck)
		{
			// Polling happens once a second, so the timeout can fire up to about a second after
			// the 30-second limit.
			if (Application.internetReachability == NetworkReachability.NotReachable || Time.realtimeSinceStartup - started > ConnectionTimeout)
			{
				CloseWait();
				if (onConnectionError != null)
					onConnectionError();
				yield break;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	#endregion

	#region Pad helper

	public void ShowPadHelper(string key, Dictionary<GamePadButtons, string> config, PadHelpPriorities priority = PadHelpPriorities.Top, bool show = true)
	{
		// Showing a key again moves it: unless Update applies, the old entry is removed and a new
		// one is inserted by priority.
		PadHelperEntry entry = _padHelpers.Find(p => p.key == key);
		if (entry != null && priority == PadHelpPriorities.Update)
		{
			entry.config = config;
		}
		else
		{
			if (entry != null)
				_padHelpers.Remove(entry);
			entry = new PadHelperEntry { key = key, config = config, topMost = priority == PadHelpPriorities.TopMost };
			// Top entries go under the top-most ones (dialogs); top-most entries go to the very top.
			int index = _padHelpers.Count;
			if (!entry.topMost)
			{
				// Example: with the stack [A (Top), B (TopMost)], adding C as Top starts at index
				// 2 and steps back over B to 1, giving [A, C, B], so B stays shown.
				while (index > 0 && _padHelpers[index - 1].topMost)
					index--;
			}
			_padHelpers.Insert(index, entry);
		}
		// With show false, only the stack changes; the bar keeps its contents until the next
		// refresh.
		if (show)
			RefreshPadHelper();
	}

	public void ShowPadHelper(string key, Dictionary<ControllerButtons, string> config, PadHelpPriorities priority = PadHelpPriorities.Top, bool show = true)
	{
		ShowPadHelper(key, GamePadHelpController.ConverConfig(config), priority, show);
	}

	public void HidePadHelper(string key)
	{
		// The bar is refreshed only when something was actually removed.
		if (_padHelpers.RemoveAll(p => p.key == key) > 0)
			RefreshPadHelper();
	}

	public void ClearPadHelpers()
	{
		_padHelpers.Clear();
		RefreshPadHelper();
	}

	public GamePadHelpController GetGamePadHelper()
	{
		return padHelper;
	}

	// The helper shows the topmost entry, and only while a pad is connected.
	private void RefreshPadHelper()
	{
		if (padHelper == null)
			return;
		if (_padHelpers.Count == 0 || !PadControllerManager.ContollerEnabled)
		{
			// Hiding the bar also puts the offset camera back, which keeps the bar and the camera
			// shift in step.
			padHelper.Hide();
			ResetCameraOffset();
			return;
		}
		padHelper.SetInfo(_padHelpers[_padHelpers.Count - 1].config);
		// SetCameraOffset requires this flag, so the camera can only shift after a refresh has
		// shown the bar.
		padHelper.isShowing = true;
	}

	public void SetCameraOffset()
	{
		// The _cameraMoved guard keeps repeated calls from stacking the offset, and the home
		// position is saved for ResetCameraOffset.
		if (offsetCamera == null || _cameraMoved || padHelper == null || !padHelper.isShowing)
			return;
		_cameraHome = offsetCamera.transform.localPosition;
		offsetCamera.transform.localPosition = _cameraHome + cameraOffset;
		_cameraMoved = true;
	}

	public void ResetCameraOffset()
	{
		// The camera is moved back only if an offset was actually applied.
		if (offsetCamera == null || !_cameraMoved)
			return;
		offsetCamera.transform.localPosition = _cameraHome;
		_cameraMoved = false;
	}

	#endregion
}
