/*
 * Groups a background, an icon and a label. Text and Icon pass through to the label text and the
 * sprite name, and return null when that widget is unassigned. Show turns all three on or off
 * together and records the choice in isShowIcon.
 */
using com.fenbenix.td.model;
using UnityEngine;

[ExecuteInEditMode]
public class IconTextFieldController : MonoBehaviour
{
	public UISprite bg;
	public UISprite icon;
	public UILabel label;
	
	public string Text
	{
		get{ return label == null ? null : label.text;}
		set{ if(label!= null)	label.text = value;}
	}
	
	public string Icon
	{
		get{ return icon == null ? null : icon.spriteName;}
		set{ if(icon!= null)	icon.spriteName = value;}
	}
	
	public float xLabelOffset = 0.0f;
	public float yLabelOffset = 0.0f;
	
	public float xIconOffset = 0.0f;
	public float yIconOffset = 0.0f;
	
	public bool isArrange = false;
	
	public bool isShowIcon = true;
	
	private void Awake()
	{
		
	}
	
	private void Arrange()
	{
		
	}
	
	public void Show(bool show)
	{
		if(null != icon)icon.enabled = show;
		if(null != bg)bg.enabled = show;
		if(null != label)label.enabled = show;
		isShowIcon = show;
	}
	
}
