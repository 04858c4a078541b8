/*
 * Holds a public id field; its start, update and click handler do nothing.
 */
using UnityEngine;

public class CardButtonController : MonoBehaviour {

	public string id = "";

	void Start () {
	
	}

	void Update () {
	
	}

	public void onClickHandler(GameObject go) {

	}
}
