/*
 * Builds scene 0: a BundlePreloader object, a LocalizationExt object, and a UIRoot carrying the
 * UILoadScreen under its own UI camera. It then fills the screen's references with anchored
 * panels: a background with the logo, logo text and version label, a loader panel with a progress
 * slider and tooltip, and tween containers with a tint.
 */
using UnityEngine;
using static SceneTable;

// Scene 0: the bundle preloader, the loading screen (it stays for the whole run) and the localization object.
public static class StartScene
{
	public static void Build()
	{
		Add<BundlePreloader>("BundlePreloader");
		Add<LocalizationExt>("Localization");

		GameObject root = Obj("UILoadScreen");
		root.AddComponent<UIRoot>();
		UILoadScreen screen = root.AddComponent<UILoadScreen>();
		screen.doNotDestroy = true;
		GameObject cam = Obj("Camera", root);
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();

		screen.loadBG = Obj("LoadBG", cam);
		screen.loadBG.AddComponent<UIAnchor>();
		screen.loadBG.AddComponent<UIPanel>();
		UISprite logo = Sprite<UISprite>("Logo", screen.loadBG);
		// The logo's controller drives the sprite on its own object.
		logo.gameObject.AddComponent<LaunchLogoController>().target = logo;
		screen.localizationLogoText = Sprite<UISprite>("LogoText", screen.loadBG);
		screen.releaseVersionLabel = Label("Version", screen.loadBG);

		screen.loadBar = Obj("LoadBar", cam);
		screen.loadBar.AddComponent<UIAnchor>();
		screen.loadBar.AddComponent<UIPanel>();
		screen.loadPanelController = Add<LoaderPanelController>("LoaderPanel", screen.loadBar);
		GameObject bar = screen.loadPanelController.gameObject;
		UISlider slider = Add<UISlider>("LoaderPB", bar);
		// The slider moves the filled Foreground sprite through its transform.
		slider.foreground = Sprite<UIFilledSprite>("Foreground", slider.gameObject).transform;
		Label("Label", slider.gameObject);
		Label("ToolTip", bar);

		GameObject tweens = Obj("Tweens", cam);
		tweens.AddComponent<UIAnchor>();
		screen.tweenContainer = tweens.AddComponent<UITweenContainer>();
		screen.tintSprite = Sprite<UIFilledSprite>("Tint", tweens);
		// The tint's collider blocks taps on everything beneath it while it is shown.
		screen.tintSprite.gameObject.AddComponent<BoxCollider>();
		// Two separate tween containers are used: tweenContainer on Tweens itself, and
		// tweenContainerShow on the TintTweens child.
		screen.tweenContainerShow = Add<UITweenContainer>("TintTweens", tweens);
	}
}
