/*
 * Keeps the horizontal spacing of this object's UILabel font at neededSpacing, checking every
 * frame and writing only when the value differs.
 */
using UnityEngine;

public class AddTextSpace : MonoBehaviour 
{
	UILabel label;
	public int neededSpacing = 1;

	void Awake () 
	{
		label = GetComponent<UILabel>();
	}
	
	void Update () 
	{
		if (label.font.horizontalSpacing != neededSpacing)
		{
			label.font.horizontalSpacing = neededSpacing;
		}
	}
}
