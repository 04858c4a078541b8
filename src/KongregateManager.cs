/*
 * Bridges a Unity web build to the Kongregate JavaScript API. C# reaches the page through
 * Application.ExternalEval, and the page answers through SendMessage to the GameObject named by
 * UnityObject. Login injects the JavaScript helpers and loads the API. The page then calls
 * OnKongregateAPILoaded, which stores the user fields, registers a login listener, starts the
 * GetUserInfo coroutine and raises KongregateLoggedIn. ShowFeedBox, GetUserItems, PurchaseProduct
 * and ShowRegistrationBox use the global kongregate object set when the API loads, so they need
 * Login to have completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.gamecenter;
using Facebook.MiniJSON;
using UnityEngine;

public class KongregateManager : BaseMediator
{
	#region Constants
	/// <summary>
	/// Must equal the GameObject's name, because Instance finds the component by it and the
	/// injected JavaScript sends every message to it.
	/// </summary>
	private const string UnityObject = "KongregateManager";
	private const string ApiKey = "YOUR_KONGREGATE_API_KEY";
	#endregion

	#region Fields
	private string _userId;
	private string _userName;
	private string _gameAuthToken;
	private string _avatarUrl;
	private bool _isGuest;

	private static KongregateManager _instance;

	private bool _isLoggedIn;

	/// <summary>
	/// Only one pending callback of each kind is kept, so a second request made before the reply
	/// replaces the first.
	/// </summary>
	private Action<string> _purchaseCallback;
	private Action<string> _itemsCallback;

	/// <summary>
	/// Filled by GetUserInfo, keyed by the prefixed product id and holding the price from the item
	/// list.
	/// </summary>
	private Dictionary<string, int> _prices = new Dictionary<string, int>();
	#endregion

	#region Events
	private event Action _kongregateLoggedIn;
	public event Action KongregateLoggedIn
	{
		// Subscriptions are changed under a lock on this instance, and the handler is invoked from
		// OnKongregateAPILoaded.
		add { lock (this) { _kongregateLoggedIn += value; } }
		remove { lock (this) { _kongregateLoggedIn -= value; } }
	}
	#endregion

	#region Properties
	/// <summary>
	/// Stays null until GetUserInfo reads a friend_ids list.
	/// </summary>
	public List<GCServerPlayer> Friends { get; private set; }
	public Dictionary<string, int> Prices
	{
		get { return _prices; }
	}
	public string GameAuthToken
	{
		get { return _gameAuthToken; }
	}
	public string AvatarUrl
	{
		get { return _avatarUrl; }
	}
	public string UserId
	{
		get { return _userId; }
	}
	public bool IsLoggedIn
	{
		get { return _isLoggedIn; }
	}
	public bool IsGuest
	{
		get { return _isGuest; }
	}
	public string UserName
	{
		get { return _userName; }
	}
	public static KongregateManager Instance
	{
		get
		{
			// Looked up lazily by GameObject name and then cached. While no such object exists it
			// stays null and is looked up again on the next access.
			if (_instance == null)
			{
				GameObject go = GameObject.Find(UnityObject);
				if (go != null)
				{
					_instance = go.GetComponent<KongregateManager>();
				}
			}
			return _instance;
		}
	}
	#endregion

	public static void SubmitStatistics(string stats, int value)
	{
	}

	public void Login()
	{
		// A call after the API has loaded does nothing, so the script is not injected twice.
		if (_isLoggedIn)
		{
			return;
		}

		// In the format string, doubled braces become literal JavaScript braces and only {0} is
		// replaced. Item ids arrive comma-joined, and purchase success arrives as "true" or
		// "false". User data is joined with '|' in the order OnKongregateAPILoaded splits it.
		Application.ExternalEval(string.Format(
			@"
            function unityMessage(functionName, msg) {{
                u.getUnity().SendMessage('{0}', functionName, String(msg));
            }}

			function onUserItems(result) {{
				if (result.success) {{
					var items = '';
					for (var i = 0; i < result.data.length; i++) {{
						items += result.data[i].id;
						if (i < result.data.length - 1)
							items += ',';
					}}
					unityMessage('ItemsCallback', items);
				}}
			}}

            function onPurchaseResult(result) {{
                unityMessage('PurchaseCallback', result.success);
            }}

            var kongregate;
            kongregateAPI.loadAPI(onComplete);
            function onComplete() {{
                // Set the global kongregate API object
                kongregate = kongregateAPI.getAPI();
                var params = kongregate.services.getUserId() + '|' + kongregate.services.getUsername() + '|' + kongregate.services.getGameAuthToken() + '|' + kongregate.services.isGuest();
                unityMessage('OnKongregateAPILoaded', params);
            }};
            ", UnityObject));
	}

	public void SendFeedEvent(FacebookManager.OpenGraphEvents ogEvent, object actionObject, object optionalObject)
	{
		string title = string.Empty;
		string body = string.Empty;
		string imageUrl = string.Empty;

		if (actionObject == null) return;

		if (ogEvent != default(FacebookManager.OpenGraphEvents))
		{
			switch (ogEvent)
			{
				case FacebookManager.OpenGraphEvents.EARN_ACHIEVEMENT:
					var achieve = actionObject as com.fenbenix.td.model.Achieve;
					if (achieve != null)
					{
						title = achieve.Params.Title;
						body = FacebookManager.SafeFormat(Localization.instance.Get("#FBOG_ACHIEVEMENT_BODY"), achieve.Params.Title, FacebookManager.RemoveTags(achieve.Params.Description));
						imageUrl = "https://cdn.game.example/prods/images/ograph/" + achieve.Params.AchieveSL.icon.ToLower() + ".jpg";
					}
					break;
				case FacebookManager.OpenGraphEvents.GOT_CARD:
					var card = actionObject as com.fenbenix.td.model.Card;
					if (card != null && !string.IsNullOrEmpty(card.Params.Title))
					{
						title = FacebookManager.SafeFormat(Localization.instance.Get("#FBOG_GOTCARD_NORMAL_HEADER"), card.Params.Title);
						body = Localization.instance.Get("#FBOG_GOTCARD_NORMAL_BODY");
						imageUrl = "https://cdn.game.example/prods/images/ograph/" + card.Key.ToString().ToLower() + ".jpg";
					}
					break;
				case FacebookManager.OpenGraphEvents.LEVEL_UP:
					title = FacebookManager.SafeFormat(Localization.instance.Get("#FBOG_LEVEL_HEADER"), actionObject.ToString());
					body = Localization.instance.Get("#FBOG_LEVEL_BODY");
					imageUrl = "https://cdn.game.example/prods/images/ograph/level_up.jpg";
					break;
				case FacebookManager.OpenGraphEvents.WIN_STORY_LEVEL:
					var ls = actionObject as com.fenbenix.td.model.LevelStatistic;
					// Only survival-mode wins produce a post. The title unboxes optionalObject as
					// int, so callers must pass a boxed int here.
					if (ls != null && GameModesExpansions.IsSurvival(ls.Mode))
					{
						string name = Localization.instance.Get(ls.LevelSL == null ? (ls.LevelKey.Contains("Boss") ? "#LEVEL_" : "#") + ls.LevelKey.ToUpper() + "_NAME" : ls.LevelSL.name);
						string desc = Localization.instance.Get(ls.LevelSL == null ? string.Empty : ls.LevelSL.description);
						imageUrl = "https://cdn.game.example/prods/images/ograph/survival.jpg";
						title = FacebookManager.SafeFormat(Localization.instance.Get("#FBOG_WIN_SURVIVAL_HEADER"), (int)optionalObject);
						body = Localization.instance.Get("#FBOG_WIN_SURVIVAL_BODY");
					}
					break;

			}

			// Cases that leave body empty, such as a card without a title, post nothing, and the
			// editor never posts.
			if (!Application.isEditor && !string.IsNullOrEmpty(body))
			{
				ShowFeedBox(title + " \n\n" + body, imageUrl, null);
			}
		}
	}

	public void ShowFeedBox(string content, string imageUri, Dictionary<string, object> links)
	{
		// Fullscreen is switched off first, as in PurchaseProduct, before the page opens its
		// dialog.
		if (Screen.fullScreen)
		{
			ScreenUtil.ToggleFullscreen();
		}

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("content", content);
		dict.Add("image_uri", imageUri);

		// kv_params is added only for a non-empty links dictionary, so null and empty links
		// produce the same JSON.
		if (links != null && links.Count > 0)
		{
			dict.Add("kv_params", links);
		}

		var data = Json.Serialize(dict);

		Application.ExternalEval("kongregate.services.showFeedPostBox(" + data + ");");
	}

	#region Private Methods
	private void OnKongregateUserSignedIn(string userName)
	{
		// When the signed-in name differs from the one stored at API load, the parent window is
		// navigated to this document's referrer.
		if (userName != _userName)
		{
			Application.ExternalEval("window.parent.location = document.referrer;");
		}
	}

	private void OnKongregateAPILoaded(string userInfoString)
	{
		// Expects the four '|'-separated fields that Login sends. For example,
		// "42|player|tok|false" gives user id "42" and _isGuest false.
		var dataParts = userInfoString.Split('|');
		_userId = dataParts[0];
		_userName = dataParts[1];
		_gameAuthToken = dataParts[2];
		_isGuest = dataParts[3] == "true";
		_isLoggedIn = true;

		// Registered only after the API has loaded, since it needs the global kongregate object.
		Application.ExternalEval(
			@"
            kongregate.services.addEventListener('login', function(){
                unityMessage('OnKongregateUserSignedIn', kongregate.services.getUsername());
	        });");

		StartCoroutine(GetUserInfo());

		if (_kongregateLoggedIn != null)
		{
			_kongregateLoggedIn();
		}
	}

	public void ShowRegistrationBox()
	{
		Application.ExternalEval("kongregate.services.showRegistrationBox();");
	}

	public void GetUserItems(Action<string> callback)
	{
		// Later receives the comma-joined ids, e.g. "10,12", through ItemsCallback. It is not
		// called when the request fails.
		_itemsCallback = callback;
		Application.ExternalEval("kongregate.mtx.requestUserItemList(null, onUserItems);");
	}

	/// <summary>
	/// Keeps only the part after the last '.', so "com.fenbenix.pwdefenders.gems100" is sent as
	/// "gems100".
	/// </summary>
	public void PurchaseProduct(string productId, Action<string> callback)
	{
		if (Screen.fullScreen)
		{
			ScreenUtil.ToggleFullscreen();
		}

		_purchaseCallback = callback;
        // LastIndexOf returns -1 when there is no dot, so an id without dots is sent unchanged.
        productId = productId.Substring(productId.LastIndexOf('.') + 1);
		Application.ExternalEval("kongregate.mtx.purchaseItems([\"" + productId + "\"], onPurchaseResult);");
	}

	/// <summary>
	/// Invoked by name from the page's onUserItems via SendMessage, not from C#.
	/// </summary>
	private void ItemsCallback(string result)
	{
		if (_itemsCallback != null)
		{
			_itemsCallback(result);
		}
	}

	private void PurchaseCallback(string result)
	{
		if (_purchaseCallback != null)
		{
			_purchaseCallback(result);
		}
	}

	/// <summary>
	/// Runs two requests in sequence: first user info for friends and avatar, then the item list
	/// for prices. EscapeUriString percent-encodes characters such as spaces in the user name. An
	/// empty or unparsable first reply ends the coroutine before prices load.
	/// </summary>
	private IEnumerator GetUserInfo()
	{
		// Загружаем инфо о пользователе
		string url = Uri.EscapeUriString("http://api.kongregate.com/api/user_info.json?username=" + _userName + "&friends=true");
		var www = new WWW(url);
		yield return www;
		Debug.Log("KongregateInfoLoad reading info...");
		// Разбираем JSON ответ
		var dict = Json.Deserialize(www.text) as Dictionary<string, object>;
		if (dict == null || dict.Count == 0)
		{
			Debug.Log("KongregateInfoLoad empty data");
			yield break;
		}

		Debug.Log("KongregateInfoLoad getting friends...");
		// Получаем список друзей
		object friendIds;
		if (dict.TryGetValue("friend_ids", out friendIds))
		{
			var friendIdList = friendIds as List<object>;
			if (friendIdList != null)
			{
				Friends = new List<GCServerPlayer>();
				foreach (var friendIdObject in friendIdList)
				{
					// The unboxing cast requires each id to be a long, the type the JSON parser
					// gives integers.
					var friendId = (long)friendIdObject;
					Friends.Add(new GCServerPlayer(friendId.ToString(), false));
				}
				Debug.Log("KongregateInfoLoad getting friends - OK");
			}
		}

		Debug.Log("KongregateInfoLoad getting avatar...");
		// Получаем урл аватарки
		object userVars;
		if (dict.TryGetValue("user_vars", out userVars))
		{
			var userVarsDict = userVars as Dictionary<string, object>;
			object avatarUrl;
			if (userVarsDict != null && userVarsDict.TryGetValue("avatar_url", out avatarUrl))
			{
				_avatarUrl = avatarUrl.ToString();
				Debug.Log("KongregateInfoLoad getting avatar - OK: " + _avatarUrl);
			}
		}

		Debug.Log("KongregateInfoLoad getting items...");
		// Загружаем цены на предметы
		url = Uri.EscapeUriString("http://api.kongregate.com/api/items.json?api_key=" + ApiKey);
		www = new WWW(url);
		yield return www;

		// Разбираем JSON ответ
		dict = Json.Deserialize(www.text) as Dictionary<string, object>;
		if (dict == null || dict.Count == 0)
		{
			Debug.Log("KongregateInfoLoad empty data");
			yield break;
		}

		object items;
		if (dict.TryGetValue("items", out items))
		{
			var itemsList = items as List<object>;
			if (itemsList != null)
			{
				foreach (var o in itemsList)
				{
					var item = o as Dictionary<string, object>;
					object itemId;
					object itemPrice;
					if (item != null && item.TryGetValue("identifier", out itemId) && item.TryGetValue("price", out itemPrice))
					{
                        // Prefixed so that keys match the full product ids PurchaseProduct strips.
                        // For example, identifier "gems100" becomes
                        // "com.fenbenix.pwdefenders.gems100".
                        string itemIdString = "com.fenbenix.pwdefenders." + itemId;
						int itemPriceInt = (int)(long)itemPrice;
						// Add throws on a key already present, which ends the coroutine, for
						// example if the list repeats an identifier.
						_prices.Add(itemIdString, itemPriceInt);
					}
				}
			}
		}
	}
	#endregion
}
