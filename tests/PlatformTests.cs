using System;
using System.IO;
using System.Linq;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using static PlayerProcess;

// A new player wins Level01 (the profile's score and achievement go to Google Play), then the menu's platform parts are
// driven twice by player/scripts/platform-menu.txt (sign-ins, pad navigation, back, sending the app to the background) and
// the shop's video item is tried (player/scripts/platform-shop.txt).
public class PlatformRuns : IDisposable
{
	public readonly string folder = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N"));
	public readonly string win, first, second, shop;

	public PlatformRuns()
	{
		win = Run(folder, Script("level01-win.txt"), 3000);
		first = Run(folder, Script("platform-menu.txt"), 400);
		second = Run(folder, Script("platform-menu.txt"), 400);
		shop = Run(folder, Script("platform-shop.txt"), 400);
	}

	public void Dispose()
	{
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
	}
}

public class PlatformTests : IClassFixture<PlatformRuns>
{
	readonly PlatformRuns runs;

	public PlatformTests(PlatformRuns runs)
	{
		this.runs = runs;
	}

	[Fact]
	public void GooglePlayPushesAreDeclinedWhileSignedOut()
	{
		Assert.Contains("SPGooglePlay: reportAchievementFailed error: Not signed in to Google Play Games", runs.win);
		Assert.Contains("SPGooglePlay: reportScoreFailed error: Not signed in to Google Play Games", runs.win);
	}

	[Fact]
	public void GoogleSignInFromTheMenuIsDeclinedAndRemembered()
	{
		AssertInOrder(runs.first, "SPGooglePlay->LogIn: WasLoginCall=False, LoginCanceled=False", "clicked 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel/googlePlusButton",
			"SPGooglePlay->FailedToLogin: WasLoginCall=True, LoginCanceled=True");
		AssertInOrder(runs.first, "clicked MessageBoxManager/Settings(Clone)/_googleSignOutButton", "SPGooglePlay->FailedToLogin: WasLoginCall=True, LoginCanceled=True", "label label: Login Label");
		// After a restart the remembered decline skips the first sign-in; the options dialog's button asks again.
		string menuClick = "clicked 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel/googlePlusButton", optionsClick = "clicked MessageBoxManager/Settings(Clone)/_googleSignOutButton";
		AssertInOrder(runs.second, "SPGooglePlay->LogIn: WasLoginCall=False, LoginCanceled=True", menuClick, optionsClick, "SPGooglePlay->FailedToLogin");
		int from = runs.second.IndexOf(menuClick, StringComparison.Ordinal), to = runs.second.IndexOf(optionsClick, StringComparison.Ordinal);
		Assert.DoesNotContain("SPGooglePlay->FailedToLogin", runs.second.Substring(from, to - from));
	}

	[Fact]
	public void FacebookLoginFromTheMenuIsDeclinedAndTheButtonStillOffersIt()
	{
		AssertInOrder(runs.first, "FBLogin Start", "PlayMenuPanel/fbButton", "FBLogin2 Error: Login declined", "label facebookLabel: Fb login", "label _label: BUTTON LOGIN");
	}

	[Fact]
	public void SharingIsRefusedWithoutALogin()
	{
		AssertInOrder(runs.first, "LevelUpPanel/shareButton", "FBLogin2 Error: Login declined");
		Assert.DoesNotContain("Type=FacebookShare", runs.first);
		Assert.DoesNotContain("Type=FacebookConnect", runs.first);
	}

	[Fact]
	public void PadMovesThroughTheMainMenuAndPressesTheHighlightedButton()
	{
		AssertInOrder(runs.first, "PlayMenuPanel/fbButton", "panel MessageBoxManager/GamePadHelper", "label Label: Pad back to menu",
			"panel 01_MainMenu_animation/Credits/CreditsController/AchievesPanel");
	}

	[Fact]
	public void PadBackButtonReturnsToTheMainMenu()
	{
		AssertInOrder(runs.first, "panel 01_MainMenu_animation/Credits/CreditsController/AchievesPanel",
			"panel 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel");
	}

	[Fact]
	public void ShopVideoItemSaysNoVideoIsAvailable()
	{
		AssertInOrder(runs.shop, "panel Root/GUICamera/MenuInitPanel/SecondaryMenu/ShopPanel/Tabs/Money/money", "label titleLabel: 50 silver", "sprite videoSprite");
		AssertInOrder(runs.shop, "[SUPERSONIC] Rewarded video isn't available!", "clicked Root/GUICamera/MenuInitPanel/SecondaryMenu/ShopPanel/Tabs/Money/money/Grid/money_1",
			"label Message: Failed to video reward");
	}

	[Fact]
	public void GoingToTheBackgroundSchedulesTheReminder()
	{
		AssertInOrder(runs.win, "IosNotificationManager: False", "Remote notificaiton initialization postponed...");
		Assert.Contains("AndroidUtils.showNotification(Reminder notification action, Reminder notification body", runs.first);
		Assert.Contains("Everyplay->OnReadyForRecording: False", runs.first);
	}

	// The first reminder is dated 1440 minutes ahead; the Java side is given the same delay in milliseconds (as the
	// console's sample notification passes 5000).
	[Fact]
	public void TheFirstReminderIsScheduledADayAhead()
	{
		Assert.Contains("AndroidUtils.showNotification(Reminder notification action, Reminder notification body, Reminder notification action, 86400000)", runs.first);
	}
}

// The Facebook invite and rewarded video through FacebookManager and MonetizationManager as the start builds them.
public class PlatformShopTests
{
	[Fact]
	public void InviteAsksForTheDeclinedLoginAndSendsNoInvite()
	{
		GameBoot.NewPlayer("invite");
		FacebookManager facebook = new GameObject("FacebookManager").AddComponent<FacebookManager>();
		EngineHost.RunFrames(3);
		var sent = new System.Collections.Generic.List<com.fenbenix.td.transaction.ServerActionTypes>();
		ProfileManager.Instance.TransactionCreated += t => sent.Add(t.Action.Type);
		PlayerPrefs.SetInt("FBLogout", 1);
		facebook.FriendsRequest.Request();
		EngineHost.RunFrames(5);
		Assert.Equal(0, PlayerPrefs.GetInt("FBLogout", 1));
		Assert.False(facebook.IsFBLoggedIn);
		Assert.DoesNotContain(com.fenbenix.td.transaction.ServerActionTypes.InviteFriends, sent);
	}

	[Fact]
	public void RewardedVideoIsRefusedWhenNoneIsAvailableAndWatchedOnesCountTowardTheDailyCap()
	{
		GameBoot.NewPlayer("video");
		// A fresh SDK, as a new process has it: the managers of earlier tests stay subscribed to its static events.
		SupersonicEvents.onRewardedVideoAdRewardedEvent = null;
		MonetizationManager monetization = new GameObject("MonetizationManager").AddComponent<MonetizationManager>();
		EngineHost.RunFrames(3);
		PWD.SupersonicManager videos = monetization.SupersonicManager;
		bool? shown = null;
		videos.ShowRewardedVideo("DefaultRewardedVideo", false, null, result => shown = result);
		Assert.False(shown);
		Assert.False(videos.RewardedVideoAvailability);
		Assert.Equal(60, videos.RewardedVideoCount);

		// The SDK's answer for a watched video, as a test's own call: the stand-in never has one.
		for (int i = 0; i < 59; i++)
			SupersonicEvents.onRewardedVideoAdRewardedEvent(new SupersonicPlacement("DefaultRewardedVideo", 1));
		Assert.Equal(1, videos.RewardedVideoCount);
		Assert.False(videos.IsLimitReached);
		SupersonicEvents.onRewardedVideoAdRewardedEvent(new SupersonicPlacement("DefaultRewardedVideo", 1));
		Assert.True(videos.IsLimitReached);
		Assert.Equal(0, videos.RewardedVideoCount);
	}
}
