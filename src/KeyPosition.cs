/*
 * Named camera waypoint pairing a target point with its travel time.
 */
using System;

[Serializable]
public class KeyPosition
{
	public string name;

	public UnityEngine.Vector3 point;

	public float time = 1f;
}
