/*
 * Resizes and shifts background transforms to fit a grid. CalcRubber measures the UIGrid on the
 * same object and passes its width and cell height to ResetRubberSprite. That method scales each
 * RubberList entry to the size and places each RubberListPosition entry along it. Per-entry
 * position offsets are applied once and then zeroed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RubberDeckBackground : MonoBehaviour
{
	[Serializable]
	public class RubberList
	{
		public Transform targetRubber;

		public Vector2 offset;

		public Vector2 limit;

		public Vector2 scaleOffset;

		public Vector2 posOffset;
	}

	[Serializable]
	public class RubberListPosition
	{
		public Transform targetRubber;

		public Vector2 pivot;

		public Vector2 direct;

		public Vector2 offset;
	}

	public List<RubberList> rubberList = new List<RubberList>();

	public List<RubberListPosition> rubberListPosition = new List<RubberListPosition>();

	public void ResetRubberSprite(Vector2 size)
	{
		foreach (RubberList item in rubberList)
		{
			Vector3 localScale = item.targetRubber.localScale;
			// Scale is size plus offset plus scaleOffset, clamped on each axis by limit, where a
			// limit of 0 means no clamp. Example: size (300, 100), offset (10, 0), scaleOffset (0,
			// 5) and limit (250, 0) give x 310 clamped to 250, and y 105.
			float x = size.x + item.offset.x;
			float y = size.y + item.offset.y;
			x += item.scaleOffset.x;
			y += item.scaleOffset.y;
			if (item.limit.x != 0f && item.limit.x < x)
			{
				x = item.limit.x;
			}
			if (item.limit.y != 0f && item.limit.y < y)
			{
				y = item.limit.y;
			}
			item.targetRubber.transform.localScale = new Vector3(x, y, localScale.z);
			// posOffset is added to the current position and then cleared, so a second call does
			// not shift the entry again. The two-argument Vector3 sets z to 0.
			item.targetRubber.transform.localPosition = new Vector3(item.targetRubber.transform.localPosition.x + item.posOffset.x, item.targetRubber.transform.localPosition.y + item.posOffset.y);
			item.posOffset = Vector2.zero;
		}
		foreach (RubberListPosition item2 in rubberListPosition)
		{
			Vector3 localPosition = item2.targetRubber.transform.localPosition;
			// x is set absolutely from size.x * direct.x + offset.x, while y adds offset.y to the
			// current y once, and offset.y is then cleared.
			item2.targetRubber.transform.localPosition = new Vector3(size.x * item2.direct.x + item2.offset.x, localPosition.y + item2.offset.y, localPosition.z);
			item2.offset.y = 0f;
		}
	}

	public float CalcRubber()
	{
		UIGrid grid = GetComponent<UIGrid>();
		if (grid != null)
		{
			// A maxPerLine of 0 is treated as 1. Example: 7 children with maxPerLine 3 give 2.33
			// lines, rounded up to 3, so width is cellWidth * 3.
			float lines = (float)grid.transform.childCount / (float)((grid.maxPerLine != 0) ? grid.maxPerLine : 1);
			int lineCount = Mathf.CeilToInt(lines);
			float width = grid.cellWidth * (float)lineCount;
			ResetRubberSprite(new Vector2(width, grid.cellHeight));
			return width;
		}
		// Without a UIGrid nothing is resized.
		return 0f;
	}
}
