/*
 * Moves the object to a configured position and back. Awake records the start position in local or
 * world space according to moveType. Move sets either to, or the start plus to, and MoveBack
 * restores the recorded start.
 */
using System;
using UnityEngine;

public class PositionMover : MonoBehaviour
{
	[Serializable]
	public enum MoveTypes
	{
		Local,
		LocalOffset,
		Global,
		GlobalOffset
	}

	/// <summary>
	/// Holds localPosition for the Local types and world position for the Global types, so it
	/// matches the space that Move and MoveBack write.
	/// </summary>
	private Vector3 _defaut;

	public Vector3 to;

	public MoveTypes moveType;

	private void Awake()
	{
		if (moveType == MoveTypes.Local || moveType == MoveTypes.LocalOffset)
		{
			_defaut = base.transform.localPosition;
		}
		else
		{
			_defaut = base.transform.position;
		}
	}

	public void Move()
	{
		switch (moveType)
		{
		case MoveTypes.Local:
			base.transform.localPosition = to;
			break;
		case MoveTypes.LocalOffset:
			// Example: a start of (0, 10, 0) with to (5, 0, 0) gives (5, 10, 0).
			base.transform.localPosition = _defaut + to;
			break;
		case MoveTypes.Global:
			base.transform.position = to;
			break;
		case MoveTypes.GlobalOffset:
			base.transform.position = _defaut + to;
			break;
		}
	}

	public void MoveBack()
	{
		if (moveType == MoveTypes.Local || moveType == MoveTypes.LocalOffset)
		{
			base.transform.localPosition = _defaut;
		}
		else
		{
			base.transform.position = _defaut;
		}
	}
}
