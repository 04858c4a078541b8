using UnityEngine;

/// <summary>
/// Quad Bezier class. Approximated parabola, can't have more than one inflection point
/// </summary>
[System.Serializable]
public class QuadBez {
	/// <summary>
	/// Start point
	/// </summary>
    public Vector3 st;
	/// <summary>
	/// End point
	/// </summary>
    public Vector3 en;
	/// <summary>
	/// Control point
	/// </summary>
    public Vector3 ctrl;

    private float currentTime;

    public QuadBez(Vector3 st, Vector3 en, Vector3 ctrl) {
        this.st = st;
        this.en = en;
        this.ctrl = ctrl;
    }

    /// <summary>
    /// Gets point on bezier, accurately interpolated point in t time (0-1)
    /// </summary>
    /// <returns>point on bezier</returns>
    /// <param name="t">T time of interpolation</param>
    public Vector3 Interp(float t) {
        // Stores the last t, which GizmoDraw uses to place the velocity line.
        currentTime = t;
        float q = 1 - t;
        // The three weights always sum to 1. At t=0.5 they are 0.25, 0.5 and 0.25.
        return q * q * st + 2 * q * t * ctrl + t * t * en;
    }

    /// <summary>
    /// Gets tangent to using as a velocity vector on t time.
    /// </summary>
    /// <returns>Velocity vector</returns>
    /// <param name="t">Time of view of bezier</param>
    public Vector3 Velocity(float t) {
        // Derivative of Interp, 2(1-t)(ctrl-st) + 2t(en-ctrl). At t=0 it is 2(ctrl-st), at t=1 it
        // is 2(en-ctrl).
        return (2 * st - 4 * ctrl + 2 * en) * t + 2 * ctrl - 2 * st;
    }

    /// <summary>
    /// Drawing bezier function
    /// </summary>
    public void GizmoDraw() {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(st, ctrl);
        Gizmos.DrawLine(ctrl, en);
        Gizmos.color = Color.white;
        Vector3 pos, posLast = st;
        // 20 straight segments starting from st. t runs 0.05, 0.10 … 1.0, so the last point is
        // exactly en.
        for (int i = 1; i <= 20; i++) {
            float tt = (float)i / 20f;
            pos = Interp(tt);
            Gizmos.DrawLine(pos, posLast);
            posLast = pos;
        }
        Gizmos.color = Color.blue;
        Vector3 posTime = Interp(currentTime);
        Gizmos.DrawLine(posTime, posTime + Velocity(currentTime));
    }
}
