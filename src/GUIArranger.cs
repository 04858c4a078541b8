/*
 * Calls virtual Arrange each frame while isArrange is false; the base Arrange does nothing.
 */
using UnityEngine;

public class GUIArranger : MonoBehaviour 
{
	public bool isArrange;

	void Start () 
    {
	
	}

	void Update () 
    {
		if (!isArrange) {
			Arrange();
		}
	}

    public virtual void Arrange() {}
}
