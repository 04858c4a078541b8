using UnityEngine;

/// <summary>
/// Cubic Bezier and Catmull-Rom curve classes
/// </summary>

// Cubic bezier class
[System.Serializable]
public class CubicBez
{
	public Vector3 st;
	public Vector3 en;
	public Vector3 ctrl1; 
	public Vector3 ctrl2;
	
	public CubicBez(Vector3 st, Vector3 en, Vector3 ctrl1, Vector3 ctrl2)
	{
		this.st = st;
		this.en = en;
		this.ctrl1 = ctrl1;
		this.ctrl2 = ctrl2;
	}
	
	// Get point on curve at normalised distance 't'
	public Vector3 Interp(float t)
	{
		// Bernstein form: t = 0 gives st and t = 1 gives en. The control points shape the curve
		// but it does not pass through them.
		float t2 = (1 - t);
		return t2 * t2 * t2 * st + 3 * t2 * t2 * t * ctrl1 + 3 * t2 * t * t * ctrl2 + t * t * t * en;
	}
	
	// Return velocity at normalised distance 't'
	public Vector3 Velocity(float t)
	{
		// Derivative of Interp with respect to t. At t = 0 it equals 3 * (ctrl1 - st).
		return (-3 * st + 9 * ctrl1 - 9 * ctrl2 + 3 * en) * t * t
			+ (6 * st - 12 * ctrl1 + 6 * ctrl2) * t
				+ (-3 * st + 3 * ctrl1);
	}
	
	// Debug draw
	public void GizmoDraw(float t)
	{
		Gizmos.color = Color.red;
		Gizmos.DrawLine(st, ctrl1);
		Gizmos.DrawLine(ctrl2, en);
		
		Gizmos.color = Color.white;
		Vector3 prev = st;
		for (int i = 1; i <= 20; i++) {
			float r = (float)i / 20;
			Vector3 pt = Interp(r);
			Gizmos.DrawLine(pt, prev);
			prev = pt;
		}
		
		Gizmos.color = Color.blue;
		Vector3 pos = Interp(t);
		Gizmos.DrawLine(pos, pos + Velocity(t));
	}
}


// Catmull-Rom class
[System.Serializable]
public class CRSpline
{
	/// <summary>
	/// Needs at least four points. The curve runs from pts[1] to pts[n-2], and the first and last
	/// points only shape the ends.
	/// </summary>
	public Vector3[] pts;
	
	// You can define CRSpline by giving a list of path point
	// locations through which it will pass as parameters. The tangents
	// will be calculated automatically.

	public CRSpline(params Vector3[] pts) {
		this.pts = new Vector3[pts.Length];
		// Copies the points, so later edits to the caller's array do not move the curve.
		System.Array.Copy(pts, this.pts, pts.Length);
	}
	public CRSpline(System.Collections.Generic.IList<Vector3> ptsList) {
		pts = new Vector3[ptsList.Count];
		for (int i = 0; i < ptsList.Count; i++)
			pts[i] = ptsList[i];
	}
	
	// This returns a point on the curve. 
	public Vector3 Interp(float t)
	{
		int numSections = pts.Length - 3;
		// Clamping keeps t = 1 on the last section. Example: 6 points give 3 sections; t = 0.5
		// lands in section 1 at u = 0.5, and t = 1 lands in section 2 at u = 1.
		int curPt = Mathf.Min(Mathf.FloorToInt(t * (float) numSections), numSections - 1);
		float u = t * (float) numSections - (float) curPt;
		
		Vector3 a = pts[curPt];
		Vector3 b = pts[curPt + 1];
		Vector3 c = pts[curPt + 2];
		Vector3 d = pts[curPt + 3];
		
		return .5f * (
			(-a + 3f * b - 3f * c + d) * (u * u * u)
				+ (2f * a - 5f * b + 4f * c - d) * (u * u)
				+ (-a + c) * u
				+ 2f * b
				);
	}
	
	// Returns PURELY TANGENT on the curve.
	public Vector3 Velocity(float t)
	{
		int numSections = pts.Length - 3;
		int curPt = Mathf.Min(Mathf.FloorToInt(t * (float) numSections), numSections - 1);
		float u = t * (float) numSections - (float) curPt;

		Vector3 a = pts[curPt];
		Vector3 b = pts[curPt + 1];
		Vector3 c = pts[curPt + 2];
		Vector3 d = pts[curPt + 3];

		// Derivative with respect to the section parameter u. Measured per unit of t it is
		// numSections times larger.
		return 1.5f * (-a + 3f * b - 3f * c + d) * (u * u)
					+ (2f * a - 5f * b + 4f * c - d) * u
					+ .5f * c - .5f * a;
		
		
	}
	
	
	//Draw the curve in the editor.
	public void GizmoDraw(float t) {
		Gizmos.color = Color.white;
		Vector3 prev = Interp(0.0f);
		for (int i = 1; i <= 20; i++) {
			float r = (float)i / 20;
			Vector3 pt = Interp(r);
			Gizmos.DrawLine(pt, prev);
			prev = pt;
		}

		Gizmos.color = Color.blue;
		Vector3 pos = Interp(t);
		Gizmos.DrawLine(pos, pos + Velocity(t));
	}
	
	

}
