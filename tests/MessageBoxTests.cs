/*
 * Builds a minimal message box scene by hand, then checks that a shown box takes its caption and
 * buttons from the arguments of Show and, on a click, answers the handler once and is destroyed. A
 * second test checks localized reward texts, the profile choice dialog's labels and the
 * leaderboard id that a level02N score report resolves to. BuildManager must run before the
 * manager is used, because the manager only exists once the registered scene has loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MessageBoxManagerTests
{
	/// <summary>
	/// Each button gets a collider, the controller and a child UILabel wired into its label field.
	/// The GameObject name given here is what a click later reports as the clicked button, which
	/// the first test checks with ButtonRight.
	/// </summary>
	static UIButtonController MakeButton(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.AddComponent<BoxCollider>();
		UIButtonController button = go.AddComponent<UIButtonController>();
		GameObject label = new GameObject("Label");
		label.transform.parent = go.transform;
		button.label = label.AddComponent<UILabel>();
		return button;
	}

	static MessageBoxManager BuildManager()
	{
		// Stays null until LoadFirstScene runs the callback below, which assigns it; one frame is
		// run after loading before the manager is returned.
		MessageBoxManager manager = null;
		EngineHost.Reset();
		EngineHost.RegisterScene("Test", () =>
		{
			GameObject root = new GameObject("UIRoot");
			GameObject template = new GameObject("MessageBox");
			// The template is kept inactive, so FindObjectsOfType in the tests never returns it
			// and only finds active message boxes.
			template.SetActive(false);
			template.transform.parent = root.transform;
			MessageBoxController box = template.AddComponent<MessageBoxController>();
			box.captionLabel = new GameObject("Caption").AddComponent<UILabel>();
			box.captionLabel.transform.parent = template.transform;
			box.messageLabel = new GameObject("Message").AddComponent<UILabel>();
			box.messageLabel.transform.parent = template.transform;
			box.buttonPanel = new GameObject("ButtonPanel");
			box.buttonPanel.transform.parent = template.transform;
			box.buttonLeft = MakeButton(box.buttonPanel, "ButtonLeft");
			box.buttonCenter = MakeButton(box.buttonPanel, "ButtonCenter");
			box.buttonRight = MakeButton(box.buttonPanel, "ButtonRight");
			// Tint is parented to the template itself, not to the button panel, so it is not one
			// of the three answer buttons.
			box.tint = MakeButton(template, "Tint");
			manager = new GameObject("MessageBoxManager").AddComponent<MessageBoxManager>();
			manager.messageBoxTemplate = template;
			manager.boxRoot = root;
		});
		EngineHost.LoadFirstScene();
		EngineHost.RunFrames(1);
		return manager;
	}

	[Fact]
	public void ClickedButtonAnswersTheHandlerWithItsNameAndTheContent()
	{
		MessageBoxManager manager = BuildManager();
		List<ResultEventArgs> results = new List<ResultEventArgs>();
		// A null center text leaves that button hidden, while "No" and "Yes" go to the left and
		// right buttons. The returned id is matched against the instance id of each active box.
		int id = manager.Show("Caption", "Text", "No", null, "Yes", (s, e) => results.Add(e), true, "content");
		MessageBoxController box = Array.Find((MessageBoxController[])UnityEngine.Object.FindObjectsOfType(typeof(MessageBoxController)), b => b.GetInstanceID() == id);
		Assert.NotNull(box);
		Assert.Equal("Caption", box.captionLabel.text);
		Assert.True(box.buttonLeft.IsVisible);
		Assert.False(box.buttonCenter.IsVisible);
		Assert.Equal("Yes", box.buttonRight.Text);
		// After the click and one frame, the handler has run exactly once and the box has been
		// destroyed, which Unity's overloaded == reports as equal to null.
		UICamera.Click(box.buttonRight.gameObject);
		EngineHost.RunFrames(1);
		Assert.Single(results);
		Assert.Equal("ButtonRight", results[0].ClikedButton);
		Assert.Equal("content", results[0].Content);
		Assert.True(box == null);
	}

	// Texts and ids that come from the data and the scenes: the reward message of a card from each source the game sets (the
	// shops', a level's key and mode, the arena's and its mini-game's, the forge's, an offer's, the console's), the caption and
	// message of the server's profile choice (LaunchScene's template), and the Google Play leaderboard a Level02 score goes to.
	[Fact]
	public void EachSourcesRewardMessageTheProfileChoicesCaptionAndTheLevel02LeaderboardAreFound()
	{
		GameBoot.Load("texts");
		// The language LocalizationExt (StartScene's) loads.
		Localization.instance.Load((TextAsset)Resources.Load("TextResources/Locale/English"));
		// A source counts as found when its localized text contains no '#'.
		Assert.Equal("Loot minigame msg generalshop", Localization.instance.Get(MessageBoxManager.GetMsgAndCaptionBySource("GeneralShop_Booster_1").Value));
		foreach (string source in new[] { "GeneralShop", "PersonalShop_Shoot_tower", "PremiumShop", "Restored", "Level01Normal", "Level02Hard",
			"Survival01Survival", "Random01RandomEasy", "Event01Event", "Arena01", "Arena01_ArenaMGDrop0", "Evolution", "Fuse", "RarityUpgrade", "Booster_context1", "Cheat" })
			Assert.DoesNotContain("#", Localization.instance.Get(MessageBoxManager.GetMsgAndCaptionBySource(source).Value));

		MessageBoxManager.Instance.ShowChoiceProfileDialog(new com.fenbenix.td.transaction.ProfileDescription[0], null);
		EngineHost.RunFrames(1);
		// Unity names an instantiated copy with a "(Clone)" suffix, and the dialog is looked up by
		// that name.
		ChoiceProfileDialogController choice = GameObject.Find("ChoiceProfileDialog(Clone)").GetComponent<ChoiceProfileDialogController>();
		Assert.Equal("Choice profile title", choice.captionLabel.text);
		Assert.Equal("Choice profile message", choice.messageLabel.text);

		string board = null;
		// The failed-submit event carries the leaderboard id, so capturing it shows which board
		// level02N maps to. The finally block unhooks the handler even if reporting throws.
		Action<string, string> submitted = (id, error) => board = id;
		GPGManager.submitScoreFailedEvent += submitted;
		try
		{
			SPGooglePlay googlePlay = new SPGooglePlay();
			googlePlay.Init(new GameObject("SocialPlatforms"));
			googlePlay.ReportScore(100, "level02N");
			EngineHost.RunFrames(1);
		}
		finally
		{
			GPGManager.submitScoreFailedEvent -= submitted;
		}
		Assert.Equal("LB_LEVEL02_NORMAL", board);
	}
}
