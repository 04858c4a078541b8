/*
 * Moves its transform up at speed units per second while playing, and stops once it has travelled
 * length from its start. Init records the start position on its first call and resets to it on
 * every call.
 */
using UnityEngine;

public class SimpleScroller : MonoBehaviour
{
	public enum ScrollState
	{
		stopped,
		playing
	}

	public float speed = 40f;
	public float length = 2000f;

	private ScrollState _state;
	private Vector3 _start;
	private bool _started;

	public void Init()
	{
		// Only the first Init captures the start, so later calls rewind to the same point.
		if (!_started)
		{
			_start = transform.localPosition;
			_started = true;
		}
		transform.localPosition = _start;
		_state = ScrollState.stopped;
	}

	public void ChangeState(ScrollState state)
	{
		_state = state;
	}

	private void Update()
	{
		if (_state != ScrollState.playing)
			return;
		transform.localPosition += Vector3.up * speed * Time.deltaTime;
		// With the default speed of 40 and length of 2000, scrolling stops after about 50 seconds.
		if (transform.localPosition.y - _start.y >= length)
			_state = ScrollState.stopped;
	}
}
