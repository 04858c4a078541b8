using System.Collections.Generic;
using UnityEngine;
using static SceneTable;
using static MenuWidgets;

// Comics01, the story comic the encyclopedia's story tab starts: the book's pages, each with its frames (a picture
// that fades in, a voice line), the skip, restart and continue buttons, and the camera the music plays on.
public static class ComicsScene
{
	const string Atlas = "Comics01Atlas";

	// AtlasSwitcher's comics entry: the reference atlas the pictures draw from, and the blank atlas it loads for it.
	public static void Atlases(AtlasSwitcher switcher)
	{
		UIAtlas reference = Add<UIAtlas>(Atlas);
		EngineHost.RegisterResource("Atlases/" + Atlas, reference.gameObject);
		GameObject loaded = Obj(Atlas + "_SD");
		loaded.AddComponent<UIAtlas>().spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
		EngineHost.RegisterResource("Atlases/Comics/" + Atlas + "_SD", loaded);
		switcher.comicsAtlases = new[] { new AtlasSwitcher.ComicsAtlas { comicsName = "Comics01", atlasReference = reference } };
	}

	public static void Build()
	{
		GameObject root = Obj("Comics01");
		root.AddComponent<UIRoot>();
		root.AddComponent<UIRootComicsAdapter>();
		GameObject cam = Obj("Camera", Obj("CamContainer", root));
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();

		GameObject go = Obj("ComicsBook", cam);
		go.AddComponent<UIPanel>();
		ComicsBook book = go.AddComponent<ComicsBook>();
		book.musicBackground = new AudioClip { name = "Comics01" };
		book.lists = new List<ComicsListController> { Page(go, 1, 2), Page(go, 2, 2) };
		book.tweenContainer = go.AddComponent<UITweenContainer>();
		book.tweenContainer.alfaTweens = new[] { Fade(Button(go, "RestarButton", "Replay", "#RESTART_COMICS")), Fade(Button(go, "ContinueButton", "LoadNext", "#BTN_CONTINUE")) };
		MessageButton("ButtonStopAnim", go, go, "StopAnimation");
	}

	// A page whose frames show one after another, each fading its picture in and speaking its line.
	static ComicsListController Page(GameObject book, int page, int frames)
	{
		ComicsListController list = Add<ComicsListController>("Page0" + page, book);
		list.frameList = new List<ComicsFrameAnimation>();
		for (int i = 1; i <= frames; i++)
		{
			string name = "comics01_" + page + "_" + i;
			UITweenContainer frame = Add<UITweenContainer>("Frame0" + i, list.gameObject);
			UISprite picture = Sprite<UISprite>("Picture", frame.gameObject, name);
			picture.atlas = AtlasSwitcher.Instance.comicsAtlases[0].atlasReference;
			frame.colorTweens = new[] { new UITweenContainer.TargetTweenColor { target = picture.gameObject, from = new Color(1f, 1f, 1f, 0f), to = Color.white, duration = 1f } };
			list.frameList.Add(new ComicsFrameAnimation { frameTweenContainer = frame, voiceName = name });
		}
		return list;
	}

	// The end buttons stay clear until the book's last page is over.
	static GameObject Button(GameObject book, string name, string message, string key)
	{
		GameObject button = MessageButton(name, book, book, message);
		UILabel label = Label("Label", button);
		label.alpha = 0f;
		label.gameObject.AddComponent<UILocalize>().key = key;
		return button;
	}

	static UITweenContainer.TargetTweenColorAlfa Fade(GameObject button)
	{
		return new UITweenContainer.TargetTweenColorAlfa { target = button, includeChildren = true, from = 0, to = 100, duration = 0.5f };
	}
}
