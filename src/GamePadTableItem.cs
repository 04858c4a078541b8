/*
 * Holds one hint row's UILabel, whose text and visibility GamePadHelpController sets, and its
 * UISprite icon.
 */
using UnityEngine;

public class GamePadTableItem : MonoBehaviour
{
	public UILabel label;

	public UISprite icon;
}
