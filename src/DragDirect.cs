/*
 * Detects the direction of a drag. A press resets the accumulated offset and the drag deltas are
 * summed. Once the offset is long enough, it is matched against each configured direction cone,
 * and a match stores directKey in KEY_DIRECT, stops tracking and raises DragCompleted.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class DragDirect : MonoBehaviour
{
	public float activeRange;
    public string KEY_DIRECT;
	
	private Vector2 _currentDelta;
    private Vector2 _lastFrameMousePosition;
    private bool _active;
	
	//Массив может содержать до 4-х напраений, в зависимости от него он выполнит действие (вверх-вправо, вверх-влево, вниз...)
	public List<DragDirectArray> dragDirectArray = new List<DragDirectArray>();
    /// <summary>
    /// One direction cone: direct is compared in 2D with its z ignored, and angleAction is the full
    /// cone width in degrees.
    /// </summary>
    [Serializable]
    public class DragDirectArray
    {
        public string directKey;
        public Vector3 direct;
        public float angleAction;
    }
    public event EventHandler DragCompleted;

	void Awake()
	{
		UIEventListener.Get(gameObject).onPress += OnCardPress;
        UIEventListener.Get(gameObject).onDrag += OnCardDrag;
	}
	
	public void OnCardPress (GameObject go, bool isPressed)
    {
      // isPressed is not checked, so every press notification clears the result and re-arms
      // tracking.
      KEY_DIRECT = null;
      _active = true;
      _currentDelta = new Vector2(0,0);
    }

    public void OnCardDrag (GameObject go, Vector2 delta)
    {
       if (_active)
       {
           _currentDelta -= delta;
           // activeRange is compared with the squared length, so a value of 400 needs a drag
           // longer than 20 units.
           if (Vector2.SqrMagnitude(_currentDelta) > activeRange && dragDirectArray.Count>0)
           {
              foreach(DragDirectArray dragDirect in dragDirectArray)
              {
                  // The offset was accumulated negated and its y is flipped here, so the tested
                  // vector is the summed drag as (-dx, dy).
                  Vector2 tempDirec = new Vector2(_currentDelta.x, -_currentDelta.y);
                  float angle  = Vector2.Angle(dragDirect.direct, tempDirec);  
                  // With angleAction 90 the drag must lie within 45 degrees of direct.
                  if (angle < dragDirect.angleAction/2)
                  {
                       _active = false;
                       KEY_DIRECT = dragDirect.directKey;
                       if (DragCompleted != null) DragCompleted(this, EventArgs.Empty);
                   }
               }
            }
        }
    }
}
