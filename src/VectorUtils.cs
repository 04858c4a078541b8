/*
 * Returns the forward direction rotated by the quaternion, scaled to the given length.
 */
using UnityEngine;
public static class VectorUtils
{
	public static Vector3 GetVectorWithMagnitude(float magnitude, Quaternion quaternion)
	{
		Vector3 vector = quaternion*Vector3.forward;
		return  vector*magnitude;
	}
}
