using System.Reflection;
using com.fenbenix.td.social;
using UnityEngine;
using static SceneTable;

// The platform managers of LaunchScene and InitScene: the social platform (there before the profile loads, which binds
// it), the gamepad hint bar of the message boxes, the reminders and the video recorder.
public static class PlatformParts
{
	internal static void Launch(MessageBoxManager boxes, UIFont font)
	{
		Keep<SocialPlatformsController>("SocialPlatformsController");
		boxes.padHelper = PadHelper(boxes.gameObject, font);
	}

	internal static void Init()
	{
		Keep<IosNotificationManager>("IosNotificationManager");
		Add<EveryplayManager>("EveryplayManager");
	}

	// One hint row per pad button, in a table the helper sorts by the shown hints.
	static GamePadHelpController PadHelper(GameObject parent, UIFont font)
	{
		GameObject go = Obj("GamePadHelper", parent);
		go.AddComponent<UIPanel>();
		GamePadHelpController helper = go.AddComponent<GamePadHelpController>();
		helper._table = Add<UITable>("Table", go);
		helper._sortedTable = helper._table.gameObject.AddComponent<UI_CenterChildren>();
		helper._background = Sprite<UISprite>("Background", go).gameObject;
		foreach (FieldInfo f in typeof(GamePadHelpController).GetFields())
		{
			if (f.FieldType != typeof(GamePadTableItem))
				continue;
			GamePadTableItem item = Add<GamePadTableItem>(f.Name, helper._table.gameObject);
			item.label = Label("Label", item.gameObject);
			item.label.font = font;
			item.icon = Sprite<UISprite>("Icon", item.gameObject, f.Name);
			f.SetValue(helper, item);
		}
		helper._table.gameObject.SetActive(false);
		helper._background.SetActive(false);
		return helper;
	}
}
