using System.Linq;
using UnityEngine;
using static SceneTable;
using static MenuWidgets;

// The menu's platform parts: the main menu's sign-in buttons and its gamepad navigation, the pad's back button, and the
// Facebook invite, Facebook like and push notification panels of the secondary menu.
public static class MenuSocial
{
	public static void Build(UIPanelManager main, UIPanelManager secondary, MenuInitPanel menu)
	{
		GameObject play = main.panels[0].gameObject;
		PlayMenuController controller = play.GetComponent<PlayMenuController>();
		Press(controller.googlePlusButton.gameObject, play, "GooglePlusClick");
		Wire(controller.googlePlusButton.gameObject.AddComponent<GooglePlusButtonController>());
		Press(controller.fbButton.gameObject, play, "FacebookClick");
		PadMenu(play);
		com.fenbenix.td.gui.BackButtonsController back = menu.transform.parent.GetComponentInChildren<com.fenbenix.td.gui.BackButtonsController>();
		Press(back._backButton.gameObject, main.gameObject, "Back").ForceCheck = true;
		// In front of the cameras, so a pad press finds the button at its own screen point.
		back._backButton.transform.localPosition = new Vector3(0f, 0f, 500f);
		// Back waits on the current panel's tweens, so each main panel carries its (empty) tween container.
		foreach (UIPanelController panel in main.panels.Where(p => p.tweenContainer == null))
			panel.tweenContainer = panel.gameObject.AddComponent<UITweenContainer>();
		secondary.panels = secondary.panels.Concat(new[] { InvitePanel(secondary), LikePanel(secondary), PushPanel(secondary, menu) }).ToArray();
	}

	static PadControllerClick Press(GameObject go, GameObject target, string function)
	{
		if (go.GetComponent<Collider>() == null)
			go.AddComponent<BoxCollider>();
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = function;
		return PadControllerClick.CreateGamePadControllerClick(go.transform);
	}

	// The pad moves the highlight up and down the main menu's buttons and presses the highlighted one with A.
	static void PadMenu(GameObject play)
	{
		PadControllerClick[] buttons = new[] { "PlayButton", "ScoreButton", "AchievesButton", "OptionsButton" }
			.Select(name => PadControllerClick.CreateGamePadControllerClick(play.transform.Find(name))).ToArray();
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].ForceCheck = true;
			buttons[i].down = buttons[(i + 1) % buttons.Length];
			buttons[i].top = buttons[(i + buttons.Length - 1) % buttons.Length];
		}
		PadPanelController pad = play.AddComponent<PadPanelController>();
		pad.firstElement = buttons[0];
		pad.NeedToDefaultSelectFE = true;
		pad.ForceCheck = true;
		pad.enableInput = true;
		pad.KeyForInput = ControllerButtons.BUTA;
		pad.actionForClick = AnimationOrTween.Trigger.OnClick;
		pad.actionForSelect = AnimationOrTween.Trigger.OnHover;
		pad.KeyForMoveDown = ControllerButtons.DOWN;
		pad.KeyForMoveUp = ControllerButtons.UP;
		pad.AnalogClickToDown = ControllerAnalogClick.LEFT_STICK_DOWN;
		pad.AnalogClickToUP = ControllerAnalogClick.LEFT_STICK_UP;
	}

	static UIPanelController InvitePanel(UIPanelManager secondary)
	{
		UIPanelController panel = MenuScene.Panel("FBInvitePanel", secondary);
		FBFriendsRequestPanelController invite = panel.gameObject.AddComponent<FBFriendsRequestPanelController>();
		invite._panel = panel;
		Wire(invite);
		return panel;
	}

	static UIPanelController LikePanel(UIPanelManager secondary)
	{
		UIPanelController panel = MenuScene.Panel("FacebookLikePanel", secondary);
		Wire(panel.gameObject.AddComponent<FacebookLikePanelController>());
		return panel;
	}

	static UIPanelController PushPanel(UIPanelManager secondary, MenuInitPanel menu)
	{
		UIPanelController panel = MenuScene.Panel("PushNotificationPanel", secondary);
		PushNotificationPanelController push = panel.gameObject.AddComponent<PushNotificationPanelController>();
		Private(push, "_panel", panel);
		Private(push, "_menuPanel", menu);
		Wire(push);
		return panel;
	}
}
