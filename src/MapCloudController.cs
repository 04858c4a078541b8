/*
 * Drifts a cloud rightwards across the map with parallax. Each frame its x advances by speed. Its
 * on-screen position is the panel position scaled by paralax plus (pos.x, posY). Once x passes
 * 1500 it wraps to -1600 and init rolls a new height, parallax and size.
 */
using UnityEngine;

public class MapCloudController : MonoBehaviour {
	public UIPanel mapPanel;
	private Vector3 realScale;

	private float speed = 10;
	private Vector3 pos;
	private float posY = 100;

	private float paralax = 1;

	// Use this for initialization
	void Start () {
		pos = new Vector3 (Random.Range (-1500, 1500), posY, 0);
		gameObject.transform.localPosition = pos;

		// The scale is captured before the first init, so each roll scales from the original and
		// does not compound.
		realScale = gameObject.transform.localScale;
		init ();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if (pos.x > 1500) {
			pos = new Vector3 (-1600, posY, 0);
			gameObject.transform.localPosition = pos;
			init ();
		}
		// pos.y is never read after Start, because only pos.x and posY feed the position.
		pos.x += speed;

		var panelPosition = mapPanel.transform.localPosition;

		panelPosition.x = panelPosition.x * paralax;
		panelPosition.y = panelPosition.y * paralax;

		panelPosition.x = panelPosition.x + pos.x;
		panelPosition.y = panelPosition.y + posY;
		gameObject.transform.localPosition = panelPosition;
	}
	
	void init() {
		posY = Random.Range (-600, 600);

		// For example, paralax 1.2 gives speed 0.6 per frame and scale 3.6 times the original.
		// Larger clouds therefore move faster and shift more with the panel.
		paralax = Random.Range (1, 1.5f);
		speed = paralax / 2;
		gameObject.transform.localScale = new Vector3 (realScale.x * paralax * 3, realScale.y * paralax * 3, 1);
	}
}
