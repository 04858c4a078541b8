/*
 * On wake, shows the launch logo sprite on the target and scales it to 1024 by 768.
 */
using UnityEngine;

public class LaunchLogoController : MonoBehaviour {
	public UISprite target;

	// Use this for initialization
	void Awake () {
		target.spriteName = "Loading_logo_768_1024";
		target.transform.localScale = new Vector3 (1024, 768, 1);
		target.MarkAsChanged ();
	}
}
