using System;
using System.Collections.Generic;
using UnityEngine;

// The scenes in build order (scene 0 first) and the small helpers their builders share.
public static class SceneTable
{
	public static readonly KeyValuePair<string, Action>[] Scenes =
	{
		new KeyValuePair<string, Action>("StartScene", StartScene.Build),
		new KeyValuePair<string, Action>("LaunchScene", LaunchScene.Build),
		new KeyValuePair<string, Action>("LibraryScene_english", LibraryScene.Build),
		new KeyValuePair<string, Action>("InitScene", InitScene.Build),
		new KeyValuePair<string, Action>("ClearScene", () => { }),
		new KeyValuePair<string, Action>("MenuScene", MenuScene.Build),
		new KeyValuePair<string, Action>("HUDScene", HUDScene.Build),
		new KeyValuePair<string, Action>("Level01", LevelScene.Build),
		new KeyValuePair<string, Action>("Comics01", ComicsScene.Build),
	};

	public static void RegisterAll()
	{
		foreach (var scene in Scenes)
			EngineHost.RegisterScene(scene.Key, scene.Value);
	}

	internal static GameObject Obj(string name, GameObject parent = null)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		return go;
	}

	internal static T Add<T>(string name, GameObject parent = null) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	// A panel that slides in and out: its tween container finishes frames after it starts, where an empty one finishes at once,
	// inside the manager's switch (before the manager is done with the panel and before the panel's children have started).
	internal static void Slide(UIPanelController panel)
	{
		GameObject slide = Obj("Slide", panel.gameObject);
		slide.AddComponent<TweenPosition>().enabled = false;
		panel.tweenContainer = panel.gameObject.AddComponent<UITweenContainer>();
		panel.tweenContainer.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = slide, duration = 0.3f } };
	}

	// A manager that must outlive the single-mode scene loads after its own.
	internal static T Keep<T>(string name) where T : BaseMediator
	{
		T mb = Add<T>(name);
		mb.doNotDestroy = true;
		return mb;
	}

	internal static UILabel Label(string name, GameObject parent, string text = "")
	{
		UILabel label = Add<UILabel>(name, parent);
		label.text = text;
		return label;
	}

	internal static T Sprite<T>(string name, GameObject parent, string spriteName = "") where T : UISprite
	{
		T sprite = Add<T>(name, parent);
		sprite.spriteName = spriteName;
		return sprite;
	}
}
