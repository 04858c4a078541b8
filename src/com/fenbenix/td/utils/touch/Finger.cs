using UnityEngine;

namespace com.fenbenix.td.utils.touch
{
	public class Finger
	{
		public struct MouseState
		{
			public Vector2 position;
			public Vector2 deltaPosition;
		}

		// A finger from the mouse keeps a zero touch; the mouse fields carry its position.
		public Touch touch;
		public Vector2 touchDeltaPosition;
		public MouseState mouse;

		internal float startTime;
		internal Vector2 startPosition;
		internal bool moved;
		internal bool held;
	}
}
