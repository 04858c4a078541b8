using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

// The game against the server stand-in: the whole start run in-process as the player runs it, with the preferences'
// server addresses pointed at stand-ins on free ports, on saves the built player made offline.
public class ServerTests : IDisposable
{
	// Saves the built player made offline: one that has won Level01 (in the menu), one that has lost it (still a new player).
	static readonly Lazy<string[]> saves = new Lazy<string[]>(() =>
	{
		string won = Path.Combine(Path.GetTempPath(), "server-won-" + Guid.NewGuid().ToString("N"));
		PlayerProcess.Run(won, PlayerProcess.Script("level01-win.txt"), 3000);
		string lost = Path.Combine(Path.GetTempPath(), "server-lost-" + Guid.NewGuid().ToString("N"));
		PlayerProcess.Run(lost, PlayerProcess.Script("level01-lose.txt"), 3000);
		AppDomain.CurrentDomain.ProcessExit += (s, e) => { Directory.Delete(won, true); Directory.Delete(lost, true); };
		return new[] { won, lost };
	});

	// The addresses the preferences name, put back after each test.
	static readonly string[] addresses = { GlobalPreferences.Instance.GetValue("serverUrl", "").ToString(), GlobalPreferences.Instance.GetValue("altServerUrl", "").ToString() };
	readonly System.Collections.Generic.List<string> copies = new System.Collections.Generic.List<string>();

	static StringWriter log;
	readonly TextWriter stderr = Console.Error;

	public ServerTests()
	{
		Console.SetError(log = new StringWriter());
	}

	public void Dispose()
	{
		Quit();
		NewProcess();
		Console.SetError(stderr);
		Prefs(addresses[0], addresses[1]);
		foreach (string copy in copies)
			Directory.Delete(copy, true);
	}

	string Copy(string save)
	{
		string copy = Path.Combine(Path.GetTempPath(), "server-save-" + Guid.NewGuid().ToString("N"));
		copies.Add(copy);
		return PlayerProcess.CopySave(save, copy);
	}

	static string FreeUrl()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return "http://127.0.0.1:" + port + "/";
	}

	static void Prefs(string serverUrl, string altServerUrl)
	{
		GlobalPreferences.Instance.MergeWith(new PreferencesSL { preferences = new[]
		{
			new PreferenceSL { name = "serverUrl", data = serverUrl }, new PreferenceSL { name = "altServerUrl", data = altServerUrl },
		} });
	}

	// The start as the player runs it (a new process each time: the sync flags start cleared), up to the menu.
	static void Start(string save, string serverUrl, string altServerUrl = null)
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", save);
		EngineHost.Reset();
		Prefs(serverUrl, altServerUrl ?? serverUrl);
		NewProcess();
		SceneTable.RegisterAll();
		EngineHost.LoadFirstScene();
		Until(() => StartEnded || GameObject.Find("ChoiceProgressDialog(Clone)") != null || GameObject.Find("ChoiceProfileDialog(Clone)") != null, 400);
		Frames(5);
	}

	// What a new process starts with: the sync flags cleared and the bundle manager (once a process) not made yet.
	static void NewProcess()
	{
		SyncManager.StartIsLogin = SyncManager.ExternalResourcesLoaded = false;
		SyncManager.ServerStatus = null;
		typeof(AssetBundleManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	static bool StartEnded
	{
		get { return Application.loadedLevelName == "MenuScene" || Application.loadedLevelName == "Level01"; }
	}

	// The player quits: the save is written.
	static void Quit()
	{
		EngineHost.Quit();
	}

	static void Until(Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++)
			EngineHost.Step();
		string text = log.ToString();
		Assert.True(done(), text.Substring(Math.Max(0, text.Length - 3000)));
	}

	static void Frames(int n)
	{
		EngineHost.RunFrames(n);
	}

	static void Click(string name)
	{
		Assert.True(UICamera.Click(GameObject.Find(name)), name);
		Frames(3);
	}

	// The map's entry chain after the Level01 win: the level-up, the win's reward cards (one to three), their message, the offer;
	// then the map's reveal and the tutorial's step on the new Level02 (its level info opened and closed).
	static void PassEntryChain()
	{
		Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelUpPanel/continueButton");
		Frames(20);
		for (int i = 0; i < 3 && UICamera.Click(GameObject.Find("Root/GUICamera/MenuInitPanel/SecondaryMenu/PANEL_Reward/InfoCard/collectButton")); i++)
			Frames(30);
		Click("MessageBox(Clone)/Buttons/ButtonCenter");
		Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/ContextOfferPanel/CloseButton");
		Frames(250);
		Click("Level02");
		Frames(30);
		Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel/CloseButton");
		Frames(20);
	}

	static Profile Player
	{
		get { return ProfileManager.Instance.Profile; }
	}

	[Fact]
	public void TheLoginAtStartFetchesTheShopAndSyncsAndThePeriodicPingFollows()
	{
		using (GameServer server = new GameServer(FreeUrl()))
		{
			server.Start();
			Start(Copy(saves.Value[0]), server.Url);
			Assert.Equal(1, server.Received("OfflineLogin"));
			Assert.Equal(1, server.Received("GetStaticResource"));
			Assert.True(SyncManager.ExternalResourcesLoaded);
			Assert.Equal(Player.Exp.ToString(), server.Held("Exp"));
			Assert.Equal(server.Held("SyncHash"), Player.SyncHash);
			Assert.Equal(0, server.Received("OfflinePing"));

			Frames(1900);
			Assert.Equal(1, server.Received("OfflinePing"));
			Assert.True(string.IsNullOrEmpty(SyncManager.ServerStatus));
		}
	}

	[Fact]
	public void AnUnreachableServerShowsOfflineModeWhilePlayGoesOnAndTheNextLoginSyncs()
	{
		using (GameServer server = new GameServer(FreeUrl()))
		{
			Start(Copy(saves.Value[0]), server.Url);
			Frames(1900);
			ServerStatusController status = UnityEngine.Object.FindObjectOfType<ServerStatusController>();
			Assert.True(status.IsActive);
			Assert.Equal("no_sync_info", status.buttonIcon.spriteName);
			Click("ServerStatus/button");
			Assert.Equal(Localization.instance.Get("#CHECK_CONNECTION1_SA"), GameObject.Find("MessageBox(Clone)").GetComponent<MessageBoxController>().messageLabel.text);
			Click("MessageBox(Clone)/Buttons/ButtonCenter");

			// Play goes on through MockServer: the collection panel's entry is saved offline.
			PassEntryChain();
			Click("01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/colletionButton");
			Frames(5);
			Assert.Contains("Type=PanelEnter, Param=CollectionPanel] com.fenbenix.td.transaction.ReturnActionResult", log.ToString());

			server.Start();
			Frames(1900);
			Assert.Equal(1, server.Received("OfflineLogin"));
			Assert.Equal(Player.Exp.ToString(), server.Held("Exp"));
			Frames(60);
			Assert.False(status.IsActive);
		}
	}

	// The stand-in run as its own process, as `dotnet run --project stubs/GameServer` starts it, reports the events of the
	// events.txt beside it: the ping turns on their buffs.
	[Fact]
	public void TheStandInStartedOnItsOwnReportsTheEventsOfItsFileAndThePingTurnsOnTheirBuffs()
	{
		string url = FreeUrl();
		using (Process server = PlayerProcess.StandIn(url, out string listening))
		{
			try
			{
				Assert.Equal("[server] listening on " + url, listening);
				Start(Copy(saves.Value[0]), url);
				Assert.False(Player.Buffs.ContainsKey("paidLevel1Android"));
				Frames(1900);
				Assert.True(SyncManager.Instance.IsServerEventActive("paidLevel1"));
				Assert.True(SyncManager.Instance.IsServerEventActive("arenaLevel1"));
				Assert.Equal(300, Player.Buffs["paidLevel1Android"].Price);
			}
			finally
			{
				server.Kill();
			}
		}
	}

	[Fact]
	public void APurchaseFinishedOnTheServerIsGrantedOnce()
	{
		using (GameServer server = new GameServer(FreeUrl()))
		{
			server.Start();
			Start(Copy(saves.Value[0]), server.Url);
			Frames(1900);
			Assert.DoesNotContain(Player.BufferCollection.Values, c => c.Key == Cards.Gold1);

			server.FinishPurchase("gold1", "payment-1");
			Frames(1800);
			Assert.Single(Player.BufferCollection.Values, c => c.Key == Cards.Gold1);
			Assert.Equal(1, server.Received("PurchaseProcessed"));
			Frames(1800);
			Assert.Single(Player.BufferCollection.Values, c => c.Key == Cards.Gold1);
		}
	}

	// The ping's filter takes a finished purchase's status in any case; the grant reads it the same way.
	[Fact]
	public void APurchaseTheServerReportsAsCompletedInCapitalsIsGranted()
	{
		using (GameServer server = new GameServer(FreeUrl()))
		{
			server.Start();
			Start(Copy(saves.Value[0]), server.Url);
			server.FinishPurchase("gold1", "payment-1", "Completed");
			Frames(1900);
			Assert.Single(Player.BufferCollection.Values, c => c.Key == Cards.Gold1);
			Assert.Equal(1, server.Received("PurchaseProcessed"));
		}
	}

	// With the server answering, the level info's leaderboard button closes the level info and opens the scores on that
	// level's board, in the maps tab.
	[Fact]
	public void TheLevelInfosLeaderboardButtonOpensTheScoresOnThatLevelsBoard()
	{
		using (GameServer server = new GameServer(FreeUrl()))
		{
			server.Start();
			Start(Copy(saves.Value[0]), server.Url);
			Frames(150);
			PassEntryChain();
			Click("Level01");
			Frames(30);
			Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel/LevelInfo/leaderboardButton");
			Frames(60);
			Assert.Null(GameObject.Find("Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel"));
			ScoreController scores = GameObject.Find("01_MainMenu_animation/Credits/CreditsController/ScorePanel").GetComponent<ScoreController>();
			Assert.True(scores.mapsTab.isChecked);
			Assert.Equal(Localization.instance.Get("#LEVEL01_NORMAL_NAME"), scores.mapScoreController.LevelLabel.text);
		}
	}

	// Two devices: the one that lost Level01 synced first; the one that won it, never synced, is offered both profiles.
	GameServer TwoProfiles(out string lostSave)
	{
		GameServer server = new GameServer(FreeUrl());
		server.Start();
		lostSave = Copy(saves.Value[1]);
		Start(lostSave, server.Url);
		Assert.Equal("Level01", Application.loadedLevelName);
		Assert.Equal(server.Held("SyncHash"), Player.SyncHash);
		Quit();
		Start(Copy(saves.Value[0]), server.Url);
		Assert.NotNull(GameObject.Find("ChoiceProfileDialog(Clone)/List/Grid/Profile_1"));
		return server;
	}

	[Fact]
	public void AnotherProfileOnTheServerIsOfferedAndTheCurrentOneKept()
	{
		using (GameServer server = TwoProfiles(out string lostSave))
		{
			int exp = Player.Exp;
			Assert.Equal(exp.ToString(), server.Held("Exp"));
			Click("ChoiceProfileDialog(Clone)/acceptButton");
			Click("MessageBox(Clone)/Buttons/ButtonRight");
			Until(() => Application.loadedLevelName == "MenuScene", 400);
			Assert.Equal(1, server.Received("SetProfile"));
			Assert.Equal(exp, Player.Exp);
			Assert.Equal(server.Held("SyncHash"), Player.SyncHash);
		}
	}

	[Fact]
	public void AnotherProfileOnTheServerIsOfferedAndChosen()
	{
		using (GameServer server = TwoProfiles(out string lostSave))
		{
			Click("ChoiceProfileDialog(Clone)/List/Grid/Profile_1");
			Click("ChoiceProfileDialog(Clone)/acceptButton");
			Click("MessageBox(Clone)/Buttons/ButtonRight");
			Until(() => Application.loadedLevelName == "Level01", 400);
			Assert.Equal(server.Held("SyncHash"), Player.SyncHash);
			Assert.Equal(0, Player.GetLevelStatistic("Level01", GameModes.Normal).Wins);
		}
	}

	// The device that lost Level01 comes back after the other one synced its win: the server's progress is ahead.
	GameServer ServerAhead()
	{
		GameServer server = TwoProfiles(out string lostSave);
		Click("ChoiceProfileDialog(Clone)/acceptButton");
		Click("MessageBox(Clone)/Buttons/ButtonRight");
		Until(() => Application.loadedLevelName == "MenuScene", 400);
		Quit();
		Start(lostSave, server.Url);
		Assert.NotNull(GameObject.Find("ChoiceProgressDialog(Clone)"));
		return server;
	}

	[Fact]
	public void ServerProgressAheadIsOfferedAndTakenFromTheServer()
	{
		using (GameServer server = ServerAhead())
		{
			string serverExp = server.Held("Exp");
			Assert.NotEqual(serverExp, Player.Exp.ToString());
			Click("ChoiceProgressDialog(Clone)/ButtonRight");
			Click("MessageBox(Clone)/Buttons/ButtonRight");
			Until(() => Application.loadedLevelName == "MenuScene", 400);
			Assert.Equal(serverExp, Player.Exp.ToString());
			Assert.Equal(server.Held("SyncHash"), Player.SyncHash);
		}
	}

	[Fact]
	public void ServerProgressAheadIsOfferedAndTheLocalProfileKept()
	{
		using (GameServer server = ServerAhead())
		{
			int exp = Player.Exp;
			Click("ChoiceProgressDialog(Clone)/ButtonLeft");
			Click("MessageBox(Clone)/Buttons/ButtonRight");
			Until(() => Application.loadedLevelName == "Level01", 400);
			Assert.Equal(exp.ToString(), server.Held("Exp"));
			Assert.Equal(server.Held("SyncHash"), Player.SyncHash);
		}
	}

	[Fact]
	public void AnOldServerProtocolSwitchesToTheAltServer()
	{
		using (GameServer old = new GameServer(FreeUrl(), "013"))
		using (GameServer alt = new GameServer(FreeUrl()))
		{
			old.Start();
			alt.Start();
			Start(Copy(saves.Value[0]), old.Url, alt.Url);
			Assert.Equal("AltOffline", TransactionManager.Instance.settingsName);
			Assert.Equal(1, old.Received("OfflineLogin"));
			Assert.Equal(1, alt.Received("OfflineLogin"));
			Assert.Equal(1, alt.Received("GetStaticResource"));
			Assert.Equal(Player.Exp.ToString(), alt.Held("Exp"));
		}
	}

	// Billing from the start, logged in: products are requested from Google Play at the login, the shop's real-money item is
	// left unpaid and the restore finds nothing; only once the test approves it is it validated and granted.
	[Fact]
	public void TheShopsRealMoneyItemEndsUnpaidAndIsGrantedThroughValidationOnceApproved()
	{
		// A fresh SDK, as a new process has it: the billing of earlier starts stays subscribed to its static events.
		foreach (FieldInfo field in typeof(GoogleIABManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			field.SetValue(null, null);
		System.Collections.Generic.List<int> queries = new System.Collections.Generic.List<int>();
		GoogleIABManager.queryInventorySucceededEvent += (owned, skus) => queries.Add(owned.Count);
		using (GameServer server = new GameServer(FreeUrl()))
		{
			server.Start();
			Start(Copy(saves.Value[0]), server.Url);
			Assert.True(SyncManager.Instance.IsLogin);
			Assert.Equal(new[] { 0 }, queries);

			// The level's rewards are taken (as mode-loot.txt does), then the shop opens.
			Frames(150);
			PassEntryChain();
			Click("01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/shopButton");
			Frames(30);
			Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/ShopPanel/Tabs/MoneyTab");
			string gold = "Root/GUICamera/MenuInitPanel/SecondaryMenu/ShopPanel/Tabs/Money/money/Grid/money_0";
			Assert.Equal(Cards.Gold1, GameObject.Find(gold).GetComponent<MediumCardController>().Card.Key);
			Click(gold);
			Assert.Contains("Purchase of gold1 failed: not paid", log.ToString());
			Assert.False(MessageBoxManager.Instance.WaitShowing);
			Assert.True(Player.CheckFlag(FlagProperties.NeedPurcheseRestore));
			Assert.Equal(new[] { 0, 0 }, queries);
			// The level select restores, as the flag asks: the store owns nothing.
			Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/ShopPanel/CloseButton");
			Frames(20);
			Assert.Equal(new[] { 0, 0, 0 }, queries);
			Assert.DoesNotContain(Player.BufferCollection.Values, c => c.Key == Cards.Gold1);

			GoogleIAB.ApprovePurchase("gold1");
			Click("01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/shopButton");
			Frames(30);
			Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/ShopPanel/Tabs/MoneyTab");
			Click(gold);
			Frames(10);
			Assert.Contains("[ValidatePurchase: productID=gold1", log.ToString());
			Assert.Single(Player.BufferCollection.Values, c => c.Key == Cards.Gold1 && c.Source == "PremiumShop");
			Assert.False(Player.CheckFlag(FlagProperties.NeedPurcheseRestore));
			Assert.True(GameObject.Find("Root/GUICamera/InfoCardMain").activeInHierarchy);
			Assert.Equal(new[] { 0, 0, 0 }, queries);
		}
	}

	// The daily loot the server gives at a day's first sync, on the day it counts (the third in a row): once Level05 is won,
	// the map's entry chain opens the daily bonus there, today's card opens and is taken, and the save keeps it taken
	// (a second sync that day gives none); a day missed starts the days again.
	[Fact]
	public void TheDailyLootTheServerGivesIsTakenInTheDailyBonusOnItsDay()
	{
		using (GameServer server = new GameServer(FreeUrl()))
		{
			server.Start();
			string save = Copy(saves.Value[0]);
			DateTime first = new DateTime(2030, 1, 1);
			for (int day = 0; day < 2; day++)
			{
				server.Today = first.AddDays(day);
				Start(save, server.Url);
				Assert.Equal(day, Player.DailyProgress);
				Quit();
			}
			server.Today = first.AddDays(2);
			Start(save, server.Url);
			Assert.Equal(2, Player.DailyProgress);
			Assert.Equal(Cards.Silver1, Player.Daily.Cards.Values.Single().Key);
			Player.GetStoryLevel("Level05Normal").Wins = 1;
			int silver = Player.Silver;

			Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelUpPanel/continueButton");
			Frames(20);
			for (int i = 0; i < 3 && UICamera.Click(GameObject.Find("Root/GUICamera/MenuInitPanel/SecondaryMenu/PANEL_Reward/InfoCard/collectButton")); i++)
				Frames(30);
			Click("MessageBox(Clone)/Buttons/ButtonCenter");
			Frames(60);
			GameObject daily = GameObject.Find("Root/GUICamera/MenuInitPanel/SecondaryMenu/DailyBonusGame");
			MediumCardController[] days = daily.GetComponentsInChildren<MediumCardController>();
			Assert.Equal(5, days.Length);
			Assert.Equal(Cards.Silver1, days[2].Card.Key);
			Assert.Equal(new[] { true, true, false, false, false }, days.Select(d => d.transform.parent.GetComponent<UICheckbox>().checkSprite.enabled));
			Assert.Null(Player.Daily);
			Assert.True(GameObject.Find("Root/GUICamera/InfoCardMain").activeInHierarchy);
			Click("Root/GUICamera/InfoCardMain/collectButton");
			Frames(30);
			Assert.True(days[2].transform.parent.GetComponent<UICheckbox>().checkSprite.enabled);
			Click("Root/GUICamera/MenuInitPanel/SecondaryMenu/DailyBonusGame/_button");
			Frames(30);
			Assert.False(daily.activeInHierarchy);
			Assert.True(Player.Silver > silver);

			Quit();
			Start(save, server.Url);
			Assert.Null(Player.Daily);
			Assert.True(Player.Silver > silver);

			Quit();
			server.Today = first.AddDays(4);
			Start(save, server.Url);
			Assert.Equal(0, Player.DailyProgress);
			Assert.NotNull(Player.Daily);
		}
	}
}
