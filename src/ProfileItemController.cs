/*
 * Holds a profile id and the scene references that show one profile entry.
 */
using UnityEngine;

public class ProfileItemController : MonoBehaviour
{
	public string ProfileId { get; set; }

	public UISprite typeSprite;
	public UILabel levelLabel;
	public UILabel progressLabel;
	public UISlider expSlider;

	public UIImageCheckbox checkbox;
}
