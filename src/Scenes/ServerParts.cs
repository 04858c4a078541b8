/*
 * Builds three dialog templates (choice progress, profile choice and wait) as inactive children of
 * MessageBoxManager's object and stores each one in the manager's matching template field. It also
 * adds the server status panel under a given parent. Dialogs stores the label font in the shared
 * font field before the Wire calls run. Each template is fully built before it is deactivated and
 * handed over.
 */
using UnityEngine;
using static SceneTable;
using static MenuWidgets;

// The parts the server's jobs show: MessageBoxManager's local-or-server progress, profile choice and wait templates,
// and the menu's offline-mode button (ServerStatusController).
public static class ServerParts
{
	public static void Dialogs(MessageBoxManager boxes, UIFont labelFont)
	{
		font = labelFont;
		GameObject progress = Obj("ChoiceProgressDialog", boxes.gameObject);
		progress.AddComponent<UIPanel>();
		Buttons(Wire(progress.AddComponent<ChoiceProgressDialogController>()));
		progress.SetActive(false);
		boxes.choiceProgressDialogTemplate = progress;

		GameObject choice = Obj("ChoiceProfileDialog", boxes.gameObject);
		choice.AddComponent<UIPanel>();
		UIListHelper list = Add<UIListHelper>("List", choice);
		list.grid = Add<UIGrid>("Grid", list.gameObject);
		list.namePrefix = "Profile";
		// Each profile row is made from this prefab, which holds a controller, an image checkbox
		// and a BoxCollider on the row itself.
		list.itemPrefab = Prefab("ProfileItem", item =>
		{
			ProfileItemController controller = item.AddComponent<ProfileItemController>();
			controller.checkbox = item.AddComponent<UIImageCheckbox>();
			// The checkbox takes its events through the row's own collider.
			controller.checkbox.eventCollider = item.AddComponent<BoxCollider>();
			Wire(controller.checkbox);
			Wire(controller);
		});
		ChoiceProfileDialogController profiles = choice.AddComponent<ChoiceProfileDialogController>();
		profiles.list = list;
		Buttons(Wire(profiles));
		// captionLabel and messageLabel are only used after Wire(profiles) has run.
		profiles.captionLabel.gameObject.AddComponent<UILocalize>().key = "#CHOICE_PROFILE_TITLE";
		profiles.messageLabel.gameObject.AddComponent<UILocalize>().key = "#CHOICE_PROFILE_MESSAGE";
		choice.SetActive(false);
		boxes.choiceProfileDialogTemplate = choice;

		GameObject wait = Obj("WaitDialog", boxes.gameObject);
		wait.AddComponent<UIPanel>();
		// The collider on the full tint catches taps so they don't reach widgets behind the wait
		// dialog.
		Sprite<UISprite>("Tint", wait).gameObject.AddComponent<BoxCollider>();
		Sprite<UISprite>("Spinner", wait);
		wait.SetActive(false);
		boxes.waitTemplate = wait;
	}

	// The handlers tell the buttons apart by the names MessageBoxManager's boxes give them.
	static void Buttons(MessageBoxController box)
	{
		box.buttonLeft.name = "ButtonLeft";
		box.buttonRight.name = "ButtonRight";
		box.buttonCenter.name = "ButtonCenter";
	}

	public static void StatusButton(GameObject parent)
	{
		GameObject go = Obj("ServerStatus", parent);
		go.AddComponent<UIPanel>();
		Wire(go.AddComponent<ServerStatusController>());
	}
}
