/*
 * Lays out a row of widgets side by side, with a fixed gap of range between neighbours, centred on
 * the local origin. ResetupPosition measures each entry's target: a label by its printed width, a
 * sprite by its x scale. It adds up those widths and the gaps, then places each element from the
 * left edge. Each element is shifted by its pivot so that left, centre and right pivots all line
 * up. The layout runs at Start and can be run again after the content changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EqualizationStruct : MonoBehaviour {
	
	/// <summary>
	/// Holds the width and pivot shift of each entry. It is filled and cleared within each
	/// ResetupPosition call.
	/// </summary>
	private List<Correction> _correct = new List<Correction>();
	
	[Serializable]
	public class StructElements
	{
		/// <summary>
		/// elements is the object that is moved. target, when set, is the object measured in its
		/// place.
		/// </summary>
		public GameObject elements = null;
		public GameObject target = null;
	}
	
	public float range = 1.0f;
	
	public List<StructElements> structElements = new List<StructElements>();

	void Start () {
	
		ResetupPosition();
	}
	
	public void ResetupPosition()
	{
		float size = 0.0f;
		int i = 0;
		GameObject target = null;
		
		
		
		for(i = 0; i < structElements.Count; i++)
		{
			target = null;
			
			if(structElements[i].target != null)
			{
				target = structElements[i].target;
			}
			else
			{
				target = structElements[i].elements;
			}
			
			UILabel l = target.GetComponent<UILabel>();
			if(l != null)
			{
				float widthToDraw = TextUtils.GetPrintedWidth(l);
				size += widthToDraw;
				
				Correction c = new Correction();
				c.size = widthToDraw;
				c.pivotChange = GetActualCorrection(l, widthToDraw);
				_correct.Add(c);
			}
			
			UISprite sp = target.GetComponent<UISprite>();
			if(sp != null)
			{
				float spriteWidth = sp.transform.localScale.x;
				size += spriteWidth;
				
				Correction c = new Correction();
				c.size = spriteWidth;
				c.pivotChange = GetActualCorrection(sp, spriteWidth);
				_correct.Add(c);
			}
		}
		
		// Example: labels of width 40 and 60 with range 10 give a size of 110, so pos starts at
		// −55. Left-pivoted labels land at −55 and −5; centre-pivoted labels land at −35 and 25.
		size += range * (structElements.Count - 1);
	
		float pos = -(size / 2.0f);
		for(i = 0; i < structElements.Count; i++)
		{
			GameObject t = structElements[i].elements;
			Vector3 pos3 = t.transform.localPosition;
			
			t.transform.localPosition = new Vector3(pos + _correct[i].pivotChange, pos3.y, pos3.z); 
			pos +=  _correct[i].size + range;
		}
		
		_correct.Clear();
	}
	
	/// <summary>
	/// Returns the distance from a widget's left edge to its pivot. It is 0 for left pivots, the
	/// full width for right pivots, and half the width for all others. It is 0 when the widget is
	/// null.
	/// </summary>
	public float GetActualCorrection(UIWidget widget, float size)
	{
		if(widget != null)
		{
			if(widget.pivot == UIWidget.Pivot.BottomLeft || widget.pivot == UIWidget.Pivot.Left || widget.pivot == UIWidget.Pivot.TopLeft)
			{
				return 0.0f;
			}
			else if(widget.pivot == UIWidget.Pivot.BottomRight || widget.pivot == UIWidget.Pivot.Right || widget.pivot == UIWidget.Pivot.TopRight)
			{
				return size;
			}
			
			return size / 2.0f;
		}
		
		return 0.0f;
	}
	
	private class Correction
	{
		public float size = 0.0f;
		public float pivotChange = 0.0f;
	}
}
