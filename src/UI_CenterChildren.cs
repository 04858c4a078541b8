/*
 * Keeps the widgets under this object centred on its position. Recenter measures the world bounds
 * of all widgets below it and shifts every direct child by the gap between that centre and this
 * transform's position, on the chosen axes. It runs at Start and whenever repositionNow is ticked,
 * in the editor as well as in play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI_CenterChildren : MonoBehaviour
{
	public Direction direction = Direction.Both;
    private bool everyFrame = false;
    /// <summary>
    /// Set it to request one recenter; LateUpdate clears it first.
    /// </summary>
    public bool repositionNow = false;

	void Start () 
	{
        Recenter();
	}

    public void Recenter()
    {
        if(direction != Direction.None)
        {
            Vector3 childrenAbsoluteCenter = NGUIMath.CalculateAbsoluteWidgetBounds(transform).center;

            float xOffsetToCenter, yOffsetToCenter;
            if(direction == Direction.Horizontal || direction == Direction.Both)
            {
                Vector3 parentPosition = transform.position;
                // Example: a parent at x 0 with a bounds centre at x 30 moves every child by -30.
                xOffsetToCenter = parentPosition.x - childrenAbsoluteCenter.x;
                foreach(Transform child in transform)
                {
                    child.Translate(xOffsetToCenter, 0, 0);
                }
            }

            if(direction == Direction.Vertical || direction == Direction.Both)
            {
                yOffsetToCenter = transform.position.y - childrenAbsoluteCenter.y;
                foreach(Transform child in transform)
                {
                    child.Translate(0, yOffsetToCenter, 0);
                }
            }
        }
    }

	void LateUpdate () 
	{
        if(everyFrame)
            Recenter();
        
        if(repositionNow)
        {
            repositionNow = false;
            Recenter();
        }
	}

    public enum Direction
    {
        None,
        Horizontal,
        Vertical,
        Both
    }
}
