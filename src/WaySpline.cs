/*
 * Places evenly spaced dots along a CRSpline through a set of points. The child transforms, sorted
 * by name, give the control points. Their local positions feed FindSplineDots. The editor gizmos
 * draw the control points in cyan and the dots in red.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WaySpline : MonoBehaviour
{
	public LevelPointPlace levelPointPlace;
	public float delta = 5f;
	
	void OnDrawGizmos ()
	{
	    Vector3[] childrenPositions;
	    Transform currTransform = transform;

        // The sphere radii follow the x world scale: 8 times it for control points and 5 times it
        // for dots.
        float localScale = currTransform.lossyScale.x;
	    try {
            childrenPositions = FindChildrenPosOrder();

			Gizmos.color = Color.cyan;
			foreach (var pos in childrenPositions)
		        Gizmos.DrawSphere(currTransform.TransformPoint (pos), (10f - 2) * localScale);

	    } catch { return; }

        Vector3[] dots;
	    try {
            dots = FindSplineDots(childrenPositions, delta);

            Gizmos.color = Color.red;
            foreach (var dot in dots)
		        Gizmos.DrawSphere(currTransform.TransformPoint(dot), 5f * localScale);
   
		} catch {}
	}

	public static Vector3[] FindSplineDots(Vector3[] childrenPositions, float delta) {
        // A step below 1 is raised to 1. Fewer than two points yield an empty array.
        if (delta <= 1) delta = 1;

		List<Vector3> dots = new List<Vector3>();
		if (childrenPositions.Length > 1) {
			// The first and last points are duplicated so the spline runs through both ends. For
			// example, [A, B] becomes [A, A, B, B].
			Vector3[] pathWay = new Vector3[childrenPositions.Length + 2];
            pathWay[0] = childrenPositions[0];
			
			for (int i = 0; i < childrenPositions.Length; i++) {
				pathWay[i + 1] = childrenPositions[i];
			}
			pathWay[pathWay.Length - 1] = childrenPositions[childrenPositions.Length - 1];
			
		    CRSpline spline = new CRSpline(pathWay);

			float reps = -1;
			float oldReps = -1;
			float deltaReps = 0.05f;

		    Vector3 checkPos = Vector3.one;
			Vector3 oldPos = Vector3.one;
            while (true)
			{
				// The first pass places a dot at parameter 0, which is the first point.
				if (reps < 0) {
                    reps = 0;
                    oldPos = spline.Interp(reps);
                    checkPos = oldPos;
                    dots.Add(checkPos);
                }
				else if (Mathf.Abs(Vector3.Distance(checkPos, pathWay[pathWay.Length - 1])) > delta) {
					oldPos = checkPos;
					oldReps = reps;
					
                    reps += deltaReps;
					bool greater = true;
                    checkPos = spline.Interp(reps);
                    float dist = Mathf.Abs(Vector3.Distance(oldPos, checkPos));
                    // The parameter step is refined until the chord from the previous dot is
                    // within 1% of delta, so with delta 5 a length of 5.03 is accepted and 5.1 is
                    // not. The step is halved each time the search changes direction between
                    // overshoot and undershoot.
                    while (Mathf.Abs((delta - dist) / delta) > 0.01f)
					{
                        if (delta < dist)
						{
                            if (greater)
							{
                                deltaReps /= 2;
							}
                            greater = false;							
                            reps -= deltaReps;
                        }
						else if (delta > dist)
						{
							if (!greater)
							{
                                deltaReps /= 2;
							}

                            greater = true;
                            reps += deltaReps;
                        }

                        checkPos = spline.Interp(reps);
                        dist = Mathf.Abs(Vector3.Distance(oldPos, checkPos));
                    }
                    // The next search starts from the step that just worked, which is usually
                    // close for the next segment.
                    deltaReps = reps - oldReps;
                    dots.Add(checkPos);
                } else {
                    break;
				}
			}
		}

		return dots.ToArray();
	}

    private Vector3[] FindChildrenPosOrder()
    {
        List<Transform> transforms = new List<Transform>();
        Gizmos.color = Color.cyan;
        foreach (var i in transform)
        {
            var child = i as Transform;
            transforms.Add(child);
        }

        // Names sort as strings, so "Point10" comes before "Point2". Children therefore need names
        // that sort in path order.
        return transforms.OrderBy(c => c.name).Select(c => c.localPosition).ToArray();
    }
	
	/// <summary>
	/// This uses the children's local positions and this component's delta, so the dots are in this
	/// transform's local space.
	/// </summary>
	public Vector3[] GetDots() {
		var childrenPositions = FindChildrenPosOrder();
        var dots = FindSplineDots(childrenPositions, delta);
		return dots;
	}
}
